/*
 * Builds a full-screen options page for the current track. A blurred poster fills the background
 * under a BlurBox overlay. On top sit a thumbnail, title and producer labels, a Buy Now button
 * shown only when it applies, and four tappable rows: report, block, add to playlist and view
 * track projects. Item must be set before the page appears, because OnAppearing and the row
 * handlers read it. All navigation goes through the shared IxrirexConstants.IXRIREX_NAV_PAGE,
 * whose bar text color the page sets to white while visible and back to black when it leaves.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using TwinTechs.Example;
using TwinTechs.Controls;
using Plugin.DownloadManager;
using Color = Xamarin.Forms.Color;
using Image = Xamarin.Forms.Image;

namespace IXRIREX
{
    /// <summary>
    /// Implements IAnimationPage so the navigation can play the PageAnimation below when this page
    /// is pushed.
    /// </summary>
    public class NowPlayingMoreOptionView : ContentPage, IAnimationPage
    {
        #region Common For All Platforms...
        /// <summary>
        /// Public so the page that opens this one can set the background poster before showing it.
        /// </summary>
        public FastImage TrackPosterBlurImage { get; set; }
        public SlideImage TrackPosterImageTiles { get; set; }
        public Label TrackTitle { get; set; }
        public Label TrackProducer { get; set; }
        /// <summary>
        /// The feed item every action acts on; OnAppearing reads Item.HasBuyItUrl directly, so it
        /// has to be assigned before the page is shown.
        /// </summary>
        public FeedItem Item { get; set; }

        Button CancelButton { get; set; }
        Button BuyNowButton { get; set; }
        /// <summary>
        /// Created once at the end of the constructor and reused by every ShowLikeOptionView call.
        /// </summary>
        NowPlayingLikeOptionView LikeOptionView { get; set; }

        /// <summary>
        /// Resolved once from the DependencyService when the page is built; the report and block
        /// rows call it.
        /// </summary>
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();


        #region Animation for Entry || NavigateToPage ||
        /// <summary>
        /// A short slide in from the bottom of the screen.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype= AnimationSubtype.FromBottom };
        #endregion Animation for Entry || NavigateToPage ||
        #endregion


        #region Entry Point for Class
        public NowPlayingMoreOptionView(NowPlayingPage nowPlayingPage)
        {
            // The page draws its own Cancel button, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            // Starts at screen size, but the constraints below stretch it to the layout's actual
            // size.
            TrackPosterBlurImage = new FastImage() { Aspect = Aspect.AspectFill, HeightRequest = AppHelper.ScreenSize.Height, WidthRequest = AppHelper.ScreenSize.Width };
            var relativeLayout = new RelativeLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Added before the BlurBox, so the overlay is drawn above the poster and blurs it.
            relativeLayout.Children.Add(view: TrackPosterBlurImage, Constraint.Constant(0), Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

            relativeLayout.Children.Add(view: new BlurBox(), Constraint.Constant(0), Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

            CancelButton = new Button { Text = "Cancel", TextColor = Color.White, FontAttributes= FontAttributes.Bold, FontSize=20,BackgroundColor=Color.FromRgba(250,250,250,30), HeightRequest=40,
           HorizontalOptions=LayoutOptions.FillAndExpand };            
            CancelButton.Clicked += CancelButtonClicked;
            // The x constraint also sets the width as a side effect: width = parent.Width - 30 at
            // x = 15 leaves a 15-point margin on each side (375 wide gives a 345-wide button). A y
            // of parent.Height - 55 with height 40 leaves 15 points below it.
            relativeLayout.Children.Add(view: CancelButton,
                 Constraint.RelativeToParent(parent => { CancelButton.WidthRequest = parent.Width - 30; return 15; }),
                 Constraint.RelativeToParent(parent => parent.Height - 55));


            // An 80x80 thumbnail; RetryCount 0 means a failed load shows the error placeholder
            // with no retry.
            TrackPosterImageTiles = new SlideImage()
            {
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
                HeightRequest=80,
                WidthRequest=80
            };

            // Fixed position, independent of the parent size: x 8, y 80.
            relativeLayout.Children.Add(view: TrackPosterImageTiles,
                Constraint.RelativeToParent(parent => 8),
                Constraint.RelativeToParent(parent => 80));                

            TrackTitle = new Label { TextColor = Color.White, FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap, FontFamily=IxrirexConstants.HELVETICA_NEUI_MEDIUM};
            TrackProducer = new Label { TextColor = IxrirexConstants.IXRIREX_GREEN, FontSize = 12, FontAttributes = FontAttributes.Bold, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM };

            // Starts hidden; OnAppearing shows it only when the item has a buy URL.
            BuyNowButton = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, Text = "Buy Now", TextColor = Color.White, FontSize = 12, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HeightRequest = 25, WidthRequest=80, BorderRadius = 5, BorderWidth = 1.5, BorderColor = Color.White, IsVisible=false };
            BuyNowButton.Clicked += BuyNowButtonClicked;

            // x = 96 puts the text just right of the thumbnail (8 + 80 + 8). The title width is
            // parent.Width - 100, so 375 wide gives 275 before wrapping.
            relativeLayout.Children.Add(view: new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 20),
                HorizontalOptions=LayoutOptions.CenterAndExpand,
                Children = {
                    TrackTitle, TrackProducer
            }
            },
                Constraint.RelativeToParent(parent => { TrackTitle.WidthRequest = parent.Width - 100; return 96; }),
                Constraint.RelativeToParent(parent => 86)
                );

            // With its 80-point width, x = parent.Width - 95 leaves a 15-point right margin; y 135
            // sits below the labels.
            relativeLayout.Children.Add(view: BuyNowButton,
                Constraint.RelativeToParent(parent => parent.Width - 95),
                Constraint.RelativeToParent(parent => 135));

            var SapratorLine = new BoxView { HeightRequest = 1, BackgroundColor=Color.FromRgba(250,250,250,30), HorizontalOptions=LayoutOptions.FillAndExpand, VerticalOptions=LayoutOptions.CenterAndExpand };

            // The x constraint sets the width to parent.Width - 23 and places the line at x 8, y
            // 178, between the header and the option rows.
            relativeLayout.Children.Add(view: SapratorLine,
                Constraint.RelativeToParent(parent => { SapratorLine.WidthRequest = parent.Width-23; return  8; }),
                Constraint.RelativeToParent(parent => 178));

            // Each option row is a StackLayoutButton with a 24x24 SVG icon and a label, so the
            // whole row is one tap target.
            var ItemReport = new StackLayoutButton
            {
                Padding = new Thickness(0, 0, 0, 0),               
                Spacing= 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions= LayoutOptions.FillAndExpand,
                VerticalOptions= LayoutOptions.CenterAndExpand,
                Children = {
            new SvgCachedImage
            {
                Source = "flag.svg" , HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.CenterAndExpand , HeightRequest=24, WidthRequest=24
            },
            new Label
            {
                Text = "Report Track", TextColor = Color.White,
                FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap, FontFamily=IxrirexConstants.HELVETICA_NEUI, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions= LayoutOptions.CenterAndExpand
            }
            }
            };
            // Sends the item's FeedItemId, or null when Item is null, and shows the two-second
            // warning toast only after the request completes.
            ItemReport.Clicked += async (sender, e) =>
            {
                await RestClient.ReportMedia(Item?.FeedItemId);
                IxrirexConstants.Toast(ToastType.WARN, Item.ProfileName + " Reported!", 2);
            };

            var ItemBlock = new StackLayoutButton
            {
                Padding = new Thickness(0, 0, 0, 0),                
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
            new SvgCachedImage
            {
                Source = "block.svg" , HorizontalOptions=LayoutOptions.Start , VerticalOptions=LayoutOptions.CenterAndExpand , HeightRequest=24, WidthRequest=24
            },
            new Label
            {
                Text = "Block User", TextColor = Color.White,
                FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap, FontFamily=IxrirexConstants.HELVETICA_NEUI, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions= LayoutOptions.CenterAndExpand
            }
            }
            };
            // Sends the user id found through Item.OriginalMedia.User; it becomes null if any link
            // in that chain is null.
            ItemBlock.Clicked += async (sender, e) =>
            {
                await RestClient.BlockUser(Item?.OriginalMedia?.User?.Id);
                IxrirexConstants.Toast(ToastType.WARN, Item.ProfileName + " Blocked!", 2);
            };

            var ItemAddToPlayList = new StackLayoutButton
            {
                Padding = new Thickness(0, 0, 0, 0),               
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
            new SvgCachedImage
            {
                Source = "add_to_playlist.svg" , HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.CenterAndExpand , HeightRequest=24, WidthRequest=24
            },
            new Label
            {
                Text = "Add to Playlist", TextColor = Color.White,
                FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap, FontFamily=IxrirexConstants.HELVETICA_NEUI, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions= LayoutOptions.CenterAndExpand
            }
            }
            };
            // Replaces this page with the like/playlist page.
            ItemAddToPlayList.Clicked += async (sender, e) =>
            {
                 await ShowLikeOptionView();
            };

            var ItemTrack = new StackLayoutButton
            {
                Padding = new Thickness(0, 0, 0, 0),               
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
            new SvgCachedImage
            {
                Source = "music_white.svg" , HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.CenterAndExpand , HeightRequest=24, WidthRequest=24
            },
            new Label
            {
                Text = "View Track Projects", TextColor = Color.White,
                FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap, FontFamily=IxrirexConstants.HELVETICA_NEUI, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions= LayoutOptions.CenterAndExpand
            }
            }
            };
            // Opens the beats detail page for the current item.
            ItemTrack.Clicked += async (sender, e) =>
            {
               await ViewTrackProjects();
            };

            // The four rows are stacked 50 points apart starting at y 211, just below the
            // separator at 178.
            relativeLayout.Children.Add(view: new StackLayout
            {
                Padding = new Thickness(10, 0, 0, 0),                
                Spacing=50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
            ItemReport,ItemBlock,ItemAddToPlayList, ItemTrack
                }
            },
                Constraint.RelativeToParent(parent => { return 0; }),
                Constraint.RelativeToParent(parent => 211)
                );
            

            Content = relativeLayout;

            // Created after the layout so the same instance is ready for every playlist tap.
            LikeOptionView = new NowPlayingLikeOptionView();
        }
        #endregion Entry Point for Class


        #region Event Method
        async void CancelButtonClicked(object sender, EventArgs e)
        {
            // Pops this page from the shared navigation, returning to the page beneath it.
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
        }

        /// <summary>
        /// Copies Item and the now-playing poster URL into the reused like view, then pops this
        /// page before pushing that view. Because of this order the options page is not left in the
        /// stack under it.
        /// </summary>
        public async Task ShowLikeOptionView()
        {
            LikeOptionView.Item = Item;
            LikeOptionView.TrackPosterBlurImage.ImageUrl = IxrirexConstants.NOW_PLAYING.TrackPosterUrl;

            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(LikeOptionView);
        }

        void BuyNowButtonClicked(object sender, EventArgs e)
        {
            System.Uri buyUri;
            // Opens the browser only when Item exists and BuyItUrl parses as an absolute URI;
            // otherwise the tap does nothing.
            if (Item != null && System.Uri.TryCreate(Item.BuyItUrl, System.UriKind.Absolute, out buyUri))
                Device.OpenUri(buyUri);
        }

        async Task ViewTrackProjects()
        {
            #region Check and Remove Beats Detail if exists
            // Any BeatsDetailPage already in the navigation is removed first, so the new one does
            // not stack on an older one.
            IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
            #endregion Check and Remove Beats Detail if exists

            // ViewFactory builds the page for BeatsDetailViewModel, and the callback runs
            // vm.Init(Item) before the push; unlike the playlist path, this page stays underneath.
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, v) =>
            {
                vm.Init(Item);
            }) as Page);
        }

        /// <summary>
        /// Sets the shared bar text to white while this page shows, and reveals Buy Now from
        /// Item.HasBuyItUrl.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (IxrirexConstants.IXRIREX_NAV_PAGE != null)
                IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = Color.White;

            BuyNowButton.IsVisible = Item.HasBuyItUrl;
        }

        /// <summary>
        /// Forces a garbage collection, restores the bar text to the app's black, and hides Buy Now
        /// so the next appearance starts hidden until OnAppearing decides.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
            if (IxrirexConstants.IXRIREX_NAV_PAGE != null)
                IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = IxrirexConstants.IXRIREX_BLACK;
            BuyNowButton.IsVisible = false;
        }
        #endregion Event Method


        #region Implement Interface (IAnimationPage) for Navigation Animation
        /// <summary>
        /// The navigation animation callbacks need no work on this page.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
        #endregion Implement Interface (IAnimationPage) for Navigation Animation
    }
}
