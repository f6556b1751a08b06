/*
 * Builds a landing page with a looping background video and an overlay holding an image and two
 * buttons. The LOG IN and SIGN UP buttons move the parent carousel to its second or third page.
 * The activity indicator passed in by the caller is started and pinned to the top-left corner.
 * Each time the page appears, the text of any enclosing navigation bar is set to white.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using TwinTechs.Extensions;
using Plugin.MediaManager.Forms;

namespace IXRIREX
{
	public class LandingView : BaseView 
	{

        public LandingView(ActivityIndicator Indicator)  {

			NavigationPage.SetHasNavigationBar (this, false);

			Button login = new Button {

				Text = " LOG IN",
				TextColor = Color.White,
				BackgroundColor = IxrirexConstants.IXRIREX_BLACK.AddLuminosity(.2),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = 20,
				BorderRadius = 0,
				HeightRequest = 55
			};

			login.Clicked += (sender, e) =>
			{

				// The page must sit directly inside a CarouselPage with at least three children,
				// or this cast or the index lookup fails.
				CarouselPage mp = (CarouselPage)Parent;
				mp.CurrentPage = mp.Children[1];

			};

			Button signup = new Button {

				Text = "SIGN UP",
				TextColor = Color.White,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes = FontAttributes.Bold,
				FontSize = 20,
				BorderRadius = 0,
				HeightRequest = 55
			};

			signup.Clicked += (sender, e) =>
			{

				CarouselPage mp = (CarouselPage)Parent;
				mp.CurrentPage = mp.Children[2];

			};

			// The 90-unit top padding pushes the image down, and the EndAndExpand inner stack
			// pushes the button row to the bottom.
			StackLayout mainly_bottom_panel = new StackLayout
			{

				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 15,
				Padding = new Thickness(0, 90, 0, 0),

				Children = {

					new Image { 

						Source = ImageSource.FromFile("blue_dot_and_ly_only.png")

					},

					new StackLayout
                    {

						VerticalOptions = LayoutOptions.EndAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = 0,
						Padding = 0,
						Children = {

							new StackLayout { 

								Spacing = 0,
								Padding = 0,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Orientation = StackOrientation.Horizontal,
								Children = {

									login, signup
								
								}
							}
						}
					}
				}
			};

			VideoView vid = new VideoView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = "video_bg4.mp4",
				AutoPlay = true

			};

			RelativeLayout rl = new RelativeLayout
			{
				Padding = new Thickness(0),
				Margin = new Thickness(0)
			};

			// Children are drawn in the order they are added, so the video goes first and the
			// panel and indicator sit on top of it. Both fill the parent through the width and
			// height constraints.
			rl.Children.Add(vid,

				Constraint.Constant(0),
				Constraint.Constant(0),

				Constraint.RelativeToParent((parent) =>
				{
					return parent.Width;

				}),

				Constraint.RelativeToParent((parent) =>
				{
					return parent.Height;

				})

			);

			rl.Children.Add(mainly_bottom_panel,

				Constraint.Constant(0),
				Constraint.Constant(0),

				Constraint.RelativeToParent((parent) =>
				{
					return parent.Width;

				}),

				Constraint.RelativeToParent((parent) =>
				{
					return parent.Height;

				})

			);

			Indicator.IsRunning = true;

			// Null width and height constraints leave the indicator at its own requested size.
			rl.Children.Add(Indicator,

				Constraint.Constant(0),
				Constraint.Constant(0),
				null,
				null

			);

			Content = rl;

			Appearing += (sender, e) =>
			{
				NavigationPage navigationParent = this.GetNavigationParentPage();
				if (navigationParent != null) { 
				navigationParent.BarTextColor = Color.White;
				}

			};

		}
			
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// A full garbage collection is forced every time the page is hidden.
			GC.Collect();

		}




	}
		
}
