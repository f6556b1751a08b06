/*
 * Builds a modal page that shows the privacy policy in a web view under a grey title bar with an X
 * button. The constructor stacks that bar above a scroll view holding a web view that loads
 * IxrirexConstants.PRIVACY_URL. Tapping X pops the page off the modal stack. The page also
 * supplies a short slide-from-right animation and forces a garbage collection each time it
 * disappears.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class PrivacyPage : BaseView, IAnimationPage
	{
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight
		};

		public PrivacyPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
			// only iOS gets 20 units of top padding.
			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);

			BackgroundColor = IxrirexConstants.IXRIREX_GREY;

			var dismissButton = new CustomButton()
			{
				Text = "X",
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = 24,
				HeightRequest = 50,
				WidthRequest = 25,
				AndroidWrapText = true,
			};
			// The handler is async so the pop animation completes without blocking the click
			// callback.
			dismissButton.Clicked += async (sender, e) => {
				await Navigation.PopModalAsync();
			};

			var titleLabel = new Label
			{
				Text = "PRIVACY POLICY",
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 24,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var scroll = new ScrollView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = new WebView()
				{
					Source = IxrirexConstants.PRIVACY_URL,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
				},
			};

			var topBar = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = IxrirexConstants.IXRIREX_GREY,
				Children =
				{
					dismissButton,
					titleLabel,
				}
			};

			// The bar's visibility follows IsTitleBarVisible on the page's binding context; if no
			// source supplies it, the bar keeps its default visible state.
			topBar.SetBinding(IsVisibleProperty, "IsTitleBarVisible");

			var views = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					topBar,
					scroll,
				},
			};

			Content = views;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			System.GC.Collect();
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{

		}


		public void OnAnimationFinished(bool isPopAnimation)
		{


		}
	}
}
