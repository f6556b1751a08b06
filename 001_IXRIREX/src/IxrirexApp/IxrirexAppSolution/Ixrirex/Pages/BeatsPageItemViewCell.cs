/*
 * Changes the hot-beat list cell for the beats page: it hides the cell number, shows likes, fixes
 * the plays column at 50 wide and shows plays and likes in short form.
 */
using System;

using Xamarin.Forms;
using FFImageLoading.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class BeatsPageViewCell : HotBeatListViewCell
	{
		protected override void InitializeCell()
		{
			base.InitializeCell();

			CellNoLabel.IsVisible = false;
			LikesLayout.IsVisible = true;
			PlaysLayout.WidthRequest = 50;
			PlaysLayout.MinimumWidthRequest = 50;
		}

		protected override void SetupCell(bool isRecycled)
		{
			base.SetupCell(isRecycled);

			// Labels update only when the BindingContext is a FeedItem; any other context leaves
			// them as the base setup left them.
			var item = BindingContext as FeedItem;
			if (item != null)
			{
				PlaysLabel.Text = IxrirexConstants.ToSimpleK(item.NumberOfPlays);
				LikesLabel.Text = IxrirexConstants.ToSimpleK(item.LikesCount);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			GC.Collect();
		}

		public BeatsPageViewCell() : base()
		{
		}
	}
}
