/*
 * Builds, entirely in code, a bordered card that shows a track's poster above a small grid holding
 * a play button, the track title and the profile name. Every shown value comes from a binding, so
 * the bound item must expose TrackPosterUrl, PlayButtonSource, TrackTitle and ProfileName.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using CarouselView = XLabs.Forms.Controls.CarouselView;
using XLabs.Forms.Controls;
using Xamarin.Forms;

namespace IXRIREX
{
    public class ProjectSearchMusicViewCell : Xamarin.Forms.ContentView
    {
        public ProjectSearchMusicViewCell()
        {
            // A flat, square-cornered frame with a black border that is 1 unit wide on Android and
            // 2 elsewhere; the padding is left 5, top 7, right 5 and bottom 15.
            CustomFrame frame = new CustomFrame()
            {
                HasShadow = false,
                Radius = 0,
                HasBorder = true,
                BorderWidth = Device.OS == TargetPlatform.Android? 1 : 2,
                BorderColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(5, 7, 5, 15),
                Margin = 5
            };
            // The first column sizes to its content, the 33-wide play button, and the second
            // column takes all the remaining width; three auto-height rows are declared.
            Grid grid = new Grid
            {
                ColumnDefinitions =
        {
            new ColumnDefinition {Width = new GridLength(1,GridUnitType.Auto)},
            new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)}
        },
                RowDefinitions =
        {
            new RowDefinition {Height = new GridLength(1,GridUnitType.Auto)},
            new RowDefinition {Height = new GridLength(1,GridUnitType.Auto)},
            new RowDefinition {Height = new GridLength(1,GridUnitType.Auto)},
        },
                RowSpacing = 2,
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Fills the card width at a requested 100 by 130 size and stretches the image rather
            // than keeping its ratio, with local placeholders shown while loading or on failure.
            CachedImageButton poster = new CachedImageButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
                WidthRequest = 100,
                HeightRequest = 130,
                Aspect = Aspect.Fill
            };
            poster.SetBinding(CachedImageButton.SourceProperty, "TrackPosterUrl");

            poster.Clicked += (s, e) =>
            {
                var bindingContext = this.Parent.Parent.Parent.BindingContext;
            };

            IxrirexCircleImage playButton = new IxrirexCircleImage()
            {
                HeightRequest = 30,
                WidthRequest = 33,
                MinimumHeightRequest = 30,
                MinimumWidthRequest = 33
            };

            // The binding is OneWay, so a change on the bound item updates the icon, but the image
            // never writes a value back.
            playButton.SetBinding(IxrirexCircleImage.SourceProperty, "PlayButtonSource", BindingMode.OneWay);

            playButton.Clicked += (s, e) =>
            {
                var bindingContext = this.Parent.Parent.Parent.BindingContext;
            };

            // Long titles are cut off at the end instead of wrapping.
            var trackTitleLabel = new ExtendedLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontName = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FriendlyFontName = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD
            };
            trackTitleLabel.SetBinding(ExtendedLabel.TextProperty, "TrackTitle");

            var profileNameLabel = new ExtendedLabel
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
            };
            profileNameLabel.SetBinding(ExtendedLabel.TextProperty, "ProfileName");


            // The play button sits in column 0 across rows 0 and 1, so it lines up beside both the
            // title in row 0 and the profile name in row 1.
            grid.Children.Add(playButton, 0, 0);
            Grid.SetRowSpan(playButton, 2);
            grid.Children.Add(trackTitleLabel, 1, 0);
            grid.Children.Add(profileNameLabel, 1, 1);

            // Places the poster above the grid, with 5 units between them and 5 units of padding
            // around the stack.
            StackLayout stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 5,
                Spacing = 5,
                Children =
                {
                    poster,
                    grid
                }
            };
            frame.Content = stack;
            Content = frame;
        }
    }
}
