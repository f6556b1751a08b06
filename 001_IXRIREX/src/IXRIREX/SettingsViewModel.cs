/*
 * Backs a settings screen with commands that push pages onto the shared IXRIREX_NAV_PAGE or pop
 * it. A logout command clears stored account entries, cookies and playback before returning to the
 * login page. Every command property builds a new Command on each read. The constructor takes the
 * media player from the instance NowPlayingViewModel.GetInstance() returns, so logout pauses the
 * same playback the now-playing view model reports on.
 */
using System;
using System.Reactive;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Services;
using XLabs.Serialization;
using Badge.Plugin;
using XLabs.Forms.Controls;
using FFImageLoading.Transformations;
using System.Reactive.Linq;
using Akavache;

namespace IXRIREX 
{
	public class SettingsViewModel : ViewModel
	{	
		/// <summary>
		/// Resolved through DependencyService when the view model is constructed; logout is its
		/// only user, to clear cookies.
		/// </summary>
		IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		Plugin.MediaManager.Abstractions.IPlaybackController PlaybackController;
		Plugin.MediaManager.Abstractions.IMediaManager MediaPlayer;
		NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

		public SettingsViewModel() {
			MediaPlayer = _vm.MediaPlayer;
			PlaybackController = MediaPlayer.PlaybackController;
		}

		public Command BackCommand {
			get {
				return new Command (async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}	

		public Command ChangePasswordCommand {
			get {
				return new Command (async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ChangePasswordViewModel, Page>() as Page);
				});
			}
		}
	
		public Command ContactUsCommand {
			get {
				return new Command (async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ContactUsViewModel, Page>() as Page);
				});
			}
		}

		public Command PrivacyPolicyCommand {
			get {
				return new Command (async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<PrivacyPageViewModel, Page>() as Page);
				});
			}
		}

		public Command TermsConditionCommand {
			get {
				return new Command (async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<TermsPageViewModel, Page>() as Page);
				});
			}
		}

		public Command LogoutCommand {
			get {
				return new Command (async () => {
                    LoginPage page = ViewFactory.CreatePage<LoginViewModel, Page>() as LoginPage;
                    page.HasRendered = false;
                    // Inserts a fresh login page, with HasRendered reset, directly below the first
                    // IxrirexMainPage in the stack. When that page is the root, the login page
                    // becomes the new root, so the PopToRootAsync at the end lands on it.
                    var beforePage = IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Where<Page>(pag => pag.GetType() == typeof(IxrirexMainPage)).FirstOrDefault<Page>();       
                    IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.InsertPageBefore(page,beforePage);
					try {
                        await BlobCache.UserAccount.InvalidateObject<JObject>(IxrirexConstants.FACEBOOK);
                        await BlobCache.UserAccount.InvalidateObject<JObject>(IxrirexConstants.GOOGLE);
                        await BlobCache.UserAccount.InvalidateObject<JObject>(IxrirexConstants.TWITTER);
                        await BlobCache.UserAccount.InvalidateObject<JObject>(IxrirexConstants.LOCAL);
                        await BlobCache.UserAccount.InvalidateObject<Boolean>("welcome");
                        RestClient.ClearCookies();
                        // Pauses only when the now-playing view model reports that something is
                        // playing.
                        if (_vm.IsPlaying) {
                            await PlaybackController.Pause();
                        }
                        HomePage.Loaded = false;
                    } catch (Exception) {}
               
                    ViewFactory.ClearCache();
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopToRootAsync();
				});
			}
		}
	}
}
