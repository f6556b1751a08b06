/*
 * Draws one square tile of the photo picker: a cached image bound to the item's Photo, with a grey
 * "TAKE PHOTO" panel laid over it. The panel is visible only when the item's IsDefault is true.
 * For the placeholder item Photo is null, so the panel alone fills the tile; for gallery items the
 * panel is hidden and the image shows.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using TwinTechs.Example;

namespace IXRIREX
{
    public class SelectPhotoViewCell : ContentView
    {
        public SelectPhotoViewCell()
        {
            var takePhotoLabel = new Label
            {
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                FontSize = 10,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "TAKE PHOTO"
            };

            var cameraIcon = new SvgCachedImageButton
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = IxrirexConstants.CameraIcon
            };

            var defaultcontent = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY
            };

            defaultcontent.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    cameraIcon,
                    takePhotoLabel
                },
                Spacing = 10
            };

            // Visibility follows IsDefault, so only the placeholder item shows the camera icon and
            // label.
            defaultcontent.SetBinding(IsVisibleProperty, "IsDefault");

            // The image is a square a third of the screen wide (390 / 3 = 130), and AspectFill
            // crops the photo to fill it.
            var image = new CachedImage
            {
                HeightRequest = AppHelper.ScreenSize.Width / 3,
                WidthRequest = AppHelper.ScreenSize.Width / 3,
                Aspect = Aspect.AspectFill,
            };

            image.SetBinding(CachedImage.SourceProperty, "Photo");

            // The grid matches the image's square size; the margin of 3 applies only on top and
            // right, leaving a gap between neighbouring tiles.
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = AppHelper.ScreenSize.Width / 3,
                WidthRequest = AppHelper.ScreenSize.Width / 3,
                Margin = new Thickness(0, 3, 3, 0),
            };

            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            // Both children are added without a row or column, so they share cell 0,0 and the
            // default panel, added second, draws over the image.
            grid.Children.Add(image);
            grid.Children.Add(defaultcontent);

            Content = grid;
        }
    }
}
