/*
 * Builds the main screen as five pages, with the projects page built without the toolbars. The
 * others are created with one shared top toolbar and one shared bottom bar. A PageViewContainer
 * shows one page at a time, with the bottom bar stacked beneath it. The bar's PageChange event
 * swaps the shown page by index and keeps the bar visible and attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using TwinTechs.Controls;

namespace IXRIREX
{
	public class MainTabbedPage : BaseView
	{
		

		public MainTabbedPage()
		{
			this.BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);

			this.BindingContext = new MainTabbedViewModel(); 

			var topBanner = new TopToolbar(this);
			var bottomBanner = new BottomBar();

			// The list order fixes the tab indexes: 0 home, 1 search, 2 projects, 3 notifications,
			// 4 profile.
			List<Page> Children = new List<Page>();

			Children.Add(ViewFactory.CreatePage<NewHomeViewModel, Page>(null, topBanner, bottomBanner) as Page);

			Children.Add(ViewFactory.CreatePage<SearchSongViewModel, Page>(null, topBanner, bottomBanner) as Page);

			Children.Add(ViewFactory.CreatePage<ProjectsViewModel, Page>() as Page);

			Children.Add(ViewFactory.CreatePage<NotificationsViewModel, Page>(null, topBanner, bottomBanner) as Page);

			Children.Add(ViewFactory.CreatePage<ProfileViewModel, Page>(null, topBanner, bottomBanner) as Page);


			var page = new PageViewContainer()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			// The initial page is taken from the bar's CurrentPageIndex; ElementAt throws if that
			// index is outside 0 to 4.
			page.Content = Children.ElementAt((int)bottomBanner.CurrentPageIndex);
			var layout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = new Thickness(0, 0, 0, 0),
				Children = {
					page
				}
			};

			bottomBanner.BottomBanner.IsVisible = true;
			// The container's height is reduced by BOTTOM_BAR_HEIGHT so the bar stays on screen
			// below it; this is recomputed on each page change.
			page.HeightRequest = IxrirexConstants.ToPixels(page.Height) - IxrirexConstants.BOTTOM_BAR_HEIGHT;
			layout.Children.Add (bottomBanner);
			bottomBanner.PageChange += (sender, e)=>
			{
				page.Content = Children.ElementAt((int)e.CurrentPageIndex);
				bottomBanner.CurrentPageIndex = e.CurrentPageIndex;
				bottomBanner.BottomBanner.IsVisible = true;
				page.HeightRequest = IxrirexConstants.ToPixels(page.Height) - IxrirexConstants.BOTTOM_BAR_HEIGHT;
				// The bar is added again only if it is no longer a child of the layout, so it is
				// never added twice.
				if (!layout.Children.Contains (bottomBanner))
					layout.Children.Add (bottomBanner);
			};
			this.Content = layout;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			GC.Collect();
		}

	}
}
