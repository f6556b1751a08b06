/*
 * Builds a genre screen: a header with a dimmed backdrop image, a back button, a title and a
 * "Create Project" button, then a tab row with a red ticker bar, a carousel of sub-pages and a
 * now-playing banner. OnAppearing reads the Master value of the bound GenreViewModel's Item. It
 * calls DoLayout only on the first appearance or when that value changes, so the view tree and the
 * sub-page view models are rebuilt for each new channel. Tab buttons set the carousel's
 * CurrentPage, and its CurrentPageChanged event calls setTicker, which slides the ticker under the
 * matching button.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using Xamarin.Forms.Internals;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using TwinTechs.Controls;
using System.Runtime.CompilerServices;
using System.Reactive;
using Plugin.Share;
using TwinTechs.Example;
using TwinTechs.Extensions;
using XLabs.Forms;

namespace IXRIREX
{
	public class GenrePage : BaseView, IAnimationPage
	{

		public Label NameLabel { get; set; }
		ExtendedButton Beats { get; set; }
		ExtendedButton Songs { get; set; }
		ExtendedButton Videos { get; set; }

		BoxView Ticker { get; set; }


		CarouselPage InnerPages { get; set; }

		ContentPage BeatsPage { get; set; }
		ContentPage SongsPage { get; set; }
		ContentPage VideosPage { get; set; }

        /// <summary>
        /// False until DoLayout has finished once; OnAppearing uses it to force the first build.
        /// </summary>
        bool HasRendered { get; set; }

		/// <summary>
		/// Supplies the IAnimationPage transition, a short slide entering from the right.
		/// </summary>
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight 
		};

		/// <summary>
		/// Master value of the channel the layout was last built for; OnAppearing compares it with
		/// the bound item to decide whether to rebuild.
		/// </summary>
		string CurrentChannel { get; set; }

		public GenrePage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			NavigationPage.SetHasNavigationBar(this, false);
		}

		/// <summary>
		/// Builds the whole view tree and replaces Content. It must run before setTicker, because
		/// Ticker, the tab buttons and InnerPages are created here. Each call creates fresh
		/// sub-pages and fresh event handlers.
		/// </summary>
		void DoLayout()
		{

			// Each sub-page's view model is initialised with CurrentChannel, which OnAppearing
			// sets just before calling DoLayout.
			BeatsPage = ViewFactory.CreatePage<GenrePageBeatsPageViewModel, Page>((vm, v) =>
			{
				vm.Init(CurrentChannel);
			}) as ContentPage;

			SongsPage = ViewFactory.CreatePage<GenrePageSongsPageViewModel, Page>((vm, v) =>
			{
				vm.Init(CurrentChannel);
			}) as ContentPage;

			VideosPage = ViewFactory.CreatePage<GenrePageVideosPageViewModel, Page>((vm, v) =>
			{
				vm.Init(CurrentChannel);
			}) as ContentPage;

			var backButton = new SvgCachedImage
			{
				Source = IxrirexConstants.WHITEBACK,
				HeightRequest = 40,
				WidthRequest = 40,
				Aspect = Aspect.AspectFit
			};

			var backTap = new ContentViewButton
			{
				Padding = new Thickness(0,10,10,10),
				Content = backButton
			};

			// The path resolves against the inherited BindingContext, so a tap runs
			// GenreViewModel.BackCommand, which pops the navigation page.
			backTap.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

			var height = 250;

			var image = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				BackgroundColor = Color.Black,
				Opacity = 0.4
			};

			// The string format turns the item's Image value into a full URL. For example, an
			// Image of "a.jpg" becomes the API base URL followed by "/s3/manual/a.jpg".
			image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Item.Image", BindingMode.Default, null,null,IxrirexConstants.IXRIREX_API_URL+"/s3/manual/{0}"));


			// With PositionProportional, only X and Y are proportions, while width and height stay
			// absolute. The image therefore spans the screen width and is 250 units tall.
			AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, AppHelper.ScreenSize.Width, height));
			AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.PositionProportional);

			var imageContainer = new ContentView
			{
				BackgroundColor = Color.Black,
				Content = image
			};

			AbsoluteLayout.SetLayoutBounds(imageContainer, new Rectangle(0, 0, AppHelper.ScreenSize.Width, height));
			AbsoluteLayout.SetLayoutFlags(imageContainer, AbsoluteLayoutFlags.PositionProportional);

			// Proportional X 0.005 and Y 0.1 put the 40 by 40 back button near the top-left corner
			// of the header.
			AbsoluteLayout.SetLayoutBounds(backTap, new Rectangle(0.005, .1, 40, 40));
			AbsoluteLayout.SetLayoutFlags(backTap, AbsoluteLayoutFlags.PositionProportional);

			NameLabel = new Label
			{
				FontSize = 26,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			NameLabel.SetBinding(Label.TextProperty, "Item.Master");

			var nameHeaderBar = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Spacing = 0,
				Children =
				{
					NameLabel
				}
			};
			// X 0.5 centres the title horizontally, and Y 0.2 places it in the upper part of the
			// header.
			AbsoluteLayout.SetLayoutBounds(nameHeaderBar, new Rectangle(0.5, 0.2, AppHelper.ScreenSize.Width, nameHeaderBar.Height));
			AbsoluteLayout.SetLayoutFlags(nameHeaderBar, AbsoluteLayoutFlags.PositionProportional);

			var createNow = new CustomButton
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
			// X 0.5 centres the button: in a 375-wide layout, X = (375 - 120) * 0.5 = 127.5. Y
			// 0.75 places it in the lower part of the header.
			AbsoluteLayout.SetLayoutBounds(createNow, new Rectangle(.5, .75, 120, 40));
			AbsoluteLayout.SetLayoutFlags(createNow, AbsoluteLayoutFlags.PositionProportional);

			// Runs the view model's CreateProjectCommand, which shows the Record Vocals / Shoot
			// Video action sheet.
			createNow.SetBinding(Button.CommandProperty, "CreateProjectCommand");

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
				HeightRequest = 25,
				AndroidWrapText = true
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
				HeightRequest = 25,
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
				HeightRequest = 25,
				AndroidWrapText = true
			};

			// The buttons fill and expand, so they share the row's width, and setTicker reads
			// their Bounds to size the ticker.
			var buttonsRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					Beats, Songs
				}
			};

			// A 3-unit red bar that setTicker moves and resizes under the selected tab button.
			Ticker = new BoxView
			{
				BackgroundColor = IxrirexConstants.IXRIREX_RED,
				HeightRequest = 3
			};


			var tickBar = new RelativeLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 3
			};

			// Starts at the left edge; later positions come only from LayoutTo in setTicker.
			tickBar.Children.Add(Ticker, Constraint.Constant(0), Constraint.Constant(0));

			var tickerBar = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Black.MultiplyAlpha(0.5),
				Spacing = 0,
				Margin = new Thickness(10,0,10,0),

				Children =
				{
					buttonsRow, tickBar
				}
			};
			// Y 0.95 pins the translucent tab bar to the bottom of the header.
			AbsoluteLayout.SetLayoutBounds(tickerBar, new Rectangle(0, .95, AppHelper.ScreenSize.Width, tickerBar.Height));
			AbsoluteLayout.SetLayoutFlags(tickerBar, AbsoluteLayoutFlags.PositionProportional);

			// Swipe order follows the child order: Beats first, then Songs.
			InnerPages = new CarouselPage
			{
				Children =
				{
					BeatsPage,
					SongsPage,
				}
			};
			(InnerPages as CarouselPage).ChildAdded += (s, e) =>
			{
				// Whenever a page is added, the carousel jumps to its last child.
				InnerPages.CurrentPage = InnerPages.Children.LastOrDefault();
			};

			Beats.Clicked += (object sender, EventArgs e) =>
			{
				InnerPages.CurrentPage = BeatsPage;
			};

			Songs.Clicked += (object sender, EventArgs e) =>
			{
				InnerPages.CurrentPage = SongsPage;
			};

			Videos.Clicked += (object sender, EventArgs e) =>
			{
				InnerPages.CurrentPage = VideosPage;
			};

			PageViewContainer InnerPagesHolder = new PageViewContainer { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			// Every page change, whether by swipe or by tab button, realigns the ticker.
			InnerPages.CurrentPageChanged += async (object sender, EventArgs e) => {
				await setTicker(InnerPages);
			};
			InnerPagesHolder.Content = InnerPages;

			// Children are drawn in the order added, so the back button, title, create button and
			// tab bar sit on top of the image.
			var absolute = new AbsoluteLayout();
			absolute.Children.Add(imageContainer);
			absolute.Children.Add(backTap);
			absolute.Children.Add(nameHeaderBar);
			absolute.Children.Add(createNow);
			absolute.Children.Add(tickerBar);

			// Stacks the fixed header, then the carousel, which takes the remaining height, then
			// the now-playing banner at the bottom.
			var page = new StackLayout
			{
				Padding = new Thickness(0),
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					absolute
					,InnerPagesHolder
					,new NowPlayingBanner()
				}
			};

			Content = page;
			HasRendered = true;

		}




		/// <summary>
		/// Matches the carousel's current page by its exact runtime type, so a subclass would not
		/// match. It then animates Ticker to the left edge and width of the corresponding button at
		/// Y 0. The duration is the iOS or Android delay constant in milliseconds (0 on other
		/// platforms), with SinIn easing. If no type matches, the ticker stays where it is.
		/// </summary>
		async Task setTicker(CarouselPage InnerPages)
		{
			if (InnerPages.CurrentPage.GetType().Equals(typeof(GenrePageBeatsPage)))
			{
				await Ticker.LayoutTo(
					new Rectangle(
						Beats.Bounds.Left, 
						0, 
						Beats.Bounds.Width, 
						Ticker.HeightRequest),
						Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0),Easing.SinIn);
			}
			else if (InnerPages.CurrentPage.GetType().Equals(typeof(GenrePageSongsPage)))
			{
				await Ticker.LayoutTo(
					new Rectangle(
						Songs.Bounds.Left,
						0, 
						Songs.Bounds.Width, 
						Ticker.HeightRequest), 
						Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);
			}
			else if (InnerPages.CurrentPage.GetType().Equals(typeof(GenrePageVideosPage)))
			{
				await Ticker.LayoutTo(
					new Rectangle(
						Videos.Bounds.Left, 
						0, 
						Videos.Bounds.Width, 
						Ticker.HeightRequest), 
						Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);

			}

		}

		/// <summary>
		/// Requires BindingContext to be a GenreViewModel with a non-null Item before the page
		/// appears, because Item.Master is read directly.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			var channelModel = this.BindingContext as GenreViewModel;

			// Rebuilds only when nothing is built yet or a different channel is bound. For
			// example, a first appearance with Master "X" builds, a return with "X" keeps the
			// existing pages, and a later binding to "Y" rebuilds.
			if(!HasRendered || CurrentChannel != channelModel.Item.Master)
			{
				CurrentChannel = channelModel.Item.Master;
				DoLayout();
			}

			// Runs after any rebuild so the ticker matches the current page each time the page
			// appears.
			await setTicker(InnerPages);

			// While this page is shown, the parent navigation page (when one is found) uses white
			// bar text; OnDisappearing sets it back to black.
			var pageBeforePush = this.GetNavigationParentPage();
			if (pageBeforePush != null)
			{
				pageBeforePush.BarTextColor = Color.White;
			}


		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Forces a full garbage collection every time the page is hidden.
			GC.Collect();

			var pageBeforePush = this.GetNavigationParentPage();
			if (pageBeforePush != null)
			{
				pageBeforePush.BarTextColor = Color.Black;
			}
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{

		}

		public void OnAnimationFinished(bool isPopAnimation)
		{

		}
	}
}
