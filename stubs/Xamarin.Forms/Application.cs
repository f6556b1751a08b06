// Stand-in for Xamarin.Forms: Application (Current, MainPage, the modal stack, the start/sleep/resume callbacks the platform sends).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class Application : Element
	{
		static Application s_current;
		readonly List<Page> _modalStack = new List<Page>();
		Page _mainPage;

		public Application()
		{
			Current = this;
		}

		public static Application Current
		{
			get => s_current;
			set => s_current = value;
		}

		public Page MainPage
		{
			get => _mainPage;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (_mainPage == value)
					return;
				var old = _mainPage;
				bool shown = old != null && old.HasAppeared;
				OnPropertyChanging();
				if (old != null)
				{
					old.SendDisappearing();
					OnChildRemoved(old);
				}
				_mainPage = value;
				OnChildAdded(value);
				OnPropertyChanged();
				if (shown && _modalStack.Count == 0)
					value.SendAppearing();
				FormsHost.OnPagesChanged();
			}
		}

		internal IReadOnlyList<Page> ModalStack => _modalStack;

		internal override IEnumerable<Element> LogicalChildrenInternal => new Element[] { _mainPage }.Where(p => p != null).Concat(_modalStack).ToList();

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		// Called by the platform as the app starts, goes to the background and comes back.
		public void SendStart() => OnStart();
		public void SendSleep() => OnSleep();
		public void SendResume() => OnResume();

		Page TopPage => _modalStack.LastOrDefault() ?? _mainPage;

		internal Task PushModal(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			var below = TopPage;
			bool shown = below != null && below.HasAppeared;
			below?.SendDisappearing();
			_modalStack.Add(page);
			OnChildAdded(page);
			if (shown)
				page.SendAppearing();
			FormsHost.OnPagesChanged();
			// The push finishes at once and awaits no platform presentation, while in Forms the
			// returned task completes only after the platform has shown the modal page.
			return Task.CompletedTask;
		}

		internal Task<Page> PopModal()
		{
			if (_modalStack.Count == 0)
				throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty.");
			var page = _modalStack[_modalStack.Count - 1];
			bool shown = page.HasAppeared;
			page.SendDisappearing();
			_modalStack.RemoveAt(_modalStack.Count - 1);
			OnChildRemoved(page);
			if (shown)
				TopPage?.SendAppearing();
			FormsHost.OnPagesChanged();
			return Task.FromResult(page);
		}
	}
}
