// Stand-in for Xamarin.Forms.Internals: the hooks the platform and the host use (runtime platform, the page shown and its changes, alerts and action sheets answered from queues and recorded, URIs opened).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
	public class AlertArguments
	{
		public AlertArguments(string title, string message, string accept, string cancel)
		{
			Title = title;
			Message = message;
			Accept = accept;
			Cancel = cancel;
		}

		public string Title { get; }
		public string Message { get; }
		public string Accept { get; }
		public string Cancel { get; }
		public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();

		public void SetResult(bool result) => Result.TrySetResult(result);
	}

	public class ActionSheetArguments
	{
		public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
		{
			Title = title;
			Cancel = cancel;
			Destruction = destruction;
			Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
		}

		public string Title { get; }
		public string Cancel { get; }
		public string Destruction { get; }
		public IReadOnlyList<string> Buttons { get; }
		public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();

		public void SetResult(string result) => Result.TrySetResult(result);
	}

	public static class FormsHost
	{
		static Page s_shown;

		// Set by the platform before the app starts (e.g. Device.Android).
		public static string RuntimePlatform
		{
			get => Device.RuntimePlatform;
			set => Device.RuntimePlatform = value;
		}

		// The page in front: the top modal page or the main page, followed down through the current page of navigation and carousel pages and the detail of a master-detail page.
		public static Page ShownPage
		{
			get
			{
				var app = Application.Current;
				Page page = app?.ModalStack.LastOrDefault() ?? app?.MainPage;
				for (var next = page?.ShownChildren.LastOrDefault(); next != null; next = next.ShownChildren.LastOrDefault())
					page = next;
				return page;
			}
		}

		// Raised with the new ShownPage whenever it changes (main page set, push, pop, modal, carousel or detail change). Walk a page with Element.Descendants().
		public static event Action<Page> ShownPageChanged;

		// Answers for DisplayAlert (true = accept) and DisplayActionSheet (the button's text), taken in order. With none queued an alert
		// answers its accept button and an action sheet its first button (else destruction, else cancel). An alert with only a cancel button takes no answer.
		public static readonly Queue<bool> AlertAnswers = new Queue<bool>();
		public static readonly Queue<string> ActionSheetAnswers = new Queue<string>();

		// The stand-in's UI thread: what the real one does one thing at a time (navigation, a list's cells, the renderers) takes this lock,
		// as the app's work runs on several threads here.
		public static readonly object UiLock = new object();

		// What was shown, in order: AlertArguments and ActionSheetArguments, each with its Result.
		public static readonly List<object> Dialogs = new List<object>();

		// Every Device.OpenUri.
		public static readonly List<Uri> OpenedUris = new List<Uri>();

		internal static void OnPagesChanged()
		{
			var shown = ShownPage;
			if (shown == s_shown)
				return;
			s_shown = shown;
			ShownPageChanged?.Invoke(shown);
		}

		internal static Task<bool> ShowAlert(AlertArguments args)
		{
			lock (Dialogs)
			{
				Dialogs.Add(args);
				// The task is already complete when returned, so a caller awaiting it resumes at
				// once, unlike a Forms alert on screen.
				args.SetResult(args.Accept != null && (AlertAnswers.Count > 0 ? AlertAnswers.Dequeue() : true));
			}
			return args.Result.Task;
		}

		internal static Task<string> ShowActionSheet(ActionSheetArguments args)
		{
			lock (Dialogs)
			{
				Dialogs.Add(args);
				args.SetResult(ActionSheetAnswers.Count > 0 ? ActionSheetAnswers.Dequeue() : args.Buttons.FirstOrDefault() ?? args.Destruction ?? args.Cancel);
			}
			return args.Result.Task;
		}
	}
}
