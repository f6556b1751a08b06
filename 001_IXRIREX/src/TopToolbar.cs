/*
 * Builds a stacked page header with three rows: an empty top strip (FirstLevel), a row holding
 * left icons, a centered title and right icons (SecondLevel), and a 2-unit separator line. Callers
 * reach these parts through public properties to swap icons or title content, and they restyle the
 * bar through the Show, Hide, theme and alpha methods. The navigation bar text color is set on the
 * shared navigation page held in IxrirexConstants, and that step is skipped when the page is null.
 * Most methods dereference parts the constructor creates, so they rely on it having run first.
 */
using Xamarin.Forms;
using TwinTechs.Extensions;

namespace IXRIREX
{
	public class TopToolbar : ContentView
	{
		public StackLayout Title { get; set; }
		public Label TitleLabel { get; set; }

		public StackLayout RightIcons { get; set; }
		public StackLayout LeftIcons { get; set; }

		public StackLayout FirstLevel { get; set; }
		public StackLayout SecondLevel { get; set; }

		public BoxView Saperator { get; set; }

		public void RestoreTitleFontSize()
		{
			TitleLabel.FontSize = 30;
		}

		public void ResetIcons()
		{
			// Empties both icon stacks and sets each width request back to 35, so both sides
			// reserve the same width before new icons are added.
			RightIcons.Children.Clear();
			LeftIcons.Children.Clear();

			RightIcons.WidthRequest = 35;
			LeftIcons.WidthRequest = 35;

		}

		public void ResetTitleSection(bool addLabel = false)
		{
			// Title is accessed with ?., so a null Title makes this a no-op. Passing addLabel as
			// true puts TitleLabel back after custom content has replaced it.
			Title?.Children.Clear();
			if (addLabel)
			{
				Title?.Children.Add(TitleLabel);
			}
		}

		public void SetNavBlack()
		{
			var page = IxrirexConstants.IXRIREX_NAV_PAGE;
			if (page != null)
			{
				page.BarTextColor = Color.Black;
			}
		}

		public void SetThemeTopBar()
		{
			FirstLevel.BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY;
			BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY;
			Saperator.BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
		}

		public void SetAlphaTopBar()
		{
			FirstLevel.BackgroundColor = Color.Transparent;
			// MultiplyAlpha scales the existing alpha, so opaque black becomes 40% opaque. The
			// separator takes the same tint, and the top strip turns fully transparent.
			BackgroundColor = IxrirexConstants.IXRIREX_BLACK.MultiplyAlpha(0.4);
			Saperator.BackgroundColor = IxrirexConstants.IXRIREX_BLACK.MultiplyAlpha(0.4);
		}

		public void ResetFontFamily()
		{
			TitleLabel.FontFamily = IxrirexConstants.IXRIREX_FONT;
		}

		public void Hide()
		{
			SetNavBlack();
			// This height equals the height FirstLevel requests, so the toolbar's requested height
			// covers only the top strip.
			HeightRequest = IxrirexConstants.ToPixels(38);
			FirstLevel.BackgroundColor = Color.White;
		}

		public void SetNavWhite()
		{
			var page = IxrirexConstants.IXRIREX_NAV_PAGE;
			if (page != null)
			{
				page.BarTextColor = Color.White;
			}
		}

		public void Show()
		{
			SetNavBlack();
			FirstLevel.BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY;
			// Restores the full toolbar height; SetThemeTopBar then recolors the strip, the
			// container and the separator.
			HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT_TOTAL;
			SetThemeTopBar();
		}

		public Element PAGE { get; private set; }

		public TopToolbar(Element page)
		{
			PAGE = page;

			BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY;

			var menuButton = new IxrirexIconButton()
			{
				Icon = "\uF394",
				IconColor = Color.White,
				IconFontName = IxrirexConstants.FONT_IONICONS,
				IconSize = 35,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent,
			};

			menuButton.Clicked += (sender, e) =>
			{
				page.GetMasterDetailParentPage().IsPresented = true;
			};

			TitleLabel = new Label
			{
				FontFamily = IxrirexConstants.IXRIREX_FONT,
				Text = "Tunebook.example",
				FontAttributes = FontAttributes.Bold,
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				FontSize = 30,
			};

			var centerContent = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Children = {
					TitleLabel,
				}
			};

			Title = centerContent;

			var leftIcons = new StackLayout
			{
				Padding = Device.OS == TargetPlatform.Android? new Thickness(0,0,0,0) : new Thickness(0, 0, IxrirexConstants.ToPixels(15), 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			LeftIcons = leftIcons;

			var rightIcons = new StackLayout
			{
				Padding = Device.OS == TargetPlatform.Android? new Thickness(0,0,0,0) : new Thickness(0, 0, IxrirexConstants.ToPixels(15), 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			RightIcons = rightIcons;

			// LeftIcons, Title and RightIcons must be assigned before this point because this
			// initializer reads the properties rather than locals; a null child here would break
			// the row.
			var secondLevel = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, 0),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
				Children = {
					LeftIcons,
					new StackLayout
					{
						Padding = new Thickness(0,0, 0, 0),
					    HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children =
						{
							Title,
						}
					},
					RightIcons,
				}
			};

			SecondLevel = secondLevel;

			var firstLevel = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.ToPixels(38),
			};
			FirstLevel = firstLevel;

			var saperator = new BoxView()
			{
				HeightRequest = 2,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			Saperator = saperator;

			// Child order sets the vertical stacking: the strip on top, then the icon and title
			// row, then the separator; Spacing 0 keeps the rows flush.
			var layout = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0, 0, 0, 0),
				Children = 
				{
					FirstLevel,
					SecondLevel,
					Saperator,
				}
			};

			Content = layout;
		}
	}
}
