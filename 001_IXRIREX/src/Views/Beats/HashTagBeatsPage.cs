/*
 * Builds the hashtag screen. A header painted with the tag's colour shows the tag name, a back
 * button, a Create Project button and a row of tab buttons. Below it sits a carousel of inner
 * pages and a now-playing banner. OnAppearing reads the tag from the HashTagBeatViewModel binding
 * context and calls DoLayout to rebuild the whole view the first time, or whenever the tag name
 * differs from the last one built. Each inner page's view model is initialised with that tag name.
 * Whenever the carousel's current page changes, and on each appearance, setTicker slides a thin
 * red bar under the tab that matches the current page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TwinTechs.Controls;
using TwinTechs.Example;
using TwinTechs.Extensions;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using FFImageLoading.Svg.Forms;

namespace IXRIREX
{
    public class HashTagBeatsPage : BaseView, IAnimationPage
	{
        /// <summary>
        /// Slide-in from the right, using the short duration, supplied through IAnimationPage.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };

        public Label NameLabel { get; set; }
        private ExtendedButton Beats { get; set; }
        private ExtendedButton Songs { get; set; }
        private ExtendedButton Videos { get; set; }
        private BoxView Ticker { get; set; }
        private CarouselPage InnerPages { get; set; }
        private ContentPage BeatsPage { get; set; }
        private ContentPage SongsPage { get; set; }
        private ContentPage VideosPage { get; set; }
        /// <summary>
        /// Set at the end of DoLayout; together with CurrentHashTag it decides in OnAppearing
        /// whether the view must be rebuilt.
        /// </summary>
        private bool HasRendered { get; set; }
        private string CurrentHashTag { get; set; }

		public HashTagBeatsPage()
		{
            BackgroundColor = IxrirexConstants.appBackgroundColor;

            // The bar is hidden because the header provides its own back button bound to
            // BackCommand.
            NavigationPage.SetHasNavigationBar(this, false);
		}

        /// <summary>
        /// Rebuilds every child page and control from scratch and replaces Content. CurrentHashTag
        /// must already hold the tag name, because each inner view model's Init receives it while
        /// the pages are created.
        /// </summary>
        private void DoLayout()
        {
            BeatsPage = ViewFactory.CreatePage(((HashTagBeatsPageBeatsPageViewModel vm, Page v) =>
            {
                vm.Init(CurrentHashTag);
            })) as ContentPage;

            SongsPage = ViewFactory.CreatePage(((HashTagBeatsPageSongsPageViewModel vm, Page v) =>
            {
                vm.Init(CurrentHashTag);
            })) as ContentPage;

            VideosPage = ViewFactory.CreatePage(((HashTagBeatsPageVideosPageViewModel vm, Page v) =>
            {
                vm.Init(CurrentHashTag);
            })) as ContentPage;

            var backSVG = new SvgCachedImage
            {
                Source = IxrirexConstants.WHITEBACK,
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFit,
            };
            var backContent = new ContentViewButton
            {
                Content = backSVG,
                Padding = new Thickness(0,10,10,10)
            };
            // Binds to BackCommand on the page's binding context, which pops the navigation page.
            backContent.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            int colorViewHeight = 250;

            var colorView = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The header background follows SelectedTag.ColorSource, so it changes whenever the
            // view model's tag changes.
            colorView.SetBinding(ContentView.BackgroundColorProperty, "SelectedTag.ColorSource");
            // With PositionProportional, x and y are fractions and width and height are absolute,
            // so the header spans the screen width and is 250 units tall at the top left.
            AbsoluteLayout.SetLayoutBounds(colorView, new Rectangle(0, 0, AppHelper.ScreenSize.Width, colorViewHeight));
            AbsoluteLayout.SetLayoutFlags(colorView, AbsoluteLayoutFlags.PositionProportional);

            // Positioned at 0.5% across and 10% down the free space, with a fixed 40 by 40 size.
            AbsoluteLayout.SetLayoutBounds(backContent, new Rectangle(0.005, 0.1, 40, 40));
            AbsoluteLayout.SetLayoutFlags(backContent, AbsoluteLayoutFlags.PositionProportional);

            NameLabel = new Label { FontSize = 26, FontAttributes = FontAttributes.Bold, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            NameLabel.SetBinding(Label.TextProperty, "SelectedTag.DisplayName");
            var tagLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };
            tagLayout.Children.Add(NameLabel);
            // The layout has not been measured yet, so its Height is -1 here, which AbsoluteLayout
            // treats as auto-size for the height.
            AbsoluteLayout.SetLayoutBounds(tagLayout, new Rectangle(0.5, 0.2, AppHelper.ScreenSize.Width, tagLayout.Height));
            AbsoluteLayout.SetLayoutFlags(tagLayout, AbsoluteLayoutFlags.PositionProportional);

            var createButton = new CustomButton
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
            // Centred horizontally at 75% of the way down the header, with a fixed 120 by 40
            // bounds size.
            AbsoluteLayout.SetLayoutBounds(createButton, new Rectangle(0.5, 0.75, 120, 40));
            AbsoluteLayout.SetLayoutFlags(createButton, AbsoluteLayoutFlags.PositionProportional);
            createButton.SetBinding(Button.CommandProperty, "CreateProjectCommand");

            // Tab buttons are 35 units tall on Android and 25 units tall elsewhere.
            int subtypeHeight = Device.OS == TargetPlatform.Android ? 35 : 25;
            Beats = new CustomButton
            {
                Text = "Beats",
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalContentAlignment = TextAlignment.Center,
                HeightRequest = subtypeHeight
            };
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
                HeightRequest = subtypeHeight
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
                HeightRequest = subtypeHeight
            };

			// Beats and Songs both fill and expand, so they split the row's width equally.
			var layout = new StackLayout()
			{
                HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = { Beats, Songs }
			};

			// The red indicator bar that setTicker moves under the active tab; only its x and
			// width change.
			Ticker = new BoxView()
			{
				BackgroundColor = IxrirexConstants.IXRIREX_RED,
				HeightRequest = 3
			};

			var tickerLayout = new RelativeLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 3
			};

			// Align the Ticker with the first active subtype text button
			tickerLayout.Children.Add(Ticker,
				xConstraint: Constraint.Constant(0),
				yConstraint: Constraint.Constant(0));

			var tabsLayout = new StackLayout()
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Black.MultiplyAlpha(0.5),
				Spacing = 0,
				Margin = new Thickness(10, 0, 10, 0),
                Children = { layout, tickerLayout}
			};

			// Sits 95% of the way down the header, just above the carousel.
			AbsoluteLayout.SetLayoutBounds(tabsLayout, new Rectangle(0, 0.95, AppHelper.ScreenSize.Width, tabsLayout.Height));
			AbsoluteLayout.SetLayoutFlags(tabsLayout, AbsoluteLayoutFlags.PositionProportional);

			// Inner pages layout for encapsulating carousel view
			InnerPages = new CarouselPage
			{
				Children = { BeatsPage, SongsPage }
            };

			// Whenever a page is added to the carousel, the newest page becomes the current one,
			// which in turn fires CurrentPageChanged and moves the ticker.
			InnerPages.ChildAdded += (s, e) =>
			{
				InnerPages.CurrentPage = InnerPages.Children.LastOrDefault();
			};

			// Tab switch logic
			Beats.Clicked += (sender, e) => { InnerPages.CurrentPage = BeatsPage; };
			// A tab click only changes CurrentPage; the ticker moves through the
			// CurrentPageChanged handler below, not here.
			Songs.Clicked += (sender, e) => { InnerPages.CurrentPage = SongsPage; };
			Videos.Clicked += (sender, e) => { InnerPages.CurrentPage = VideosPage; };

			var pageViewContainer = new PageViewContainer
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

            // Swiping the carousel and clicking a tab both end up here, which keeps the ticker in
            // step with the visible page.
            InnerPages.CurrentPageChanged += async (sender, e) =>
			{
                await setTicker(InnerPages);
			};

            pageViewContainer.Content = InnerPages;

            // Children are added back to front, so the coloured header is drawn behind the back
            // button, title, create button and tabs.
            var al = new AbsoluteLayout();
            al.Children.Add(colorView);
            al.Children.Add(backContent);
            al.Children.Add(tagLayout);
            al.Children.Add(createButton);
            al.Children.Add(tabsLayout);

			var stackLayout = new StackLayout()
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0, 0, 0, 0),
                Children = { al, pageViewContainer, new NowPlayingBanner() }
			};

			Content = stackLayout;

            HasRendered = true;
        }

        /// <summary>
        /// Picks a tab button by comparing the exact runtime type of the carousel's current page.
        /// It animates the ticker to that button's Left and Width, using the iOS or Android delay
        /// constant as the duration and 0 on other platforms. For example, a Songs button with
        /// bounds Left 180 and Width 180 moves the bar to x 180 with a width of 180. If no type
        /// matches, the bar stays where it is.
        /// </summary>
        private async Task setTicker(CarouselPage InnerPages2)
        {
            if (InnerPages.CurrentPage.GetType().Equals(typeof(HashTagBeatsPageBeatsPage)))
            {
                await Ticker.LayoutTo(new Rectangle(Beats.Bounds.Left, 0, Beats.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);
            }
            else if (InnerPages.CurrentPage.GetType().Equals(typeof(HashTagBeatsPageSongsPage)))
            {
                await Ticker.LayoutTo(new Rectangle(Songs.Bounds.Left, 0, Songs.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);
            }
            else if (InnerPages.CurrentPage.GetType().Equals(typeof(HashTagBeatsPageVideosPage)))
            {
                await Ticker.LayoutTo(new Rectangle(Videos.Bounds.Left, 0, Videos.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var navPage = this.GetNavigationParentPage();
            if (navPage != null) { navPage.BarTextColor = Color.White; }

            var context = this.BindingContext as HashTagBeatViewModel;

            // Rebuilds on the first appearance or when the tag changed. Coming back with the same
            // tag name keeps the existing pages, so their loaded state survives. A binding context
            // of another type, or a null SelectedTag, makes this check throw.
            if (!HasRendered || CurrentHashTag != context.SelectedTag.Name)
            {
                CurrentHashTag = context.SelectedTag.Name;
                DoLayout();
            }

            // Runs on every appearance, not only after a rebuild, because the tab buttons' bounds
            // are only known once the layout has been measured.
            await setTicker(InnerPages);
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Forces a full garbage collection each time the page is hidden.
            GC.Collect();

            var navPage = this.GetNavigationParentPage();
            // Restores the black bar text that OnAppearing switched to white.
            if (navPage != null) { navPage.BarTextColor = Color.Black; }
        }

        /// <summary>
        /// Required by IAnimationPage; the page reacts to neither the start nor the end of its
        /// animation.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
