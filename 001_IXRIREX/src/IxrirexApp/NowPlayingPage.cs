using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Implementations;
using Xamarin.Forms;
using menum = Plugin.MediaManager.Abstractions.Enums;
using mevent = Plugin.MediaManager.Abstractions.EventArguments;
using TwinTechs.Example;
using TwinTechs;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms.Internals;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using DLToolkit.Forms.Controls;
using Plugin.Share;
using TwinTechsFormsExample;
using TwinTechs.Gestures;
using TwinTechs.Extensions;
using Microsoft.AppCenter.Crashes;
namespace IXRIREX
{
    /// <summary>
    /// Page shown while a track plays. Most state it reads and writes is static and shared with
    /// other pages, so changes to PLAY_LIST order or NOW_PLAYING here are visible app-wide.
    /// </summary>
    public class NowPlayingPage : BaseView, IAnimationPage
    {
        /// <summary>
        /// Taken from the shared view model in the constructor, so every instance of this page
        /// drives the same player object.
        /// </summary>
        private IMediaManager MediaPlayer;
        /// <summary>
        /// Cached from MediaPlayer in the constructor. It is used for pause, stop and seek, while
        /// starting a track goes through MediaPlayer.Play inside play.
        /// </summary>
        private IPlaybackController PlaybackController;
        /// <summary>
        /// Exactly three tiles, indexed 0 for the previous track, 1 for the current track and 2 for
        /// the next track. AddImageToTile chooses each tile's layout position from this index.
        /// </summary>
        private List<SlideImage> TrackPosterImageTiles
        {
            get;
            set;
        }
        /// <summary>
        /// Full-screen background showing the current poster. A BlurBox added directly after it in
        /// MainLayout covers it.
        /// </summary>
        private CachedImage TrackPosterBlurImage
        {
            get;
            set;
        }
        /// <summary>
        /// Set only in OnBindingContextChanged, as BindingContext cast to FeedItem, and null when
        /// the context is anything else. Message handlers read it when they fire, so they always
        /// act on the track currently shown.
        /// </summary>
        private FeedItem Item
        {
            get;
            set;
        }
        private IxrirexIconButton BackButton
        {
            get;
            set;
        }
        public ExtendedLabel TitleLabel {
            get;
            set;
        }
        private Button StationPlaylistButton {
            get;
            set;
        }
        private SvgCachedImageButton LikedButton
        {
            get;
            set;
        }
        private Label LikedButtonCountView

        {
            get;
            set;
        }
        private SvgCachedImageButton PrevButton
        {
            get;
            set;
        }
        private SvgCachedImageButton NextButton
        {
            get;
            set;
        }
        private SvgCachedImageButton ShuffleButton
        {
            get;
            set;
        }
        private SvgCachedImageButton RepeatButton
        {
            get;
            set;
        }
        private SvgCachedImageButton PlayPauseButton
        {
            get;
            set;
        }
        /// <summary>
        /// Backing store for IsOnPlayPauseButton. It is only written through that property, so the
        /// icon stays in step with the value.
        /// </summary>
        private bool _IsOnPlayPauseButton


