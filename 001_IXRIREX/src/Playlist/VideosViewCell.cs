using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TwinTechs.Example;
using TwinTechsFormsExample;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using static IXRIREX.IxrirexConstants;
using Button = Xamarin.Forms.Button;
using Command = Xamarin.Forms.Command;

namespace IXRIREX
{
    /// <summary>
    /// Fixed-size tile that shows one project's image with a "Private" overlay on top when the item
    /// is not published. An image frame and the overlay are placed in the same single grid cell, so
    /// the overlay draws over the image and is shown or hidden by the item's Published value. The
    /// image comes from the item's ProjectImage.Filename, passed through a converter that makes it
    /// into an image source, with placeholder images shown while loading and on failure. A "#"
    /// label with an index label and a bordered frame around them are also built in the
    /// constructor. The tile's size comes from the screen width, so all tiles in a row match.
    /// </summary>
    public class VideosViewCell: ContentView
    {
        /// <summary>
        /// Semi-transparent overlay with a lock icon and "Private" text; exposed as a property so
        /// code outside the constructor can reach it.
        /// </summary>
        public ContentView PrivacyView
        {
            get;
            set;
        }

        public VideosViewCell()
        {
            var noLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The path "." binds the label to the whole binding context, and IndexConverter turns
            // that context into the displayed text.
            noLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.OneWay, new Converter.IndexConverter(), Parent));


            var noLabelNameLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "#"
            };

            var nOLabelLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = { noLabelNameLabel, noLabel }
            };

            var noLabelFrame = new Frame
            {
                Padding = new Thickness(20, 5, 20, 5),
                CornerRadius = 0,
                OutlineColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Content = nOLabelLayout
            };

            PrivacyView = new ContentView()
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.4),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Content = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 2,
                    Children =
                    {
                        new SvgCachedImage()
                        {
                            // The replacement map swaps the colour string "#ffffff" in the SVG for
                            // the hex form of the mid-grey colour, recolouring the lock icon.
                            Source = new SvgImageSource(LockWhiteIcon, 0, 0, true, new Dictionary<string, string>() {{"#ffffff", IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}}),
                            HeightRequest = 15,
                            WidthRequest = 15,
                            VerticalOptions = LayoutOptions.Center
                        },
                        new Label()
                        {
                            FontSize = 12,
                            FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = "Private",
                        }
                    }
                }
            };
            // The negation converter inverts Published, so the overlay shows when Published is
            // false and hides when it is true.
            PrivacyView.SetBinding(ContentView.IsVisibleProperty, "Published", BindingMode.OneWay, new Converter.BooleanNegationConverter());

            var image = new CachedImage()
            {
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.8
            };
            // The converter receives the file name and must return something CachedImage accepts
            // as a source; a null or unresolved value shows the error placeholder.
            image.SetBinding(CachedImage.SourceProperty, "ProjectImage.Filename", BindingMode.Default, new Converter.IxrirexFileToImageUrlConverter());

            var imageFrame = new Frame
            {
                Padding = 0,
                CornerRadius = 0,
                OutlineColor = IXRIREX_LIGHT_GREY,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = image,
                BackgroundColor = Color.Black,
                HeightRequest = AppHelper.ScreenSize.Width / 2
            };

            var stackLayout = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = AppHelper.ScreenSize.Width / 3,
                HeightRequest = AppHelper.ScreenSize.Width / 2,
                Margin = 1,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
            };

            stackLayout.Children.Add(imageFrame, 0, 0);
            // Added after the image frame, so it is drawn on top of it.
            stackLayout.Children.Add(PrivacyView, 0, 0);

            this.Content = stackLayout;
        }

        protected override void OnBindingContextChanged()
        {
            // Calling the base method keeps the bindings above in step with the new context.
            base.OnBindingContextChanged();
            var value = this.BindingContext;
        }
    }
}
