/*
 * Shows a bound list of videos drawn as SongsViewCell rows and pages more data as the user
 * scrolls. Scroll and swipe events from the list turn into "next" (the last row has just come into
 * view) or "new" (the list is back at the top after a swipe) strings pushed into an Rx Subject.
 * The Subject's stream is throttled and then calls LoadMore on the view model, with true for
 * "new". The BindingContext must be a NewHomePageVideoDetailsViewModel, or the cast inside the
 * subscription throws.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Plugin.DownloadManager.Abstractions;
using Plugin.Media;
using TwinTechs.Controls;
using TwinTechs.Example;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Plugin.MediaManager.Forms;
using FFImageLoading.Forms.Args;
using Plugin.Share.Abstractions;
using Plugin.Share;

namespace IXRIREX
{
	public class UserVideosPage : BaseView
	{
		StackLayout contentView { get; set; }
		IxrirexListView VideosListView { get; set; }

		List<int> LoadedIdxs = new List<int>();
		/// <summary>
		/// Load requests ("next" or "new") from the scroll handler pass through here to the
		/// throttled subscription.
		/// </summary>
		Subject<string> subject = new Subject<string>();
		/// <summary>
		/// StartedScrolling and GlobalY are set by OnTopSwipe and read by OnScroll; GlobalY holds
		/// the last Y reported by a swipe.
		/// </summary>
		bool StartedScrolling;
		double GlobalY;

		public UserVideosPage()
		{
			contentView = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			VideosListView = new IxrirexListView(ListViewCachingStrategy.RetainElement)
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,

				HasUnevenRows = true,
				HandleScroll = true,
				RowHeight = 325,
				ItemTemplate = new DataTemplate(typeof(SongsViewCell)),
				AllowsSelection = false,
				RunColorSelect = true,
				SelectedColor = Color.Transparent,
			};

			VideosListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Videos", BindingMode.Default);

			// Selection is cleared at once, so no row stays highlighted.
			VideosListView.ItemSelected += (sender, e) =>
			{
				((IxrirexListView)sender).SelectedItem = null;
			};

			VideosListView.ItemTapped += (sender, e) =>
			{

			};

			VideosListView.ItemDisappearing += (sender, e) =>
			{
				var itm = e.Item;
			};

			// Captured by the scroll handler; starting at true means a first event with the last
			// row already visible does not request "next".
			var previousLastValue = true;

			VideosListView.OnScroll += (object sender, ScrollEventArgs args) =>
			{
				// "next" fires only when the last row goes from hidden to visible, and only if the
				// last swipe Y was non-zero.
				if (!previousLastValue && args.iOSLastRowVisible && GlobalY != 0)
				{
					subject.OnNext("next");
				}
				else if (GlobalY == 0 && StartedScrolling)
				{
					// At Y = 0 after a swipe, "new" is sent once, and clearing the flag stops it
					// repeating until the next swipe.
					subject.OnNext("new");
					StartedScrolling = false;
				}

				previousLastValue = args.iOSLastRowVisible;
			};

			VideosListView.OnTopSwipe += (object sender, IxrirexListView.Swipe swipe, double Y) =>
			{
				StartedScrolling = true;
				GlobalY = Y;
			};

			// Buffer(1) wraps each value in a one-item list, and Throttle passes a value on only
			// after 250 ms with no newer one, so a burst of requests collapses to the last.
			subject.Buffer(1)
				.Throttle(TimeSpan.FromMilliseconds(250))
				.Subscribe(x =>
				{
					// Throttle emits on a timer thread, so the view model call is sent to the UI
					// thread.
					Device.BeginInvokeOnMainThread(async () =>
					{
						// The last buffered string decides the mode: "new" calls LoadMore(true)
						// and "next" calls LoadMore(false).
						await ((NewHomePageVideoDetailsViewModel)BindingContext).LoadMore(x[x.Count - 1].Equals("new"));
					});
				});

			contentView.Children.Add(VideosListView);
			Content = contentView;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
		}
	}

	/// <summary>
	/// Adds nothing to UserVideosPage; it builds the same page under another type name.
	/// </summary>
	public class NewHomePageUserVideosPage : UserVideosPage
	{
		public NewHomePageUserVideosPage()
		{

		}
	}
}
