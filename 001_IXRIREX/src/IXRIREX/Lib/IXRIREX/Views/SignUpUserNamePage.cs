/*
 * Lays out the username step of sign-up: two heading labels, a username entry with a status icon
 * in the same grid cell, and a Next button, all inside a scroll view. The entry binds to
 * CurrentUser.NickName, the icon to UserNameValidImage, and the button to NextCommand and
 * IsNexButtontActive. AllowNext, when given a text-changed event from the entry, sets those
 * view-model values from whether the text is empty.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class SignUpUserNamePage : BaseView, IAnimationPage
	{
		SignUpBottomBar BottomBar { get; set;} = new SignUpBottomBar();
		CustomButton ADDUSERNAMEBUTTON { get; set; }
		CustomEntry USERNAMEENTRY { get; set; }
		FFImageLoading.Svg.Forms.SvgCachedImage UserNameValidImage { get; set; }

		/// <summary>
		/// Unlike the other sign-up pages, this animation is created once and slides in from the
		/// bottom.
		/// </summary>
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation() {
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromBottom
		};

		public SignUpUserNamePage ()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			NavigationPage.SetHasNavigationBar (this, false);

			// With a 40-unit right margin against the entry's 20, the 16-unit icon sits 20 units
			// inside the entry's right edge when both share a cell.
			UserNameValidImage = new FFImageLoading.Svg.Forms.SvgCachedImage {
				HeightRequest = 16,
				WidthRequest = 16,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (10, 0, 40, 0)
			};

			UserNameValidImage.SetBinding (FFImageLoading.Svg.Forms.SvgCachedImage.SourceProperty, "UserNameValidImage");

			USERNAMEENTRY = new CustomEntry {
				HasBorder = true,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
				Placeholder = "Username",
				Margin = new Thickness (20, 20, 20, 20),
				TextColor = IxrirexConstants.IXRIREX_BLACK
			};

			USERNAMEENTRY.SetBinding (Entry.TextProperty, "CurrentUser.NickName");

			USERNAMEENTRY.SetBinding (VisualElement.TriggersProperty, "Triggers");

			Grid entryGrid = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				RowSpacing = 0,
				Padding = 0
			};

			// One auto-height row and one star column put both children in the same cell. The
			// icon, added second, is drawn over the entry.
			entryGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			entryGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

			// Add elements to grid
			entryGrid.Children.Add (USERNAMEENTRY, 0, 0);
			entryGrid.Children.Add (UserNameValidImage, 0, 0);

			Label emailLabel = new Label {
				Text = "Create Username",
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				BackgroundColor = Color.Transparent,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 20,
				HeightRequest = IxrirexConstants.ToPixels (50),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
				
			};

			Label whyEmail = new Label {
				Text = "Add a username",
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				BackgroundColor = Color.Transparent,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.None,
				FontSize = 20,
				HeightRequest = IxrirexConstants.ToPixels (60),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};

			StackLayout emailTextLayout = new StackLayout { 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				Children = { emailLabel, whyEmail},
				Margin = new Thickness(20,40,20,0)
			};

			ADDUSERNAMEBUTTON = new CustomButton {
				Text = "Next",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				BorderColor = Color.Transparent,
				HorizontalContentAlignment = TextAlignment.Center,
				Margin = new Thickness(20,0,20,0),
				IsEnabled = false
			};

			ADDUSERNAMEBUTTON.SetBinding (Button.CommandProperty, "NextCommand");
			ADDUSERNAMEBUTTON.SetBinding (VisualElement.IsEnabledProperty, "IsNexButtontActive");


			StackLayout formLayout = new StackLayout
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					emailTextLayout,
					entryGrid,
					ADDUSERNAMEBUTTON
				},
				Margin = new Thickness(20,0,20,0)
			};

			StackLayout everything = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { formLayout }
			};

			// The scroll view lets the form be scrolled when it is taller than the page.
			var scroll = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = everything
			};

			Content = scroll;
		}

		void AllowNext (object sender, TextChangedEventArgs e)
		{
			// Requires the BindingContext to be a SignUpUserNamePageViewModel; otherwise v is null
			// and the assignments below throw.
			var v = BindingContext as SignUpUserNamePageViewModel;

			// Null or "" disables Next and shows CircleXRed, while "a" enables Next and clears the
			// icon. Whitespace such as " " counts as non-empty.
			if (string.IsNullOrEmpty (((CustomEntry)sender).Text)) {
				v.IsNexButtontActive = false;
				v.UserNameValidImage = IxrirexConstants.CircleXRed;
			} else {
				v.UserNameValidImage = null;
				v.IsNexButtontActive = true;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Collects garbage each time the page is left.
			GC.Collect ();
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}
