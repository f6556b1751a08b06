/*
 * Renders one tag as a list row: a fixed grey "#" glyph beside a bold label, with a one-pixel grey
 * divider underneath. InitializeCell builds the view tree once and keeps the label in TagName.
 * SetupCell then only rewrites that label's text from the bound Tag, so recycled cells reuse the
 * same controls.
 */
using System;
using Xamarin.Forms;
using XLabs.Ioc;
using TwinTechs.Controls;

namespace IXRIREX
{
    public class TagFastViewCell :  FastCell
    {
        /// <summary>
        /// Held so SetupCell can change the text without rebuilding the layout on each bind.
        /// </summary>
        Label TagName { get; set; }

        protected override void InitializeCell()
        {
            TagName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                HorizontalTextAlignment = TextAlignment.Start
            };

            View = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = {
                    new StackLayout
                    {
                        Padding = new Thickness(15, 10, 15, 10),
                        Spacing = 15,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            new Label
                            {
                                // A fixed 50 by 50 box, so tag names start at the same x whatever
                                // their length.
                                HorizontalOptions = LayoutOptions.Start,
                                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 22,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                                Text = "#",
                                WidthRequest = 50,
                                HeightRequest = 50,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center
                            },
                            TagName,
                        }
                    },
                    new BoxView{
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                    },
                }
            };
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection every time this cell leaves the screen, so fast
            // scrolling triggers many collections.
            GC.Collect();
        }
        protected override void SetupCell(bool isRecycled)
        {
            // A context that is not a Tag is skipped. The label then keeps its earlier text, which
            // on a recycled cell belongs to the previous row.
            var context = BindingContext as Tag;
            if (context != null)
            {
                // Shows the Id, not the Name: an Id of "music" becomes "#music".
                TagName.Text = "#"+context?.Id;
            }
        }
    }
}
