/*
 * Builds the top-artists screen in code. It stacks three parts vertically: a 150-unit header, a
 * list of artists, and a now-playing banner. The header holds a dimmed background image, a back
 * button and a two-line title. The back button binds by name to BackCommand and the list to
 * Artists, both of which ArtistViewModel exposes. When the page sits inside a NavigationPage,
 * appearing turns that bar's text white and disappearing turns it black again. The page slides in
 * from the right with a short duration.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using TwinTechs.Example;

namespace IXRIREX
{
    public class ArtistPage : BaseView, IAnimationPage
    {
        #region "Interface Definition"
        public ListView ArtistsListView { get; set; }
        #endregion
        public ArtistPage()
        {
            // The platform navigation bar is hidden, so the back button in the header below is the
            // page's way back.
            NavigationPage.SetHasNavigationBar(this, false);
            var backIcon = new SvgCachedImage
            {
                Source = IxrirexConstants.WHITEBACK,
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFit
            };
            var backBtn = new ContentViewButton()
            {
                Content = backIcon,
                Padding=new Thickness(0,10,10,10)
            };
            // Resolves BackCommand on the page's binding context; with ArtistViewModel, that pops
            // the shared navigation page.
            backBtn.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            var bgHeight = 150;
            var bgImage = new CachedImage()
            {
                Aspect = Aspect.AspectFill,
                Source = IxrirexConstants.ARTISTBGIMAGE,
                BackgroundColor = Color.Black,
                Opacity = 0.8,
            };
            // With X and Y proportional, position 0,0 pins the image to the top-left. Width and
            // height stay absolute: full screen width by 150.
            AbsoluteLayout.SetLayoutBounds(bgImage, new Rectangle(0,0, AppHelper.ScreenSize.Width, bgHeight));
            AbsoluteLayout.SetLayoutFlags(bgImage, (AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional));
            var bgLayout = new ContentView()
            {
                BackgroundColor=Color.Black,
                Content=bgImage,
            };
            AbsoluteLayout.SetLayoutBounds(bgLayout, new Rectangle(0, 0, AppHelper.ScreenSize.Width, bgHeight));
            AbsoluteLayout.SetLayoutFlags(bgLayout, (AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional));
            // Proportional X/Y place the 40x40 button within the free space. In the 150-high
            // header its top is at 0.2 × (150 − 40) = 22. On a 360-wide screen its left is at
            // 0.005 × (360 − 40) = 1.6.
            AbsoluteLayout.SetLayoutBounds(backBtn, new Rectangle(0.005, 0.2, 40,40));
            AbsoluteLayout.SetLayoutFlags(backBtn, (AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional));
            var TopIGLabel = new Label
            {
                Text = "TOP ARTISTS",
                FontSize = 26,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment=TextAlignment.Center
            };
            var onInstaLabel = new Label
            {
                Text = "on beatstream.example",
                FontSize = 16,
                FontAttributes=FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var topHeadingLayout = new StackLayout()
            {
                Orientation=StackOrientation.Vertical,
                HorizontalOptions=LayoutOptions.Center,
                VerticalOptions=LayoutOptions.Center,
                Spacing=0,
                Children={TopIGLabel,onInstaLabel }
            };
            // The title block is 75 high and centred horizontally by 0.5. Its top is at 0.3 × (150
            // − 75) = 22.5.
            AbsoluteLayout.SetLayoutBounds(topHeadingLayout, new Rectangle(0.5, 0.3,AppHelper.ScreenSize.Width,bgHeight/2));
            AbsoluteLayout.SetLayoutFlags(topHeadingLayout, (AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional));
            // Children are drawn in order, so the background comes first and the button and title
            // sit on top of it.
            var artistsTitleLayout = new AbsoluteLayout
            {
                Children = { bgLayout, backBtn, topHeadingLayout }
            };
            // Row height is the cell's Width/6 picture plus 20; on a 360-wide screen that is 60 +
            // 20 = 80. List separators are off because each ArtistListViewCell draws its own
            // 1-unit line.
            ArtistsListView = new IxrirexListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                RowHeight = (int)((AppHelper.ScreenSize.Width / 6) + 20),
                ItemTemplate = new DataTemplate(typeof(ArtistListViewCell)),
                AllowsSelection = true,
                HandleScroll = true
            };
            // ItemsSource follows Artists on the binding context. Replacing that collection
            // through its setter rebinds the list.
            ArtistsListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Artists");
            // Tapping any row only shows a placeholder alert. Any exception from the dialog
            // service is discarded.
            ArtistsListView.ItemTapped += (sender, e) =>
            {
                try
                {
                    UserDialogs.Instance.Alert("Coming Soon");
                }
                catch (Exception)
                {
                }
            };
            // Zero spacing and padding keep header, list and banner flush. The list's
            // FillAndExpand gives it the height left between header and banner.
            StackLayout sLayout = new global::Xamarin.Forms.StackLayout() { Spacing = 0 };
            sLayout.Padding = new Thickness(0);
            sLayout.Children.Add(artistsTitleLayout);
            sLayout.Children.Add(ArtistsListView);
            sLayout.Children.Add(new NowPlayingBanner());
            Content = sLayout;
            BackgroundColor = IxrirexConstants.appBackgroundColor;
        }
        #region "Methods"
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Looks up the enclosing NavigationPage; when there is none, the bar colour is left
            // alone.
            NavigationPage navPage = (NavigationPage)TwinTechs.Extensions.ViewExtensions.GetNavigationParentPage(this);
            if (navPage != null)
            {
                navPage.BarTextColor = Color.White;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
            // Sets the bar text back to black on leaving, so the next page in the stack does not
            // keep the white set in OnAppearing.
            NavigationPage navPage = (NavigationPage)TwinTechs.Extensions.ViewExtensions.GetNavigationParentPage(this);
            if (navPage != null)
            {
                navPage.BarTextColor = Color.Black;
            }
        }
        #endregion
        #region "Animation"
        /// <summary>
        /// Animation for this page: a short slide in from the right.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };
        /// <summary>
        /// Both animation callbacks are empty; IAnimationPage requires them.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        #endregion
    }
}
