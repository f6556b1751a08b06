/*
 * Shows a three-column grid of videos taken from the bound view model's Videos collection, plus a
 * "no videos created" label that the view model toggles against the grid. Tapping a cell runs the
 * view model's ViewVideoCommand with the tapped item. The label and grid sit in a stack inside a
 * scroll view. The subclasses reuse this layout, and the profile variant switches to its own cell
 * template.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs.Example;
using XLabs.Forms.Controls;
using DLToolkit.Forms.Controls;

namespace IXRIREX
{
	public class VideosPage : BaseView
    {
        public FlowListView videosListView { get; set; }
        public VideosPage()
        {
            // Each cell in a row is built from VideosViewCell. Rows are half the screen width
            // tall, and the cast applies before the division, so a width of 375.5 gives 375 / 2 =
            // 187 in integer math.
            videosListView = new FlowListView
            {
                FlowColumnCount = 3,                
                HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,                 
                RowHeight = (int)AppHelper.ScreenSize.Width / 2,
                SeparatorVisibility = SeparatorVisibility.None,
                FlowColumnTemplate = new DataTemplate(typeof(VideosViewCell))
            };

            StackLayout noDataView = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children =
                {
                    new Label
                    {
                        Text = "no videos created", 
                        TextColor = IxrirexConstants.IXRIREX_GREY, 
                        FontSize = 15, 
                        FontFamily = IxrirexConstants.HELVETICA_NEUI, 
                        VerticalOptions = LayoutOptions.CenterAndExpand, 
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment= TextAlignment.Center
                    }
                }
            };
            // Bound two-way, so a change to the label's visibility on the view side flows back to
            // the view model.
            noDataView.SetBinding(IsVisibleProperty, "IsNoDataFoundViewVisible", BindingMode.TwoWay);

            // The whole stack, including the empty-state label, scrolls as one unit.
            ScrollView scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            videosListView.SetBinding(FlowListView.FlowItemsSourceProperty, "Videos");
            // The command receives the tapped item as its parameter.
            videosListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, new Binding("ViewVideoCommand", converterParameter: "."));

            videosListView.SetBinding(IsVisibleProperty, "IsListViewVisible");

            StackLayout content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    noDataView,
                    videosListView
                }
            };
            scrollView.Content = content;
            Content = scrollView;
		}


		protected override void OnAppearing()
        {
            base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
		}
	}

	/// <summary>
	/// This class and the ones below only call the base handlers, so they keep VideosPage's
	/// appearing and disappearing behaviour.
	/// </summary>
	public class GenrePageVideosPage : VideosPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();
			
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			
		}

	}

	public class HashTagBeatsPageVideosPage : VideosPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();
			
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			
		}
	}

	public class BeatDetailsPageVideosPage : VideosPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();
			
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			
		}
	}

	public class SongDetailsPageVideosPage : VideosPage
    {
		protected override void OnAppearing()
		{
			base.OnAppearing();
			
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			
		}
	}    

	public class ProfilePageVideosPage : VideosPage
	{
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Replaces the column template on every appearance, so profile videos are drawn with
			// ProfileVideoViewCell instead of VideosViewCell.
			videosListView.FlowColumnTemplate = new DataTemplate(typeof(ProfileVideoViewCell));
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			
		}
	}
}