        {
            get;
            set;
        }
        /// <summary>
        /// True when the play/pause button shows the playing state. The setter also swaps the icon
        /// (pause when true, play when false), so assigning this is how every code path updates the
        /// button.
        /// </summary>
        private bool IsOnPlayPauseButton
        {
            get
            {
                return _IsOnPlayPauseButton;
            }
            set
            {
                _IsOnPlayPauseButton = value;
                PlayPauseButton.Source = value ? IxrirexConstants.PAUSE_FILL_CIRCLE : IxrirexConstants.PLAY_FILL_CIRCLE;
            }
        }
        private IxrirexIconButton MoreButton
        {
            get;
            set;
        }
        private SvgCachedImageButton ShareButton
        {
            get;
            set;
        }
        private Label ShareButtonCountView
        {
            get;
            set;
        }
        private IxrirexIconButton DownloadButton
        {
            get;
            set;
        }
        private StackLayoutButton RecordButton
        {
            get;
            set;
        }
        /// <summary>
        /// Seek slider. It starts at 0..1, and the PlayingChanged handler resets Maximum to the
        /// track length in seconds, so Value, Position and SeekTo all work in seconds after the
        /// first progress event.
        /// </summary>
        private ColorSlider ProgressBar {
            get;
            set;
        }
        public Label TrackTitle {
            get;
            set;
        }
        public LabelButton TrackProducer {
            get;
            set;
        }
        private RelativeLayout NowPlayingLayout {
            get;
            set;
        }
        /// <summary>
        /// Created once in the constructor with this page as an argument, then reused on every
        /// ShowNowPlaylist push, and its MediaList.ItemsSource is replaced whenever the sections
        /// are regrouped.
        /// </summary>
        private NowPlayingPlaylistView NowPlaylist {
            get;
            set;
        }
        /// <summary>
        /// Reused instance that ShowMoreOptionView fills with the current item, poster and labels
        /// before each push.
        /// </summary>
        private NowPlayingMoreOptionView MoreOptionView {
            get;
            set;
        }
        /// <summary>
        /// Reused instance that ShowLikeOptionView refreshes with the current item before each
        /// push.
        /// </summary>
        private NowPlayingLikeOptionView LikeOptionView {
            get;
            set;
        }
        private string CurrentPlaylist {
            get;
            set;
        }
        public BottomBar Bbar
        {
            get;
            set;
        }
        /// <summary>
        /// The shuffled order of PLAY_LIST. The shuffle button fills it, and moveTrackPosterLeft
        /// appends newly loaded items to it. The Appearing handler copies it back into PLAY_LIST
        /// while shuffle is on, because OnDisappearing restores the unshuffled order.
        /// </summary>
        public ObservableCollection<FeedItem> shuffledList = new ObservableCollection<FeedItem>();
        /// <summary>
        /// Resolved from DependencyService when the page is constructed. It handles likes, plays,
        /// media saves, download links and paging more items.
        /// </summary>
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        private IClipboardService Clipboard = DependencyService.Get<IClipboardService>();
        /// <summary>
        /// Slide-in-from-top animation exposed through IAnimationPage, with a short duration.
        /// </summary>
        public IPageAnimation PageAnimation {
            get;
        } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromTop
        };
        /// <summary>
        /// Hidden at first. play shows it before streaming starts, and the PlayingChanged handler
        /// hides it on the next progress event. AddImageToTile adds it to the layout when the
        /// centre tile is placed.
        /// </summary>
        private IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50)
        {
            IsVisible = false
        };
        /// <summary>
        /// Singleton view model shared with the rest of the app. It provides the media player, the
        /// IsPlaying state, the current track and the seek fields.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        /// <summary>
        /// Set the first time tile 1 gets its Clicked handler. AddImageToTile(1, ...) runs on every
        /// binding change, and without this flag each rebinding would add another play/pause
        /// handler to the same tile.
        /// </summary>
        private bool _centerPosterClickAttached;
        SvgCachedImageButton CommentsButton
        {
            get;
            set;
        }
        private Label CommentsButtonCountView
        {
            get;
            set;
        }
        /// <summary>
        /// The same two recognizers are added to all three tiles. Left swipe advances through
        /// moveTrackPosterLeft and right swipe goes back through moveTrackPosterRight.
        /// </summary>
        private SwipeGestureRecognizer TrackPosterImageLeftSwipe
        {
            get;
            set;
        }
        private SwipeGestureRecognizer TrackPosterImageRightSwipe
        {
            get;
            set;
        }
        private RelativeLayout MainLayout
        {
            get;
            set;
        }
        /// <summary>
        /// Elapsed-time label, formatted as minutes and two-digit seconds by the PlayingChanged
        /// handler.
        /// </summary>
        private ExtendedLabel ELAPSE_TIME
        {
            get;
            set;
        }
        /// <summary>
        /// Total-duration label, set from Item.TrackDuration on binding and then from the player's
        /// reported duration during playback.
        /// </summary>
        private ExtendedLabel DURATION_TIME
        {
            get;
            set;
        }
        /// <summary>
        /// Shows up to five of the current track's tags, each prefixed with "#", built in
        /// OnBindingContextChanged.
        /// </summary>
        private IxrirexLabel TAGS
        {
            get;
            set;
        }
        /// <summary>
        /// Builds the complete view tree and wires every handler. Order matters: MediaPlayer and
        /// PlaybackController are assigned first because many handlers use them, the tile list and
        /// MainLayout are created before any binding change can call AddImageToTile, and
        /// NowPlaylist is created before any playlist regrouping writes its ItemsSource.
        /// </summary>
        public NowPlayingPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The player comes from the singleton view model, so creating another NowPlayingPage
            // attaches more handlers to the same player rather than creating a new one.
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;
            // Rebroadcasts every progress tick as a "player-event"+Progress message carrying the
            // current queue URL and the progress value. The URL goes through
            // ToOriginalStreamingUrl so that the progress subscriber in OnBindingContextChanged
            // can compare it directly with Item.TrackStreamingUrl, while play hands the player the
            // result of ToAbsoluteStreamingUrl.
            MediaPlayer.PlayingChanged += (sender, e) =>
            {
                string URL = IxrirexConstants.ToOriginalStreamingUrl(MediaPlayer.MediaQueue.Current.Url);
                MessagingCenter.Send<MessagingPage, Tuple<string, float>>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Progress, new Tuple<string, float>(URL, (float)e.Progress));
            };
            IxrirexConstants.PLAY_LIST.CollectionChanged += (sender, e) =>
            {
            };
            TAGS = new IxrirexLabel
            {
                BackgroundColor=Color.Transparent,
                TextColor= Color.White,
                HorizontalOptions= LayoutOptions.FillAndExpand,
                VerticalOptions= LayoutOptions.FillAndExpand,
                FontFamily= IxrirexConstants.HELVETICA_NEUI,
                FontSize=16
            };
            // Opening a tag from elsewhere in the app pushes a hashtag page for that tag on the
            // shared navigation page, using a teal tag colour.
            MessagingCenter.Subscribe<ApplicationMessagingPage, string>(ApplicationMessagingPage.Page, IxrirexConstants.IXRIREX_OPEN_TAG, (sender, tag) =>
            {
                IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<HashTagBeatViewModel, Page>((vm, v) => vm.Init(new Tag { Name = tag, Color = IxrirexConstants.GetHexString(Color.Teal) })) as Page);
            });
            // Video-tag variant. It first removes any HashTagBeatsPage already on the stack, then
            // awaits the push, so only one such page stays in the stack.
            MessagingCenter.Subscribe<ApplicationMessagingPage, string>(ApplicationMessagingPage.Page, IxrirexConstants.IXRIREX_VIDEO_TAG, async (sender, tag) =>
            {
                IxrirexConstants.CheckAndRemovePageIfExists(typeof(HashTagBeatsPage));
                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<HashTagBeatViewModel, Page>((vm, v) =>
                {
                    vm.Init(new Tag()
                    {
                        Name = tag,
                        Color = IxrirexConstants.GetHexString(Xamarin.Forms.Color.Teal)
                    });
                }) as Page);
            });
            TAGS.OnLinkClick += (object sender, TextChangedEventArgs args) =>
            {
            };
            // Left swipe means "show the next track", matching the next button. Right swipe, set
            // up below, shows the previous track.
            TrackPosterImageLeftSwipe = new SwipeGestureRecognizer
            {
                Direction = SwipeGestureRecognizerDirection.Left
            };
            TrackPosterImageLeftSwipe.OnAction += (arg1, arg2) =>
            {
                moveTrackPosterLeft();
            };
            TrackPosterImageRightSwipe = new SwipeGestureRecognizer
            {
                Direction = SwipeGestureRecognizerDirection.Right
            };
            TrackPosterImageRightSwipe.OnAction += (arg1, arg2) =>
            {
                moveTrackPosterRight();
            };
            // Three identically configured tiles that differ only in ImagePosition. With
            // RetryCount 0, a failed load goes straight to the Error event, where AddImageToTile
            // switches to the fallback poster URL.
            TrackPosterImageTiles = new List<SlideImage>
            {
                new SlideImage {
                    Aspect = Aspect.AspectFit,
                    ImagePosition = 1,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    LoadingPlaceholder = "loading.jpg",
                    ErrorPlaceholder = "not_found.jpg",
                },
                new SlideImage {
                    Aspect = Aspect.AspectFit,
                    ImagePosition = 2,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    LoadingPlaceholder = "loading.jpg",
                    ErrorPlaceholder = "not_found.jpg",
                },
                new SlideImage {
                    Aspect = Aspect.AspectFit,
                    ImagePosition = 3,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    LoadingPlaceholder = "loading.jpg",
                    ErrorPlaceholder = "not_found.jpg",
                },
            };
            Padding = new Thickness(0, 0, 0, 0);
            // Root canvas for everything. Children are positioned by explicit constraints, and
            // later children draw over earlier ones.
            MainLayout = new RelativeLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Sized to the full screen with AspectFill, so the poster is cropped rather than
            // letterboxed behind the blur.
            TrackPosterBlurImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = AppHelper.ScreenSize.Height,
                WidthRequest = AppHelper.ScreenSize.Width,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250,
                BitmapOptimizations =false,
                ErrorPlaceholder = "not_found.jpg",
            };
            MainLayout.Children.Add(TrackPosterBlurImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
            // Added after the poster with the same full-size constraints so it sits on top of it.
            var v = new BlurBox();
            MainLayout.Children.Add(v,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
            // The text starts as "Station". The Appearing handler replaces it with a radio title,
            // and the centre-tile click treats the unchanged "Station" text as "no radio chosen
            // yet".
            TitleLabel = new ExtendedLabel() {
                FontFamily= IxrirexConstants.IXRIREX_FONT,
                Text = "Station",
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The margin is applied only on Android (Device.OnPlatform takes iOS, Android,
            // WinPhone in that order).
            BackButton = new IxrirexIconButton
            {
                IconFontName = "Ionicons",
                Icon = "\uF3D0",
                IconColor = Color.White,
                IconSize = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = Device.OnPlatform<Thickness>(0, new Thickness(-5, 0, -5, 0), 0)
            };
            // Pops the shared navigation page, not this page's own Navigation.
            BackButton.Clicked += async (object sender, EventArgs e) =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
            };
            StationPlaylistButton = new Button
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                BorderRadius = 0,
                BorderWidth = 0,
                HeightRequest = 24,
                WidthRequest = 24,
                Image = "playlist_tab_icon.png",
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Opens the reused playlist view showing the history, now-playing and up-next
            // sections.
            StationPlaylistButton.Clicked += async (object sender, EventArgs e) =>
            {
                await ShowNowPlaylist();
            };
            // Tapping the heart opens the like option view rather than toggling the like here. The
            // icon state is set elsewhere from RestClient results and like/unlike messages.
            LikedButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.HeartOutlineIcon,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 25,
                WidthRequest = 25
            };
            LikedButtonCountView = new Label()
            {
                FontSize = 11,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily=IxrirexConstants.HELVETICA_NEUI
            };
            LikedButton.Clicked += async (object sender, EventArgs e) =>
            {
                await ShowLikeOptionView();
            };
            // Top bar holding the back button, title and playlist button. It is 38 units from the
            // top after ToPixels scaling, as wide as the page and BOTTOM_BAR_HEIGHT tall.
            MainLayout.Children.Add(
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
                    HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT_TOTAL,
                    BackgroundColor = Color.Transparent,
                    Children = {
                            BackButton,
                            TitleLabel,
                            StationPlaylistButton,
                    }
                },
                Constraint.Constant(0),
                Constraint.Constant(IxrirexConstants.ToPixels(38)),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.Constant(IxrirexConstants.BOTTOM_BAR_HEIGHT)
            );
            // Uses the same icon as the next button, rotated 180 degrees to point backwards.
            PrevButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.REWIND_FAST_FORWARD_TRACK,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 18,
                WidthRequest = 18,
                Rotation = 180
            };
            // Previous and next only publish a message. The index movement, rebinding and playback
            // happen in the "player-event" subscriber further down, which other senders share.
            PrevButton.Clicked += (sender, e) =>
            {
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", "previous");
            };
            NextButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.REWIND_FAST_FORWARD_TRACK,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 18,
                WidthRequest = 18,
            };
            NextButton.Clicked += (sender, e) =>
            {
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", "next");
            };
            ShuffleButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.SHUFFLE_THIN,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                WidthRequest = 30,
            };
            // Toggles shuffle. Turning it on saves the current order into PLAY_LIST_TEMP, shuffles
            // a copy into shuffledList and refills PLAY_LIST in place. Turning it off refills
            // PLAY_LIST from PLAY_LIST_TEMP.
            ShuffleButton.Clicked += (sender, e) =>
            {
                if (!IxrirexConstants.IsShuffle)
                {
                    // Recolours the SVG's white to the accent colour to show the toggle is active.
                    // Turning it off assigns the plain icon again.
                    ShuffleButton.Source = new SvgImageSource(IxrirexConstants.SHUFFLE_THIN, 0, 0, true, new Dictionary<string, string> { { "#FFFFFF", "#41C1B7" } });
                    IxrirexConstants.IsShuffle = true;
                    // Snapshot of the unshuffled order. Turning shuffle off and OnDisappearing
                    // both restore PLAY_LIST from it.
                    IxrirexConstants.PLAY_LIST_TEMP.Clear();
                    foreach (FeedItem _i in IxrirexConstants.PLAY_LIST)
                    {
                        IxrirexConstants.PLAY_LIST_TEMP.Add(_i);
                    }
                    shuffledList?.Clear();
                    // Ordering by a fresh Guid gives each item a random key, producing a random
                    // permutation. For example, [A, B, C] may come out as [C, A, B].
                    foreach (FeedItem f in IxrirexConstants.PLAY_LIST.OrderBy(item => Guid.NewGuid()))
                    {
                        shuffledList.Add(f);
                    }

                    // PLAY_LIST is cleared and refilled rather than replaced, so anything bound to
                    // or subscribed on this same collection instance sees the new order.
                    IxrirexConstants.PLAY_LIST?.Clear();

                    foreach (FeedItem f in shuffledList)
                    {
                        IxrirexConstants.PLAY_LIST.Add(f);
                    }
                    // Tells other "player-event" subscribers that shuffle was turned on. In this
                    // page's own subscriber the value matches no case.
                    MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", "shuffle");
                }
                else
                {
                    ShuffleButton.Source = IxrirexConstants.SHUFFLE_THIN;
                    IxrirexConstants.IsShuffle = false;
                    IxrirexConstants.PLAY_LIST.Clear();
                    foreach (FeedItem _i in IxrirexConstants.PLAY_LIST_TEMP)
                    {
                        IxrirexConstants.PLAY_LIST.Add(_i);
                    }
                }
            };
            RepeatButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.LOOP,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                WidthRequest = 30,
            };
            // Repeat only flips a shared flag (plus an icon and a message when enabling). The
            // "next" handling reads the flag and keeps the same index, so the current track is
            // rebound and replayed instead of advancing.
            RepeatButton.Clicked += (sender, e) =>
            {
                if (!IxrirexConstants.IsRepeating)
                {
                    RepeatButton.Source = new SvgImageSource(IxrirexConstants.LOOP, 0, 0, true, new Dictionary<string, string> { { "#FFFFFF", "#41C1B7" } });
                    IxrirexConstants.IsRepeating = true;
                    MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", "repeat");
                }
                else
                {
                    RepeatButton.Source = IxrirexConstants.LOOP;
                    IxrirexConstants.IsRepeating = false;
                }
            };
            PlayPauseButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.PLAY_FILL_CIRCLE,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 60,
                WidthRequest = 60,
            };
            // The flag is flipped before acting. If it becomes true, play starts NOW_PLAYING's
            // streaming URL. If it becomes false, the controller pauses.
            PlayPauseButton.Clicked += async (sender, e) =>
            {
                IsOnPlayPauseButton = !IsOnPlayPauseButton;
                if (IsOnPlayPauseButton)
                {
                    await play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
                }
                else
                {
                    await PlaybackController.Pause();
                }
            };
            MoreButton = new IxrirexIconButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IconFontName = IxrirexConstants.FONT_IONICONS,
                Icon = "\uF469",
                IconColor = Color.White,
                IconSize = 25,
                BackgroundColor = Color.Transparent,
                Margin = Device.OnPlatform<Thickness>(0, new Thickness(-10, 0, -10, 0), 0)
            };
            // Recolours the SVG's black strokes to white so the icon shows on the dark bar.
            ShareButton = new SvgCachedImageButton
            {
                Source = new SvgImageSource(IxrirexConstants.PaperPlaneWhiteOutlineIcon, 0, 0, true, new Dictionary<string, string> { { "#000000", "#ffffff" } }),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 25,
                WidthRequest = 25
            };
            // Starts at "0". Nothing in this class updates the share count afterwards.
            ShareButtonCountView = new Label()
            {
                Text = "0",
                FontSize = 11,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = IxrirexConstants.HELVETICA_NEUI
            };
            // Opens the system share sheet with a fixed message and link. Any exception from the
            // share plugin is swallowed, so a failed share produces no feedback.
            ShareButton.Clicked += (object sender, EventArgs e) =>
            {
                try
                {
                     CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage
                    {
                        Text = "Hey, come rap on this 🔥🔥🔥 beat with me! http://app-share.example/beat ",
                        Title = "Instrumental.ly Rap Maker",
                        Url = "http://app-share.example/beat"
                    });

                }
                catch (Exception)
                {
                    
                }
            };
            // Both time labels start at "0:00" until the first progress event or binding change.
            ELAPSE_TIME = new ExtendedLabel()
            {
                Text = "0:00",
                TextColor = Color.White,
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest=10,
                HorizontalTextAlignment = TextAlignment.End
            };
            DURATION_TIME = new ExtendedLabel()
            {
                Text = "0:00",
                TextColor = Color.White,
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 10,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // Range 0..1 only until the first progress event with a known duration sets Maximum in
            // seconds.
            ProgressBar = new ColorSlider()
            {
                BarBackColor=IxrirexConstants.IXRIREX_LIGHT_GREY,
                BarColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Minimum = 0,
                Maximum = 1,
            };
            MediaPlayer.StatusChanged += (object sender, mevent.StatusChangedEventArgs e) =>
            {
            };
            // Second PlayingChanged handler, which updates the progress UI. It returns early when
            // the current track's metadata is marked IsSong, leaving the slider and labels
            // unchanged for such tracks.
            MediaPlayer.PlayingChanged += (object sender, mevent.PlayingChangedEventArgs e) =>
            {
                if (_vm.CurrentTrack.Metadata.IsSong)
                    return;
                // A zero duration (not yet known) keeps the previous Maximum, but the labels below
                // are still written.
                if (e.Duration.TotalSeconds > 0)
                    ProgressBar.Maximum = e.Duration.TotalSeconds;
                ProgressBar.Value = e.Position.TotalSeconds;
                // The custom format prints the minutes component and two-digit seconds. For
                // example, 185 seconds becomes "3:05".
                DURATION_TIME.Text = e.Duration.ToString("m\\:ss");
                ELAPSE_TIME.Text = e.Position.ToString("m\\:ss");
                // The first progress event after play hides the spinner that play showed.
                LoadingIndicator.IsVisible = false;
            };

            // The touch handlers bracket a drag: IsSeeking becomes true on touch down and false on
            // release inside or outside the bar.
            ProgressBar.OnTouchDown += (object sender, EventArgs e) =>
            {
                _vm.IsSeeking = true;
            };
            ProgressBar.OnTouchUpInside += (object sender, EventArgs e) =>
            {
                _vm.IsSeeking = false;
            };
            ProgressBar.OnTouchUpOutside += (object sender, EventArgs e) =>
            {
                _vm.IsSeeking = false;
            };

            // ValueChanged fires for user drags and also for the Value assignments in the
            // PlayingChanged handler, so both paths set IsSeeking and copy the truncated seconds
            // into the view model's Position.
            ProgressBar.ValueChanged += (object sender, ValueChangedEventArgs e) =>
            {
                _vm.IsSeeking = true;
                _vm.Position = (int)ProgressBar.Value;
            };
            // The seek is issued only on release inside the bar, using the slider value in
            // seconds. Releasing outside clears IsSeeking without seeking.
            ProgressBar.OnTouchUpInside += (object sender, EventArgs e) =>
            {
                PlaybackController.SeekTo(ProgressBar.Value);
            };
            TrackTitle = new Label()
            {
                TextColor = Color.White,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
            };
            // Binds to the TrackTitle property of whatever BindingContext holds, normally the
            // FeedItem in NOW_PLAYING.
            TrackTitle.SetBinding(Label.TextProperty, "TrackTitle");
            TrackProducer = new LabelButton
            {
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
            };
            // Bound to the current item's ProfileName. Tapping it sends "goto-profile" with
            // Item.ProfileId for another subscriber to navigate.
            TrackProducer.SetBinding(Label.TextProperty, "ProfileName");
            TrackProducer.Clicked += (object sender, EventArgs e) =>
            {

                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item.ProfileId);
            };
            // Title, producer, progress row and tags, stacked at a fixed y of 235 and stretched to
            // the page width.
            MainLayout.Children.Add(
                new StackLayout
                {
                    Padding = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        new StackLayout
                        {
                            Padding=new Thickness(0, 0, 0, 20),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Children = {
                                 TrackTitle,
                                 TrackProducer,
                            }
                        },
                        new StackLayout
                        {
                            Padding=new Thickness(10, 5, 10,5),
                            Margin=new Thickness(0),
                            Orientation=StackOrientation.Horizontal,
                            Children={
                                ELAPSE_TIME,
                                ProgressBar,
                                DURATION_TIME,
                            }
                        },

                        new StackLayout
                        {
                            Padding = new Thickness(5),
                            Margin=new Thickness(0),
                            Orientation = StackOrientation.Horizontal,
                            Children={
                                TAGS,

                            }
                        },
                }
                },
                Constraint.Constant(0),
                Constraint.Constant(235),
                Constraint.RelativeToParent((parent) => { return parent.Width; })
            );
            // Transport row (shuffle, previous, play/pause, next, repeat), fixed at y 520.
            MainLayout.Children.Add(
                 new StackLayout
                {
                    IsVisible=true,
                    Orientation=StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children= {
                            ShuffleButton,
                            PrevButton,
                            PlayPauseButton,
                            NextButton,
                            RepeatButton
                     }
                },
                Constraint.Constant(0),
                Constraint.Constant(520),
                Constraint.RelativeToParent((parent) => { return parent.Width; })
            );
            // Comment icon with its black strokes recoloured to white, like the share icon.
            CommentsButton = new SvgCachedImageButton
            {
                Source = new SvgImageSource(IxrirexConstants.CommentOutlineIcon, 0, 0, true, new Dictionary<string, string> { { "#000000", "#ffffff" } }),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 25,
                WidthRequest = 25
            };
            // Filled in OnBindingContextChanged, and kept current by OnItemPropertyChanged when
            // CommentsCount changes.
            CommentsButtonCountView = new Label()
            {
                FontSize = 11,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = IxrirexConstants.HELVETICA_NEUI
            };
            // Pushes a new comment page for the currently bound item on the shared navigation
            // page.
            CommentsButton.Clicked += async (object sender, EventArgs e) =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(new CommentPage(Item));
            };
            DownloadButton = new IxrirexIconButton
            {
                Icon = "\uF41F",
                IconColor = Color.White,
                IconFontName = IxrirexConstants.FONT_IONICONS,
                IconSize = 25,
                TextColor = Color.White,
                FontSize = 11,
                TextAlignement = TextAlignment.Center,
                WidthRequest = IxrirexConstants.ToPixels(100),
                BackgroundColor = Color.Transparent,
            };
            // Emails a link for the current track. It loads the signed-in user, requires a
            // non-blank email, asks for confirmation, then reports the server call's result with a
            // toast. Cancelling the dialog does nothing.
            DownloadButton.Clicked += async (object sender, EventArgs e) =>
            {
                User ProfileUser = await this.RestClient.GetUser(IxrirexConstants.USER_ID);
                if (!String.IsNullOrWhiteSpace(ProfileUser.Email))
                {
                    if (await DisplayAlert("", String.Format("A Bookmark Link of this track will be sent to {0}", ProfileUser.Email), "OK", "CANCEL"))
                    {
                        if (await this.RestClient.SendSingleDownloadLink(Item.FeedItemId, Item.TrackTitle, ProfileUser.NickName, ProfileUser.Email))
                        {
                            IxrirexConstants.Toast(ToastType.SUCCESS, String.Format("Bookmark Link sent to {0}", ProfileUser.Email), 2);
                        }
                        else
                        {
                            IxrirexConstants.Toast(ToastType.ERROR, "Error Sending Bookmark link", 2);
                        }
                    }
                }
                else
                {
                    IxrirexConstants.Toast(ToastType.ERROR, "No Email Address", 2);
                }
            };
            // Opens the reused option view pre-filled from the current item and labels.
            MoreButton.Clicked += async (object sender, EventArgs e) =>
            {
                await ShowMoreOptionView();
            };
            // Translucent action bar with like, comments, share and more, separated by thin light
            // lines. It is pinned 10 units from the left and 50 units above the bottom, with a
            // height that depends on the platform.
            MainLayout.Children.Add(
                new Frame
                {
                    BackgroundColor = Color.FromRgba(0, 0, 0, 50),
                    Padding = new Thickness(0),
                    HeightRequest = Device.OnPlatform<int>(35, 45, 35),
                    Content = new StackLayout
                    {
                        Padding = new Thickness(5),
                        Spacing = 3,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions=LayoutOptions.CenterAndExpand,
                                VerticalOptions=LayoutOptions.CenterAndExpand,
                                Spacing=5,
                                Padding = new Thickness(5, 0, 10, 0),
                                Children={
                                    LikedButton,
                                    LikedButtonCountView
                                }
                            },
                            new BoxView{WidthRequest = IxrirexConstants.ToPixels(1), Color=Color.White.AddLuminosity(0.04), VerticalOptions=LayoutOptions.FillAndExpand},
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions=LayoutOptions.CenterAndExpand,
                                VerticalOptions=LayoutOptions.CenterAndExpand,
                                Spacing=5,
                                Padding = new Thickness(5, 0, 10, 0),
                                Children={
                                    CommentsButton,
                                    CommentsButtonCountView
                                }
                            },
                            new BoxView{WidthRequest = IxrirexConstants.ToPixels(1), Color=Color.White.AddLuminosity(0.04), VerticalOptions=LayoutOptions.FillAndExpand},
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions=LayoutOptions.CenterAndExpand,
                                VerticalOptions=LayoutOptions.CenterAndExpand,
                                Spacing=5,
                                Padding = new Thickness(5, 0, 10, 0),
                                Children={
                                    ShareButton,
                                    ShareButtonCountView
                                }
                            },
                            new BoxView{WidthRequest = IxrirexConstants.ToPixels(1), Color=Color.White.AddLuminosity(0.04), VerticalOptions=LayoutOptions.FillAndExpand},
                            MoreButton
                        }
                    }
                },
				Constraint.RelativeToParent((parent) => { return 10; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - 50; })
            );
            // Red "Rec" button made of an icon and a label. It gets its own frame in the
            // bottom-right corner.
            RecordButton = new StackLayoutButton
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5,
                Padding = 0,
                Children = {
                    new SvgCachedImage{
                            Source=IxrirexConstants.PlusRedIcon,
                            HorizontalOptions=LayoutOptions.CenterAndExpand,
                            VerticalOptions=LayoutOptions.CenterAndExpand,
                            BackgroundColor=Color.Transparent,
                            HeightRequest = 24,
                            WidthRequest = 24
                    },
                    new Label{ Text = "Rec",
                               FontSize = 11,
                               TextColor = IxrirexConstants.IXRIREX_RED,
                               FontAttributes = FontAttributes.Bold,
                               VerticalOptions = LayoutOptions.Center,
                               HorizontalOptions = LayoutOptions.Start,
                               FontFamily= IxrirexConstants.HELVETICA_NEUI
                    }
                }
            };
            // Initializes the media plugin, then pushes the record options popup, animated, with a
            // view model built from the current item.
            RecordButton.Clicked += async (object sender, EventArgs e) =>
            {
                await Plugin.Media.CrossMedia.Current.Initialize();
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new RecordOptionsPopup() { BindingContext = new RecordOptionsPopupViewModel(Item)}, true);
                        
            };
            // Placed 70 units in from the right edge, on the same row as the action bar.
            MainLayout.Children.Add(
				new Frame
				{
					BackgroundColor = Color.FromRgba(0, 0, 0, 50),
					Padding = new Thickness(0),
					HeightRequest = Device.OnPlatform<int>(35, 45, 35),
					Content = new StackLayout
					{
						Padding = new Thickness(5),
						Orientation = StackOrientation.Horizontal,
						Children = {
						    RecordButton
						}
					}
				},
				Constraint.RelativeToParent((parent) => { return parent.Width - 70; }),
				Constraint.RelativeToParent((parent) => { return parent.Height - 50; })
			);
            // Outer layout that pins MainLayout to the screen size measured at construction time.
            NowPlayingLayout = new RelativeLayout
            {
            };
            NowPlayingLayout.Children.Add(new StackLayout {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    MainLayout
                }
            },
              Constraint.Constant(0),
              Constraint.Constant(0),
              Constraint.Constant(AppHelper.ScreenSize.Width),
              Constraint.Constant(AppHelper.ScreenSize.Height));
            // The three secondary views are created once and reused. The playlist and more-option
            // views receive this page.
            NowPlaylist = new NowPlayingPlaylistView(this);
            MoreOptionView = new NowPlayingMoreOptionView(this);
            LikeOptionView = new NowPlayingLikeOptionView();
            Content = NowPlayingLayout;
            // Main "player-event" handler. It resolves the bound Item's position in PLAY_LIST by
            // streaming URL and then pauses, plays or moves to a neighbour. Nothing happens when
            // Item is null, PLAY_LIST is empty or the URL is not found.
            MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", async (MessagingPage sender, string evt) =>
            {
                // For "play", rebinding first runs OnBindingContextChanged synchronously, so Item
                // already refers to NOW_PLAYING when the index is looked up.
                if (evt == "play")
                    BindingContext = IxrirexConstants.NOW_PLAYING;
                if (Item != null && IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
                {
                    // Matching is by streaming URL, so if the same track appears twice the first
                    // occurrence wins.
                    FeedItem CurrentFeed = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(Item.TrackStreamingUrl));
                    var idx = IxrirexConstants.PLAY_LIST.IndexOf(CurrentFeed);
                    if (idx > -1)
                    {
                        switch (evt)
                        {
                            // "playpause" is accepted but does nothing in this handler.
                            case "playpause":
                                break;
                            case "pause":
                                await PlaybackController.Pause();
                                break;
                            case "play":
                                IxrirexConstants.NOW_PLAYING = IxrirexConstants.PLAY_LIST.ElementAt(idx);
                                await play(IxrirexConstants.PLAY_LIST.ElementAt(idx).TrackStreamingUrl);
                                break;
                            // Moves back one position but never below 0. At index 0 the first
                            // track is rebound, and it starts only if the player is already
                            // playing.
                            case "previous":
                                if (idx > 0)
                                    idx--;
                                else
                                    idx = 0;
                                IxrirexConstants.NOW_PLAYING = IxrirexConstants.PLAY_LIST.ElementAt(idx);
                                BindingContext = IxrirexConstants.NOW_PLAYING;
                                if (_vm.IsPlaying)
                                    await play(IxrirexConstants.PLAY_LIST.ElementAt(idx).TrackStreamingUrl);
                                break;
                            // Advance rules: with repeat on, idx is left unchanged, so the same
                            // track is rebound and replayed. With repeat off and the last track
                            // showing, control passes to moveTrackPosterLeft, which loads more
                            // items. Otherwise idx increases by one. For example, with 5 tracks,
                            // index 2 moves to 3, and index 4 triggers loading.
                            case "next":
                                if (!IxrirexConstants.IsRepeating)
                                {
                                    if (idx == IxrirexConstants.PLAY_LIST.Count - 1)
                                    {
                                        moveTrackPosterLeft();
                                        break;
                                    }

                                    if (idx < IxrirexConstants.PLAY_LIST.Count - 1)
                                        idx++;
                                }
                                IxrirexConstants.NOW_PLAYING = IxrirexConstants.PLAY_LIST.ElementAt(idx);
                                BindingContext = IxrirexConstants.NOW_PLAYING;
                                // Playback starts if the player reports playing or the button
                                // shows the playing state. Otherwise only the displayed track
                                // changes.
                                if (_vm.IsPlaying || IsOnPlayPauseButton)
                                {
                                    await play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
                                }
                                
                                break;
                            default:
                                break;
                        }
                    }
                }
            });
            // A bare "pause" message only rebinds the page to NOW_PLAYING. It does not touch the
            // player.
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause", (MessagingPage sender2) =>
            {
                BindingContext = IxrirexConstants.NOW_PLAYING;
            });

            // Runs every time the page appears. The order is: the recording redirect check,
            // rebinding to NOW_PLAYING, nav bar styling, play button state, reapplying shuffle,
            // regrouping the playlist around NOW_PLAYING, a screen analytics event, and finally
            // the title and playlist for the current radio type.
            this.Appearing += (object sender, EventArgs e) =>
            {
                try
                {
                    CheckIfSelectedForRecording();
                    BindingContext = IxrirexConstants.NOW_PLAYING;
                    var _nav = IxrirexConstants.IXRIREX_NAV_PAGE;
                    if (_nav != null)
                    {
                        _nav.BarTextColor = Color.White;
                    }
                    // The button shows playing only when the player is playing a track not marked
                    // IsSong, the same condition under which the progress UI updates.
                    if (_vm.IsPlaying && !_vm.CurrentTrack.Metadata.IsSong)
                    {
                        IsOnPlayPauseButton = true;
                    }
                    else
                    {
                        IsOnPlayPauseButton = false;
                    }
                    // OnDisappearing put the unshuffled order back into PLAY_LIST. Here that order
                    // is saved into PLAY_LIST_TEMP again and the shuffled order from shuffledList
                    // is reinstated.
                    if (IxrirexConstants.IsShuffle)
                    {
                        IxrirexConstants.PLAY_LIST_TEMP.Clear();
                        foreach (FeedItem _i in IxrirexConstants.PLAY_LIST)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(_i);
                        }

                        IxrirexConstants.PLAY_LIST.Clear();
                        foreach (FeedItem _i in shuffledList)
                        {
                            IxrirexConstants.PLAY_LIST.Add(_i);
                        }
                    }
                    if (IxrirexConstants.NOW_PLAYING != null)
                    {
                        // If NOW_PLAYING's URL is not in the list, IndexOf(null) gives -1.
                        // ArrangePlaylist then treats every item as up next, because every index
                        // is greater than -1.
                        FeedItem CurrentFeed = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl));
                        var idx = IxrirexConstants.PLAY_LIST.IndexOf(CurrentFeed);
                        ArrangePlaylist(idx);

                    }
                    // Screen-view analytics event sent through ApplicationMessagingPage with page
                    // name "nowplaying".
                    MessagingCenter.Send(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent { EventType = IxrirexMixEventType.Screen, Properties = new Dictionary<string, object> { { "page", "nowplaying" } } });
                    // Each radio type sets its title. Comparing with the current title skips
                    // rebuilding when the page reappears for the same radio. Feed regroups the
                    // existing list, Search only retitles, Playlist replaces PLAY_LIST with
                    // CURRENT_PLAYLIST's media, and Profile retitles and regroups on every
                    // appearance.
                    if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Feed))
                    {
                        var _title = "Feed Radio";
                        if (!_title.Equals(TitleLabel.Text))
                        {
                            TitleLabel.Text = _title;
                            AddFeedItemsToPlaylist();
                       }

                    }
                    else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Search))
                    {
                        var _title = "Search Radio";
                        if (!_title.Equals(TitleLabel.Text))
                        {
                            TitleLabel.Text = _title;
                        }
                    }

                    else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Playlist))
                    {
                        // Falls back to "Playlist" when no radio name is set. For example,
                        // CURRENT_RADIO "Chill" gives "Chill Radio", and null gives "Playlist
                        // Radio".
                        var _title = (IxrirexConstants.CURRENT_RADIO ?? "Playlist") + " Radio";
                        if (!_title.Equals(TitleLabel.Text))
                        {
                            TitleLabel.Text = _title;
                            // PLAY_LIST is refilled in place from the playlist's Media objects,
                            // converted to FeedItems before regrouping.
                            IxrirexConstants.PLAY_LIST.Clear();
                            foreach (var _i in IxrirexConstants.CURRENT_PLAYLIST.Medias)
                            {
                                IxrirexConstants.PLAY_LIST.Add(Converter.ToFeedItem(_i));
                            }
                            AddFeedItemsToPlaylist();
                        }
                        
                    }
                    else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Profile))
                    {
                        TitleLabel.Text = IxrirexConstants.CURRENT_RADIO + " Radio";
                        AddFeedItemsToPlaylist();
                    }
                }
                catch (System.Exception _e)
                {
                    // Errors anywhere in the appearing sequence are reported to App Center and
                    // swallowed, so later steps are skipped but the page still shows.
                    Crashes.TrackError(_e);
                }
            };
        }

        /// <summary>
        /// Refreshes the like state and like count for the bound item each time the page appears.
        /// This runs alongside the Appearing event handler set up in the constructor.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The work is queued as an async lambda. The surrounding try/catch covers only the
                // queuing, and exceptions raised inside the lambda are not caught by it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Asks the server for the user's like only when none with an Id is cached on
                    // the item. The count is fetched every time.
                    if (Item?.TrackLiked?.Id == null)
                    {
                        this.Item.TrackLiked = await this.RestClient.GetLike(new Like { MediaId = Item?.FeedItemId, UserId = IxrirexConstants.USER_ID });
                    }
                    var _count = await this.RestClient.GetLikesCountByMedia(Item?.FeedItemId);
                    LikedButtonCountView.Text = IxrirexConstants.ToSimpleK(_count.Count);
                    // A like with a non-null Id means "liked". The unliked message stores a Like
                    // without an Id, which this check reads as not liked.
                    if (Item?.TrackLiked?.Id != null)
                    {
                        LikedButton.Source = IxrirexConstants.HeartIcon;
                    }
                    else
                    {
                        LikedButton.Source = IxrirexConstants.HeartOutlineIcon;
                    }
                });
            }
            catch (System.Exception _e)
            {
                Crashes.TrackError(_e);
            }
        }

        /// <summary>
        /// Undoes what appearing changed for the rest of the app: the unshuffled order goes back
        /// into PLAY_LIST while shuffle is on, and the navigation bar text returns to black.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection each time the page is hidden.
            GC.Collect();
            if (IxrirexConstants.IsShuffle)
            {
                IxrirexConstants.PLAY_LIST.Clear();
                foreach (FeedItem _i in IxrirexConstants.PLAY_LIST_TEMP)
                {
                    IxrirexConstants.PLAY_LIST.Add(_i);
                }
            }
            

            // Unlike the Appearing handler, which uses the shared IXRIREX_NAV_PAGE, this looks up
            // the page's own navigation parent.
            var _nav = this.GetNavigationParentPage();
            if (_nav != null)
            {
                _nav.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// When the user arrives from the trim page with a track selected for recording, the page
        /// forwards straight to the edit-recording page for that selection's original feed item.
        /// The check and push run on the main thread.
        /// </summary>
        private void CheckIfSelectedForRecording()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) &&  IxrirexConstants.SELECTED_FOR_RECORDING!=null)
                {
                    XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProjectsViewModel, Page>((vm, v) =>
                    {
                    });
                    // The page is created through XLabs ViewFactory, which pairs it with an
                    // EditRecordingViewModel and initializes that view model with the selection.
                    var _page = ViewFactory.CreatePage<EditRecordingViewModel, Page>((vm, v) =>
                      {
                          vm.Init(IxrirexConstants.SELECTED_FOR_RECORDING?.OriginalFeedItem);
                      }) as Page;
                    if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(_page))
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(_page);
                    }
                }
            });
        }

        /// <summary>
        /// Replaces PLAY_LIST with a new collection built from the given Media list, skipping
        /// nulls. It groups the history, now-playing and up-next sections for the playlist view,
        /// and makes the first item NOW_PLAYING and starts it. A null input changes nothing.
        /// </summary>
        private void loadPlaylistItems(ObservableCollection<Media> playlistItems)
        {
            if (playlistItems != null)
            {
                ObservableCollection<PlaylistGroup> _medias = new ObservableCollection<PlaylistGroup>();
                IxrirexConstants.UP_NEXT_SECTION.Clear();
                // Assigns a new ObservableCollection instead of clearing the existing one, so
                // handlers attached to the old PLAY_LIST instance stop seeing changes.
                IxrirexConstants.PLAY_LIST = new ObservableCollection<FeedItem>();
                foreach (Media i in playlistItems)
                {
                    if (i == null)
                        continue;
                    IxrirexConstants.UP_NEXT_SECTION.Add(i);
                    FeedItem _feed = Converter.ToFeedItem(i);
                    IxrirexConstants.PLAY_LIST.Add(_feed);
                }
                // The three section objects are added by reference, so later edits to them show up
                // in the playlist view without reassigning ItemsSource.
                _medias.Add(IxrirexConstants.HISTORY_SECTION);
                _medias.Add(IxrirexConstants.NOW_PLAYING_SECTION);
                _medias.Add(IxrirexConstants.UP_NEXT_SECTION);
                if (IxrirexConstants.PLAY_LIST.Count > 0)
                {
                    var NOW_PLAYING = IxrirexConstants.PLAY_LIST.FirstOrDefault();
                    if (NOW_PLAYING != null)
                    {
                        IxrirexConstants.NOW_PLAYING_SECTION.Add(NOW_PLAYING.OriginalMedia);
                        IxrirexConstants.NOW_PLAYING = NOW_PLAYING;
                        BindingContext = IxrirexConstants.NOW_PLAYING;
                        // The play task is started without being awaited, so this method returns
                        // before streaming begins.
                        play(NOW_PLAYING.TrackStreamingUrl);
                    }
                    // ItemsSource is assigned only when at least one item was added. Otherwise the
                    // playlist view keeps its previous groups.
                    NowPlaylist.MediaList.ItemsSource = _medias;
                }
            }
        }

        /// <summary>
        /// Regroups the shared sections from the current PLAY_LIST: history is emptied, up next
        /// gets every item, and the item matching NOW_PLAYING's URL goes into the now-playing
        /// section. An empty or null list leaves everything unchanged.
        /// </summary>
        private void AddFeedItemsToPlaylist()
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {
                ObservableCollection<PlaylistGroup> _medias = new ObservableCollection<PlaylistGroup>();
                IxrirexConstants.HISTORY_SECTION.Clear();
                IxrirexConstants.UP_NEXT_SECTION.Clear();
                foreach (FeedItem i in IxrirexConstants.PLAY_LIST)
                {
                    if (i == null)
                        continue;
                    IxrirexConstants.UP_NEXT_SECTION.Add(i.OriginalMedia);
                }

                _medias.Add(IxrirexConstants.HISTORY_SECTION);
                _medias.Add(IxrirexConstants.NOW_PLAYING_SECTION);
                _medias.Add(IxrirexConstants.UP_NEXT_SECTION);
                // The now-playing section is cleared after being added to the group list. Because
                // the group holds a reference to it, the item added below still appears.
                IxrirexConstants.NOW_PLAYING_SECTION.Clear();
                if (IxrirexConstants.PLAY_LIST.Count > 0)
                {
                    // Matching uses NOW_PLAYING's URL. If NOW_PLAYING is null, the comparison is
                    // against null and no item matches.
                    var NOW_PLAYING = IxrirexConstants.PLAY_LIST.FirstOrDefault(F=> F.TrackStreamingUrl.Equals(IxrirexConstants.NOW_PLAYING?.TrackStreamingUrl));
                    if (NOW_PLAYING != null)
                    {
                        IxrirexConstants.NOW_PLAYING_SECTION.Add(NOW_PLAYING.OriginalMedia);
                        // The now-playing item is removed from up next only when it is that
                        // section's first entry. For example, with [A, B, C] and A playing, up
                        // next becomes [B, C], while with B playing up next stays [A, B, C].
                        if (IxrirexConstants.UP_NEXT_SECTION.Count > 0 && IxrirexConstants.NOW_PLAYING_SECTION[0].Id.Equals(IxrirexConstants.UP_NEXT_SECTION[0].Id))
                        {
                            IxrirexConstants.UP_NEXT_SECTION.RemoveAt(0);
                        }
                    }
                    NowPlaylist.MediaList.ItemsSource = _medias;
                }
            }
        }

        /// <summary>
        /// Small factory for a text button that runs the given action through a Command.
        /// </summary>
        private static Button Btn(string text, Action action)
        {
            return new Button()
            {
                Text = text,
                Command = new Command(action)
            };
        }
        /// <summary>
        /// Central refresh, run on every BindingContext change. It sets Item, tags, counts, the
        /// duration label, the three poster tiles, the background and the like state, then
        /// re-subscribes the per-track message handlers. Nothing is updated when the context is not
        /// a FeedItem.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            Item = BindingContext as FeedItem;
            if (Item != null)
            {
                // Builds "#tag " for each of the first five tags. For example, tags [drill, dark]
                // give "#drill #dark " with a trailing space. No tags give an empty label.
                string _tags = "";
                if(Item.OriginalMedia!=null && Item.OriginalMedia.Tags != null && Item.OriginalMedia.Tags.Count>0)
                {
                    foreach(var _t in  Item.OriginalMedia.Tags.Take(5))
                    {
                        _tags = _tags + "#" + _t + " ";
                    }
                }
                TAGS.Text = _tags;
                CommentsButtonCountView.Text = IxrirexConstants.ToSimpleK(Item.CommentsCount);
                // Lets comment-count changes on the item update the label through
                // OnItemPropertyChanged.
                Item.PropertyChanged += OnItemPropertyChanged;
                // TrackDuration is read as seconds. For example, 185 shows "3:05" until the player
                // reports its own duration.
                DURATION_TIME.Text = TimeSpan.FromSeconds(Item.TrackDuration).ToString("m\\:ss");
                // Uses object identity, not URL, so an item that is equal by URL but a different
                // instance gives -1.
                var idx = IxrirexConstants.PLAY_LIST.IndexOf(Item);
                
                // The centre tile always shows the bound item. The side tiles show its neighbours
                // in PLAY_LIST.
                AddImageToTile(1, Item);
                

                // ElementAtOrDefault returns null for out-of-range indexes, including -1. At index
                // 0 there is no previous item. When Item is not in the list (idx -1), the "next"
                // tile gets the list's first item. A missing neighbour leaves that side tile
                // untouched.
                var _prevItem = IxrirexConstants.PLAY_LIST.ElementAtOrDefault(idx - 1);
                var _nxtItem = IxrirexConstants.PLAY_LIST.ElementAtOrDefault(idx + 1);
                // With a single-track list, both side tiles repeat the current poster.
                if (IxrirexConstants.PLAY_LIST.Count == 1)
                {
                    AddImageToTile(0, Item);
                    AddImageToTile(2, Item);
                }
                if (_prevItem != null)
                    AddImageToTile(0, _prevItem);
                if (_nxtItem != null)
                    AddImageToTile(2, _nxtItem);
                // Background poster and like lookup are queued on the main thread. The like is
                // always re-fetched here, unlike in OnAppearing, which fetches it only when none
                // is cached.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    TrackPosterBlurImage.Source = Item.TrackPosterUrl;
                    // On a load error the background switches to the item's fallback poster URL.
                    TrackPosterBlurImage.Error += (sender, e) =>
                    {
                        ((CachedImage)sender).Source = Item.TrackPosterUrlFallback;
                    };
                    this.Item.TrackLiked = await this.RestClient.GetLike(new Like { MediaId = Item?.FeedItemId, UserId = IxrirexConstants.USER_ID });
                    if (Item?.TrackLiked?.Id != null)
                    {
                        LikedButton.Source = IxrirexConstants.HeartIcon;
                    }
                    else
                    {
                        LikedButton.Source = IxrirexConstants.HeartOutlineIcon;
                    }
                    LikedButtonCountView.Text = IxrirexConstants.ToSimpleK(Item.LikesCount);
                });
                // Each subscription below is preceded by an Unsubscribe for the same message, so
                // rebinding replaces the page's handler instead of stacking another one. The
                // handlers read Item when they fire, so they follow the currently bound track.
                MessagingCenter.Unsubscribe<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_LIKED);
                // A like for the bound item, announced elsewhere, fills the heart and stores the
                // Like object. Likes for other media are ignored.
                MessagingCenter.Subscribe<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_LIKED, (sender, arg) =>
                {
                    if (arg.MediaId == Item.FeedItemId)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            LikedButton.Source = IxrirexConstants.HeartIcon;
                            Item.TrackLiked = arg;
                        });
                    }
                });
                // An unlike for the bound item empties the heart and stores a Like with no Id,
                // which every Id check in this class treats as not liked.
                MessagingCenter.Subscribe<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_UNLIKED, (sender, arg) =>
                {
                    if (arg.MediaId == Item.FeedItemId)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            LikedButton.Source = IxrirexConstants.HeartOutlineIcon;
                            Item.TrackLiked = new Like { MediaId = Item.FeedItemId, UserId = IxrirexConstants.USER_ID };
                        });
                    }
                });
                MessagingCenter.Unsubscribe<MessagingPage, Tuple<string, float>>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Progress);
                // Progress for the bound track keeps the now-playing section pointing at this
                // item, replacing it when a different id is there. It also switches the button to
                // playing if the player plays while the button shows paused.
                MessagingCenter.Subscribe<MessagingPage, Tuple<string, float>>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Progress, (sender, p) =>
                {
                    if (p != null)
                    {
                        if (p.Item1.Equals(Item?.TrackStreamingUrl))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                if (IxrirexConstants.NOW_PLAYING_SECTION.Count == 0)
                                {
                                    IxrirexConstants.NOW_PLAYING_SECTION.Add(Item.OriginalMedia);
                                }
                                else if (!IxrirexConstants.NOW_PLAYING_SECTION[0].Id.Equals(Item.FeedItemId))
                                {
                                    IxrirexConstants.NOW_PLAYING_SECTION.Clear();
                                    IxrirexConstants.NOW_PLAYING_SECTION.Add(Item.OriginalMedia);
                                }
                                if (_vm.IsPlaying && !IsOnPlayPauseButton)
                                {
                                    IsOnPlayPauseButton = true;
                                }
                            });
                        }
                    }
                });
                // When the player starts the bound track's URL, the page rebinds to NOW_PLAYING,
                // but only if this page is on top of the navigation stack.
                MessagingCenter.Unsubscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Play);
                MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Play, (sender, url) =>
                {
                    if (url.Equals(Item.TrackStreamingUrl))
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            if (IxrirexConstants.IXRIREX_NAV_PAGE.CurrentPage.GetType() == typeof(NowPlayingPage))
                            {
                                BindingContext = IxrirexConstants.NOW_PLAYING;
                            }
                        });
                    }
                });
                // When the bound track finishes and this page is on top, it sends "next", so
                // auto-advance follows the same repeat and paging rules as the next button.
                MessagingCenter.Unsubscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Finished);
                MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event" + PlayerState.Finished, (sender, url) =>
                {
                    if (url.Equals(Item?.TrackStreamingUrl))
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {

                            if (IxrirexConstants.IXRIREX_NAV_PAGE.CurrentPage.GetType() == typeof(NowPlayingPage))
                            {
                                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event", "next");
                            }
                        });
                    }
                });
            }
        }
        /// <summary>
        /// Sets the playlist view's background to the current poster, then pushes the reused
        /// instance. NOW_PLAYING must be set before calling.
        /// </summary>
        public async Task ShowNowPlaylist()
        {
            NowPlaylist.TrackPosterBlurImage.ImageUrl = IxrirexConstants.NOW_PLAYING.TrackPosterUrl;
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(NowPlaylist);
        }
        /// <summary>
        /// Copies the current item, poster, title and producer text into the reused option view
        /// before pushing it, so it always reflects the track shown here.
        /// </summary>
        public async Task ShowMoreOptionView()
        {
            MoreOptionView.Item = Item;
            MoreOptionView.TrackPosterBlurImage.ImageUrl = IxrirexConstants.NOW_PLAYING.TrackPosterUrl;
            MoreOptionView.TrackPosterImageTiles.Source = IxrirexConstants.NOW_PLAYING.TrackPosterUrl;
            MoreOptionView.TrackTitle.Text = TrackTitle.Text;
            MoreOptionView.TrackProducer.Text = TrackProducer.Text;
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(MoreOptionView);
        }
        /// <summary>
        /// Hands the reused like view the current item and poster, then pushes it.
        /// </summary>
        public async Task ShowLikeOptionView()
        {
            LikeOptionView.Item = Item;
            LikeOptionView.TrackPosterBlurImage.ImageUrl = IxrirexConstants.NOW_PLAYING.TrackPosterUrl;
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(LikeOptionView);
        }
        /// <summary>
        /// Starts streaming a track, given its stored streaming URL. It waits for connectivity,
        /// resolves the playable URL, attaches NOW_PLAYING's metadata and plays. It then regroups
        /// the playlist and records the play on the server. Nothing plays while PLAY_LIST is empty.
        /// </summary>
        async Task play(string url)
        {
            // Loops until the device reports a connection. Each "Retry" tap closes the alert and
            // checks again, so the method can wait indefinitely offline.
            while(!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                await DisplayAlert("No Internet Connection!", "", "Retry");
            }

            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {
                // The spinner is shown on the main thread. The PlayingChanged handler hides it on
                // the next progress event.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    LoadingIndicator.IsVisible = true;
                });
                // The stored URL is converted through ToAbsoluteStreamingUrl, which uses the REST
                // client, before it is given to the player as an audio file.
                var url_ = new MediaFile(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), menum.MediaFileType.Audio);
                // Metadata comes from NOW_PLAYING, not from the url argument, so callers set
                // NOW_PLAYING to the track they pass in.
                url_.Metadata = new MediaFileMetadata
                {
                    Artist = IxrirexConstants.NOW_PLAYING?.ProfileName,
                    Title = IxrirexConstants.NOW_PLAYING?.TrackTitle,
                    AlbumArtUri = IxrirexConstants.NOW_PLAYING?.TrackPosterUrl,
                };
                // Marks the metadata above as already supplied for the media file.
                url_.MetadataExtracted = true;
                await MediaPlayer.Play(url_);
                IsOnPlayPauseButton = true;

                // The lookup uses the unconverted url, which is the form stored in PLAY_LIST. A
                // URL not in the list skips the regrouping and play counting.
                var oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));
                if (oldItem != null)
                {
                    var idx = IxrirexConstants.PLAY_LIST.IndexOf(oldItem);

                    ArrangePlaylist(idx);
                    // Play counting: the server copy's Plays is fetched, incremented and saved,
                    // the local NumberOfPlays is incremented, and a separate Played event is
                    // posted for the user.
                    Media _m = await RestClient.GetMedia(new Media { Id = oldItem.FeedItemId });
                    _m.Plays = _m.Plays + 1;
                    oldItem.NumberOfPlays = oldItem.NumberOfPlays + 1;
                    await RestClient.SaveMedia(_m);
                    await RestClient.Played(new PlayEvent { MediaId = oldItem.FeedItemId, UserId = IxrirexConstants.USER_ID });
                }
            }
        }

        /// <summary>
        /// Rebuilds the three shared sections around position idx. Earlier items go to history and
        /// later ones to up next, while the now-playing section holds whichever list item matches
        /// the player's current track URL, which may differ from the item at idx.
        /// </summary>
        private void ArrangePlaylist(int idx)
        {
            IxrirexConstants.HISTORY_SECTION.Clear();
            IxrirexConstants.NOW_PLAYING_SECTION.Clear();
            IxrirexConstants.UP_NEXT_SECTION.Clear();
            if (IxrirexConstants.PLAY_LIST.Count > 0)
            {
                var NOW_PLAYING = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(NowPlayingViewModel.GetInstance().CurrentTrack?.Url));
                if (NOW_PLAYING != null)
                {
                    IxrirexConstants.NOW_PLAYING_SECTION.Add(NOW_PLAYING.OriginalMedia);
                }
            }
            else
            {
                // An empty PLAY_LIST stops playback and leaves all three sections empty.
                PlaybackController.Stop();
                IxrirexConstants.NOW_PLAYING_SECTION.Clear();
            }
            // Ids already placed are remembered so that a repeated FeedItemId appears only once,
            // at its first position. For example, [A, B, A, C] with idx 1 gives history [A] and up
            // next [C].
            List<string> _mediasAlreadyIncludedId = new List<string>() { };
            for (int i = 0; i < IxrirexConstants.PLAY_LIST.Count; i++)
            {
                if (!_mediasAlreadyIncludedId.Contains(IxrirexConstants.PLAY_LIST[i].FeedItemId))
                {
                    // The item at idx itself goes into neither section, but its id is still
                    // recorded, so later copies of it are skipped as well.
                    if (i < idx)
                        IxrirexConstants.HISTORY_SECTION.Add(IxrirexConstants.PLAY_LIST[i].OriginalMedia);
                    else if (i > idx)
                        IxrirexConstants.UP_NEXT_SECTION.Add(IxrirexConstants.PLAY_LIST[i].OriginalMedia);

					_mediasAlreadyIncludedId.Add(IxrirexConstants.PLAY_LIST[i].FeedItemId);
				}
            }
        }
        /// <summary>
        /// Points one poster tile at an item and places it in MainLayout. Tile 0 peeks in from the
        /// left edge, tile 1 sits centred and also carries the spinner and play/pause tap, and tile
        /// 2 peeks in from the right.
        /// </summary>
        private void AddImageToTile(int pos, FeedItem item)
        {
            // The height request is the original image height multiplied by (screen width minus
            // 100 divided by the original width). The width request is the screen width minus 100.
            var scale = 100 / item?.TrackPosterOriginalImageWidth;
            var margin = AppHelper.ScreenSize.Width - scale;
            var h_ = item?.TrackPosterOriginalImageHeight * margin;
            var w_ = AppHelper.ScreenSize.Width - 100;
            // The source is set before the Error handler is attached. The handler swaps in the
            // fallback poster URL when loading fails.
            TrackPosterImageTiles[pos].Source = item?.TrackPosterUrl;
            TrackPosterImageTiles[pos].Error += (sender, e) =>
            {
                ((SlideImage)sender).Source = item?.TrackPosterUrlFallback;
            };
            TrackPosterImageTiles[pos].HeightRequest = (double)h_;
            TrackPosterImageTiles[pos].WidthRequest = w_;
            // Both shared swipe recognizers are added on every call for this tile.
            TrackPosterImageTiles[pos].AddGestureRecognizer(TrackPosterImageLeftSwipe);
            TrackPosterImageTiles[pos].AddGestureRecognizer(TrackPosterImageRightSwipe);
            if (pos == 0)
            {
                // The x of -(screen width - 100) + 20 leaves only the tile's right 20 units on
                // screen. On a 400-wide screen the tile spans -280 to 20, tile 1 spans 50 to 350,
                // and tile 2 starts at 380.
                MainLayout.Children.Add(TrackPosterImageTiles[pos],
                Constraint.Constant(w_ * -1 + 20),
                Constraint.Constant(70),
                Constraint.RelativeToParent((parent) => { return parent.Width - 100; }),
                Constraint.Constant(IxrirexConstants.ToPixels(500))
            );
            }
            else if (pos == 1)
            {
                var _t = TrackPosterImageTiles[pos];
                MainLayout.Children.Add(_t,
                Constraint.Constant(50),
                Constraint.Constant(70),
                Constraint.RelativeToParent((parent) => { return parent.Width - 100; }),
                Constraint.Constant(IxrirexConstants.ToPixels(500))
            );
                // The 50-unit spinner is centred horizontally (half width minus 25) and placed
                // partway down the poster area.
                MainLayout.Children.Add(LoadingIndicator,
                    Constraint.RelativeToParent((parent) => { return parent.Width / 2 - 25; }),
                    Constraint.Constant(IxrirexConstants.ToPixels(500) / 2 + 25),
                    Constraint.RelativeToParent((parent) => { return 50d; }),
                    Constraint.Constant(50)
                );

                if (!_centerPosterClickAttached)
                {
                _centerPosterClickAttached = true;
                _t.Clicked += async (object sender, EventArgs e) =>
                {
                    // Tapping the centre poster pauses when playing. Otherwise it plays the bound
                    // item, first switching the radio type to Feed if the title still shows the
                    // initial "Station".
                    if (_vm.IsPlaying)
                    {
                        await PlaybackController.Pause();
                    }
                    else
                    {
                        if (TitleLabel.Text.Equals("Station"))
                        {
                            TitleLabel.Text = "Feed Radion";
                            IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Feed;
                        }
                        await play(this.Item.TrackStreamingUrl);
                    }
                };
                }
            }
            else if (pos == 2)
            {
                // Starts 20 units before the right edge of the screen, so only a sliver of the
                // next poster shows.
                MainLayout.Children.Add(TrackPosterImageTiles[pos],
                Constraint.Constant(AppHelper.ScreenSize.Width - 20),
                Constraint.Constant(70),
                Constraint.RelativeToParent((parent) => { return parent.Width - 100; }),
                Constraint.Constant(IxrirexConstants.ToPixels(500))
            );
            }
            
        }

        /// <summary>
        /// Makes the item after idx the current one and rebinds, starting it only if the player is
        /// already playing. At or past the last index nothing happens. The play call is not
        /// awaited.
        /// </summary>
        private async Task PlayNextTrack(int idx)
        {
            if (idx < IxrirexConstants.PLAY_LIST.Count - 1)
            {
                IxrirexConstants.NOW_PLAYING = IxrirexConstants.PLAY_LIST[idx + 1];
                BindingContext = IxrirexConstants.NOW_PLAYING;
                if (_vm.IsPlaying)
                    play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
            }
        }
        /// <summary>
        /// Advances to the next track, or at the end of the list pages ten more items for the
        /// current radio type and then advances. It is async void, so swipe and "next" callers
        /// continue immediately.
        /// </summary>
        private async void moveTrackPosterLeft()
        {
            // Looked up by instance. If Item is not in a non-empty list, idx is -1, which is below
            // Count - 1, so PlayNextTrack moves to the first item.
            var idx = IxrirexConstants.PLAY_LIST.IndexOf(Item);

            if (idx < IxrirexConstants.PLAY_LIST.Count - 1)
            {
                await PlayNextTrack(idx);
            }
            else if (idx == IxrirexConstants.PLAY_LIST.Count - 1)
            {
                // Each radio type uses the same paging pattern. The offset is the number of items
                // already grouped (history + now playing + up next). For example, 3 + 1 + 6
                // requests 10 items starting at 10. Radio types without a branch here load nothing
                // at the end.
                if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Profile))
                {
                    // Profile radio pages the remote user's media when REMOTE_USER_ID is set,
                    // otherwise the signed-in user's.
                    ObservableCollection<FeedItem> _list = await RestClient.GetMediaByUser(!string.IsNullOrEmpty(IxrirexConstants.REMOTE_USER_ID) ? IxrirexConstants.REMOTE_USER_ID : IxrirexConstants.USER_ID, 10, IxrirexConstants.HISTORY_SECTION.Count + IxrirexConstants.NOW_PLAYING_SECTION.Count + IxrirexConstants.UP_NEXT_SECTION.Count);
                    // While shuffled, the new batch is appended to PLAY_LIST_TEMP in server order
                    // so that turning shuffle off keeps it. Only the new batch is shuffled, among
                    // itself.
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (FeedItem _i in _list)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(_i);
                        }
                        _list = new ObservableCollection<FeedItem>(_list.OrderBy(item => Guid.NewGuid()));
                    }
                    // New items are appended to PLAY_LIST, up next and, when shuffled,
                    // shuffledList. After that the old last index is no longer last, so
                    // PlayNextTrack can advance. An empty batch leaves the current track in place.
                    if (_list != null && _list.Count > 0)
                    {
                        foreach (FeedItem m in _list)
                        {
                            if (IxrirexConstants.IsShuffle)
                            {
                                this.shuffledList.Add(m);
                            }
                            IxrirexConstants.PLAY_LIST.Add(m);
                            IxrirexConstants.UP_NEXT_SECTION.Add(m.OriginalMedia);
                        }
                        await PlayNextTrack(idx);
                    }
                }
                else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Feed))
                {
                    // Feed radio pages the general feed with the same size and offset rule.
                    ObservableCollection<FeedItem> _list = await RestClient.GetFeedItems(10, IxrirexConstants.HISTORY_SECTION.Count + IxrirexConstants.NOW_PLAYING_SECTION.Count + IxrirexConstants.UP_NEXT_SECTION.Count);
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (FeedItem _i in _list)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(_i);
                        }
                        _list = new ObservableCollection<FeedItem>(_list.OrderBy(item => Guid.NewGuid()));
                    }
                    if (_list != null && _list.Count > 0)
                    {
                        foreach (FeedItem m in _list)
                        {
                            if (IxrirexConstants.IsShuffle)
                            {
                                this.shuffledList.Add(m);
                            }
                            IxrirexConstants.PLAY_LIST.Add(m);
                            IxrirexConstants.UP_NEXT_SECTION.Add(m.OriginalMedia);
                        }
                        await PlayNextTrack(idx);
                    }
                }
                else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Channel))
                {
                    // Channel radio pages by the channel named in CURRENT_RADIO.
                    ObservableCollection<FeedItem> _list = await RestClient.GetMediaByChannel(IxrirexConstants.CURRENT_RADIO, 10, IxrirexConstants.HISTORY_SECTION.Count + IxrirexConstants.NOW_PLAYING_SECTION.Count + IxrirexConstants.UP_NEXT_SECTION.Count);
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (FeedItem _i in _list)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(_i);
                        }
                        _list = new ObservableCollection<FeedItem>(_list.OrderBy(item => Guid.NewGuid()));
                    }
                    if (_list != null && _list.Count > 0)
                    {
                        foreach (FeedItem m in _list)
                        {
                            if (IxrirexConstants.IsShuffle)
                            {
                                this.shuffledList.Add(m);
                            }
                            IxrirexConstants.PLAY_LIST.Add(m);
                            IxrirexConstants.UP_NEXT_SECTION.Add(m.OriginalMedia);
                        }
                        await PlayNextTrack(idx);
                    }
                }
                else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Tag))
                {
                    // Tag radio drops CURRENT_RADIO's first character before querying. For
                    // example, "#drill" becomes "drill".
                    ObservableCollection<FeedItem> _list = await RestClient.GetMediaByTag(IxrirexConstants.CURRENT_RADIO.Substring(1), 10, IxrirexConstants.HISTORY_SECTION.Count + IxrirexConstants.NOW_PLAYING_SECTION.Count + IxrirexConstants.UP_NEXT_SECTION.Count);
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (FeedItem _i in _list)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(_i);
                        }
                        _list = new ObservableCollection<FeedItem>(_list.OrderBy(item => Guid.NewGuid()));
                    }
                    if (_list != null && _list.Count > 0)
                    {
                        foreach (FeedItem m in _list)
                        {
                            if (IxrirexConstants.IsShuffle)
                            {
                                this.shuffledList.Add(m);
                            }
                            IxrirexConstants.PLAY_LIST.Add(m);
                            IxrirexConstants.UP_NEXT_SECTION.Add(m.OriginalMedia);
                        }
                        await PlayNextTrack(idx);
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the previous track and rebinds, starting it only if the player is playing. At
        /// index 0, or when Item is not in the list, nothing happens. The play call is not awaited.
        /// </summary>
        private void moveTrackPosterRight()
        {
            var idx = IxrirexConstants.PLAY_LIST.IndexOf(Item);
            if (idx > 0)
            {
                IxrirexConstants.NOW_PLAYING = IxrirexConstants.PLAY_LIST[idx - 1];
                BindingContext = IxrirexConstants.NOW_PLAYING;
                if (_vm.IsPlaying)
                    play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
            }
        }
        /// <summary>
        /// Required by IAnimationPage. The page does nothing when its slide animation starts or
        /// finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        /// <summary>
        /// Keeps the comment count label in step with the bound item. Only CommentsCount changes
        /// are handled, and null event args are ignored.
        /// </summary>
        void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                if ("CommentsCount".Equals(e.PropertyName))
                {
                    CommentsButtonCountView.Text = IxrirexConstants.ToSimpleK(Item.CommentsCount);
                }
            }
        }
    }
}
