// Stand-in for Xamarin.Forms: pages (ContentPage, CarouselPage, MasterDetailPage, NavigationPage with its stack), appearing/disappearing as the shown page changes, INavigation for pages and views, and alerts answered by the host (Internals.FormsHost).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public interface INavigation
	{
		IReadOnlyList<Page> ModalStack { get; }
		IReadOnlyList<Page> NavigationStack { get; }
		void InsertPageBefore(Page page, Page before);
		Task<Page> PopAsync();
		Task<Page> PopAsync(bool animated);
		Task<Page> PopModalAsync();
		Task PopToRootAsync();
		Task PushAsync(Page page);
		Task PushAsync(Page page, bool animated);
		Task PushModalAsync(Page page);
		void RemovePage(Page page);
	}

	// The navigation of an element: the stack of its nearest NavigationPage (itself for a NavigationPage) and the application's modal stack.
	sealed class ElementNavigation : INavigation
	{
		readonly VisualElement _owner;

		public ElementNavigation(VisualElement owner)
		{
			_owner = owner;
		}

		NavigationPage NavPage
		{
			get
			{
				for (Element e = _owner; e != null; e = e.Parent)
					if (e is NavigationPage n)
						return n;
				return null;
			}
		}

		NavigationPage RequireNavPage => NavPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

		static Application App => Application.Current ?? throw new InvalidOperationException("No Application is running.");

		public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack.ToList() ?? new List<Page>();
		public IReadOnlyList<Page> NavigationStack => NavPage?.Stack.ToList() ?? new List<Page>();
		public void InsertPageBefore(Page page, Page before) => RequireNavPage.InsertPageBefore(page, before);
		public Task<Page> PopAsync() => RequireNavPage.PopAsync();
		public Task<Page> PopAsync(bool animated) => RequireNavPage.PopAsync(animated);
		public Task<Page> PopModalAsync() => App.PopModal();
		public Task PopToRootAsync() => RequireNavPage.PopToRootAsync();
		public Task PushAsync(Page page) => RequireNavPage.PushAsync(page);
		public Task PushAsync(Page page, bool animated) => RequireNavPage.PushAsync(page, animated);
		public Task PushModalAsync(Page page) => App.PushModal(page);
		public void RemovePage(Page page) => RequireNavPage.RemovePage(page);
	}

	public class NavigationEventArgs : EventArgs
	{
		public NavigationEventArgs(Page page)
		{
			Page = page ?? throw new ArgumentNullException(nameof(page));
		}

		public Page Page { get; }
	}

	public class Page : VisualElement
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(Page), false);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));
		public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(FileImageSource), typeof(Page), null);

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }

		// True between SendAppearing and SendDisappearing: the page is on screen.
		public bool HasAppeared { get; private set; }

		public event EventHandler Appearing;
		public event EventHandler Disappearing;

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }

		// The pages shown with this one (a container's current page, a master-detail's master and detail).
		internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

		public void SendAppearing()
		{
			if (HasAppeared)
				return;
			HasAppeared = true;
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
			foreach (var child in ShownChildren.ToList())
				child?.SendAppearing();
		}

		public void SendDisappearing()
		{
			if (!HasAppeared)
				return;
			HasAppeared = false;
			foreach (var child in ShownChildren.ToList())
				child?.SendDisappearing();
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
		}

		// When a container's shown child changes while the container is on screen, the old one disappears and the new one appears.
		internal void SwitchShown(Page old, Page now)
		{
			if (HasAppeared)
			{
				if (old != now)
					old?.SendDisappearing();
				now?.SendAppearing();
			}
			FormsHost.OnPagesChanged();
		}

		public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			if (string.IsNullOrEmpty(cancel))
				throw new ArgumentNullException(nameof(cancel));
			return FormsHost.ShowAlert(new AlertArguments(title, message, accept, cancel));
		}

		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
			FormsHost.ShowActionSheet(new ActionSheetArguments(title, cancel, destruction, buttons));
	}

	public class ContentPage : Page
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
			propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		internal override IEnumerable<Element> LogicalChildrenInternal => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
	}

	public abstract class MultiPage<T> : Page where T : Page
	{
		readonly ChildList<T> _children;
		T _current;

		protected MultiPage()
		{
			_children = new ChildList<T>(this);
		}

		public IList<T> Children => _children;

		public T CurrentPage
		{
			get => _current;
			set
			{
				if (_current == value)
					return;
				var old = _current;
				OnPropertyChanging();
				_current = value;
				OnPropertyChanged();
				OnCurrentPageChanged();
				SwitchShown(old, value);
			}
		}

		public event EventHandler CurrentPageChanged;

		protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

		internal override IEnumerable<Element> LogicalChildrenInternal => _children;

		internal override IEnumerable<Page> ShownChildren => _current == null ? Enumerable.Empty<Page>() : new Page[] { _current };

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			if (CurrentPage == null && child is T page)
				CurrentPage = page;
		}

		protected override void OnChildRemoved(Element child)
		{
			base.OnChildRemoved(child);
			if (CurrentPage == child)
				CurrentPage = _children.FirstOrDefault();
		}
	}

	public class CarouselPage : MultiPage<ContentPage> { }

	public class MasterDetailPage : Page
	{
		public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create("IsPresented", typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay);
		public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create("IsGestureEnabled", typeof(bool), typeof(MasterDetailPage), true);

		Page _master, _detail;

		public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
		public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }


		/// <summary>
		/// Setting a master page whose Title is null is accepted here. Xamarin.Forms throws
		/// InvalidOperationException in that case.
		/// </summary>
		public Page Master
		{
			get => _master;
			set => SetPage(ref _master, value);
		}

		public Page Detail
		{
			get => _detail;
			set => SetPage(ref _detail, value);
		}

		void SetPage(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			if (field == value)
				return;
			var old = field;
			OnPropertyChanging(name);
			if (old != null)
				OnChildRemoved(old);
			field = value;
			if (value != null)
				OnChildAdded(value);
			OnPropertyChanged(name);
			SwitchShown(old, value);
		}

		internal override IEnumerable<Element> LogicalChildrenInternal => new Element[] { _master, _detail }.Where(p => p != null);

		internal override IEnumerable<Page> ShownChildren => new[] { _master, _detail }.Where(p => p != null);
	}

	public class NavigationPage : Page
	{
		public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);

		readonly List<Page> _stack = new List<Page>();

		public NavigationPage() { }

		public NavigationPage(Page root)
		{
			PushPage(root);
		}

		public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
		public Page CurrentPage => _stack.LastOrDefault();
		public Page RootPage => _stack.FirstOrDefault();
		internal IReadOnlyList<Page> Stack => _stack;

		public event EventHandler<NavigationEventArgs> Pushed;
		public event EventHandler<NavigationEventArgs> Popped;

		public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

		internal override IEnumerable<Element> LogicalChildrenInternal => _stack.ToList();

		internal override IEnumerable<Page> ShownChildren => _stack.Count == 0 ? Enumerable.Empty<Page>() : new[] { CurrentPage };

		public Task PushAsync(Page page) => PushAsync(page, true);

		// Pages are pushed and popped one at a time, as on the UI thread (callers here may come from several threads).
		public Task PushAsync(Page page, bool animated)
		{
			// The animated argument is never read and the returned task is already complete. In
			// Xamarin.Forms, the push is animated when asked and the task completes only once the
			// push has finished.
			lock (FormsHost.UiLock)
			{
				if (_stack.Contains(page))
					return Task.CompletedTask;
				Device.Navigating(() =>
				{
					var old = CurrentPage;
					PushPage(page);
					SwitchShown(old, page);
					Pushed?.Invoke(this, new NavigationEventArgs(page));
				});
				return Task.CompletedTask;
			}
		}

		public Task<Page> PopAsync() => PopAsync(true);

		/// <summary>
		/// As with PushAsync, animated is ignored here, unlike Xamarin.Forms, which animates the
		/// pop when asked.
		/// </summary>
		public Task<Page> PopAsync(bool animated)
		{
			lock (FormsHost.UiLock)
			{
				if (_stack.Count <= 1)
					return Task.FromResult<Page>(null);
				var page = CurrentPage;
				Device.Navigating(() =>
				{
					if (HasAppeared)
						page.SendDisappearing();
					_stack.RemoveAt(_stack.Count - 1);
					OnChildRemoved(page);
					OnPropertyChanged(nameof(CurrentPage));
					SwitchShown(page, CurrentPage);
					Popped?.Invoke(this, new NavigationEventArgs(page));
				});
				return Task.FromResult(page);
			}
		}

		public Task PopToRootAsync() => PopToRootAsync(true);

		/// <summary>
		/// The animated argument is ignored in this stub, whereas Xamarin.Forms animates the return
		/// to the root page when asked.
		/// </summary>
		public Task PopToRootAsync(bool animated)
		{
			lock (FormsHost.UiLock)
			{
				if (_stack.Count <= 1)
					return Task.CompletedTask;
				Device.Navigating(() =>
				{
					var old = CurrentPage;
					if (HasAppeared)
						old.SendDisappearing();
					var removed = _stack.Skip(1).ToList();
					_stack.RemoveRange(1, removed.Count);
					foreach (var p in removed)
						OnChildRemoved(p);
					OnPropertyChanged(nameof(CurrentPage));
					SwitchShown(old, RootPage);
				});
				return Task.CompletedTask;
			}
		}

		public void InsertPageBefore(Page page, Page before)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			if (!_stack.Contains(before))
				throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
			if (_stack.Contains(page))
				throw new ArgumentException("Cannot insert page which is already in the navigation stack");
			_stack.Insert(_stack.IndexOf(before), page);
			OnChildAdded(page);
			if (RootPage == page)
				OnPropertyChanged(nameof(RootPage));
		}

		public void RemovePage(Page page)
		{
			if (page == CurrentPage && page == RootPage)
				throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
			if (page == CurrentPage)
			{
				PopAsync();
				return;
			}
			if (!_stack.Remove(page))
				throw new ArgumentException("Page to remove must be contained on this Navigation Page");
			OnChildRemoved(page);
		}

		void PushPage(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			_stack.Add(page);
			OnChildAdded(page);
			OnPropertyChanged(nameof(CurrentPage));
		}
	}
}
