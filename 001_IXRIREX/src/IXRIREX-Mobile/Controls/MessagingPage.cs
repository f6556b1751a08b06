/*
 * Holds two lazily created page singletons, an Entry behavior that tints its parent view by email
 * validity, a count-to-bool converter, and a grouped collection type for playlists. Most of the
 * code builds the playlist page shown over the now-playing screen. That page shows grouped media
 * over a blurred poster and loads the next page of ten tracks when the list is scrolled to its
 * end. It appends each batch to the shared playlist collections in IxrirexConstants. Tapping a row
 * makes that track the shared NOW_PLAYING item, rebinds the now-playing page, starts playback and
 * closes the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using TwinTechs;
using TwinTechs.Controls;
using TwinTechs.Extensions;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System.Reactive.Linq;
using FFImageLoading.Forms;
using XLabs.Platform.Services.Media;
using Xamarin.Forms.Xaml;
using XFShapeView;
using Acr.UserDialogs;
using Newtonsoft.Json;
using PushNotification.Plugin.Abstractions;
using TwinTechs.Example;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Plugin.Share;
using SkiaSharp;

namespace IXRIREX
{
    public class MessagingPage
    {
        /// <summary>
        /// Created on first read of Page and then reused, so every caller gets the same instance.
        /// </summary>
        private static MessagingPage _page;

        public static MessagingPage Page
        {
            get
            {
                if(_page == null)
                {
                    _page = new MessagingPage();
                }

                return _page;
            }
        }
    }

    public class ApplicationMessagingPage
    {
        /// <summary>
        /// Created on first read of Page and then reused, in the same way as MessagingPage.
        /// </summary>
        private static ApplicationMessagingPage _page;

        public static ApplicationMessagingPage Page
        {
            get
            {
                if (_page == null)
                {
                    _page = new ApplicationMessagingPage();
                }

                return _page;
            }
        }
    }

    /// <summary>
    /// Recolours the Entry's parent view on each text change: white for a valid address, the app
    /// red otherwise.
    /// </summary>
    public class EmailValidationBehavior : Behavior<Entry>
    {

        protected override void OnAttachedTo(Entry entry)
        {
            // The handler is removed again in OnDetachingFrom, so the Entry does not keep a
            // reference to this behavior after detaching.
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Skips events with no new text, so the background keeps its last colour.
            if (args != null && args.NewTextValue != null)
            {
                // The pattern is case-insensitive and accepts either a quoted local part or a
                // dotted local part that ends in a letter or digit, then either a bracketed
                // numeric address or dotted domain labels ending in a 2–17 character label.
                bool isValid = Regex.IsMatch(args.NewTextValue, @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$", RegexOptions.IgnoreCase);
                ((Entry) sender).ParentView.BackgroundColor = isValid ? Color.White : IxrirexConstants.IXRIREX_RED;
            }
        }
    }

    /// <summary>
    /// Turns a numeric count into a bool for triggers and bindings.
    /// </summary>
    public class MultiTriggerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The value is cast straight to int, so a bound value must be an int; for example 3
            // gives true, and 0 or -2 gives false.
            if ((int) value > 0)
            {
                return true;
            }

            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way use is supported; converting a bool back to a count throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// One list group: a titled collection of Media whose Section is bound by the group header
    /// template.
    /// </summary>
    public class PlaylistGroup : ObservableCollection<Media>
    {
        public PlaylistGroup(string section)
        {
            Section = section;
        }

        public string Section { get; private set; }
    }

    /// <summary>
    /// Playlist page pushed from NowPlayingPage; it reads and appends to the shared
    /// IxrirexConstants playlist and asks for more items through the throttled subject.
    /// </summary>
    public class NowPlayingPlaylistView : ContentPage, IAnimationPage
    {
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        private IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50)
        {
            IsVisible = false
        };
        private Plugin.MediaManager.Abstractions.IMediaManager MediaPlayer;
        private Plugin.MediaManager.Abstractions.IPlaybackController PlaybackController;
        private TwinTechs.Controls.FastImage _trackPosterBlurImage;
        /// <summary>
        /// Carries "load more" requests from the scroll handler to the throttled loader set up in
        /// the constructor.
        /// </summary>
        private System.Reactive.Subjects.Subject<string> subject = new System.Reactive.Subjects.Subject<string>();
        /// <summary>
        /// Shared view model instance; the page takes its media player from it instead of creating
        /// one.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        public TwinTechs.Controls.FastImage TrackPosterBlurImage
        {
            get { return _trackPosterBlurImage; }
            set { _trackPosterBlurImage = value; }
        }

        public ObservableCollection<PlaylistGroup> Medias { get; set; }
        /// <summary>
        /// Used by the animation framework when the page is pushed: a short slide in from the
        /// right.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };

        public IxrirexListView MediaList { get; set; }

        /// <summary>
        /// The nowPlayingPage argument is captured by the load and tap handlers. Those handlers add
        /// to its shuffledList and reset its BindingContext.
        /// </summary>
        public NowPlayingPlaylistView(NowPlayingPage nowPlayingPage)
        {

            MediaPlayer = _vm.MediaPlayer;
            // Playback controller is taken from the shared player so both pages drive the same
            // playback.
            PlaybackController = MediaPlayer.PlaybackController;
            NavigationPage.SetHasNavigationBar(this, false);

            Medias = new ObservableCollection<PlaylistGroup>();

            MediaList = new IxrirexListView
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.White,
                HasUnevenRows = true,
                RowHeight = 60,
                ItemsSource = Medias,
                IsPullToRefreshEnabled = false,
                ItemTemplate = new DataTemplate(typeof(NowPlayingPlaylistViewCell)),
                HandleScroll = true,
                AllowsSelection = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {

                    var sectionLabel = new Label
                    {
                        FontSize = 14,
                        TextColor = Color.White,
                        FontFamily = IxrirexConstants.IXRIREX_FONT,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center,
                    };
                    sectionLabel.SetBinding(Label.TextProperty, new Binding("Section"));

                    var viewCell = new ViewCell { Height = 20 };
                    viewCell.View = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 20,
                        BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                        Padding = 3,
                        Orientation = StackOrientation.Horizontal,
                        Children = { sectionLabel }
                    };

                    return viewCell;
                })
            };

            // Starts true so a list that opens with its last row already visible does not request
            // more straight away.
            bool previousLastValue = true;
            // Fires a load request only on the change from "last row hidden" to "last row
            // visible". For example, scroll events with false then true send one request, and true
            // followed by true sends none.
            MediaList.OnScroll += (sender, args) =>
            {
                if (!previousLastValue && args.iOSLastRowVisible)
                {
                    LoadingIndicator.IsVisible = true;
                    subject.OnNext("next");
                }
                previousLastValue = args.iOSLastRowVisible;
            };

            // Each request becomes a one-item buffer, and Throttle passes it on only after 250 ms
            // without a new one, so a burst of edge hits yields one load. The work is moved to the
            // main thread because it changes UI-bound collections.
            subject.Buffer(1).Throttle(TimeSpan.FromMilliseconds(250)).Subscribe(x => Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Profile))
                {
                    // Pages by offset: the current playlist length is the skip count, so with 30
                    // tracks loaded this asks for tracks 30–39 of the profile's media. The remote
                    // user is used when set, otherwise the signed-in user.
                    var media = await RestClient.GetMediaByUser(IxrirexConstants.REMOTE_USER_ID ?? IxrirexConstants.USER_ID, 10, IxrirexConstants.PLAY_LIST.Count);
                    // When shuffle is on, the batch is kept in its fetched order in
                    // PLAY_LIST_TEMP, and only the copy appended below is shuffled. OrderBy on
                    // fresh GUIDs gives a random order for each batch.
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (var feedItem in media)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(feedItem);
                        }
                        media = new ObservableCollection<FeedItem>(media.OrderBy(item => Guid.NewGuid()));
                    }
                    // Every fetched item goes into both PLAY_LIST, which drives playback lookups,
                    // and UP_NEXT_SECTION as its OriginalMedia.
                    foreach (var feedItem in media)
                    {
                        IxrirexConstants.PLAY_LIST.Add(feedItem);
                        IxrirexConstants.UP_NEXT_SECTION.Add(feedItem.OriginalMedia);
                    }
                }
                else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Feed))
                {
                    // Same paging as the profile branch, over the general feed. Shuffled items are
                    // also appended to the now-playing page's shuffledList.
                    var items = await RestClient.GetFeedItems(10, IxrirexConstants.PLAY_LIST.Count);
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (var feedItem in items)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(feedItem);
                        }
                        items = new ObservableCollection<FeedItem>(items.OrderBy(item => Guid.NewGuid()));
                    }
                    foreach (var feedItem in items)
                    {
                        if (IxrirexConstants.IsShuffle)
                        {
                            nowPlayingPage.shuffledList.Add(feedItem);
                        }
                        IxrirexConstants.PLAY_LIST.Add(feedItem);
                        IxrirexConstants.UP_NEXT_SECTION.Add(feedItem.OriginalMedia);

                    }
                }
                else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Channel))
                {
                    // Channel paging is keyed by CURRENT_RADIO; handling of shuffle, shuffledList
                    // and the shared lists matches the feed branch.
                    var items = await RestClient.GetMediaByChannel(IxrirexConstants.CURRENT_RADIO, 10, IxrirexConstants.PLAY_LIST.Count);
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (var feedItem in items)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(feedItem);
                        }
                        items = new ObservableCollection<FeedItem>(items.OrderBy(item => Guid.NewGuid()));
                    }
                    foreach (var feedItem in items)
                    {
                        if (IxrirexConstants.IsShuffle)
                        {
                            nowPlayingPage.shuffledList.Add(feedItem);
                        }
                        IxrirexConstants.PLAY_LIST.Add(feedItem);
                        IxrirexConstants.UP_NEXT_SECTION.Add(feedItem.OriginalMedia);
                    }


                }
                else if (IxrirexConstants.CURRENT_PLAYING_TYPE.Equals(NowPlayingType.Tag))
                {
                    // For tags, the first character of CURRENT_RADIO is dropped before the
                    // request, so CURRENT_RADIO must be at least one character long.
                    var items = await RestClient.GetMediaByTag(IxrirexConstants.CURRENT_RADIO.Substring(1), 10, IxrirexConstants.PLAY_LIST.Count);
                    if (IxrirexConstants.IsShuffle)
                    {
                        foreach (var feedItem in items)
                        {
                            IxrirexConstants.PLAY_LIST_TEMP.Add(feedItem);
                        }
                        items = new ObservableCollection<FeedItem>(items.OrderBy(item => Guid.NewGuid()));
                    }
                    foreach (var feedItem in items)
                    {
                        if (IxrirexConstants.IsShuffle)
                        {
                            nowPlayingPage.shuffledList.Add(feedItem);
                        }
                        IxrirexConstants.PLAY_LIST.Add(feedItem);
                        IxrirexConstants.UP_NEXT_SECTION.Add(feedItem.OriginalMedia);
                    }


                }

                }
                catch (Exception ex)
                {
                    // A failed request is logged and the batch is skipped; the list keeps what it
                    // already had.
                    System.Diagnostics.Debug.WriteLine(ex);
                }

                // Runs after the try/catch, so the indicator shown by the scroll handler is hidden
                // whether or not the load succeeded.
                LoadingIndicator.IsVisible = false;
            }));

            // Tapping a row looks the track up in PLAY_LIST by streaming URL and plays it if
            // found. The list is then popped whether or not a match was found.
            MediaList.ItemTapped += async (sender, e) =>
            {
                // Ignores events that carry no tap data.
                if (e == null) return;
                var selectedMedia = (Media)e.Item;
                // Converted to a FeedItem only to get a streaming URL to compare, since PLAY_LIST
                // holds FeedItems and the list rows hold Media.
                FeedItem oldItem = Converter.ToFeedItem((Media)selectedMedia);
                //Play media...
                FeedItem selectedFeedItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(oldItem.TrackStreamingUrl));
                if (selectedFeedItem != null)
                {
                    IxrirexConstants.NOW_PLAYING = selectedFeedItem;
                    // Rebinding the now-playing page makes it show the tapped track.
                    nowPlayingPage.BindingContext = IxrirexConstants.NOW_PLAYING;
                    // play is async void, so the pop below starts without waiting for playback to
                    // begin.
                    this.play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
                }
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
                ((ListView)sender).SelectedItem = null;

            };

            TrackPosterBlurImage = new TwinTechs.Controls.FastImage()
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = AppHelper.ScreenSize.Height,
                WidthRequest = AppHelper.ScreenSize.Width,
            };

            var backgroundLayout = new RelativeLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Children are layered in insertion order: the poster image at the back, then the blur
            // box, then the controls. Each one is pinned at 0,0 and sized to the parent.
            backgroundLayout.Children.Add(TrackPosterBlurImage,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent(parent => { return parent.Height; }));

            backgroundLayout.Children.Add(new BlurBox(),
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent(parent => { return parent.Height; }));

            var doneButton = new Button
            {
                Text = "Done",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                BackgroundColor = Color.Transparent,
                HeightRequest = 25
            };

            doneButton.Clicked += async (sender, e) =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
            };

            var mStack = new StackLayout
            {
                Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 10),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new StackLayout
                        {
                            // Right inset keeps the Done button off the screen edge.
                            Padding = new Thickness(0, 0, IxrirexConstants.ToPixels(24), 0),
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            Children =
                            {
                                doneButton
                            }
                        },
                        MediaList,
                        LoadingIndicator
                    }
            };

            backgroundLayout.Children.Add(mStack,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent(parent => { return parent.Height; }));

            // On each appearance the navigation bar text turns white and the list jumps, without
            // animation, to the row of the current track so it sits centred.
            this.Appearing += (sender, e) =>
            {
                NavigationPage parent = this.GetNavigationParentPage();

                if (parent != null)
                {
                    parent.BarTextColor = Color.White;
                }

                if (IxrirexConstants.NOW_PLAYING != null)
                {
                    // The current track is matched in PLAY_LIST by streaming URL. Its
                    // OriginalMedia is the object scrolled to, so it has to be an item in Medias
                    // for the scroll to find it.
                    var nowPlayingTempItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl));
                    if (nowPlayingTempItem != null)
                    {
                        MediaList.ScrollTo(nowPlayingTempItem.OriginalMedia, ScrollToPosition.Center, false);
                    }
                }
            };

            this.Content = backgroundLayout;

        }

        /// <summary>
        /// Reverses the white bar text set on appearing so the pages below get black text again,
        /// and forces a garbage collection as the page leaves.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
            
            NavigationPage parent = this.GetNavigationParentPage();

            if (parent != null)
            {
                parent.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// Plays a track and then records the play. Nothing happens when the shared playlist is
        /// null or empty.
        /// </summary>
        private async void play(string url)
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {
                // The stored URL is resolved to an absolute streaming URL through the REST client
                // before it is handed to the player.
                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient));
                // Play counting runs on a background task after playback has started. It fetches
                // the server's media record, increments its Plays and saves it back.
                await Task.Run(async () =>
                {
                    FeedItem oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));
                    if (oldItem != null)
                    {
                        try
                        {
                            Media media = await this.RestClient.GetMedia(new Media { Id = oldItem.FeedItemId });
                            if (media != null)
                            {
                                media.Plays++;
                                // The local FeedItem count is bumped on the main thread because it
                                // may be bound to on-screen views.
                                Device.BeginInvokeOnMainThread(() => oldItem.NumberOfPlays++);
                                await this.RestClient.SaveMedia(media);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed count update is logged and does not affect playback.
                            System.Diagnostics.Debug.WriteLine(ex);
                        }
                    }
                });
            }

        }

        /// <summary>
        /// Required by IAnimationPage; no work is done when a push or pop animation starts or
        /// finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

    }

    /// <summary>
    /// Search row cell restyled for the playlist: action buttons are hidden and the title and
    /// producer text are restyled for the dark blurred background.
    /// </summary>
    public class NowPlayingPlaylistViewCell : SearchViewCell
    {
        protected override void InitializeCell()
        {
            base.InitializeCell();

        }

        /// <summary>
        /// The base setup runs first and these settings are applied afterwards. They are applied
        /// again whenever the cell is set up, including recycled cells.
        /// </summary>
        protected override void SetupCell(bool isRecycled)
        {
            base.SetupCell(isRecycled);
            ActionLayout.IsVisible = false;
            TrackTitle.FontFamily = "AvenirNext-Heavy";
            TrackTitle.FontSize = 13;
            TrackTitle.TextColor = Color.White;
            TrackProducer.FontFamily = "AvenirNext-Heavy";
            TrackProducer.FontSize = 11;
            TrackProducer.TextColor = IxrirexConstants.IXRIREX_GREEN;
        }
    }
}
