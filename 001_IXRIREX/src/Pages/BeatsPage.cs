/*
 * Builds the page that shows the beats feed from producers the user follows. It has a list of feed
 * items bound to a BeatsPageViewModel, a prompt to discover producers, and a "no beats" label, and
 * the view model's flags decide which of these is visible. Scroll and swipe events from the custom
 * list view become "next" (bottom reached) or "new" (back at the top) signals on an Rx subject.
 * Those signals are throttled and moved to the main thread before they call LoadMore on the view
 * model. Selecting a row opens a detail page for it, and the subclasses at the end reuse the page
 * as it is.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs.Example;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Forms;

namespace IXRIREX
{
    public class BeatsPage : BaseView, IAnimationPage
    {
        private IxrirexListView BeatsListView { get; set; }

        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        private List<int> LoadedIdxs = new List<int>();

        /// <summary>
        /// Carries "next" and "new" requests from the scroll handlers to the throttled LoadMore
        /// subscription set up in the constructor.
        /// </summary>
        private Subject<string> subject = new Subject<string>();

        /// <summary>
        /// Set by a top swipe and cleared once a "new" request is sent, so reaching Y == 0 asks for
        /// fresh items only after the user has swiped.
        /// </summary>
        private bool StartedScrolling = false;
        /// <summary>
        /// Last swipe offset. While it is still 0, no swipe has been seen and the bottom-reached
        /// branch stays off.
        /// </summary>
        private double GlobalY = 0;

        private IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(cornerRadius: 50) { IsVisible = false };

        /// <summary>
        /// Slides the page in from the bottom with a short duration when it is shown through
        /// animation-aware navigation.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };

		NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

		IMediaManager MediaPlayer;

		private IPlaybackController PlaybackController;

		public BeatsPage()
        {
			this.MediaPlayer = _vm.MediaPlayer;

			this.PlaybackController = this.MediaPlayer.PlaybackController;


            NavigationPage.SetHasNavigationBar(this, false);
			BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The spinner is visible only while the bound view model's IsBusy is true.
            LoadingIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            Button discoverButton = new Button()
            {
                Text = "Discover Top Producers",
                HeightRequest = 60,
                FontSize = 18,
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                BorderRadius = 0,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
            };
            // Opens the producer list through the navigation page held in IxrirexConstants, not
            // through this page's own Navigation.
            discoverButton.Clicked += async (sender, e) =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProducerViewModel, Page>() as Page);
            };

            StackLayout beatsNoDataFoundView = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Spacing = 30,
                Children =
                {
                    new Label
                        {
                            Text = "You’ll see beats from producers you follow here",
                            TextColor = IxrirexConstants.IXRIREX_BLACK,
                            FontSize = 18,
                            FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.WordWrap
                        },
                    new CustomFrame
                        {
                            Radius=4,
                            HasShadow=true,
                            HasBorder=true,
                            BorderColor=IxrirexConstants.IXRIREX_GREEN,
                            BackgroundColor=IxrirexConstants.IXRIREX_GREEN,
                            VerticalOptions=LayoutOptions.CenterAndExpand,
                            BorderWidth=1,
                            Padding=new Thickness(0),
                            Content=discoverButton 
                        }
                }

            };
            // Shown only when the view model's IsVisibleNoFollowingUserStackLayout flag is true.
            beatsNoDataFoundView.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleNoFollowingUserStackLayout");
            
            BeatsListView = new IxrirexListView
			{
                HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand, 
				BackgroundColor = Color.Transparent, 
				SeparatorVisibility = SeparatorVisibility.None, 
				HasUnevenRows = true,
				HandleScroll = true,
                IsPullToRefreshEnabled = true,
                RowHeight = (int)(AppHelper.ScreenSize.Width / 5) + 20,
                ItemTemplate = new DataTemplate(typeof(BeatsPageViewCell)), AllowsSelection = true,
            };

			StackLayout beatsNoDataView = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 20,
				Children =
				{
					new Label
					{
						Text = "no beats created", 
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
			beatsNoDataView.SetBinding(IsVisibleProperty, "IsNoDataFoundViewVisible", BindingMode.TwoWay);
            
            // Rows come from the view model's Beats collection, and each row is drawn by
            // BeatsPageViewCell.
            BeatsListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Beats");
            BeatsListView.SetBinding(IsVisibleProperty, "IsListViewVisible");
                
            BeatsListView.ItemSelected += async (sender, e) =>
            {
                // Only an item whose runtime type is exactly FeedItem is passed on. Any other
                // type, a subclass included, gives the detail view model null.
                FeedItem feedItem = e.SelectedItem.GetType() == typeof(FeedItem) ? (FeedItem)e.SelectedItem : null;
                // Runs before the push, so any existing BeatsDetailPage is handled before a new
                // one is created and initialised with the selected item.
                IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, v) => {
                    vm.Init(feedItem); }) as Page);
            };
            // Starts true, so a list whose last row is already visible on the first scroll event
            // does not load more. "next" fires only when the last row goes from hidden to visible.
            bool previousLastValue = true;
            BeatsListView.OnScroll += (sender, args) =>
            {
				// Example: previous value false, last row now visible, swipe offset 42, so "next"
				// is sent. If the last row stays visible across later events, previousLastValue is
				// already true and nothing more is sent.
				if (!previousLastValue && args.iOSLastRowVisible && GlobalY != 0)
                {
                    subject.OnNext("next");
                }
                else if (args.Y == 0 && StartedScrolling)
                {
                    // Back at the top after a swipe: this asks for fresh items and re-arms the
                    // flag, so another swipe is needed before the next "new".
                    subject.OnNext("new");
                    StartedScrolling = false;
                }
                previousLastValue = args.iOSLastRowVisible;
            };
            BeatsListView.OnTopSwipe += (sender, swipe, Y) =>
            {
                StartedScrolling = true;
                GlobalY = Y;
                // Only subclasses whose type name contains "Profile" broadcast the swipe offset
                // under "-PROFILE-SCROLL-". Of the classes here, that is ProfilePageBeatsPage.
                if (this.GetType().Name.Contains("Profile"))
                {
                    MessagingCenter.Send(MessagingPage.Page, "-PROFILE-SCROLL-", Y);
                }
            };

            // Buffer(1) wraps each request in a one-item list. Throttle passes a list on only
            // after 250 ms with no newer request, so a burst of scroll events gives one call,
            // using its last request. LoadMore gets true for "new" and false for "next".
            subject.Buffer(1).Throttle(TimeSpan.FromMilliseconds(250)).Subscribe(x =>
            {
                // Throttle emits on a background scheduler, so the view model call is moved to the
                // UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The BindingContext must be a BeatsPageViewModel, or this cast throws.
                    await ((BeatsPageViewModel)BindingContext).LoadMore(x[x.Count - 1].Equals("new"));
                });
            });
            StackLayout content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    beatsNoDataFoundView,beatsNoDataView,
                    BeatsListView,
                    LoadingIndicator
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

		/// <summary>
		/// Required by IAnimationPage. Nothing runs when the slide animation starts or finishes.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{

		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}

	/// <summary>
	/// Its type name makes the swipe handler broadcast the offset. Otherwise it behaves exactly
	/// like BeatsPage.
	/// </summary>
	public class ProfilePageBeatsPage : BeatsPage
	{}

	public class GenrePageBeatsPage : BeatsPage
	{		
	}

	public class HashTagBeatsPageBeatsPage : BeatsPage
	{}
}
