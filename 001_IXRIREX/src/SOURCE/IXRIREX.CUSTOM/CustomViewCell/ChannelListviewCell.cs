/*
 * Builds one tile of a channel grid: the channel's image in a square bordered frame above its name
 * in bold, truncated text. InitializeCell creates the views and wires the frame's click handler.
 * SetupCell fills the image and label from the cell's bound Channel. A click reads the Channel
 * from the clicked view's binding context and pushes a genre page whose view model is initialized
 * with it.
 */
using System;
using XLabs.Forms.Controls;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using FFImageLoading.Forms;

namespace IXRIREX
{
    public class ChannelListViewCell : FastGridCell
    {
        public CachedImage ChannelImage { get; set; }

        public CustomFrame ChannelImageFrame { get; set; }

        public Label NameLabel { get; set; }

        async void SellectChannnelTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The channel comes from the frame's binding context, which it inherits from the
                // cell, so it is the Channel bound to this tile. A sender that is not a
                // ContentView throws here and is caught below.
                var channel = ((ContentView)sender).BindingContext as Channel;
                // ViewFactory builds the GenreViewModel and page pair, and the callback runs Init
                // before the page is pushed.
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(XLabs.Forms.Mvvm.
                                                                   ViewFactory.CreatePage<GenreViewModel, Page>((vm, v) =>
                {
                    vm.Init(channel);
                }) as Page);

            }
            catch (Exception)
            {
                
            }
        }

        protected override void InitializeCell()
        {
            // The frame and the image share this square size. For example, a 400-wide screen gives
            // 400 / 4 - 15 = 85 units per side.
            var defaultImageSize = (AppHelper.ScreenSize.Width / 4) - 15;

            ChannelImage = new CachedImage()
            {
                WidthRequest = defaultImageSize,
                HeightRequest = defaultImageSize,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,

            };

            ChannelImageFrame = new CustomFrame
            {
                HeightRequest = defaultImageSize,
                WidthRequest = defaultImageSize,
                MinimumHeightRequest = defaultImageSize,
                MinimumWidthRequest = defaultImageSize,
                Radius = 0,
                HasBorder = true,
                BorderWidth = 1,
                BorderColor = IxrirexConstants.IXRIREX_MID_GREY,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                Content = ChannelImage
            };

            // The handler is subscribed once, when the cell's views are created. It reads the
            // channel at click time, so a reused cell still opens its current channel.
            ChannelImageFrame.Clicked += SellectChannnelTGR_Tapped;

            NameLabel = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var stack = new StackLayout()
            {
                Spacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    ChannelImageFrame,
                    NameLabel
                }
            };

            this.View = stack;
            this.View.BackgroundColor = Color.White;
            this.View.VerticalOptions = LayoutOptions.CenterAndExpand;
        }

        protected override void SetupCell(bool isRecycled)
        {
            var item = this.BindingContext as Channel;
            // When the binding context is not a Channel, nothing is assigned.
            if (item != null)
            {
                // A null Image becomes an empty string so that Trim cannot throw.
                var sng_image = item?.Image ?? "";
                // Surrounding whitespace is trimmed before the name is appended. For example, an
                // Image of " a.png " gives IXRIREX_API_URL + "/s3/manual/a.png".
                ChannelImage.Source = IxrirexConstants.IXRIREX_API_URL + "/s3/manual/" + sng_image.Trim();
                NameLabel.Text = item.Master;

            }
        }
    }
}
