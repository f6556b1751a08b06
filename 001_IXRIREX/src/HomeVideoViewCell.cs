/*
 * Builds one tile of the two-column home video grid. A cover image is bound to the song's project
 * image filename and overlaid by a darkened strip holding the artist's round picture, a heart icon
 * and the like count. Every visual binds to the Song set as BindingContext.
 * OnBindingContextChanged copies that context into Item so the artist-tap handler can read the
 * artist's id. The tile's height of screen width / 1.3 equals the RowHeight that
 * NewHomePageVideosPage gives its FlowListView, so each image fills its row.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static IXRIREX.Converter;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using TwinTechs.Example;

namespace IXRIREX
{
    public class HomeVideoViewCell : ContentView
    {
        Label LikesLabel { get; set; }

        /// <summary>
        /// Set only in OnBindingContextChanged, so it is null until the first context arrives; the
        /// click handler reads it through ?. for that reason.
        /// </summary>
        public Song Item { get; set; }

        public HomeVideoViewCell()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            var coverImage = new CachedImage
            {
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity=0.8
            };

            // The path walks ProjectImage to its Filename, and IxrirexFileToImageUrlConverter
            // turns that value into the image source; the loading and error placeholder files show
            // while it loads or when it fails.
            coverImage.SetBinding(CachedImage.SourceProperty, "ProjectImage.Filename", converter: new IxrirexFileToImageUrlConverter());

            // Frame height follows the screen width: on a 390-unit-wide screen, 390 / 1.3 = 300.
            var innerContent = new Frame
            {
                Padding = 0,
                CornerRadius = 0,
                OutlineColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = coverImage,
                BackgroundColor = Color.Black,
                HeightRequest = AppHelper.ScreenSize.Width / 1.3,
            };

            LikesLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The Likes value passes through ToSimpleKConverter before it is shown, and the label
            // ends with an ellipsis if the result is too long.
            LikesLabel.SetBinding(Label.TextProperty, "Likes", BindingMode.TwoWay, new ToSimpleKConverter());

            var artistImage = new IxrirexCircleImage
            {
                HeightRequest = IxrirexConstants.ToPixelsFloat(40),
                WidthRequest = IxrirexConstants.ToPixelsFloat(40),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            artistImage.SetBinding(CachedImage.SourceProperty, "Artist.Picture");

            artistImage.Clicked += (sender, e) =>
            {
                // Item?.Artist?.Id sends null instead of throwing when no song or no artist is
                // bound; the "goto-profile" message goes out through MessagingCenter with
                // IxrirexConstants.MESSAGE_PAGE as sender.
                Xamarin.Forms.MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item?.Artist?.Id);
            };

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = IxrirexConstants.IXRIREX_BLACK.MultiplyAlpha(0.2),
                Padding = 10,
                Children =
                {
                    new StackLayout()
                    {
                        // EndAndExpand pushes this row to the bottom of the overlay; the heart SVG
                        // swaps its "#ffffff" colour for the hex string of Color.White through the
                        // replacement dictionary.
                        VerticalOptions=LayoutOptions.EndAndExpand,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Orientation=StackOrientation.Horizontal,
                        Children=
                        {
                            artistImage,
                            new FFImageLoading.Svg.Forms.SvgCachedImage()
                            {
                                Source = new FFImageLoading.Svg.Forms.SvgImageSource(IxrirexConstants.HeartOutlineIcon, 0, 0, true, new Dictionary<string, string> { { "#ffffff", IxrirexConstants.GetHexString(Color.White) } }),
                                HeightRequest=12,
                                WidthRequest=12,
                                VerticalOptions=LayoutOptions.Center,
                                HorizontalOptions=LayoutOptions.EndAndExpand
                            },
                            LikesLabel
                        }
                    }
                }
            };

            // Width is half the screen for the two columns (390 / 2 = 195), and height is the same
            // width / 1.3 used by the image frame.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = AppHelper.ScreenSize.Width/2,
                HeightRequest = AppHelper.ScreenSize.Width/1.3,
                Margin = 1
            };
            // A single auto-sized row holds both layers.
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            // Both children share cell 0,0; content is added second, so the darkened strip draws
            // over the cover image.
            grid.Children.Add(innerContent, 0, 0);
            grid.Children.Add(content, 0, 0);
            Content = grid;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cast throws InvalidCastException if the context is not a Song; a null context
            // simply leaves Item null.
            Item = (Song)BindingContext;
        }
    }
}
