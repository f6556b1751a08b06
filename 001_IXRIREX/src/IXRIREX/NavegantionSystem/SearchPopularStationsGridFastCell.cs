using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using TwinTechs.Controls;

namespace IXRIREX
{
	/// <summary>
	/// Search popular stations grid cell.
	/// </summary>
	public class SearchPopularStationsGridFastCell : FastGridCell
	{
		//station image
		FastImage StationImage { get; set; }
		//station label
		Label StationLabel { get; set; }

		//item
		Tag Item { get; set; }

		/// <summary>
		/// Initialize Cell.
		/// </summary>
		protected override void InitializeCell()
		{
			//station image
			StationImage = new FastImage
			{
				BackgroundColor = Color.White,
				HeightRequest = IxrirexConstants.ToPixels(164),
				WidthRequest = IxrirexConstants.ToPixels(164),
				Aspect = Aspect.AspectFill
			};

			//init the station label
			StationLabel = new ExtendedLabel
			{
				BackgroundColor = Color.White,
				FontSize = 12,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};

			//int it
			var stack = new StackLayoutButton
			{
				Padding = new Thickness(0, 0, 10, 0),
				BackgroundColor = Color.White,
				Spacing = 5,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { StationImage, StationLabel }
			};

			//clicked
			stack.Clicked += delegate (object sender, EventArgs e)
			{
				//check it
				if (e == null)
				{
					//return
					return;
				}

				//send it
				Xamarin.Forms.MessagingCenter.Send<MessagingPage, Tag>(IxrirexConstants.MESSAGE_PAGE, "ixrirex-tag-item", Item);
			};

			//view
			View = stack;
		}

		/// <summary>
		/// Call when [disappearing].
		/// </summary>
		protected override void OnDisappearing()
		{
			//base
			base.OnDisappearing();

			//gc
			GC.Collect();
		}

		/// <summary>
		/// Setups the cell.
		/// </summary>
		/// <param name="isRecycled">If set to <c>true</c> is recycled.</param>
		protected override void SetupCell(bool isRecycled)
		{
			//task
			Item = BindingContext as Tag;

			//check it
			if (Item != null)
			{
				//set station image
				StationImage.ImageUrl = IxrirexConstants.IXRIREX_API_URL + "/s3/" + Item?.Image?.Filename;

				//tag name
				StationLabel.Text = "#" + IxrirexConstants.Truncate(Item?.Id, 8);
			}
		}

		/// <summary>
		/// Raises the scroll event.
		/// </summary>
		/// <param name="contentOffset">Content offset.</param>
		/// <param name="cellLocation">Cell location.</param>
		public override void OnScroll(Point contentOffset, Point cellLocation)
		{

		}
	}
}
