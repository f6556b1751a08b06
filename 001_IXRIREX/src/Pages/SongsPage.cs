/*
 * Lists songs from the bound SongsPageViewModel's Songs collection, each row a SongsViewCell of
 * fixed height 325, alongside a "no songs created" label that the view model toggles. Swipe and
 * scroll tracking turns bottom-reached and back-to-top events into "next" and "new" requests on an
 * Rx subject. A request passes only after 250 ms without a newer one, and it runs on the main
 * thread as a LoadMore call. The subclasses reuse the page unchanged.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs.Example;
using XLabs.Forms.Controls;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace IXRIREX
{
	public class SongsPage : BaseView
	{
		public IxrirexListView SongsListView { get; set; }

		private List<int> LoadedIdxs = new List<int>();

		private Subject<string> subject = new Subject<string>();

		private bool StartedScrolling = false;
		private double GlobalY = 0;

        public SongsPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

            // RetainElement keeps one cell per item instead of recycling cells.
            SongsListView = new IxrirexListView(ListViewCachingStrategy.RetainElement)
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				HandleScroll = true,
				RowHeight = 325,
				ItemTemplate = new DataTemplate(typeof(SongsViewCell)),
				AllowsSelection = true,
				RefreshAllowed = true,
				IsPullToRefreshEnabled = true
			};

			StackLayout songsNoDataView = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 20,
				Children =
				{
					new Label { 
						Text = "no songs created", 
						TextColor = IxrirexConstants.IXRIREX_GREY, 
						FontSize = 15,
						FontFamily = IxrirexConstants.HELVETICA_NEUI,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalTextAlignment= TextAlignment.Center
					}
				}
			};
			songsNoDataView.SetBinding(IsVisibleProperty, "IsNoDataFoundViewVisible", BindingMode.TwoWay);
			

			SongsListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Songs");
			

			SongsListView.SetBinding(IsVisibleProperty, "IsListViewVisible");
			
			// Clears the selection at once, so no row stays highlighted and the same song can be
			// chosen again. Clearing raises ItemSelected again with null, and that selection is
			// simply cleared again.
			SongsListView.ItemSelected += (sender, e) =>
			{
				((IxrirexListView)sender).SelectedItem = null;
			};
			// True at first, so "next" is requested only when the last row goes from hidden to
			// visible.
			bool previousLastValue = true;
			SongsListView.OnScroll += (sender, args) =>
			{
				// Also needs a swipe offset recorded by OnTopSwipe. Before any swipe GlobalY is 0,
				// so reaching the bottom is ignored.
				if (!previousLastValue && args.iOSLastRowVisible && GlobalY != 0)
				{
					subject.OnNext("next");
				}
				else if (args.Y == 0 && StartedScrolling)
				{
					subject.OnNext("new");
					StartedScrolling = false;
				}
				previousLastValue = args.iOSLastRowVisible;
			};

			SongsListView.OnTopSwipe += (sender, swipe, Y) =>
			{
				StartedScrolling = true;
				GlobalY = Y;
			};

			// Only the last request of a burst gets through the 250 ms throttle. "new" maps to
			// LoadMore(true) and "next" to LoadMore(false).
			subject.Buffer(1).Throttle(TimeSpan.FromMilliseconds(250)).Subscribe(x =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					// The BindingContext must be a SongsPageViewModel, or this cast throws.
					await ((SongsPageViewModel)BindingContext).LoadMore(x[x.Count - 1].Equals("new"));
				});
			});
			var content = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					songsNoDataView,
					SongsListView
				}
			};

			Content = content;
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

	public class GenrePageSongsPage : SongsPage
	{
	}

	public class HashTagBeatsPageSongsPage : SongsPage
	{
	}

	public class BeatDetailsPageSongsPage : SongsPage
	{
	}

	public class ProfilePageSongsPage : SongsPage
	{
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
}
