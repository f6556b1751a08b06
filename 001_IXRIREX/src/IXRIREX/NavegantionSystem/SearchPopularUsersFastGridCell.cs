using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
	/// <summary>
	/// Search popular users grid cell.
	/// </summary>
	public class SearchPopularUsersFastGridCell : FastGridCell
	{
		//user image
		IxrirexCircleImage UserImage { get; set; }
		//user label
		ExtendedLabel UserLabel { get; set; }

		//item
		User Item { get; set; }

		/// <summary>
		/// Initialize Cell.
		/// </summary>
		protected override void InitializeCell()
		{
			//user image
			UserImage = new IxrirexCircleImage
			{
				BackgroundColor = Color.White,
				HeightRequest = IxrirexConstants.ToPixels(164),
				WidthRequest = IxrirexConstants.ToPixels(164),
				Aspect = Aspect.AspectFill,
				Source = "ProfileDefaultImage.jpg"
			};

			//init the user label
			UserLabel = new ExtendedLabel
			{
				BackgroundColor = Color.White,
				FontSize = 12,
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
				Children = { UserImage, UserLabel }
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
				Xamarin.Forms.MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item.Id);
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
			Item = BindingContext as User; 

			//check it
			if (Item != null)
			{
				//task
				if (Item.Picture != null)
				{
					//set user image
					UserImage.Source = new UriImageSource { Uri = new Uri(Item.Picture), CachingEnabled = true, CacheValidity = TimeSpan.FromMinutes(5) };
				}
				else
				{
					// A cell can be recycled for another user through SetupCell. Setting the
					// default image explicitly stops a user with no Picture from showing the
					// previous user's photo.
					UserImage.Source = "ProfileDefaultImage.jpg";
				}

				//user name
				UserLabel.Text = IxrirexConstants.Truncate(Item?.NickName, 9);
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
