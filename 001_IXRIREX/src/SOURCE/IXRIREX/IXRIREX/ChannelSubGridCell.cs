/*
 * Grid cell that shows a ChannelSub as a poster image above a bold title. InitializeCell builds
 * the views once, and SetupCell fills them from the binding context each time the cell is bound or
 * recycled, building the poster address from the API base URL.
 */
using System;

using Xamarin.Forms;

using XLabs;
using XLabs.Forms;
using XLabs.Forms.Controls;

using FFImageLoading.Forms;

namespace IXRIREX
{
	public class ChannelSubGridCell : FastGridCell
	{
		private CachedImage PosterImage { get; set; }
		private Label Title { get;set;}

		protected override void InitializeCell ()
		{
			Title = new ExtendedLabel {
				FontSize = 15,
				FontAttributes = FontAttributes.Bold,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				BackgroundColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(3, 0, 0, 0)
			};

			// Downsampling to the 280-unit request size keeps decoded bitmaps small, and with
			// RetryCount at 0 a failed load goes straight to the error placeholder.
			PosterImage = new CachedImage {
				BackgroundColor = Color.White,
				WidthRequest = IxrirexConstants.ToPixels (280),
				HeightRequest = IxrirexConstants.ToPixels (280),
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				DownsampleToViewSize = true,
				RetryCount = 0,
				RetryDelay = 250,
				BitmapOptimizations = true,
				LoadingPlaceholder = "loading.jpg",
				ErrorPlaceholder = "not_found.jpg"
			};

			StackLayout SubView = new StackLayout
			{
				BackgroundColor = Color.White,
				HeightRequest = CellSize.Height,
				WidthRequest = CellSize.Width,
				Spacing = 0,
				Children =
				{
					PosterImage,
					Title
				},
				Padding = new Thickness(0),
				Margin = new Thickness(0)
			};

			View = SubView;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			GC.Collect();
		}

		protected override void SetupCell (bool isRecycled)
		{
			var channelSub = BindingContext as ChannelSub;

			// Any other binding context leaves the previous title and image in place.
			if (channelSub != null)
			{
				Title.Text = channelSub.Name;

				if (!String.IsNullOrWhiteSpace (channelSub.Posterimage))
				{
					// The trimmed name sits between "/s3/" and the bucket query, so " a.jpg "
					// gives IXRIREX_API_URL + "/s3/a.jpg?bkt=/tracks/images/manual".
					PosterImage.Source = IxrirexConstants.IXRIREX_API_URL + "/s3/" + channelSub.Posterimage.Trim () + "?bkt=/tracks/images/manual";
				}
				else
				{
					PosterImage.Source = "not_found.jpg";
				}
			}
		}
	}
}
