/*
 * Builds the top-producers screen: a fixed-height header with a darkened background picture, a
 * title and a back button, then a list of ProducerListViewCell rows, then the now-playing banner.
 * The list takes its rows from a bound Producers collection, and the back button runs a bound
 * BackCommand; both are expected on the binding context, as ProducerViewModel provides them.
 * Tapping a row sends the producer's Id as a "goto-profile" message rather than navigating from
 * here. OnAppearing and OnDisappearing switch the parent navigation bar text between white and
 * black.
 */
using System;
using FFImageLoading.Forms;
using TwinTechs;
using TwinTechs.Extensions;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using TwinTechs.Example;

namespace IXRIREX
{
	public class ProducersPage : BaseView, IAnimationPage
	{
		public IxrirexListView ProducersListView { get; set; }
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation() { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };

		public ProducersPage()	
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);
			var backIcon = new FFImageLoading.Svg.Forms.SvgCachedImage()
            {
                Source = IxrirexConstants.WHITEBACK,
                HeightRequest = 40,
				WidthRequest = 40,
				Aspect = Aspect.AspectFit
           	};
		
			var backIconBackground = new ContentViewButton() {
				Padding = new Thickness(0,10,10,10),
				Content = backIcon
			};
			backIconBackground.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
			
			var headerBarHeight = 150;      
            // The image sits at 0.8 opacity inside a black ContentView, so the black shows through
            // and darkens the picture.
            var featuredImage = new CachedImage()
			{
				Aspect = Aspect.AspectFill,
				Source = IxrirexConstants.PRODUCERBGIMAGE,
				BackgroundColor = Color.Black,
				Opacity = .8  
			}; 
         	// Proportional X and Y of 0 pin it at the top-left; the width is the full screen and
         	// the height is the 150-unit header.
         	AbsoluteLayout.SetLayoutBounds(featuredImage, new Rectangle(0, 0, AppHelper.ScreenSize.Width, headerBarHeight));
            AbsoluteLayout.SetLayoutFlags(featuredImage, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
              
            var featuredBackground = new ContentView() 
            {
				BackgroundColor = Color.Black,
                Content = featuredImage
            };     
            AbsoluteLayout.SetLayoutBounds(featuredBackground, new Rectangle(0, 0, AppHelper.ScreenSize.Width, headerBarHeight));
			AbsoluteLayout.SetLayoutFlags(featuredBackground, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
   
			// The position is proportional, near the left edge and a fifth of the way down, while
			// the 40 by 40 size is absolute.
			AbsoluteLayout.SetLayoutBounds(backIconBackground, new Rectangle(.005, .2, 40, 40));
			AbsoluteLayout.SetLayoutFlags(backIconBackground, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
			
			var featuredLabel = new Label()
			{
				Text = "TOP PRODUCERS",
				FontSize = 26,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
			};
               
			var featuredSubLabel = new Label()       
			{
				Text = "on beatsite.example",
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center
			};
			var featuredContent = new StackLayout() {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0,
				Children = {
					featuredLabel,
					featuredSubLabel
				}
			}; 
			// Centered horizontally at .5 and placed .3 of the way down, with half the header
			// height, 75 units.
			AbsoluteLayout.SetLayoutBounds(featuredContent, new Rectangle(.5, .3, AppHelper.ScreenSize.Width, headerBarHeight / 2));
			AbsoluteLayout.SetLayoutFlags(featuredContent, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional); 

			var featuredHeader = new AbsoluteLayout()
			{
				Children = {
					featuredBackground,
					backIconBackground,
					featuredContent
				}
			};
            
			// The row height is Width / 6 + 20, truncated to int: a 360-wide screen gives 80,
			// which is the cell's 60-unit picture plus 20.
			ProducersListView = new IxrirexListView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				//set the row height to the same as the width of the cell image
				RowHeight = (int)(AppHelper.ScreenSize.Width / 6d + 20),
				ItemTemplate = new DataTemplate(typeof(ProducerListViewCell)),
				AllowsSelection = true,
			};
			ProducersListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Producers");
			// Reads the tapped User from SelectedItem and sends its Id with "goto-profile" through
			// MessagingCenter, using MESSAGE_PAGE as the sender; whoever subscribes to that
			// message does the navigation.
			ProducersListView.ItemTapped += (sender, e) =>
			{
				var user = (sender as IxrirexListView).SelectedItem as User;
				MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", user.Id);
			};
			//main content  
			Content = new StackLayout()     
			{
				Spacing = 0, 
				Padding = new Thickness(0),
				Children = {
					featuredHeader,
					ProducersListView,
					new NowPlayingBanner()
				}
			};
		}

		/// <summary>
		/// Turns the parent navigation bar text white for this page, and OnDisappearing sets it
		/// back to black. If GetNavigationParentPage returns null, nothing changes.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			var parentNavigationPage = this.GetNavigationParentPage();
			if (parentNavigationPage != null)
			{
				parentNavigationPage.BarTextColor = Color.White;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
   
			// Forces a full garbage collection each time the page leaves the screen.
			GC.Collect();
            
			var parentNavigationPage = this.GetNavigationParentPage();
			if (parentNavigationPage != null)
			{
				parentNavigationPage.BarTextColor = Color.Black;
			}
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{}

		public void OnAnimationFinished(bool isPopAnimation)
		{}
	}
}
