/*
 * Builds a collaborator tile from one User: the circular profile picture with a small add badge
 * over its corner, and the name centred below. The picture and name are read once in the
 * constructor, so the tile does not follow later changes to the User, and obj must not be null.
 * Tapping the badge shows a "Coming soon" alert.
 */
using System;

using Xamarin.Forms;

namespace IXRIREX
{
	public class ProjectCollabaratorListViewCell : ContentView
	{
		/// <summary>
		/// The User this tile was built from, assigned once in the constructor.
		/// </summary>
		public User selected { get; set; }

		public IxrirexCircleImage UserImage { get; set; }
		public Label NameLabel { set; get; }
		public SvgCachedImageButton AddImage { get; set; }
		public Frame RemoveImageFrame { get; set; }
  
		public ProjectCollabaratorListViewCell (User obj)
		{
			selected = obj;

			UserImage = new IxrirexCircleImage { Aspect = Aspect.AspectFit, WidthRequest = 50, HeightRequest = 50, HorizontalOptions = LayoutOptions.Center, Source = selected.ProfilePicture };
			// Placing the picture at (5,5) within the absolute layout leaves room around its edge
			// for the badge.
			AbsoluteLayout.SetLayoutBounds(UserImage, new Rectangle(5, 5, 50, 50));

			NameLabel = new Label {
				Text = selected.Name,
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				BackgroundColor = Color.Transparent,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				FontSize = 10,
				LineBreakMode = LineBreakMode.TailTruncation,
				WidthRequest = 50
			};

			AddImage = new SvgCachedImageButton { Aspect = Aspect.AspectFit, WidthRequest = 15, HeightRequest = 15, HorizontalOptions = LayoutOptions.Center, Source=IxrirexConstants.ADDGREENIMG };
			AbsoluteLayout.SetLayoutBounds(AddImage, new Rectangle(1, 1, 15, 15));
			// With proportional position, x and y of 1 put the badge at the bottom-right corner of
			// the layout, while its 15 by 15 size stays absolute.
			AbsoluteLayout.SetLayoutFlags(AddImage, AbsoluteLayoutFlags.PositionProportional);
			AddImage.Clicked += AddCollaboratorTGR_Tapped;

			var absp = new AbsoluteLayout();
			absp.Children.Add(UserImage);
			absp.Children.Add(AddImage);

			//Name Label + image
			StackLayout sp = new StackLayout
			{
				Spacing = 5,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness(10,10,0,10),
				Children = { absp , NameLabel}
			};

			this.Content = sp;
		}

		void AddCollaboratorTGR_Tapped (object sender, EventArgs e)
		{
			// Any exception raised while showing the alert is caught and ignored, so a tap never
			// throws out of this handler.
			try
			{
				Acr.UserDialogs.UserDialogs.Instance.Alert("Coming soon", null, null);
			}
			catch (Exception c)
			{
				
			}
		}
	}
}
