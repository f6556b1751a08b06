/*
 * Root master-detail page whose master is a menu page with a main list and a footer list; choosing
 * an item in either list runs NavigateTo. Most items replace the detail page with a page made from
 * the item's target type. Feedback, Profile and Contact Us are pushed onto the shared navigation
 * page instead. Sign-Out clears cached account entries, pauses playback if it is running and
 * returns to a login page. Playback state comes from the now-playing view model instance captured
 * when the page is created.
 */
using Akavache;
using Plugin.MediaManager.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace IXRIREX
{
	public class IxrirexMainPage : MasterDetailPage
	{
		public static MenuPage menuPage { get; set; }
		public static List<IxrirexMenuItem> menus { get; set; }
		public static List<IxrirexMenuItem> menusFooter { get; set; }
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;

        public IxrirexMainPage()
		{
            this.MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;
            NavigationPage.SetHasNavigationBar(this, false);
			this.IsGestureEnabled = false;
			menuPage = new MenuPage();

			// This handler is attached before the constructor sets SelectedItem to the first
			// entry, and that assignment raises it. As a result, the first item's page becomes the
			// initial detail.
			menuPage.Menu.ItemSelected += async (sender, e) => await NavigateTo(e.SelectedItem as IxrirexMenuItem);
			// Clearing the footer selection after navigating lets the same footer item be chosen
			// again. The clear itself raises ItemSelected with a null item, which NavigateTo
			// ignores.
			menuPage.MenuFooter.ItemSelected += async (sender, e) =>
            {
				if (e == null) return;
				await NavigateTo(e.SelectedItem as IxrirexMenuItem);
				((ListView)sender).SelectedItem = null;
			};

			this.Master = menuPage;

			// The casts assume MenuPage fills both lists with List<IxrirexMenuItem>; any other
			// collection type throws InvalidCastException here.
			menus = (List<IxrirexMenuItem>)menuPage.Menu.ItemsSource;
			menusFooter = (List<IxrirexMenuItem>)menuPage.MenuFooter.ItemsSource;
			menuPage.Menu.SelectedItem = menus.ElementAt(0);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
		}

		private async Task NavigateTo(IxrirexMenuItem menu)
		{
            if (menu != null)
            {
                if (menu.Title.Equals("Sign-Out"))
                {
                    var page = ViewFactory.CreatePage<LoginViewModel, Page>() as Page;
                    // The login page is placed below this page before the stack is popped to its
                    // root further down.
                    IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.InsertPageBefore(page, this);
                    menuPage.Menu.SelectedItem = menus.ElementAt(0);
                    this.IsPresented = false;

                    // Failures from clearing cached accounts or pausing are swallowed, so the
                    // sign-out navigation still runs.
                    try
                    {
                        await Akavache.BlobCache.UserAccount.InvalidateObject<Newtonsoft.Json.Linq.JObject>(IxrirexConstants.FACEBOOK);
                        await Akavache.BlobCache.UserAccount.InvalidateObject<Newtonsoft.Json.Linq.JObject>(IxrirexConstants.GOOGLE);
                        await Akavache.BlobCache.UserAccount.InvalidateObject<Newtonsoft.Json.Linq.JObject>(IxrirexConstants.TWITTER);
                        await Akavache.BlobCache.UserAccount.InvalidateObject<Newtonsoft.Json.Linq.JObject>(IxrirexConstants.LOCAL);

                        if (_vm.IsPlaying)
                        {
                            await PlaybackController.Pause();
                        }

                        HomePage.Loaded = false;
                    }
                    catch (Exception)
                    {
                    }

                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopToRootAsync();
                    return;
                }

                // These three titles are excluded because their pages are pushed on top of the
                // navigation page below rather than swapped into the detail area.
                if (!menu.Title.Equals("Feedback") && !menu.Title.Equals("Profile") && !menu.Title.Equals("Contact Us"))
                {
                    this.Detail = ViewFactory.CreatePage(menu.TargetType) as Page;
                }

                if (menu.Title.Equals("Home"))
                {
                    MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "goto-home");
                }

                if (menu.Title.Equals("Profile"))
                {
                    IxrirexConstants.REMOTE_USER_ID = "";
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProfileRemotePageViewModel, Page>() as Page);
                }

                if (menu.Title.Equals("Feedback"))
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<FeedbackViewModel, Page>() as Page);
                }

                if (menu.Title.Equals("Contact Us"))
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ContactUsViewModel, Page>() as Page);
                }

                this.IsPresented = false; 
            }
		}
	}
}
