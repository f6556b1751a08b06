/*
 * Lays out the phone-number step of sign-up: a heading, a phone entry, a Send Code button, a busy
 * indicator and the shared bottom bar. Each interactive control binds by property path to the
 * BindingContext (CurrentUser.Phone, PhoneNoSendCodeCommand, IsBusy, Triggers). Sending the code
 * therefore depends on a view model that exposes those names.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Enums;
using XLabs.Forms.Controls;
using FFImageLoading.Svg.Forms;



namespace IXRIREX
{
	public class SignUpPhoneNoPage : BaseView, IAnimationPage
	{
		#region UI Properties

		CustomButton SendCodeButton { get; set; }

		CustomEntry Phone { get; set; }

		SignUpBottomBar BottomBar { get; set;}

		#endregion

		IIxrirexRestClient RestClient;

		public ActivityIndicator Indicator;

		/// <summary>
		/// A new slide-from-right animation object is built on every read.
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
		public SignUpPhoneNoPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);
			RestClient = DependencyService.Get<IIxrirexRestClient>();

			Phone = new CustomEntry {
				HasBorder = true,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
				Placeholder = "Phone Number",
				Keyboard = Keyboard.Telephone,
				Margin = new Thickness(20),
				TextColor = IxrirexConstants.IXRIREX_BLACK
			};
			// Entry text binds two-way by default, so typed digits are written into
			// CurrentUser.Phone on the view model.
			Phone.SetBinding(Entry.TextProperty, "CurrentUser.Phone");
			// Lets the view model supply the entry's triggers through its Triggers property.
			Phone.SetBinding(VisualElement.TriggersProperty, "Triggers");

			SendCodeButton = new CustomButton {
				Text = "Send Code",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				BorderColor = Color.Transparent,
				Margin = new Thickness(20, 0, 20, 0)
			};
			SendCodeButton.SetBinding(Button.CommandProperty, "PhoneNoSendCodeCommand");

			Indicator = new ActivityIndicator { Color = IxrirexConstants.IXRIREX_GREEN };
			// The spinner runs while the view model's IsBusy is true.
			Indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			BottomBar = new SignUpBottomBar();

			Content = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new Label {
						Text = "Add your phone number",
						TextColor = IxrirexConstants.IXRIREX_BLACK,
						HorizontalTextAlignment = TextAlignment.Center,
						FontAttributes = FontAttributes.Bold,
						FontSize = 20,
						Margin = new Thickness(20, 40, 20, 0)
					},
					Phone,
					SendCodeButton,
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
			// Forces a full garbage collection each time the page leaves the screen.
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
