/*
 * Builds a detail screen for one track: a blurred poster, title, play/pause artwork, Create
 * Project and Buy Now buttons, a tab header over a carousel of sub-pages, and a now-playing
 * banner. The view tree is built on first appearance rather than in the constructor, because it
 * reads the item from the BindingContext. Playback goes through the media player of the shared
 * NowPlayingViewModel, and the current track is stored in the global IxrirexConstants.NOW_PLAYING.
 * Messages from the banner keep this page's play/pause visuals in step. Starting a track streams
 * it first and then records the play on the server.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.Implementations;
using Rg.Plugins.Popup.Services;
using TwinTechs;
using TwinTechs.Controls;
using TwinTechs.Example;
using TwinTechs.Extensions;
using XFShapeView;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.Connectivity;
using static IXRIREX.Converter;
using Badge.Plugin;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TwinTechsFormsExample;
using Newtonsoft.Json;
using DLToolkit.Forms.Controls;

namespace IXRIREX
{
    public class BeatsDetailPage : BaseView, IAnimationPage
    {
        /// <summary>
        /// Resolved once per page instance through the DependencyService; used to turn relative
        /// streaming URLs into absolute ones and to save play counts.
        /// </summary>
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        /// <summary>
        /// Null until DoLayout copies it from the shared view model on first appearance, so
        /// anything that calls play or Pause before that point has no player.
        /// </summary>
        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;
        /// <summary>
        /// Shared singleton, so every page that uses it drives the same media player.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        public Label NameLabel { get; set; }
        public LabelButton NameSubLabel { get; set; }
        CustomButton Songs { get; set; }
        CustomButton Videos { get; set; }
        BoxView Ticker { get; set; }

        CarouselPage InnerPages { get; set; }
        ContentPage SongsPage { get; set; }
        ContentPage VideosPage { get; set; }
        public SvgCachedImageButton PlayPauseImage { get; set; }
        public AbsoluteLayoutButton SubImageLayout { get; set; }
        public StackLayout SubBGImageFrame { get; set; }
        /// <summary>
        /// Guards DoLayout so the view tree is built once, even though OnAppearing runs every time
        /// the page is shown.
        /// </summary>
        bool HasRendered { get; set; } = false;
        double BGImageHeight { get; set; }

        public BeatsDetailPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;

            NavigationPage.SetHasNavigationBar(this, false);

            // The poster area takes the screen height divided by 1.7; for example, a 680-unit-high
            // screen gives 400.
            BGImageHeight = AppHelper.ScreenSize.Height / 1.7;

            // Subscriptions are made in the constructor, so the button state can change before the
            // page is laid out; the handlers then rely on PlayPauseImage and SubBGImageFrame
            // already existing.
            RegisterListeners();
        }

        private void RegisterListeners()
        {
            // A pause from the banner always shows the play state, whichever track this page
            // displays.
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-banner", (sender) =>
            {
                activatePlayStatus();
            });
            // A play from the banner switches to the pause state only if the banner's track is
            // this page's item, matched by streaming URL. This needs a BeatsDetailViewModel
            // BindingContext and a non-null NOW_PLAYING.
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "play-from-banner", (sender) =>
            {
                if (IxrirexConstants.NOW_PLAYING.TrackStreamingUrl.Equals(((BeatsDetailViewModel)BindingContext).Item.TrackStreamingUrl))
                {
                    activatePauseStatus();
                }
            });
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-beat", (sender) =>
            {
                activatePlayStatus();
            });
        }

        /// <summary>
        /// Reads BindingContext and the shared player, which is why OnAppearing calls it and the
        /// constructor does not; it ends by setting HasRendered.
        /// </summary>
        private void DoLayout()
        {
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            // The songs sub-page is initialised with this item's FeedItemId. The null-conditionals
            // pass null when there is no context or item, instead of throwing.
            SongsPage = ViewFactory.CreatePage<BeatDetailPageSongsPageViewModel, Page>(
                (vm, v) =>
                {
                    vm.Init((BindingContext as BeatsDetailViewModel)?.Item?.FeedItemId);
                })
                as ContentPage;
            VideosPage = ViewFactory.CreatePage<BeatDetailPageVideosPageViewModel, Page>() as ContentPage;

            SvgCachedImage BackButton = new SvgCachedImage()
            {
                Source = IxrirexConstants.WHITEBACK,
                HeightRequest = 40.0,
                WidthRequest = 40.0,
                Aspect = Aspect.AspectFit
            };
            ContentViewButton testButton = new ContentViewButton {
                Content = BackButton,
                Padding = new Thickness(0, 10, 10, 10),
            };
            // The tap command binds by name to BackCommand on the inherited BindingContext, so the
            // view model decides what going back does.
            testButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            CachedImage MainImage = new CachedImage()
            {
                Aspect = Aspect.Fill,
            };
            MainImage.SetBinding(CachedImage.SourceProperty, "Item.TrackPosterUrl");
            // With proportional X and Y of 0 the poster sits at the top-left corner; width and
            // height are absolute, set to the screen width and BGImageHeight.
            AbsoluteLayout.SetLayoutBounds(MainImage, new Rectangle(0, 0, AppHelper.ScreenSize.Width, BGImageHeight));
            AbsoluteLayout.SetLayoutFlags(MainImage,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);


            SvgCachedImage ShareButtonImage = new SvgCachedImage()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Source = IxrirexConstants.PaperPlaneWhiteIcon,
                HeightRequest = 40.0,
                WidthRequest = 40.0
            };
            ContentViewButton ShareButton = new ContentViewButton {
                Padding = new Thickness(10, 10, 10, 0),
                Content = ShareButtonImage
            };
            ShareButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowShareDialogCommand");


            // Uses the same bounds as MainImage so the blur covers the poster exactly; it is added
            // after the poster, so it draws on top of it.
            BlurBox BlurOverlay = new BlurBox();
            AbsoluteLayout.SetLayoutBounds(BlurOverlay, new Rectangle(0, 0, AppHelper.ScreenSize.Width, BGImageHeight));
            AbsoluteLayout.SetLayoutFlags(BlurOverlay,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            // Proportional X of 0.005 pins the 40×40 back button near the left edge, 10% of the
            // way down the layout.
            AbsoluteLayout.SetLayoutBounds(testButton, new Rectangle(0.005, 0.10, 40, 40));
            AbsoluteLayout.SetLayoutFlags(testButton,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            AbsoluteLayout.SetLayoutBounds(ShareButton, new Rectangle(0.995, 0.10, 40, 40));
            AbsoluteLayout.SetLayoutFlags(ShareButton,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);


            NameLabel = new Label
            {
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            NameLabel.SetBinding(Label.TextProperty, new Binding("Item.TrackTitle", converter: new StringTruncateConverter(15)));

            NameSubLabel = new LabelButton
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // The format prefixes the profile name with an at sign, so a ProfileName of
            // "beatmaker" shows as "@beatmaker".
            NameSubLabel.SetBinding(Label.TextProperty, new Binding("Item.ProfileName", stringFormat: "@{0}"));
            // Tapping the name sends the creator id from the item's OriginalMedia with the
            // goto-profile message; the item and OriginalMedia must be non-null here.
            NameSubLabel.Clicked += (sender, e) =>
            {
                BeatsDetailViewModel vm = BindingContext as BeatsDetailViewModel;
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", vm.Item.OriginalMedia.CreatedBy);
            };

            CachedImage SubMainImage = new CachedImage()
            {
                Aspect = Aspect.AspectFill,
                Opacity = 0.80,
                Margin = Device.OnPlatform(2, 2, 2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            SubMainImage.SetBinding(CachedImage.SourceProperty, "Item.TrackPosterUrl");

            SubBGImageFrame = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 0,
                Children = { SubMainImage },
            };

            // The inner artwork frame is the poster height and screen width each divided by 2.5.
            // With a 400-unit poster on a 360-unit-wide screen that gives 160 high by 144 wide.
            double subBGImageFrameHeight = BGImageHeight / 2.5;
            double subBGImageFrameWidth = AppHelper.ScreenSize.Width / 2.5;

            AbsoluteLayout.SetLayoutBounds(SubBGImageFrame, new Rectangle(.5, 0, subBGImageFrameWidth, subBGImageFrameHeight));
            AbsoluteLayout.SetLayoutFlags(SubBGImageFrame,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            // The play/pause control is a third of the frame width, 48 units square in the example
            // above.
            double PPScreenSize = ((subBGImageFrameWidth / 3.0));
            double PPBHeight = PPScreenSize; double PPBWidth = PPScreenSize;

            // OnSvg is the white play icon and OffSvg the green pause icon, so IsOn true means the
            // page offers play and IsOn false means it offers pause.
            PlayPauseImage = new SvgCachedImageButton()
            {
                Aspect = Aspect.AspectFit,
                Source = IxrirexConstants.PLAYWITHCIRCLEWHITEIMG,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HeightRequest = PPScreenSize,
                WidthRequest = PPBWidth,
                OnSvg = IxrirexConstants.PLAYWITHCIRCLEWHITEIMG,
                OffSvg = IxrirexConstants.PAUSEWITHCIRCLEGREENIMG,
            };

            // PositionProportional at 0.5, 0.5 centres the control over the artwork frame inside
            // SubImageLayout.
            AbsoluteLayout.SetLayoutBounds(PlayPauseImage, new Rectangle(.5,.5, PPBWidth, PPBHeight));
            AbsoluteLayout.SetLayoutFlags(PlayPauseImage,
                AbsoluteLayoutFlags.PositionProportional);

            SubImageLayout = new AbsoluteLayoutButton() {
                VerticalOptions = LayoutOptions.Start
            };
            SubImageLayout.Children.Add(SubBGImageFrame);
            SubImageLayout.Children.Add(PlayPauseImage);

            // The control and the layout around it share one handler; PlayPaueTGR_Tapped tells
            // them apart by the sender's type.
            PlayPauseImage.Clicked += PlayPaueTGR_Tapped;
            SubImageLayout.Clicked += PlayPaueTGR_Tapped;

            var TopStackBG = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = 0,
                Spacing = 5,
                Children =
                    {
                        NameLabel,
                        SubImageLayout,
                        NameSubLabel
                    }
            };

            // The title, artwork and name stack is centred horizontally, a quarter of the way
            // down, and sized to its content.
            AbsoluteLayout.SetLayoutBounds(TopStackBG, new Rectangle(0.5, .25, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(TopStackBG,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);


            CustomButton CreateProjectButton = new CustomButton()
            {
                Text = "Create Project",
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = IxrirexConstants.IXRIREX_RED,
                BorderColor = IxrirexConstants.IXRIREX_RED,
                BorderRadius = 20,
                HorizontalContentAlignment = TextAlignment.Center,
                WidthRequest = Device.OS == TargetPlatform.iOS ? 120 : 140,
                HeightRequest = 40,
            };
            CreateProjectButton.SetBinding(Button.CommandProperty, "CreateProjectCommand");

            CustomButton BuyNowButton = new CustomButton()
            {
                Text = "Buy Now",
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Fill,
                BorderColor = Color.White,
                BorderWidth = 2,
                BorderRadius = 20,
                HorizontalContentAlignment = TextAlignment.Center,
                WidthRequest = Device.OS == TargetPlatform.iOS ? 120 : 140,
                HeightRequest = 40,
                BackgroundColor = Color.Transparent
            };
            // Buy Now is visible only when the item reports a buy link.
            BuyNowButton.SetBinding(VisualElement.IsVisibleProperty, "Item.HasBuyItUrl");
            BuyNowButton.SetBinding(Button.CommandProperty, "BuyNowCommand");


            StackLayout BottomStackBG = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 5,
                Children =
                    {
                        CreateProjectButton,
                        BuyNowButton
                    }
            };

            AbsoluteLayout.SetLayoutBounds(BottomStackBG, new Rectangle(0.5, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(BottomStackBG,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);




            Songs = new CustomButton
            {
                Text = "Songs",
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalContentAlignment = TextAlignment.Center,
                HeightRequest = Device.OS == TargetPlatform.iOS ? 25 : 35,
                AndroidWrapText = true
            };
            Videos = new CustomButton
            {
                Text = "Videos",
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalContentAlignment = TextAlignment.Center,
                HeightRequest = Device.RuntimePlatform == "iOS" ? 25 : 35,
                AndroidWrapText = true
            };

            StackLayout pageLabelHeaderHolder = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { Songs },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // A 3-unit red underline under the active tab; setTicker animates its x position and
            // width to match the tab button for the current carousel page.
            Ticker = new BoxView()
            {
                BackgroundColor = IxrirexConstants.IXRIREX_RED,
                HeightRequest = 3
            };

            RelativeLayout pageLabelUnderHolder = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 3
            };

            // Placed at the origin of its 3-unit-high holder; the first setTicker call after
            // layout moves it under the right tab.
            pageLabelUnderHolder.Children.Add(
                Ticker,
                Constraint.Constant(0),
                Constraint.Constant(0)
                );

            // Black at half alpha, so the poster shows through behind the tab header.
            Color transparentBlack = Color.Black.MultiplyAlpha(0.5);
            StackLayout SegmentedButtonsMainFrame = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = transparentBlack,
                Spacing = 0,
                Margin = new Thickness(10, 0, 10, 0),
                Children =
                {
                    pageLabelHeaderHolder,
                    pageLabelUnderHolder
                }
            };

            // Height is still -1 here because the frame has not been laid out, which is the value
            // of AbsoluteLayout.AutoSize, so the height follows the content.
            AbsoluteLayout.SetLayoutBounds(SegmentedButtonsMainFrame, new Rectangle(0, 0.95, AppHelper.ScreenSize.Width, SegmentedButtonsMainFrame.Height));
            AbsoluteLayout.SetLayoutFlags(SegmentedButtonsMainFrame,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            InnerPages = new CarouselPage();
            InnerPages.Children.Add(SongsPage);

            // Whenever a page is added, the carousel jumps to the newest one. It is subscribed
            // after SongsPage is added, so that first page does not trigger it.
            InnerPages.ChildAdded += (s, e) =>
            {
                InnerPages.CurrentPage = InnerPages.Children.LastOrDefault();
            };

            // The tab buttons only change CurrentPage; moving the ticker is left to the
            // CurrentPageChanged handler.
            Songs.Clicked += (sender, e) =>
            {
                InnerPages.CurrentPage = SongsPage;
            };

            Videos.Clicked += (sender, e) =>
            {
                InnerPages.CurrentPage = VideosPage;
            };

            PageViewContainer ForLayout = new PageViewContainer {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Keeps the underline in step with swipes as well as taps on the tab buttons.
            InnerPages.CurrentPageChanged += async (sender, e) =>
            {
                await setTicker(InnerPages);
            };

            // The carousel is a Page, so it is hosted in a PageViewContainer to place it inside an
            // ordinary layout.
            ForLayout.Content = InnerPages;

            AbsoluteLayout MainTopBGStack = new AbsoluteLayout
            {
                Children = { MainImage, BlurOverlay, testButton, TopStackBG, BottomStackBG, SegmentedButtonsMainFrame }
            };

            // Top to bottom: the poster area, the carousel, which takes the remaining space, and
            // the now-playing banner.
            var MainLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { MainTopBGStack, ForLayout, new NowPlayingBanner() }
            };

            Content = MainLayout;
            HasRendered = true;
        }

        /// <summary>
        /// Picks the target tab by the exact runtime type of the current page and animates the
        /// ticker to that button's left edge and width. Device.OnPlatform chooses the iOS or
        /// Android duration, with 0 for the third platform. A page of any other type leaves the
        /// ticker where it is.
        /// </summary>
        private async Task setTicker(CarouselPage InnerPages)
        {
            if (InnerPages.CurrentPage.GetType().Equals(typeof(BeatDetailsPageSongsPage)))
            {
                await Ticker.LayoutTo(
                    new Rectangle(Songs.Bounds.Left, 0, Songs.Bounds.Width, Ticker.HeightRequest),
                    Device.OnPlatform((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0u), Easing.SinIn);
            }
            else if (InnerPages.CurrentPage.GetType().Equals(typeof(BeatDetailsPageVideosPage)))
            {
                await Ticker.LayoutTo(
                    new Rectangle(Videos.Bounds.Left, 0, Videos.Bounds.Width, Ticker.HeightRequest),
                    Device.OnPlatform((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0u), Easing.SinIn);
            }
        }

        /// <summary>
        /// Each appearance records this item's id as the selected detail media and whitens the
        /// navigation bar text. The layout is built only the first time, then the ticker and
        /// play/pause state are resynced, since playback may have changed elsewhere.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            IxrirexConstants.SELECTED_MEDIA_ID_FOR_DETAIL = (BindingContext as BeatsDetailViewModel)?.Item?.FeedItemId;

            var parentNavPage = this.GetNavigationParentPage();
            if (parentNavPage != null)
            {
                parentNavPage.BarTextColor = Color.White;
            }

            // Must come before setTicker and IsPlaying, which use InnerPages, Ticker and
            // PlayPauseImage created by DoLayout.
            if (!HasRendered)
                DoLayout();

            await setTicker(InnerPages);
            IsPlaying();
        }

        /// <summary>
        /// Sets the button to pause if this item's URL is what the shared player is playing,
        /// otherwise to play. A null item leaves the state untouched; the BindingContext must be a
        /// BeatsDetailViewModel.
        /// </summary>
        private void IsPlaying()
        {
            var vm = BindingContext as BeatsDetailViewModel;

            if (vm.Item != null) {
                if (IxrirexConstants.IsCurrentUrlPlaying(vm.Item.TrackStreamingUrl, MediaPlayer))
                {
                    activatePauseStatus();
                }
                else
                {
                    activatePlayStatus();
                }
            }
        }

        /// <summary>
        /// Restores black bar text for whichever page is shown next, undoing the white set in
        /// OnAppearing.
        /// </summary>
        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            var parentNavPage = this.GetNavigationParentPage();
            if (parentNavPage != null)
            {
                parentNavPage.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// Play state: play icon shown and a white frame around the artwork.
        /// </summary>
        private void activatePlayStatus()
        {
            PlayPauseImage.IsOn = true;
            SubBGImageFrame.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Pause state: pause icon shown and a green frame around the artwork.
        /// </summary>
        private void activatePauseStatus()
        {
            PlayPauseImage.IsOn = false;
            SubBGImageFrame.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
        }

        /// <summary>
        /// For the image button, playback starts when IsOn is false at the time of the call; for
        /// the surrounding layout, it starts when IsOn is true. Every other case pauses the shared
        /// player. Any exception is caught and ignored, leaving whatever visual state was already
        /// set.
        /// </summary>
        private async void PlayPaueTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                FeedItem vm = (BindingContext as BeatsDetailViewModel).Item;
                if ((!(sender is SvgCachedImageButton) && PlayPauseImage.IsOn) || (sender is SvgCachedImageButton && !PlayPauseImage.IsOn))
                {
                    activatePauseStatus();
                    // NOW_PLAYING is set before play because play reads the artist, title and
                    // artwork metadata from it.
                    IxrirexConstants.NOW_PLAYING = vm;
                    await play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
                }
                else
                {
                    activatePlayStatus();
                    await PlaybackController.Pause();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null or blank URL does nothing. Otherwise the URL is made absolute through the REST
        /// client, played as audio with metadata taken from NOW_PLAYING, and then counted on a
        /// background task. That task is awaited, so the returned Task completes only after the
        /// counting is done.
        /// </summary>
        async Task play(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                IMediaFile file = new MediaFile(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), MediaFileType.Audio);
                file.Metadata = new MediaFileMetadata {
                    Artist = IxrirexConstants.NOW_PLAYING?.ProfileName,
                    Title = IxrirexConstants.NOW_PLAYING?.TrackTitle,
                    AlbumArtUri = IxrirexConstants.NOW_PLAYING?.TrackPosterUrl
                };
                // The metadata is filled in by hand just above, and this flag marks it as already
                // extracted.
                file.MetadataExtracted = true;
                await MediaPlayer.Play(file);
                await Task.Run(async () => {

                    // Matched against the original URL, not the absolute one, so play counting
                    // needs the track to be in PLAY_LIST under the same URL; if it is not there,
                    // nothing is counted.
                    FeedItem oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));

                    if (oldItem != null)
                    {
                        Media importMedia = await RestClient.GetMedia(new Media
                        {
                            Id = oldItem.FeedItemId
                        });

                        // The server record and the local list item are each incremented by one;
                        // the server copy is saved and a separate PlayEvent is posted for the
                        // current user.
                        importMedia.Plays++;
                        oldItem.NumberOfPlays++;
                        await RestClient.SaveMedia(importMedia);
                        await RestClient.Played(new PlayEvent
                        {
                            MediaId = oldItem.FeedItemId,
                            UserId = IxrirexConstants.USER_ID
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Part of IAnimationPage; no action on animation start or finish.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        /// <summary>
        /// A new short right-to-left slide animation is returned on every read.
        /// </summary>
        public IPageAnimation PageAnimation
        {
            get
            {
                return new SlidePageAnimation()
                {
                    Duration = AnimationDuration.Short,
                    Subtype = AnimationSubtype.FromRight
                };
            }
        }
    }
}
