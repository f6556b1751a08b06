/*
 * Builds a page with a busy indicator above a list of channels, bound to IsBusy and Channels on
 * the binding context, with each item drawn by ChannelListViewCell. Each time the page appears it
 * publishes a screen event tagged with page "channel" through MessagingCenter. Each time it
 * disappears it forces a garbage collection.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs.Example;

namespace IXRIREX
{
	public class ChannelPage : BaseView
    {
        readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50) { IsVisible = true };

        public ChannelPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The indicator's visibility follows IsBusy on whatever binding context is set, so it
            // hides when that flag turns false.
            LoadingIndicator.SetBinding(IsVisibleProperty, new Binding("IsBusy"));
            // OnPlatform gives 5 for every platform, so the top inset is 5 on all devices.
            Padding = new Thickness(10, Device.OnPlatform(5,5,5), 10, 5);

			var channelListView = new ListView
			{
				IsVisible = true,
				BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 210,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(ChannelListViewCell))
            };
            // Rows come from the Channels collection of the binding context.
            channelListView.SetBinding(ListView.ItemsSourceProperty, new Binding("Channels"));
            channelListView.ItemSelected += (sender, e) =>
			{
                return;
			};

			var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0,0,0,0),
                Children = {
                    LoadingIndicator,
					channelListView,
                }
            };

            Content = stack;

            Appearing += (sender, e) => MessagingCenter.Send(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent{ EventType= IxrirexMixEventType.Screen, Properties = new System.Collections.Generic.Dictionary<string, object> { { "page", "channel" } } });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GC.Collect();
        }
    }
}
