/*
 * Builds a modal page that shows the terms and conditions in a web view under a grey title bar
 * with an X dismiss button. The constructor places the bar above a scroll view whose web view
 * loads IxrirexConstants.TERMS_URL. Pressing X awaits PopModalAsync to close the page. The class
 * also exposes a short slide-in-from-right animation, and it triggers a garbage collection
 * whenever the page disappears.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class TermsPage : BaseView, IAnimationPage
	{
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight
		};

		public TermsPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			// OnPlatform values are given as iOS, Android and Windows Phone, so a 20-unit top
			// inset applies on iOS alone.
			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);

			BackgroundColor = IxrirexConstants.IXRIREX_GREY;

			var dismissButton = new CustomButton()
			{
				Text = "X",
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = 24,
				BorderRadius = 0,
				HeightRequest = 50,
				AndroidWrapText = true,
				WidthRequest = 25,
			};
			dismissButton.Clicked += async (sender, e) => {
				await Navigation.PopModalAsync();
			};

			var titleLabel = new Label
			{
				Text = "TERMS AND CONDITIONS",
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
					Source = IxrirexConstants.TERMS_URL,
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

			// Binds the bar's IsVisible to IsTitleBarVisible on whatever binding context the page
			// carries; a missing property leaves the bar shown.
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
