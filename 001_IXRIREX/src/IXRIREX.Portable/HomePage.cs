/*
 * Builds the home feed screen: a list of feed items fetched page by page from the REST client,
 * with pull-to-refresh and a top toolbar that hides while scrolling down and shows when scrolling
 * up. The constructor wires everything through list events and MessagingCenter subscriptions.
 * These handlers share the FeedItems collection, the paging state (FeedIndex, LoadedIdxs,
 * ReachedEnd) and the static IxrirexConstants fields NOW_PLAYING and PLAY_LIST. Appearing loads
 * the first page and points PLAY_LIST at FeedItems, ItemAppearing appends pages once scrolling has
 * begun, and player messages advance, step back or pause through play, which toggles pause or
 * streams the track and records the play.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Services;
using TwinTechs.Example;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using FFImageLoading.Forms;
using Plugin.DownloadManager.Abstractions;
using XFShapeView;
namespace IXRIREX
{
    public class HomePage : BaseView, IAnimationPage
    {
        /// <summary>
        /// Offset passed to GetFeedItems. It grows by FeedLimit for each page requested and goes
        /// back to 0 when a top refresh finds newer items.
        /// </summary>
        private int FeedIndex;
        /// <summary>
        /// Set when a page request returns no items, which stops further page loads until a top
        /// refresh clears it.
        /// </summary>
        private bool ReachedEnd;
        /// <summary>
        /// Stops ItemAppearing from starting a second page request while one is still being
        /// awaited.
        /// </summary>
        private bool LoadingPage;
        /// <summary>
        /// Cleared on every Appearing and set by the first OnTopSwipe. Until then ItemAppearing
        /// loads no pages, so rows appearing while the list first fills don't trigger paging.
        /// </summary>
        private bool StartedScrolling;
        /// <summary>
        /// Latest scroll Y from OnTopSwipe, copied into StartPosition whenever an item appears
        /// after scrolling has started.
        /// </summary>
        private double GlobalY;

        Plugin.MediaManager.Abstractions.IMediaManager MediaPlayer;
        Plugin.MediaManager.Abstractions.IPlaybackController PlaybackController;

        private FeedItem PlayItem { get; set; }
        /// <summary>
        /// Y of the previous scroll event, compared with the next Y to tell the scroll direction.
        /// </summary>
        private double StartPosition { get; set; }
        /// <summary>
        /// Static, so every HomePage instance shares it. The constructor sets it to false and
        /// Appearing sets it to true once the first load begins.
        /// </summary>
        public static bool Loaded { get; set; }
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>(DependencyFetchTarget.GlobalInstance);
        private CancellationTokenSource CTS { get; set; }
        private RelativeLayout HomeLayout { get; set; }
        private StackLayout HomeLayoutInner { get; set; }
        /// <summary>
        /// Page size for every paged request and the step by which FeedIndex advances.
        /// </summary>
        private int FeedLimit = 10;
        /// <summary>
        /// Offsets whose pages are already loaded, checked before a page request so the same offset
        /// is not requested twice.
        /// </summary>
        private List<int> LoadedIdxs = new List<int>();
        /// <summary>
        /// Bound as the list's ItemsSource, so adds and clears show at once. Appearing also assigns
        /// this same collection to PLAY_LIST.
        /// </summary>
        private ObservableCollection<FeedItem> FeedItems { get; set; }
        private ActivityIndicator Indicator { get; set; }
        public bool ShowingStations { get; set; }
        private RelativeLayout MainLayout { get; set; }
        public static BottomBar HomeBottomBar { get; set; }
        /// <summary>
        /// Shared view model instance; its MediaPlayer and playback controller are the player this
        /// page drives.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        public HomePage(TopToolbar topToolbar, BottomBar bottomBar)
        {
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;
            HomeBottomBar = bottomBar;
            FeedItems = new ObservableCollection<FeedItem>();
            Indicator = new ActivityIndicator { Scale = 1, Color = IxrirexConstants.IXRIREX_GREEN };
        
            base.Padding = new Thickness(0, 0, 0, 0);
            Loaded = false;
            BindingContext = new HomeViewModel();
            var listView = new IxrirexListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                ItemsSource = FeedItems,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(typeof(FeedViewCell)),
                HandleScroll = true,
                AllowsSelection = true
            };            
            // Index of the row that most recently appeared after scrolling started, used to
            // reposition the list after a page is appended.
            var previousIndex = 0;
            listView.ItemAppearing += async (sender, e) =>
            {
                    // Every appearing row becomes PlayItem, even before scrolling starts; paging
                    // below waits for StartedScrolling.
                    PlayItem = (FeedItem) e.Item;
                    var index = FeedItems.IndexOf(PlayItem);

                    if (StartedScrolling)
                    {
                        previousIndex = index;
                        StartPosition = GlobalY;
                        // Fires only for the last row: with 10 items Count - 2 is 8, so only index
                        // 9 passes.
                        if (index > FeedItems.Count - 2 && !ReachedEnd && !LoadingPage)
                        {
                            LoadingPage = true;
                            // The offset advances before the request, so pages are asked for at
                            // 10, 20, 30 and so on.
                            FeedIndex = FeedIndex + FeedLimit;
                            // FirstOrDefault gives 0 when the offset is missing from LoadedIdxs.
                            // Here FeedIndex is at least FeedLimit, so 0 can only mean "not loaded
                            // yet".
                            if (LoadedIdxs.Where(x => x == FeedIndex).FirstOrDefault() == 0)
                            {
                                var items = await RestClient.GetFeedItems(FeedLimit, FeedIndex);
                                // An empty page is taken as the end of the feed.
                                if (items.Count > 0)
                                {
                                    foreach (var item in items)
                                    {
                                        FeedItems.Add(item);
                                    }
                                    // Hands the custom list view the index of the row that
                                    // triggered the load.
                                    listView.ScrollToPosition = previousIndex;
                                    LoadedIdxs.Add(FeedIndex);
                                }
                                else
                                {
                                    ReachedEnd = true;
                                }
                            }
                            // Cleared after the request finishes or is skipped, which lets the
                            // next last-row appearance load again.
                            LoadingPage = false;
                        }
                    }
            };
            StartPosition = 0;
            // Shown when the feed comes back empty. While visible it also makes Appearing reload
            // the feed.
            var FollowProducersLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Follow Some Producers",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontAttributes = FontAttributes.Bold
            };
            this.HomeLayout = new RelativeLayout();
            HomeLayoutInner = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    Indicator,FollowProducersLabel,
                    new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                            {
                                listView
                            }
                    }
                }
            };
            // The inner stack fills the screen width and the screen height minus the bottom bar.
            HomeLayout.Children.Add(HomeLayoutInner,
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(AppHelper.ScreenSize.Width),
                                Constraint.Constant(AppHelper.ScreenSize.Height - IxrirexConstants.BOTTOM_BAR_HEIGHT)
                                );
            // One popup instance is reused; each liked item replaces its binding context before it
            // is added.
            var InnerPopUp = new AddToPlaylistInnerPopUp();
            // When a feed item is liked and the home tab is current, the add-to-playlist popup is
            // laid over the full screen.
            MessagingCenter.Subscribe<MessagingPage, FeedItem>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_LIKED, (sender, arg) =>
            {
                if (bottomBar.CurrentPageIndex == Pages.HOME)
                {
                    InnerPopUp.BindingContext = arg;
                    HomeLayout.Children.Add(InnerPopUp,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.Constant(AppHelper.ScreenSize.Width),
                                    Constraint.Constant(AppHelper.ScreenSize.Height)
                                    );
                }
            });

            this.Content = HomeLayout;
            var SearchButton = new IxrirexIconButton
            {
                FontSize = 16,
                IconFontName = IxrirexConstants.FONT_IONICONS,
                Icon = IxrirexConstants.FA_ISEARCH,
                IconColor = Color.White,
                IconSize = 30,
                TextAlignement = TextAlignment.Start,
                BackgroundColor = Color.Transparent
            };
            SearchButton.Clicked += (object sender, EventArgs e) =>
            {
                // Asks for the search page through the page-change message, which this page
                // handles further down by popping navigation and switching tabs.
                MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "page-change", new PageChangeEventArgs(Pages.SEARCH, Pages.HOME, null, null, null, null, null));                
            };
            // The message name is "player-event" joined with PlayerState.Finished, and the payload
            // is the streaming URL of the track that ended.
            MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Finished, (sender, id) =>
            {
                // Runs on the main thread because it scrolls the list view.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (bottomBar.CurrentPageIndex == Pages.HOME && IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
                    {
                        // Finds the finished track in PLAY_LIST by streaming URL; if it is absent,
                        // nothing happens.
                        var currentPlayingItem = IxrirexConstants.PLAY_LIST.Where(F => F.TrackStreamingUrl.Equals(id)).FirstOrDefault();
                        if (currentPlayingItem != null)
                        {
                            var index = IxrirexConstants.PLAY_LIST.IndexOf(currentPlayingItem);
                            // The last item has no successor, so playback stops there. With 5
                            // items, finishing index 4 does nothing.
                            if (index < IxrirexConstants.PLAY_LIST.Count - 1)
                            {
                                FeedItem nextItem = IxrirexConstants.PLAY_LIST.ElementAt(index + 1);
                                // In repeat mode the same item is chosen again and the player is
                                // first sought back to its start.
                                if (IxrirexConstants.IsRepeating)
                                {
                                    nextItem = IxrirexConstants.PLAY_LIST.ElementAt(index);
                                    await PlaybackController.SeekToStart();
                                }
                                listView.ScrollTo(nextItem, ScrollToPosition.Center, true);
                                IxrirexConstants.NOW_PLAYING = nextItem;
                                await play(nextItem.TrackStreamingUrl, false);
                            }
                        }
                    }
                });
             
            });
            // Player events arrive as plain strings. They act on the item in FeedItems whose URL
            // matches NOW_PLAYING and only while the home tab is current.
            MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", async (sender, evt) =>
            {
           
                if (bottomBar.CurrentPageIndex == Pages.HOME)
                {
                    // Null-conditional access lets a null NOW_PLAYING match nothing, which leaves
                    // index at -1.
                    var item = FeedItems.Where(F => F.TrackStreamingUrl.Equals(IxrirexConstants.NOW_PLAYING?.TrackStreamingUrl)).FirstOrDefault();
                    var index = FeedItems.IndexOf(item);
                    switch (evt)
                    {
                        case "play":
                            if (index > -1)
                            {
                                IxrirexConstants.NOW_PLAYING = FeedItems.ElementAt(index);
                                await play(FeedItems.ElementAt(index).TrackStreamingUrl, true);
                            }
                            break;
                        case "previous":
                            // At the first item (index 0) "previous" stays on that item instead of
                            // going below it.
                            if (index > 0)
                                --index;
                            if (index > -1)
                            {
                                IxrirexConstants.NOW_PLAYING = FeedItems.ElementAt(index);
                                // Only NOW_PLAYING moves when the player is not playing; playback
                                // restarts only if it was already playing.
                                if (_vm.IsPlaying)
                                    await play(FeedItems.ElementAt(index).TrackStreamingUrl, true);
                            }
                            break;
                        // "playpause" makes no playback call here but still scrolls to NOW_PLAYING
                        // below.
                        case "playpause":
                            break;
                        case "pause":
                            await PlaybackController.Pause();
                            break;
                    }
                    // Every handled event ends with the list centred on the now-playing item.
                    listView.ScrollTo(IxrirexConstants.NOW_PLAYING, ScrollToPosition.Center, true);
                }
               
            });
            var StationsButton = new IxrirexIconButton
            {
                Icon = "\uF46C",
                IconColor = Color.White,
                IconFontName = IxrirexConstants.FONT_IONICONS,
                IconSize = 35,
                BackgroundColor = Color.Transparent
            };
            // Marks quick launch as open before calling ShowStations; Appearing and the tab-change
            // handler read that flag again later.
            StationsButton.Clicked += async (object sender, EventArgs e) =>
            {
                IxrirexConstants.IsQuickLaunchOpen = true;
                await ShowStations(true);
            };
            // Holds the direction of the latest scroll, written on each swipe event.
            var OldDirection = false;

            // Gets the scroll Y. At Y = 0, the top of the list, it fetches the first 10 items to
            // check for new content.
            listView.OnTopSwipe += async (sender, swipe, Y) =>
            {
                if (Y.Equals(0))
                {
                    var NewFeedItems = await RestClient.GetFeedItems(10, 0);
                    // The feed is replaced only when the newest item's id differs from the current
                    // first item. If the ids are the same, the list is kept.
                    if (NewFeedItems.Count > 0 && FeedItems.Count > 0 && !NewFeedItems[0].FeedItemId.Equals(FeedItems[0].FeedItemId))
                    {
                        FeedItems.Clear();
                        FeedIndex = 0;
                        LoadedIdxs.Clear();
                        ReachedEnd = false;
                        // Adds the new items one every 250 ms. The timer repeats while the
                        // callback returns true and stops once the fetched list is empty, so 10
                        // items take about 2.5 s.
                        Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                        {
                            if (NewFeedItems.Count > 0)
                            {
                                FeedItems.Add(NewFeedItems[0]);
                                NewFeedItems.RemoveAt(0);
                                return true;
                            }
                            return false;
                        });
                    }
                    // An empty response clears the list and the loaded offsets.
                    if (NewFeedItems.Count == 0)
                    {
                        FeedItems.Clear();
                        LoadedIdxs.Clear();
                    }
                }
                // The first swipe event unlocks paging in ItemAppearing.
                StartedScrolling = true;
                GlobalY = Y;
                // The direction comes from the change in Y: going from 100 to 140 gives 40, which
                // is scrolling down, so the toolbar hides.
                var scrollingDown = Y - StartPosition > 0;
                if (scrollingDown)
                {
                    topToolbar.Hide();
                }
                else
                {
                    topToolbar.Show();
                }
                StartPosition = Y;
                OldDirection = scrollingDown;
            };
            listView.ItemTapped += (sender, e) =>
            {
                // Tapping a row starts it in the "Feed" radio.
                var tappedItem = e.Item as FeedItem;
                IxrirexConstants.CURRENT_RADIO = "Feed";
                IxrirexConstants.NOW_PLAYING = tappedItem;
                // play is not awaited, so the selection is cleared right away while playback
                // starts.
                play(tappedItem.TrackStreamingUrl, true);
                ((ListView)sender).SelectedItem = null;
            };
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "goto-home",  (sender) =>
            {
                    // Switches the bottom bar to the home tab, passing HOME as both the new and
                    // the previous page.
                    bottomBar.OnPageChange(new PageChangeEventArgs(Pages.HOME, Pages.HOME, null, null, null, null, null));
            });
            // Pops the shared navigation page before switching tabs, so a pushed page does not
            // stay over the new tab.
            MessagingCenter.Subscribe<MessagingPage, PageChangeEventArgs>(IxrirexConstants.MESSAGE_PAGE, "page-change", async (sender, arg)=>{
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
                    bottomBar.OnPageChange(arg);
            });
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "now-playing",  (sender) =>
            {
            });
            // A chosen genre becomes the current radio by its name, and the picker page is popped.
            MessagingCenter.Subscribe<MessagingPage, Genre>(IxrirexConstants.MESSAGE_PAGE, "ixrirex-genre-item", async (sender, arg) =>
            {
                IxrirexConstants.CURRENT_RADIO = arg.Name;
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
            });
            MessagingCenter.Subscribe<MessagingPage, Tag>(IxrirexConstants.MESSAGE_PAGE, "ixrirex-tag-item", async (sender, arg) =>
            {
                // Tag radios are named "#" followed by the tag id. The pop happens only when the
                // navigation stack has pages.
                IxrirexConstants.CURRENT_RADIO = "#"+arg.Id;
                if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack != null && IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count > 0)
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
                }
            });
            MessagingCenter.Subscribe<MessagingPage, Channel>(IxrirexConstants.MESSAGE_PAGE, "ixrirex-channel-item", async (sender, channel) =>
            {
                // A channel's Master value becomes the current radio name.
                IxrirexConstants.CURRENT_RADIO = channel.Master;
                if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack != null && IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count > 0)
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
                }
            });

            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "play-list-play",  (sender) =>
            {
            });
            // The payload is the user id of the profile to open.
            MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", async (sender, arg) =>
            {
                IxrirexConstants.CURRENT_RADIO = null;
                IxrirexConstants.REMOTE_USER_ID = arg;

                if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack != null &&  IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count > 0)
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
                }

                // The user's own id opens the profile tab with REMOTE_USER_ID cleared. Any other
                // id pushes a remote profile page built by ViewFactory.
                if (IxrirexConstants.USER_ID.Equals(IxrirexConstants.REMOTE_USER_ID))
                {
                    IxrirexConstants.REMOTE_USER_ID = "";                  
          
                    bottomBar.OnPageChange(new PageChangeEventArgs(Pages.PROFILE, Pages.HOME, null, null, null, null, null));

                }
                else
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(
                        XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProfileRemotePageViewModel, Page>() as Page);
                }
            });
            // Removes the shared toolbar so Appearing can insert it again at index 0 without
            // adding it twice.
            this.Disappearing += (sender, e) =>
            {
                HomeLayoutInner.Children.Remove(topToolbar);
            };
            // The top toolbar is shared between pages, so each appearance resets its icons and
            // title and moves it back into this layout.
            this.Appearing += async (object sender, EventArgs e) =>
            {
                topToolbar.Show();
                topToolbar.RestoreTitleFontSize();
                topToolbar.ResetIcons();
                topToolbar.RightIcons.Children.Add(SearchButton);
                topToolbar.TitleLabel.Text = "Instrumental.ly";
                HomeLayoutInner.Children.Insert(0, topToolbar);
                StartedScrolling = false;
                // Loads the first time, and again on every appearance while the empty-feed label
                // is visible, so an empty feed is retried.
                if (!Loaded || FollowProducersLabel.IsVisible == true )
                {
                    Loaded = true;
                    this.Indicator.IsRunning = true;
                    this.Indicator.IsVisible = true;
                    // Requests the page at the current FeedIndex. If that page is empty it retries
                    // from offset 0, and if that is empty too it clears the list and shows the
                    // label.
                    var items = await RestClient.GetFeedItems(FeedLimit, FeedIndex);
                    if (items != null && items.Count == 0)
                    {
                        items = await RestClient.GetFeedItems(FeedLimit, 0);
                        if (items != null && items.Count == 0)
                        {
                            FeedItems.Clear();
                            FollowProducersLabel.IsVisible = true;
                        }
                    }
                    else
                    {
                        FollowProducersLabel.IsVisible = false;                            
                        LoadedIdxs.Add(FeedIndex);
                    }
                    this.Indicator.IsRunning = false;
                    this.Indicator.IsVisible = false;

                    // Adds the fetched items one every 250 ms, the same way as the top refresh.
                    Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                    {
                        if (items.Count > 0)
                        {
                            FeedItems.Add(items[0]);
                            items.RemoveAt(0);
                            return true;
                        }
                        return false;
                    });

                    // The timer has not fired yet, so FeedItems may still be empty here. In that
                    // case the first fetched item becomes NOW_PLAYING.
                    if (IxrirexConstants.NOW_PLAYING == null)
                    {
                        IxrirexConstants.NOW_PLAYING = FeedItems.FirstOrDefault() ?? items?.FirstOrDefault();
                    }
                    if (IxrirexConstants.IsQuickLaunchOpen)
                    {
                        await ShowStations(false);
                    }

                    // PLAY_LIST points at the same collection, so items appended later are seen by
                    // the track-finished handler.
                    IxrirexConstants.PLAY_LIST = this.FeedItems;
                }



                // Sends a screen event with page "feed" on every appearance, including ones that
                // skip the reload.
                MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent
                {
                    EventType = IxrirexMixEventType.Screen,
                    Properties = new Dictionary<string, object>
                        {
                            {"page", "feed"}
                        }
                });
            };

            // On switching to the home tab, centres the now-playing item and reopens stations if
            // quick launch is marked open.
            bottomBar.PageChange += async (sender, e) =>
            {
                if (e.CurrentPageIndex == Pages.HOME)
                {
                    listView.ScrollTo(IxrirexConstants.NOW_PLAYING, ScrollToPosition.Center, true);
                    if (IxrirexConstants.IsQuickLaunchOpen)
                    {
                        await ShowStations(true);
                    }
                }
            };
        }

        /// <summary>
        /// Acts as a toggle: if this URL is already playing it pauses and returns. Otherwise it
        /// resolves the absolute streaming URL and starts playback. A background task then sets
        /// NOW_PLAYING to the item with that URL, which is null if it is not in FeedItems, and
        /// records the play.
        /// </summary>
        async Task play(string url, bool changePage = true)
        {
            if (IxrirexConstants.IsCurrentUrlPlaying(url, MediaPlayer))
            {
                await PlaybackController.Pause();
                return;
            }
            await MediaPlayer.Play(url: await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient));
            await Task.Run(async () =>
            {
                        var item = FeedItems.Where(F => F.TrackStreamingUrl.Equals(url)).FirstOrDefault();
                        IxrirexConstants.NOW_PLAYING = item;
                        if (item != null)
                        {
                            // Fetches the server's media record, increments its play count and
                            // saves it. It also bumps the local count and posts a play event for
                            // the current user.
                            var media = await RestClient.GetMedia(new Media { Id = item.FeedItemId });
                            media.Plays++;
                            item.NumberOfPlays++;
                            await RestClient.SaveMedia(media);
                            await RestClient.Played(new PlayEvent { MediaId = item.FeedItemId, UserId = IxrirexConstants.USER_ID });
                        }
                    
            });
        }
  
        /// <summary>
        /// Sets the navigation bar text colour to black when the shared navigation page exists.
        /// </summary>
        private async Task ShowStations(bool show)
        {
            var navigationPage = IxrirexConstants.IXRIREX_NAV_PAGE;
            if (navigationPage != null)
            {
                navigationPage.BarTextColor = Color.Black;
            }
        }
        private void HideStations()
        {   
        }
        /// <summary>
        /// Calls the base handler, then forces a garbage collection each time the page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            
            base.OnDisappearing();
            GC.Collect();
        }
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Page transitions use a short flip animation coming from the left.
        /// </summary>
        public IPageAnimation PageAnimation
        {
            get;
        } = new FlipPageAnimation() { Duration = AnimationDuration.Short , Subtype = AnimationSubtype.FromLeft};
    }
}
