/*
 * Draws one search-result row for a Media item: a 50-by-50 thumbnail beside the track title and
 * its producer's nickname, over a one-pixel grey divider. InitializeCell builds the views once.
 * SetupCell points the thumbnail at the current item's image each time the cell gets an item,
 * including reuse of a recycled cell. Each disappearance forces a garbage collection.
 */
using System;
using TwinTechs.Controls;
using Xamarin.Forms;
using FFImageLoading.Forms;
using XLabs.Forms.Controls;
using TwinTechs.Example;

namespace IXRIREX
{
	public class TracksFastViewCell : FastCell
    {
        private Media SearchItem { get; set; }
        private CachedImage TrackThumbImage { get; set; }
        protected ExtendedLabel TrackTitle { get; set; }
        protected ExtendedLabel TrackProducer { get; set; }
        protected IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        protected override void InitializeCell()
        {
            TrackThumbImage = new CachedImage
            {
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250,
                Aspect = Aspect.AspectFill,
                Source = "layer11.png",
                TransparencyEnabled = false,
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg"
            };
            // The literal text shows only until the binding supplies Title. MiddleTruncation keeps
            // the start and end of a long title and drops its middle.
            TrackTitle = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Jump Up On It",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.MiddleTruncation
            };
            TrackTitle.SetBinding(Label.TextProperty, new Binding("Title"));
            TrackProducer = new ExtendedLabel
            {
                Text = "Instrumental.ly",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
            };
            // The nested path User.NickName shows the nickname of the Media's User rather than a
            // field of the Media itself.
            TrackProducer.SetBinding(Label.TextProperty, new Binding("User.NickName"));

            // The inner column requests the whole screen width from AppHelper and is indented 10
            // from the thumbnail.
            var main = new StackLayout
            {
                Padding = new Thickness(15, 10, 15, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    TrackThumbImage,
					new StackLayout { WidthRequest = AppHelper.ScreenSize.Width, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 2, Padding = new Thickness(10, 0, 0, 0), Children = { TrackTitle, TrackProducer } }
				}
            };

			var layout = new StackLayout
            {
				Padding = 0,
				Spacing = 0,
				Children = {
					main,
					new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY }
				}
            };
            View = layout;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GC.Collect();
        }

        protected override void SetupCell(bool isRecycled)
        {
            // A binding context that isn't Media gives null here, and the null-conditional checks
            // below then send it to the not_found branch.
            SearchItem = BindingContext as Media;
			if (!string.IsNullOrWhiteSpace(SearchItem?.Image?.Filename))
			{
				// The error placeholder is the full image without the bucket query, so a failed
				// thumbnail falls back to it. For filename a.jpg, the source ends in
				// /s3/a.jpg?bkt=/images/80w.
				TrackThumbImage.ErrorPlaceholder = IxrirexConstants.IXRIREX_API_URL + "/s3/" + SearchItem?.Image?.Filename;
                TrackThumbImage.Source = IxrirexConstants.IXRIREX_API_URL + "/s3/" + SearchItem?.Image?.Filename + "?bkt=/images/80w";
            }
            else
			{
				// Both branches set the source because a recycled cell would otherwise keep the
				// previous item's thumbnail.
				TrackThumbImage.Source = "not_found.jpg";
            }
        }
    }
}
