/*
 * Builds the sign-up step that lists producers to follow, with a Skip link at the top, a header,
 * the producer list and a Done button at the bottom. The page gets its data and actions by binding
 * names against its BindingContext: the list's items come from "Producers", Skip uses
 * "SkipCommand" and Done uses "DoneCommand". Each row is drawn by SignUpProducerListViewCell, and
 * tapping a row only shows an alert. The page slides in from the right through the animation it
 * exposes.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using TwinTechs.Example;
using TwinTechs.Controls;
using FFImageLoading.Forms;
using Acr.UserDialogs;

namespace IXRIREX
{
	public class SignUpFollowProducersPage : BaseView, IAnimationPage
	{
		/// <summary>
		/// Expression-bodied property, so every read builds a new animation object rather than
		/// returning a shared one.
		/// </summary>
		public IPageAnimation PageAnimation => new SlidePageAnimation()
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight
		};

		public SignUpFollowProducersPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			// The native navigation bar is hidden, so the Skip row at the top of the content is
			// the only header control.
			NavigationPage.SetHasNavigationBar(this, false);

			var SkipButton = new LabelButton()
			{
				HorizontalOptions = LayoutOptions.Center,
				Text = "Skip",
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};

			// The command is bound on the LabelButton's tap gesture recognizer, not on the
			// LabelButton itself, and it resolves by name against the page's BindingContext.
			SkipButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "SkipCommand");

			var SkipStackLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Horizontal,
				Spacing = 5,
				Padding = new Thickness(10, 20, 10, 10),
				Children =
				{
					SkipButton
				}
			};

			var HeaderLabel = new Label()
			{
				Text = "Follow Producers",
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				BackgroundColor = Color.Transparent,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 20,
				HeightRequest = IxrirexConstants.ToPixels(60),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};

			var SubHeaderLabel = new Label()
			{
				Text = "Follow some producers on our app, and get updated when they post new beats!",
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				BackgroundColor = Color.Transparent,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.None,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
			};

			StackLayout TextStackLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(20, 20, 20, 10),
				Children = { HeaderLabel, SubHeaderLabel }
			};

			var ProducerListView = new IxrirexListView()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				SeparatorColor = IxrirexConstants.IXRIREX_GREY,
				HasUnevenRows = true,
				RowHeight = (int)((AppHelper.ScreenSize.Width / 6) + 20),
				ItemTemplate = new DataTemplate(typeof(SignUpProducerListViewCell)),
				SeparatorVisibility = SeparatorVisibility.None,
				AllowsSelection = true
			};

			// Tapping a row only shows an alert, and any exception the dialog throws is discarded.
			ProducerListView.ItemTapped += (sender, e) =>
			{
				try
				{
					UserDialogs.Instance.Alert("Coming Soon");
				}
				catch (Exception) { }
			};

			ProducerListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Producers", BindingMode.Default);

			var DoneButton = new Button()
			{
				Text = "Done",
				TextColor = Color.White,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				BorderRadius = 0,
				IsEnabled = true,
			};

			DoneButton.SetBinding(Button.CommandProperty, "DoneCommand");

			// Child order sets the vertical layout: Skip row, texts, the list, then the Done
			// button pinned under the list.
			var contentView = new StackLayout() { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), Children = { SkipStackLayout, TextStackLayout, ProducerListView, DoneButton } };

			Content = contentView;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// A full garbage collection is forced every time the page leaves the screen.
			GC.Collect();
		}

		/// <summary>
		/// Empty bodies that satisfy IAnimationPage; nothing happens when the slide animation
		/// starts or ends.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}
