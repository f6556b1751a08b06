/*
 * Builds a footer for the sign-up pages. A 2-unit grey rule sits above a centered, padded row
 * holding a grey prompt and a green tappable label. The two are stacked with no gap and pinned to
 * the end of the footer's space.
 */
using System;

using Xamarin.Forms;

namespace IXRIREX
{
	public class SignUpBottomBar : ContentView
	{
		public SignUpBottomBar()
		{
			BoxView lineBox = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
				HeightRequest = 2
			};

			Label haveAcctLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				Text = "Already have an account?",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};

			LabelButton signUpLabel = new LabelButton
			{
				HorizontalOptions = LayoutOptions.Center,
				Text = "Sign In.",
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14

			};
						
			// Tapping shows only a "Coming Soon!" alert on the application's current main page,
			// with an empty title; no navigation happens.
			signUpLabel.Clicked += ((object sender, EventArgs e) => {
				Application.Current.MainPage.DisplayAlert("", "Coming Soon!", "OK");
				return;
			});

			StackLayout acctLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Horizontal,
				Spacing = 5,
				Padding = 10,
				Children =
				{
					haveAcctLabel,
					signUpLabel
				}
			};


			// Spacing 0 keeps the rule directly on top of the label row.
			StackLayout bottomBarLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Spacing = 0,
				Children =
				{
					lineBox,
					acctLayout,
				}
			};

			Content = bottomBarLayout;

		}
	}
}
