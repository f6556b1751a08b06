/*
 * Shows a two-column grid of online music items, like the phone music page but with incremental
 * loading. Besides Music and AlbumTappedCommand, it binds MusicAppearing for each item shown, and
 * the MusicInfinite and MusicInfiniteEnabled flags that drive FlowListView's infinite-loading
 * state.
 */
using System;
using DLToolkit.Forms.Controls;
using Plugin.MediaManager;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using static TwinTechs.Example.AppHelper;

namespace IXRIREX
{
	public class ProjectsOnlineLibraryPage : BaseView
	{
		FlowListView OnlineMusicListView { get; set; }

		public ProjectsOnlineLibraryPage()
		{
			#region TopHalf
			int z = Device.OS == TargetPlatform.Android ? 60 : 40;

			// Row height is half the screen width plus 60 on Android or 40 elsewhere, e.g. 320
			// wide on iOS gives 160 + 40 = 200.
			int y = (int)(ScreenSize.Width / 2) + z;

			OnlineMusicListView = new FlowListView()
			{
				Margin = new Thickness(0, 10, 0, 10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FlowColumnCount = 2,
				RowHeight = y,
				SeparatorVisibility = SeparatorVisibility.None,
				FlowColumnTemplate = new DataTemplate(typeof(ProjectSelectMusicCell)),
			};

			OnlineMusicListView.SetBinding(FlowListView.FlowItemsSourceProperty, "Music");
			OnlineMusicListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, "AlbumTappedCommand");
			OnlineMusicListView.SetBinding(FlowListView.FlowItemAppearingCommandProperty, "MusicAppearing");

			// MusicInfinite reports a load in progress and MusicInfiniteEnabled turns infinite
			// loading on or off; both come from the view model.
			OnlineMusicListView.SetBinding(FlowListView.FlowIsLoadingInfiniteProperty, "MusicInfinite");
			OnlineMusicListView.SetBinding(FlowListView.FlowIsLoadingInfiniteEnabledProperty, "MusicInfiniteEnabled");
			#endregion

			var StackLayout = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0),
				Children =
				{
					OnlineMusicListView
				}
			};

			Content = StackLayout;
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
}
