/*
 * Renders one search-result row in a list: a 50x50 thumbnail, the title and producer name, and an
 * action area. InitializeCell builds the controls once per cell. SetupCell runs for each bound
 * item and sets only the thumbnail, while the two labels follow the binding context through their
 * bindings.
 */
using System;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Splat;
using TwinTechs.Controls;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
	public class SearchViewCell : FastCell
	{

		protected IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		//Exposed Controls
		protected StackLayout ActionLayout { get; set; }
		protected ExtendedLabel TrackTitle { get; set; }
		protected ExtendedLabel TrackProducer { get; set; }
		CachedImage TrackThumbImage { get; set; }

		Media SearchItem { get; set; }

		protected override void InitializeCell()
		{
			// With RetryCount 0 a failed load goes straight to ErrorPlaceholder; the sample source
			// shown here is replaced in SetupCell.
			TrackThumbImage = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				Source = "layer11.png",
				HeightRequest = 50,
				WidthRequest = 50,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				DownsampleToViewSize = true,
				RetryCount = 0,
				RetryDelay = 250,
				TransparencyEnabled = false,
				LoadingPlaceholder = "loading.jpg",
				ErrorPlaceholder = "not_found.jpg"
			};

			TrackTitle = new ExtendedLabel
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "Jump Up On It",
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
			};

			// The binding replaces the sample text once a BindingContext is set; the producer
			// label below works the same way through the nested path User.NickName.
			TrackTitle.SetBinding(Label.TextProperty, "Title");

			TrackProducer = new ExtendedLabel
			{
				Text = "Instrumental.ly",
				TextColor = Color.Gray,
				FontSize = 11
			};

			TrackProducer.SetBinding(Label.TextProperty, "User.NickName");


			var likeButton = new IxrirexIconButton
			{
				Icon = "\uF08A",
				IconColor = IxrirexConstants.IXRIREX_MID_GREY,
				IconSize = 25,
				BackgroundColor = Color.Transparent
			};

			// The toggle state lives only in the glyph: each click compares the current Icon with
			// the first code and flips between the two codes and colors, and nothing is written to
			// the bound item. The cart button below follows the same pattern.
			likeButton.Clicked += (sender, e) =>
			{
				if (likeButton.Icon.Equals("\uF08A"))
				{
					likeButton.IconColor = IxrirexConstants.IXRIREX_HEART_RED;
					likeButton.Icon = "\uF004";
				}
				else
				{
					likeButton.IconColor = IxrirexConstants.IXRIREX_MID_GREY;
					likeButton.Icon = "\uF08A";
				}
			};

			var cartButton = new IxrirexIconButton
			{
				Icon = "\uF07A",
				IconSize = 25,
				IconColor = IxrirexConstants.IXRIREX_MID_GREY,
				BackgroundColor = Color.Transparent
			};

			cartButton.Clicked += (sender, e) =>
			{
				if (cartButton.Icon.Equals("\uF07A"))
				{
					cartButton.IconColor = IxrirexConstants.IXRIREX_GOLD;
					cartButton.Icon = "\uF217";
				}
				else
				{
					cartButton.IconColor = IxrirexConstants.IXRIREX_MID_GREY;
					cartButton.Icon = "\uF07A";
				}
			};

			ActionLayout = new StackLayout { Orientation = StackOrientation.Horizontal, WidthRequest = 60 };
			View = new StackLayout
			{
				Padding = new Thickness(5, 5, 10, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,

				Children = {
					TrackThumbImage,
					new StackLayout{
						WidthRequest = AppHelper.ScreenSize.Width,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = 2,
						Padding = new Thickness(2),
						Children =
						{
							TrackTitle,
							TrackProducer
						}
					},
					ActionLayout
				}
			};
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Forces a full garbage collection every time the cell disappears.
			GC.Collect();
		}
		/// <summary>
		/// A null or non-Media BindingContext leaves SearchItem null, which falls through to
		/// not_found.jpg. For a file named a.jpg the source becomes
		/// API_URL/s3/a.jpg?bkt=/images/80w, and the error placeholder is the same URL without the
		/// query, so a failed sized image falls back to the plain one.
		/// </summary>
		protected override void SetupCell(bool isRecycled)
		{
			SearchItem = (BindingContext as Media);
			if (!string.IsNullOrWhiteSpace(SearchItem?.Image?.Filename))
			{
				TrackThumbImage.ErrorPlaceholder = IxrirexConstants.IXRIREX_API_URL + "/s3/" + SearchItem?.Image?.Filename;
				TrackThumbImage.Source = IxrirexConstants.IXRIREX_API_URL + "/s3/" + SearchItem?.Image?.Filename + "?bkt=/images/80w";
			}
			else
			{
				TrackThumbImage.Source = "not_found.jpg";
			}
		}
	}
}
