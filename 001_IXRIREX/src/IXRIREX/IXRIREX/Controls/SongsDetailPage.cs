/*
 * Builds and runs a song detail screen. The top holds a stretched header image under a blur, back
 * and share buttons, and the title and artist around a circular play/pause control. Below that sit
 * two action buttons, and a carousel at the bottom shows a videos page. DoLayout builds the whole
 * view tree once, on the first OnAppearing, and HasRendered guards it from running again.
 * Messaging subscriptions are added on every appearance and removed on every disappearance. Taps
 * on the circle and messages from the banner both go through activatePlayStatus or
 * activatePauseStatus, which keep the button's IsOn flag and the ring colour behind it in step.
 */
using System;
using System.Linq;
using TwinTechs.Extensions;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace IXRIREX
{
    /// <summary>
    /// Songs detail page. 
    /// 
    /// Page for viewing information about a `Song`.
    /// 
    /// There is a Button that for pausing/playing the audio track.
    /// There is a carousel page below the song information.
    /// </summary>
    public class SongsDetailPage : BaseView
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name label. 
        /// 
        /// Bound to the SongName of the 'SongDetailViewModel'
        /// 
        /// </summary>
        /// <value>The name label.</value>
        public Label NameLabel { get; set; }
        /// <summary>
        /// Gets or sets the name sub label.
        /// 
        /// Bound to the Song Author of the 'SongDetailViewModel'
        /// </summary>
        /// <value>The name sub label.</value>
        public Label NameSubLabel { get; set; }
        /// <summary>
        /// Custom Ticker.
        /// </summary>
        /// <value>The ticker.</value>
        private BoxView Ticker { get; set; }
        /// <summary>
        /// Gets or sets the inner pages.
        /// </summary>
        /// <value>The inner pages.</value>
        private CarouselPage InnerPages { get; set; }
        /// <summary>
        /// Gets or sets the videos page.
        /// 
        /// For viewing the videos related to this track.
        /// </summary>
        /// <value>The videos page.</value>
        private ContentPage VideosPage { get; set; }

        #endregion


        #region Views
        /// <summary>
        /// Gets or sets the play pause image.
        /// 
        /// Button for Pausing/Playing the Current Track.
        /// 
        /// Also modifies UI to represent current status of the Playing status of the 
        /// current track.
        /// </summary>
        /// <value>The play pause image.</value>
        public SvgCachedImageButton PlayPauseImage { get; set; }
        /// <summary>
        /// Gets or sets the sub image layout.
        /// 
        /// Container for holding the Pause/Play Button 'PlayPauseImage'.
        /// 
        /// Has cool UI what makes circle color show status of the 'PlayPauseImage'.
        /// </summary>
        /// <value>The sub image layout.</value>
        public AbsoluteLayoutButton SubImageLayout { get; set; }

        /// <summary>
        /// Gets or sets the sub B gimage frame.
        /// 
        /// Used as the color mask layout for the Circle Green color that shows
        /// on the 'SubImageLayout'.  
        /// </summary>
        /// <value>The sub B gimage frame.</value>
        public StackLayout SubBGImageFrame { get; set; }

        #region Props
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:IXRIREX.SongsDetailPage"/> has rendered.
        /// </summary>
        /// <value><c>true</c> if has rendered; otherwise, <c>false</c>.</value>
        private bool HasRendered { get; set; }

        /// <summary>
        /// Gets or sets the BG image height.
        /// </summary>
        /// <value>The height of the BG image.</value>
        private double BGImageHeight { get; set; }
        #endregion

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="T:IXRIREX.SongsDetailPage"/> class.
        /// </summary>
        public SongsDetailPage()
        {
            // The page draws its own back button in the header, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Registers the listeners.
        /// 
        /// So the messaging center can keep the UI up to date from
        /// playing audio event from state changes on the Music Player.
        /// </summary>
        private void RegisterListeners()
        {
            // Each banner message is mapped to the opposite control state. A "pause" from the
            // banner shows the play state, and a "play" shows the pause state.
            MessagingCenter.Subscribe<MessagingPage>(this, "pause-from-banner", (sender) =>
            {
                activatePlayStatus();
            });
            MessagingCenter.Subscribe<MessagingPage>(this, "play-from-banner", (sender) =>
            {
                // The pause state is shown only when the globally playing track has the same
                // streaming URL as this page's item, so playback of another track leaves this
                // control alone.
                if (IxrirexConstants.NOW_PLAYING.TrackStreamingUrl.Equals((BindingContext as BeatsDetailViewModel).Item.TrackStreamingUrl))
                    activatePauseStatus();
            });
        }

        /// <summary>
        /// Does the layout of UI.
        /// </summary>
        private void DoLayout()
        {
            // Layout sizes below come from the screen size as read when the layout is built, not
            // from measured view sizes.
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The back arrow is padded on the top, right and bottom only, so the icon sits flush
            // with the left edge while keeping a wider tap area.
            var backButton = new ContentViewButton
                {
                    Padding = new Thickness(0, 10, 10, 10),
                    Content = new FFImageLoading.Svg.Forms.SvgCachedImage
                        {
                            Source = IxrirexConstants.WHITEBACK,
                            HeightRequest = 40,
                            WidthRequest = 40,
                            Aspect = Aspect.AspectFit
                        }
                };
            // The tap command is bound by name, so it resolves against whatever BindingContext the
            // page has.
            backButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            // The header height is a fixed fraction of the screen height; for example, a
            // 680-unit-tall screen gives 680 / 1.7 = 400.
            BGImageHeight = TwinTechs.Example.AppHelper.ScreenSize.Height / 1.7;
            // Aspect.Fill stretches the image to the header rectangle without keeping its ratio.
            var BGIMG = new FFImageLoading.Forms.CachedImage
                {
                    Aspect = Aspect.Fill,
                    Source = IxrirexConstants.CHIRPINIMAGE
                };
            AbsoluteLayout.SetLayoutBounds(BGIMG, new Rectangle(0, 0, TwinTechs.Example.AppHelper.ScreenSize.Width, BGImageHeight));
            // With PositionProportional, only X and Y are fractions of the parent, while width and
            // height stay absolute units. At (0, 0) this gives a full-width, BGImageHeight-tall
            // header.
            AbsoluteLayout.SetLayoutFlags(BGIMG, AbsoluteLayoutFlags.PositionProportional);

            // The icon and its wrapping button both bind ShareCommand, so a tap on either one
            // opens the share flow.
            var paperplaneImage = new SvgCachedImageButton
            {
                HeightRequest = 40,
                WidthRequest = 40,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Source = IxrirexConstants.PaperPlaneWhiteIcon,
            };
            
            var shareButton = new ContentViewButton
            {
                Padding = new Thickness(10, 10, 10, 0),
                Content = paperplaneImage
            };
            paperplaneImage.tap.SetBinding(TapGestureRecognizer.CommandProperty, "ShareCommand");
            shareButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "ShareCommand");
            // The blur box gets the same bounds as the header image and is added after it, so it
            // covers the image exactly.
            var BlurBoxBGIMG = new BlurBox
            {
            };
            AbsoluteLayout.SetLayoutBounds(BlurBoxBGIMG, new Rectangle(0, 0, TwinTechs.Example.AppHelper.ScreenSize.Width, BGImageHeight));
            AbsoluteLayout.SetLayoutFlags(BlurBoxBGIMG, AbsoluteLayoutFlags.PositionProportional);

            // The back button is placed at 0.5% and the share button at 99.5% of the free width,
            // 10% down, each 40 by 40 units. The proportional X keeps them near opposite edges on
            // any screen width.
            AbsoluteLayout.SetLayoutBounds( backButton, new Rectangle(0.005, 0.1, 40, 40));
            AbsoluteLayout.SetLayoutFlags(backButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(shareButton, new Rectangle(0.995, 0.1, 40, 40));
            AbsoluteLayout.SetLayoutFlags(shareButton, AbsoluteLayoutFlags.PositionProportional);

            NameLabel = new Label
                {
                    FontSize = 22,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center
                };
            // The title binds to SongName and the subtitle to SongSubName on the BindingContext.
            NameLabel.SetBinding(Label.TextProperty, "SongName");
            NameSubLabel = new Label
                {
                    FontSize = 14,
                    Margin = new Thickness(0, 10,0,0),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center
                };
            NameSubLabel.SetBinding(Label.TextProperty, "SongSubName");

            // The column runs title, then the play/pause circle, then subtitle. It is centred
            // horizontally and placed by the bounds set after it.
            var infoStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Spacing = 5,
                    Children =
                    {
                        NameLabel,
                        (SubImageLayout = new AbsoluteLayoutButton
                            {
                                VerticalOptions = LayoutOptions.Start,
                                Children =
                                {
                                    {(SubBGImageFrame = new StackLayout() {
                                        Padding = 0d,  
                                        BackgroundColor = Color.White,
                                        Children =
                                        {
                                            {new CachedImage
                                                {
                                                    // The frame is screenWidth/2.5 wide and
                                                    // BGImageHeight/2.5 tall, and the image inside has a
                                                    // margin of 2 on each side. Its height request is
                                                    // reduced by 4 for the top and bottom margins. On a
                                                    // 400-unit header the frame is 160 tall, the image
                                                    // 156, and a 2-unit ring of the frame's background
                                                    // colour stays visible. That ring is what
                                                    // activatePlayStatus and activatePauseStatus
                                                    // recolour.
                                                    Aspect = Aspect.AspectFill,
                                                        Opacity = 0.8,
                                                        Margin = Device.OnPlatform<int>(2, 2, 2),
                                                        Source = IxrirexConstants.CHIRPINIMAGE,
                                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                                        HeightRequest = BGImageHeight/2.5 - 4,
                                                        WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width/2.5
                                                }
                                            }
                                        }
                                    }), new Rectangle(.5,0,TwinTechs.Example.AppHelper.ScreenSize.Width/2.5,BGImageHeight/2.5), AbsoluteLayoutFlags.PositionProportional},
                                    {(PlayPauseImage =  new SvgCachedImageButton
                                    {
                                        Aspect = Aspect.AspectFit, Source = IxrirexConstants.PLAYWITHCIRCLEWHITEIMG,
                                        VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center,
                                        BackgroundColor = Color.Transparent, HeightRequest = (TwinTechs.Example.AppHelper.ScreenSize.Width/2.5) / 3, WidthRequest = (TwinTechs.Example.AppHelper.ScreenSize.Width/2.5) / 3,
                                    OnSvg = IxrirexConstants.PLAYWITHCIRCLEWHITEIMG, OffSvg = IxrirexConstants.PAUSEWITHCIRCLEGREENIMG}), new Rectangle(.5, .5, (TwinTechs.Example.AppHelper.ScreenSize.Width/2.5) / 3, (TwinTechs.Example.AppHelper.ScreenSize.Width/2.5) / 3), AbsoluteLayoutFlags.PositionProportional}
                                },
                                          
                            }),
                            NameSubLabel,
                    
                    }
            };

            // At (0.5, 0.25) with AutoSize, the info column is centred horizontally, a quarter of
            // the way down the header area, at its natural size.
            AbsoluteLayout.SetLayoutBounds(infoStackLayout, new Rectangle(.5, 0.25, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(infoStackLayout, AbsoluteLayoutFlags.PositionProportional);
            // The button and the circle container share one handler, so a tap on either toggles
            // the same state.
            PlayPauseImage.Clicked += PlayPaueTGR_Tapped;
            SubImageLayout.Clicked += PlayPaueTGR_Tapped;


            // The button width depends on the platform: 120 on iOS and 140 elsewhere. The height
            // is 40 on both.
            var createProjectButton = new CustomButton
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
                    HeightRequest = 40
                };
            // Both action buttons bind commands by name, CreateProjectCommand and ViewBeatCommand.
            createProjectButton.SetBinding(Button.CommandProperty, "CreateProjectCommand");
            var beatButton = new CustomButton
                {
                    Text = "View Beat",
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
            beatButton.SetBinding(Button.CommandProperty, "ViewBeatCommand");

            var buttonContainer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Spacing = 5,
                    Children = { createProjectButton, beatButton }
            };

            // The action buttons are centred horizontally at 80% of the header's free height.
            AbsoluteLayout.SetLayoutBounds(buttonContainer, new Rectangle(.5, .8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(buttonContainer, AbsoluteLayoutFlags.PositionProportional);

            // Children are drawn in order, so the header image is at the back, the blur sits above
            // it, and the buttons and info are on top.
            var subTopLayout = new AbsoluteLayout
                {
                    Children = {
                        BGIMG,
                        BlurBoxBGIMG,
                        backButton,
                        shareButton,
                        infoStackLayout,
                        buttonContainer
                }
                };

            // The videos page is created through the view factory with no init callback, so its
            // view model gets no data from this page.
            VideosPage = ViewFactory.CreatePage<SongDetailPageVideosPageViewModel, Page>(
                    null,
                    null) as ContentPage;
            // The carousel starts with the videos page as its only child.
            InnerPages = new CarouselPage
                {
                    Children = { VideosPage }
                };
            // Each time a child is added, the carousel jumps to the last page, so a newly added
            // page is the one shown.
            InnerPages.ChildAdded += (object s, ElementEventArgs e) => {
                InnerPages.CurrentPage = InnerPages.Children.LastOrDefault();
            };

            // The container fills the space below the header, and the carousel page is hosted
            // inside it as content.
            var container = new TwinTechs.Controls.PageViewContainer
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand    
                };
            container.Content = InnerPages;
            Content = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = { subTopLayout, container }
                };
            // Setting this flag stops OnAppearing from rebuilding the view tree on later
            // appearances.
            HasRendered = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The bar text is set to white while this page is shown and set back to black in
            // OnDisappearing.
            var np = this.GetNavigationParentPage();
            if (np != null)
            {
                np.BarTextColor = Color.White;
            }
            // The view tree is built only once, because OnAppearing runs on every appearance.
            if (!HasRendered)
                DoLayout();
            // Subscriptions are added on every appearance because OnDisappearing removes both of
            // them.
            RegisterListeners();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing both subscriptions here pairs with RegisterListeners, so each later
            // appearance starts with no subscriptions before adding them again.
            MessagingCenter.Unsubscribe<MessagingPage>(this, "pause-from-banner");
            MessagingCenter.Unsubscribe<MessagingPage>(this, "play-from-banner");
            GC.Collect();
            var np = this.GetNavigationParentPage();
            if (np != null)
            {
                np.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// The handler toggles the control based on the current IsOn value. Any exception from the
        /// state change is caught here and not passed on.
        /// </summary>
        private async void PlayPaueTGR_Tapped (object sender, EventArgs e)
        {

            try
            {
                // IsOn true means the play state is shown, so a tap switches to the pause state,
                // and the other way round.
                if (PlayPauseImage.IsOn)
                {
                    activatePauseStatus();
                }
                else {
                    activatePlayStatus();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// IsOn true shows the OnSvg image, which is the white play icon, and the ring goes back to
        /// white.
        /// </summary>
        private void activatePlayStatus() {
            PlayPauseImage.IsOn = true; 
            SubBGImageFrame.BackgroundColor = Color.White;
        }

        /// <summary>
        /// IsOn false shows the OffSvg image, which is the green pause icon, and the ring turns
        /// green to match.
        /// </summary>
        private void activatePauseStatus() {
            PlayPauseImage.IsOn = false; 
            SubBGImageFrame.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
        }
    }
}
