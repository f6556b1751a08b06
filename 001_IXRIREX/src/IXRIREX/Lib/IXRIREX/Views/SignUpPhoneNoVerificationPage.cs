/*
 * Lays out the code-verification step: a header bar, a code entry, Verify and Resend Code buttons,
 * a busy indicator and the shared bottom bar. Its controls bind by name to the BindingContext:
 * Code, PhoneNoVerifyCodeCommand, PhoneNoResendCodeCommand, IsBusy and Triggers. Verifying and
 * resending are therefore done entirely by the view model's commands, and the page itself holds no
 * logic.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Enums;
using XLabs.Forms.Controls;
using FFImageLoading.Svg.Forms;


namespace IXRIREX
{
	public class SignUpPhonoNoVerificationPage : BaseView, IAnimationPage
	{
		#region UI Properties
		SignUpHeaderBar HeaderBar;

		CustomButton VerifyCodeButton { get; set; }

		CustomEntry PhoneCode { get; set; }

		SignUpBottomBar BottomBar { get; set;}

		XLabs.Forms.Controls.ExtendedButton BackButton { get; set; }


		#endregion


		IIxrirexRestClient RestClient;

		public ActivityIndicator Indicator;

		/// <summary>
		/// Returns a fresh slide-from-right animation on each read, like the phone-number page.
		/// </summary>
		public IPageAnimation PageAnimation
		{
			get
			{
				return new SlidePageAnimation
				{
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromRight

				};
			}
		}
		public SignUpPhonoNoVerificationPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);
			RestClient = DependencyService.Get<IIxrirexRestClient>();

			HeaderBar = new SignUpHeaderBar();

			// The telephone keyboard gives a numeric pad for typing the texted code.
			PhoneCode = new CustomEntry {
				HasBorder = true,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
				Placeholder = "Verification Code",
				Keyboard = Keyboard.Telephone,
				Margin = new Thickness(20),
				TextColor = IxrirexConstants.IXRIREX_BLACK
			};
			// Binds to a top-level Code property, unlike the phone page's CurrentUser.Phone path.
			PhoneCode.SetBinding(Entry.TextProperty, "Code");
			PhoneCode.SetBinding(VisualElement.TriggersProperty, "Triggers");

			VerifyCodeButton = new CustomButton {
				Text = "Verify",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				BorderColor = Color.Transparent,
				Margin = new Thickness(20, 0, 20, 0)
			};
			VerifyCodeButton.SetBinding(Button.CommandProperty, "PhoneNoVerifyCodeCommand");

			// The BackButton member holds the Resend Code button; its transparent background and
			// border leave only the green text visible.
			BackButton = new XLabs.Forms.Controls.ExtendedButton {
				Text = "Resend Code",
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center
			};
			BackButton.SetBinding(Button.CommandProperty, "PhoneNoResendCodeCommand");

			Indicator = new ActivityIndicator { Color = IxrirexConstants.IXRIREX_GREEN };
			Indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			BottomBar = new SignUpBottomBar();

			// Children appear top to bottom in this order: header first, then the bottom bar
			// pushed down by the EndAndExpand wrapper.
			Content = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					HeaderBar,
					new Label {
						Text = "Enter the code we texted you",
						TextColor = IxrirexConstants.IXRIREX_BLACK,
						HorizontalTextAlignment = TextAlignment.Center,
						FontAttributes = FontAttributes.Bold,
						FontSize = 20,
						Margin = new Thickness(20, 20, 20, 0)
					},
					PhoneCode,
					VerifyCodeButton,
					BackButton,
					Indicator,
					new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand, Children = { BottomBar } }
				}
			};
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Forces a garbage collection after the page leaves the screen, as the other sign-up
			// pages do.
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
