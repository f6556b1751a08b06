/*
 * Shows a bottom sheet with two recording choices, vocals or video, and sends the user to the
 * matching page. RecordOptionsPopupViewModel carries a single FeedItem. The popup reads that item
 * from its BindingContext when a choice is tapped, so the caller must set that binding context
 * first. Each tap handler closes the popup through PopupNavigation and only then pushes the next
 * page onto the shared IxrirexConstants.IXRIREX_NAV_PAGE. It picks a page without a FeedItem when
 * the item is null, and otherwise initialises the next view model with the item.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Rg.Plugins.Popup.Animations;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using TwinTechs.Extensions;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Svg.Forms;

namespace IXRIREX
{
    /// <summary>
    /// Holds the feed item a recording should start from; both tap handlers take a separate path
    /// when Item is null.
    /// </summary>
    public class RecordOptionsPopupViewModel : ViewModel
    {
        public FeedItem Item { get; set; }

        public RecordOptionsPopupViewModel(FeedItem Item)
        {
            this.Item = Item;
        }
    }

    public class RecordOptionsPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public RecordOptionsPopup()
        {
            // Half-transparent black covers the page behind the sheet, and the move animation
            // below slides the sheet up from the bottom in 200 ms and back down in 200 ms, both
            // linear.
            this.BackgroundColor = Color.Black.MultiplyAlpha(0.5);


            //Animation property overriding
            Animation = new MoveAnimation()
            {
                PositionIn = MoveAnimationOptions.Bottom,
                DurationIn = 200,
                PositionOut = MoveAnimationOptions.Bottom,
                DurationOut = 200,
                EasingIn = Easing.Linear,
                EasingOut = Easing.Linear
            };

            NavigationPage.SetHasNavigationBar(this, false);


            // The two outer columns are Star columns of equal weight, and the middle one is Auto,
            // sized by the divider. On a 360-unit-wide sheet with the 2-unit divider, each option
            // gets (360 - 2) / 2 = 179 units.
            var gridHeader = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1.0, GridUnitType.Auto) }
                }
            };

            // Vocals option; the bottom padding of 48, against 34 on the other sides, places the
            // icon and caption above the centre of the tappable area.
            var audio = new StackLayoutButton
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(34, 34, 34, 48),
                Spacing = 10,
                Children =
                {
                    new SvgCachedImage
                    {
                        // The icon is sized through IxrirexConstants.ToPixelsFloat, and the
                        // dictionary is handed to the SVG source as its text replacement map.
                        Source = new SvgImageSource(IxrirexConstants.MICROPHONEIMG, 0, 0, true, new Dictionary<string, string> { { "#fff", "#fffff" } }),
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = IxrirexConstants.ToPixelsFloat(72),
                        WidthRequest = IxrirexConstants.ToPixelsFloat(72)
                    },
                    new Label
                    {
                        FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                        FontSize=16,
                        TextColor=Color.Black,
                        Text = "Vocals",
                        HorizontalTextAlignment=TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        LineBreakMode=LineBreakMode.TailTruncation,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                                    
                    }
                }
            };
            audio.Clicked += (sender, e) => { RecordAudioTapped(); };

            // Uses the same layout as the vocals option so both halves match; only the icon,
            // caption and handler differ.
            var video = new StackLayoutButton
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(34, 34, 34, 48),
                Spacing = 10,
                Children =
                {
                    new SvgCachedImage
                    {
                        Source = new SvgImageSource(IxrirexConstants.VIDEOWHITEIMG, 0, 0, true, new Dictionary<string, string> { { "#fff", "#fffff" } }),
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = IxrirexConstants.ToPixelsFloat(72),
                        WidthRequest = IxrirexConstants.ToPixelsFloat(72)
                    },
                    new Label
                    {
                        FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                        FontSize=16,
                        TextColor=Color.Black,
                        Text = "Shoot Video",
                        HorizontalTextAlignment=TextAlignment.Center,
                        VerticalTextAlignment=TextAlignment.Center,
                        LineBreakMode=LineBreakMode.TailTruncation,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    }
                }
            };
            video.Clicked += (sender, e) => { RecordVideoTapped(); };

            // Row 0 holds the vocals option in column 0, the divider in column 1 and the video
            // option in column 2.
            gridHeader.Children.Add(audio,0,0 );
            gridHeader.Children.Add(new BoxView { VerticalOptions=LayoutOptions.FillAndExpand, WidthRequest = 2,BackgroundColor= IxrirexConstants.IXRIREX_LIGHT_GREY }, 1, 0);
            gridHeader.Children.Add(video, 2, 0);

            this.Content = gridHeader;
        }
        /// <summary>
        /// Reads the item before awaiting PopAsync, and awaits the pop so the popup is closed
        /// before the next push starts. With no item, the selection global is cleared and project
        /// setup opens. With an item, the trim-beat page opens, and its view model receives the
        /// item through Init before the page is pushed.
        /// </summary>
        async void RecordAudioTapped() {
            FeedItem item = (this.BindingContext as RecordOptionsPopupViewModel).Item;
            await PopupNavigation.PopAsync();
            if (item == null)
            {
                IxrirexConstants.SELECTED_FOR_RECORDING = null;
                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProjectsSetupViewModel, Page>() as Page);
                return;
            }

            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProjectTrimBeatViewModel, Page>((vm, v) => {
                vm.Init(item);
            }) as Page);
        }
        /// <summary>
        /// Follows the same order as the vocals handler but opens the video recording page on both
        /// paths; the item is handed to that page's view model through Init only when it is
        /// present.
        /// </summary>
        async void RecordVideoTapped()
        {
            FeedItem item = (this.BindingContext as RecordOptionsPopupViewModel).Item;
            await PopupNavigation.PopAsync();
            if (item == null)
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<RecordVideoViewModel, Page>() as Page);
                return;
            }

            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<RecordVideoViewModel, Page>((vm, v) => {
                vm.Init(item);
            }) as Page);
        }
    }
}
