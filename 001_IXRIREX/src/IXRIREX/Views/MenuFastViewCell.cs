/*
 * Draws one menu row as an icon and a title side by side. The views are built once in
 * InitializeCell and only refilled in SetupCell, so a recycled cell reuses them with the new
 * item's values.
 */
using TwinTechs.Controls;
using Xamarin.Forms;

namespace IXRIREX
{
	/// <summary>
	/// A row of the drawer (MenuPage): the item's icon and title in its colour, as MenuListView shows them.
	/// </summary>
	public class MenuFastViewCell : FastCell
	{
		IxrirexIconLabel MenuIcon { get; set; }
		Label TitleLabel { get; set; }

		protected override void InitializeCell()
		{
			MenuIcon = new IxrirexIconLabel
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IconFontName = IxrirexConstants.FONT_IONICONS,
				IconSize = IxrirexConstants.ToPixels(48),
				FontSize = 14,
				WidthRequest = IxrirexConstants.ToPixels(50),
			};

			TitleLabel = new Label
			{
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			View = new StackLayout
			{
				Padding = new Thickness(IxrirexConstants.ToPixels(60), 0, 0, 0),
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = { MenuIcon, TitleLabel }
			};
		}

		/// <summary>
		/// When the BindingContext is not an IxrirexMenuItem, the views are left as they were; on a
		/// recycled cell that means the previous item's icon and title. The icon and the title
		/// share TitleColor.
		/// </summary>
		protected override void SetupCell(bool isRecycled)
		{
			var item = BindingContext as IxrirexMenuItem;
			if (item != null)
			{
				MenuIcon.Icon = item.IconSource;
				MenuIcon.IconColor = item.TitleColor;
				TitleLabel.Text = item.Title;
				TitleLabel.TextColor = item.TitleColor;
			}
		}
	}
}
