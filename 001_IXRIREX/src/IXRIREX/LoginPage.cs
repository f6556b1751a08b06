/*
 * Runs a four-screen sign-in carousel whose screens all share one activity indicator. On its first
 * appearance it waits for a network connection and places the main page beneath itself in the
 * navigation stack. It then tries stored credentials in a fixed order: Google, Facebook, Twitter,
 * then local. Login results arrive later as a string on the LOGIN_STATUS message. On success it
 * loads the user, caches the user id, reports a login event and pops back to the main page;
 * otherwise it parses the string as JSON to show an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Reactive.Subjects;
using Newtonsoft.Json.Linq;
using XLabs.Ioc;
using XLabs.Forms.Mvvm;
using Akavache;
using System.Reactive.Linq;
using FFImageLoading.Forms;
using Plugin.Connectivity;

namespace IXRIREX
{
	public class LoginPage : CarouselPage ,IAnimationPage
	{
		private IIxrirexRestClient RestClient;
		private LandingView1 page1 { get; set; }
		public ActivityIndicator Indicator;
		public bool HasRendered { get; set; }
		public LoginPage()
		{
			RestClient = DependencyService.Get<IIxrirexRestClient>();
			Indicator = new ActivityIndicator()
			{
				Scale = 3,
				Color = IxrirexConstants.IXRIREX_GREEN
			};
			PageAnimation = new FadePageAnimation()
			{
				Duration = AnimationDuration.Short,
				Subtype = AnimationSubtype.FromLeft
			};
			NavigationPage.SetHasNavigationBar (this, false);
			this.Padding = new Thickness (0, 0, 0, 0);

			// The same Indicator goes to every screen, so this page can stop it from the login
			// handler and from OnAppearing.
			this.page1 = new LandingView1 (Indicator);
			var page2 = new LandingView (Indicator);
			var page3 = new LoginView (Indicator);
			var page4 = ViewFactory.CreatePage<RegisterViewModel, Page>(null, Indicator) as ContentPage;
			this.Children.Add (page1);
			this.Children.Add (page2);
			this.Children.Add (page3);
			this.Children.Add (page4);
			// The handler runs for each LOGIN_STATUS message, whatever screen the user is on, and
			// removes page1 before acting on the result.
			MessagingCenter.Subscribe<MessagingPage, string> (IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, async (sender, arg) => {
				Indicator.IsRunning = false;
				await Task.Delay(1000);
				// Removing page1 a second time, after OnAppearing has already removed it, changes
				// nothing.
				this.Children.Remove(page1);

				// Success also needs a non-empty navigation stack, because the branch ends with
				// PopAsync to reveal the page inserted beneath this one.
				if (arg.Equals(IxrirexConstants.LOGIN_SUCCESSFUL) && IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count > 0)
				{
					User user = await RestClient.GetUser(IxrirexConstants.USER_ID);
					IxrirexConstants.CURRENT_USER = user;
					await BlobCache.UserAccount.InsertObject(IxrirexConstants.USER_ID_KEY, IxrirexConstants.USER_ID);
					MessagingCenter.Send(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent() { EventType = IxrirexMixEventType.Login });
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
				}
				else
				{
					try
					{
						// Any argument other than LOGIN_SUCCESSFUL, or a success with an empty
						// stack, is treated as JSON; an "error" field wins over "message".
						JObject response = JObject.Parse(arg);

						if (response != null && response["error"] != null)
							await DisplayAlert("Login Failure", response["error"].ToString(), "OK");
						else if(response != null && response["message"] != null)
							await DisplayAlert("Login Failure", response["message"].ToString(), "OK");
						else
							await DisplayAlert("Login Failure", "Unexpected Error", "OK");
					}
					catch (Exception ex)
					{
						
					}
				}
			});

		}
		#region IAnimationPage
		public IPageAnimation PageAnimation { get; }
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}
		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
		#endregion
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// HasRendered limits the connection check, page insertion and auto-login to the first
			// appearance; later appearances only run the base method.
			if (HasRendered == false)
			{
				// The alert's only button is Retry, so the loop re-checks connectivity after each
				// dismissal until a connection exists.
				while (!CrossConnectivity.Current.IsConnected)
					await this.DisplayAlert("No Internet Connection!", "", "Retry");
				MessagingCenter.Send(ApplicationMessagingPage.Page, "-init-");

				MessagingCenter.Send(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent() { EventType = IxrirexMixEventType.Screen, Properties = new Dictionary<string, object>() { { "page", "login" } } });
				var page = (Page)ViewFactory.CreatePage<IxrirexMainViewModel, Page>();
				// The main page goes below this page so that popping after a login lands on it;
				// the carousel is also reset to its first screen.
				if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(page))
				{
					this.CurrentPage = this.Children.First();
					IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.InsertPageBefore(page, this);
				}
				JObject cridentials = null;
				try
				{
					cridentials = await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.GOOGLE);
					if (cridentials != null)
						await RestClient.Login(LoginType.Google);

				}
				catch (Exception ex)
				{
					cridentials = null;
				}
				if (cridentials == null)
				{
					try
					{
						cridentials = await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.FACEBOOK);
						if (cridentials != null)
							await RestClient.Login(LoginType.Facebook);
					}
					catch (Exception ex)
					{
						cridentials = null;
					}
				}
				if (cridentials == null)
				{
					try
					{
						cridentials = await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.TWITTER);
						if (cridentials != null)
							await RestClient.Login(LoginType.Twitter);
					}
					catch (Exception ex)
					{
						cridentials = null;
					}
				}
				if (cridentials == null)
				{
					try
					{
						cridentials = await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.LOCAL);
						// Local credentials are the only ones whose stored fields are passed on,
						// as the "username" and "password" values.
						if (cridentials != null)
							await RestClient.Login(LoginType.Local, cridentials.Value<string>("username"), cridentials.Value<string>("password"));
					}
					catch (Exception ex)
					{
						cridentials = null;
					}
				}
                // If no provider yielded credentials, no login is pending, so the spinner stops
                // and page1 is dropped to show the remaining screens.
                if (cridentials == null)
                {
                    Indicator.IsRunning = false;
                    this.Children.Remove(page1);
                }
				this.HasRendered = true;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			GC.Collect();
		}
	}
}
