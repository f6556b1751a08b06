/*
 * Lays out the home videos page as a two-column FlowListView of HomeVideoViewCell tiles, stacked
 * with a "no videos found" message. Items, the tap command and both visibilities bind by name to
 * NewHomePageVideosPageViewModel. That view model always sets the two visibility flags to opposite
 * values, so only the list or the message is visible at a time.
 */
using System;
using System.Reactive.Linq;
using DLToolkit.Forms.Controls;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using FFImageLoading.Forms;
using static IXRIREX.Converter;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using System.Runtime.CompilerServices;
using TwinTechs.Example;

namespace IXRIREX
{
    public class NewHomePageVideosPage : BaseView
    {
        public FlowListView videosListView { get; set; }

        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        public NewHomePageVideosPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;

            // RowHeight uses the same width / 1.3 as HomeVideoViewCell's height, cast to int
            // because RowHeight is an int; a 390-unit-wide screen gives 300.
            videosListView = new FlowListView
            {
                FlowColumnCount = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = (int)(AppHelper.ScreenSize.Width / 1.3),
                SeparatorVisibility = SeparatorVisibility.None,
                FlowColumnTemplate = new DataTemplate(typeof(HomeVideoViewCell))
            };

            var noDataContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children =
                {
                    new Label {Text="no videos found",TextColor=IxrirexConstants.IXRIREX_GREY,FontSize=15,FontFamily=IxrirexConstants.HELVETICA_NEUI,VerticalOptions=LayoutOptions.CenterAndExpand,HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalTextAlignment=TextAlignment.Center,HorizontalTextAlignment=TextAlignment.Center}
                }
            };

            // "Videos" and "VideoDetailsCommand" are view model members; tapping a tile runs that
            // command with the tile's Song as its parameter.
            videosListView.SetBinding(FlowListView.FlowItemsSourceProperty, "Videos");
            videosListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, new Binding("VideoDetailsCommand", BindingMode.Default, null, "."));
            // The view model starts these as true and false, so the empty message shows until the
            // first load sets them from the result.
            noDataContent.SetBinding(IsVisibleProperty, "IsNoDataFoundViewVisible");
            videosListView.SetBinding(IsVisibleProperty, "IsListViewVisible");

            Content = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                   videosListView,
                   noDataContent
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A full garbage collection is requested each time the page leaves view, after the
            // base handler has run.
            System.GC.Collect();
        }
    }
}
