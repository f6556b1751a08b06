// Stand-in for Acr.UserDialogs: UserDialogs.Instance records every dialog it is asked to show (UserDialogs.Shown, newest last)
// and answers from UserDialogs.Answers, which the host or a test fills; with no answer queued a confirm says OK,
// a prompt answers OK with the text it was given (or empty) and an action sheet picks its first option.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
	public enum MaskType
	{
		Black,
		Gradient,
		None
	}

	public enum InputType
	{
		Default
	}

	/// <summary>One dialog as it was shown: its kind (Alert, Confirm, Prompt, ActionSheet, Loading, Progress, Toast), texts, buttons and answer.</summary>
	public class ShownDialog
	{
		public string Kind { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public string[] Buttons { get; set; }
		public object Config { get; set; }
		public object Answer { get; set; }
		public bool IsShowing { get; set; }
	}

	public class PromptResult
	{
		public PromptResult(bool ok, string text)
		{
			Ok = ok;
			Text = text;
		}

		public bool Ok { get; }
		public string Text { get; }
	}

	public class PromptTextChangedArgs
	{
		public string Value { get; set; }
		public bool IsValid { get; set; } = true;
	}

	public class PromptConfig
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkText { get; set; } = "OK";
		public string CancelText { get; set; } = "Cancel";
		public string Placeholder { get; set; }
		public string Text { get; set; }
		public InputType InputType { get; set; }
		public Action<PromptTextChangedArgs> OnTextChanged { get; set; }

		public PromptConfig SetText(string text)
		{
			Text = text;
			return this;
		}
	}

	public class ProgressDialogConfig
	{
		public string Title { get; set; }
		public MaskType MaskType { get; set; } = MaskType.Black;
		public bool IsDeterministic { get; set; }
		public bool AutoShow { get; set; } = true;
	}

	public class ToastConfig
	{
		public ToastConfig(string message)
		{
			Message = message;
		}

		public string Message { get; set; }
		public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
		public Color? BackgroundColor { get; set; }
	}

	public interface IProgressDialog : IDisposable
	{
		int PercentComplete { get; set; }
		bool IsShowing { get; }
		void Show();
		void Hide();
	}

	class ProgressDialog : IProgressDialog
	{
		readonly ShownDialog record;

		public ProgressDialog(ShownDialog record)
		{
			this.record = record;
		}

		public int PercentComplete { get; set; }
		public bool IsShowing => record.IsShowing;
		public void Show() => record.IsShowing = true;
		public void Hide() => record.IsShowing = false;
		public void Dispose() => Hide();
	}

	public class UserDialogsImplementation
	{
		ShownDialog loading;

		/// <summary>The shown-dialog record of the current ShowLoading, or null when hidden.</summary>
		public ShownDialog Loading => loading != null && loading.IsShowing ? loading : null;

		ShownDialog Record(string kind, string title, string message, string[] buttons = null, object config = null, bool showing = false)
		{
			var dialog = new ShownDialog { Kind = kind, Title = title, Message = message, Buttons = buttons ?? new string[0], Config = config, IsShowing = showing };
			lock (UserDialogs.Answers)
				UserDialogs.Shown = new List<ShownDialog>(UserDialogs.Shown) { dialog }; // a new list each time: a reader's list is never changed under it
			return dialog;
		}

		object NextAnswer()
		{
			object answer;
			lock (UserDialogs.Answers)
				answer = UserDialogs.Answers.Count > 0 ? UserDialogs.Answers.Dequeue() : null;
			return answer is Func<object> whenShown ? whenShown() : answer;
		}

		public IDisposable Alert(string message, string title = null, string okText = null)
		{
			AlertAsync(message, title, okText);
			return System.Reactive.Disposables.Disposable.Empty;
		}

		public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
		{
			Record("Alert", title, message, new[] { okText ?? "OK" }).Answer = okText ?? "OK";
			return Task.CompletedTask;
		}

		public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
		{
			var answer = NextAnswer() as bool? ?? true;
			Record("Confirm", title, message, new[] { okText ?? "OK", cancelText ?? "Cancel" }).Answer = answer;
			return Task.FromResult(answer);
		}

		public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
			=> PromptAsync(new PromptConfig { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel", Placeholder = placeholder, InputType = inputType }, cancelToken);

		public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
		{
			var answer = NextAnswer();
			var result = answer as PromptResult ?? new PromptResult(true, answer as string ?? config.Text ?? "");
			if (result.Ok && config.OnTextChanged != null)
			{
				var args = new PromptTextChangedArgs { Value = result.Text ?? "" };
				config.OnTextChanged(args);
				if (!args.IsValid)
					result = new PromptResult(false, result.Text);
			}
			Record("Prompt", config.Title, config.Message, new[] { config.OkText, config.CancelText }, config).Answer = result;
			return Task.FromResult(result);
		}

		public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
		{
			var all = new[] { destructive }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).Where(b => b != null).ToArray();
			var answer = NextAnswer() as string ?? (buttons != null && buttons.Length > 0 ? buttons[0] : all.FirstOrDefault());
			Record("ActionSheet", title, null, all).Answer = answer;
			return Task.FromResult(answer);
		}

		public void ShowLoading(string title = null, MaskType? maskType = null) => loading = Record("Loading", title, null, showing: true);

		public void HideLoading()
		{
			if (loading != null)
				loading.IsShowing = false;
		}

		public IProgressDialog Progress(ProgressDialogConfig config)
			=> new ProgressDialog(Record("Progress", config.Title, null, config: config, showing: config.AutoShow));

		public IDisposable Toast(ToastConfig config) => new ProgressDialog(Record("Toast", null, config.Message, config: config, showing: true));
	}

	public static class UserDialogs
	{
		/// <summary>Every dialog shown, oldest first (host/test: read).</summary>
		public static List<ShownDialog> Shown { get; internal set; } = new List<ShownDialog>();

		/// <summary>Answers for the next dialogs, in order: bool for a confirm, string or PromptResult for a prompt, string for an action sheet;
		/// or a Func&lt;object&gt; giving one of these when the dialog shows (a user answering from what they see then, e.g. a code just texted).</summary>
		public static Queue<object> Answers { get; } = new Queue<object>();

		public static UserDialogsImplementation Instance { get; set; } = new UserDialogsImplementation();

		public static void Init(object activity)
		{
		}
	}
}
