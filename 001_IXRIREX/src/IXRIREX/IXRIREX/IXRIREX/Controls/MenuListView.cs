/*
 * Configures a transparent menu list without separators, with selection turned on. Each row shows
 * an icon next to a title, both read from an IxrirexMenuItem by binding. The DataTemplate builds a
 * fresh ViewCell with its own icon label and title label for every row. Both labels take their
 * colour from the item's TitleColor.
 */
using Xamarin.Forms;

using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class MenuListView : IxrirexListView
    {
        public MenuListView()
        {
            
            SeparatorVisibility = SeparatorVisibility.None;
            VerticalOptions = LayoutOptions.Start;
            BackgroundColor = Color.Transparent;
            RunColorSelect = true;
            AllowsSelection = true;
            SelectedColor = Color.FromRgb(26, 26, 26);
            // RowHeight is an int, so the converted pixel value is truncated toward zero.
            RowHeight = (int)IxrirexConstants.ToPixels(100);


            // The factory runs once per created cell, so rows never share view instances.
            ItemTemplate = new DataTemplate(() =>
            {
                var imageCell = new ViewCell();

                var iconLabel = new IxrirexIconLabel
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IconFontName = IxrirexConstants.FONT_IONICONS,
                    IconSize = IxrirexConstants.ToPixels(48),
                    FontSize = 14,
                    WidthRequest = IxrirexConstants.ToPixels(50),
                };

                // The icon glyph comes from IconSource and is drawn with the Ionicons font set on
                // the label above.
                iconLabel.SetBinding(IconLabel.IconProperty, nameof(IxrirexMenuItem.IconSource));
                // Binding the icon color and the title color to the same TitleColor keeps the two
                // the same colour on every row.
                iconLabel.SetBinding(IconLabel.IconColorProperty, nameof(IxrirexMenuItem.TitleColor));

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                titleLabel.SetBinding(Label.TextProperty, nameof(IxrirexMenuItem.Title));
                titleLabel.SetBinding(Label.TextColorProperty, nameof(IxrirexMenuItem.TitleColor));


                // The left padding of ToPixels(60) indents the icon and title together. A
                // horizontal orientation puts the title to the right of the icon.
                imageCell.View = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(IxrirexConstants.ToPixels(60), 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        iconLabel,
                        titleLabel
                    }
                };

                return imageCell;
            });

        }
    }
}
