/*
 * Handles login with local credentials or through Facebook, Google or Twitter, fetches the media
 * feed through a cache, and saves playlists. Each public method first checks, on Android when the
 * device reports a connection, whether the API host answers within 3000 ms, and returns false or
 * an empty result if it does not. Login builds a web-view page up front. A social login shows that
 * page only when a direct request to the provider endpoint does not end back at the API URL.
 * Results of the web flow arrive through OnAuthenticationComplete and are broadcast through
 * MessagingCenter on LOGIN_STATUS.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using IXRIREX;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xamarin.Forms;
using Plugin.Connectivity;
using XLabs.Serialization;
using XLabs.Ioc;
using XLabs.Forms.Controls;

namespace IXRIREX
{
	public partial class IxrirexRestClient : IIxrirexRestClient
	{
		public async Task<bool> Login(LoginType type, String username, String password)
		{
			// When the device reports no connection, this check is skipped and the login is
			// attempted anyway.
			if ((Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)))
			{
				return false;
			}

			bool authenticationSuccess = false;
			// Stays empty until a social branch builds the provider URL, so the web view has no
			// page to load before then.
			string urlSoFar = "";

			Button cancelButton = new Button
			{
				Text = "Cancel",
				TextColor = Color.FromRgb(66, 133, 244),
				FontSize = 18,
			};
		
			// Cancel only dismisses the presented page; by then Login has already returned for
			// Facebook and Google.
			cancelButton.Clicked += (object sender, EventArgs e) => 
			{
				RestClientSupport.DismissLoginView();
			};

			TitleWebView webview = new TitleWebView
			{
				Source = urlSoFar,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			ContentPage webviewPage = new ContentPage
			{
				Content = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children =
					{
						new StackLayout
						{
							BackgroundColor = Color.Gray.AddLuminosity(0.43),
							Padding = new Thickness(10, 25, 10, 0),
							Children = {new StackLayout{Orientation = StackOrientation.Horizontal, Children =
								{cancelButton,
									new ExtendedLabel()
									{
										HorizontalTextAlignment = TextAlignment.Center,
										VerticalTextAlignment = TextAlignment.Center,
										VerticalOptions = LayoutOptions.FillAndExpand,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										FontSize = 18,
										FontAttributes = FontAttributes.Bold
									}
								}}}
						},
						webview
					}
				}
			};
			
			// The local site reports success by storing the "uid" from the JSON body; any other
			// status forwards the raw body as the status message. Other sites call
			// CreateOrLoginUser only on OK, and a non-OK status from them sends nothing.
			webview.OnAuthenticationComplete += async(object sender, AuthenticationCompleteEventArgs e) => 
			{
				if (e.Site == IxrirexConstants.IXRIREX_LOCAL_LOGIN_SITE)
				{
					if (e.StatusCode.Equals(System.Net.HttpStatusCode.OK))
					{
						IxrirexConstants.USER_ID = JObject.Parse(e.Content).Value<string>("uid");
						MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, IxrirexConstants.LOGIN_SUCCESSFUL);
					}
					else
					{
						MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, e.Content);
					}
				}
				else if (e.StatusCode.Equals(System.Net.HttpStatusCode.OK))
				{
					await CreateOrLoginUser();
				}
			};

			// Runs before any branch sends a request.
			CookieService.GetCookies();

			if (type.Equals(LoginType.Local))
			{
				var req = new RestRequest ("/auth/login", Method.POST);
				// The username is lowercased for the request, but the cached copy below keeps the
				// text as typed.
				req.AddParameter ("username", username?.ToLower());
				req.AddParameter ("password", password);
				var response = await EClient.ExecuteTaskAsync(req);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					authenticationSuccess = true;

					var c = new JObject();
					c.Add ("username", username);
					c.Add ("password", password);
					// Credentials are cached under the LOCAL key only after the server accepts
					// them.
					await BlobCache.UserAccount.InsertObject<JObject>(IxrirexConstants.LOCAL, c);

					// Parse throws if the body is not a JSON object.
					IxrirexConstants.USER_ID = JObject.Parse(response.Content).Value<string>("uid");
					MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, IxrirexConstants.LOGIN_SUCCESSFUL);
				}
				else
				{
					MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, response.Content);
				}

				return authenticationSuccess;
			}
			else if (type.Equals(LoginType.Facebook))
			{
				// The redirect sends the browser back to /users/me; the site letter (f, g or t)
				// tells which provider finished.
				RestRequest request = new RestRequest("/auth/facebook?redirectURL=" + IxrirexConstants.IXRIREX_API_URL + "/users/me?site=f", Method.GET);
				urlSoFar = EClient.BuildUri(request).ToString ();
				var response = await EClient.ExecuteTaskAsync(request);
				// If the provider redirects straight back to the API URL, the session already
				// exists. Otherwise the page is presented and false is returned, and the outcome
				// arrives later through the event handler.
				if (response.StatusCode == HttpStatusCode.OK
					&& response.ResponseUri.ToString().StartsWith(IxrirexConstants.IXRIREX_API_URL))
				{
					return await CreateOrLoginUser();
				}
				else
				{
					webview.Source = urlSoFar;
					RestClientSupport.PresentLoginView(webviewPage);
					return false;
				}
			}
			else if (type.Equals(LoginType.Google))
			{
				RestRequest request = new RestRequest("/auth/google?redirectURL=" + IxrirexConstants.IXRIREX_API_URL + "/users/me?site=g", Method.GET);
				urlSoFar = EClient.BuildUri(request).ToString ();
				var response = await EClient.ExecuteTaskAsync(request);
				if (response.StatusCode == HttpStatusCode.OK
					&& response.ResponseUri.ToString().StartsWith(IxrirexConstants.IXRIREX_API_URL))
				{
					return await CreateOrLoginUser();
				}
				else
				{
					webview.Source = urlSoFar;
					RestClientSupport.PresentLoginView(webviewPage);
					return false;
				}

			}
			else if (type.Equals(LoginType.Twitter))
			{
				RestRequest request = new RestRequest("/auth/twitter?redirectURL=" + IxrirexConstants.IXRIREX_API_URL + "/users/me?site=t", Method.GET);
				urlSoFar = EClient.BuildUri(request).ToString ();
				var response = await EClient.ExecuteTaskAsync(request);
				if (response.StatusCode == HttpStatusCode.OK
					&& response.ResponseUri.ToString().StartsWith(IxrirexConstants.IXRIREX_API_URL))
				{
					return await CreateOrLoginUser();
				}
				else
				{
					webview.Source = urlSoFar;
					RestClientSupport.PresentLoginView(webviewPage);
					// Unlike the other providers, Twitter awaits ExecuteTwitterLogin and returns
					// its result.
					return await RestClientSupport.ExecuteTwitterLogin(this);
				}
			}
			else
			{
				// Any other login type returns false without sending a request.
				return authenticationSuccess;
			}
		}

		public async Task<ObservableCollection<FeedItem>> GetFeedItems (long limit = -1, long skip = 0, Playlist playlist = null)
		{
			if (Device.RuntimePlatform.Equals("Android") 
				&& CrossConnectivity.Current.IsConnected 
				&& !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)))
			{
				return new ObservableCollection<FeedItem>();
			}

			// The query is literal JSON; for example, limit 20 and skip 40 give
			// "/media4?{"limit":20,"skip":40}", and the default limit of -1 is sent as is.
			var req = new RestRequest ("/media4?{\"limit\":" + limit + ",\"skip\":" + skip + "}", Method.GET);

			string feedUrl = EClient.BuildUri(req).ToString();
			// The full URL is the cache key. The fetched value is stored with an expiry of the
			// current time, so a later call finds it expired and fetches again.
			var obs = await BlobCache.Secure.GetOrFetchObject (feedUrl, async () =>
			{
				// A non-OK status or any exception yields an empty collection, and that empty
				// result is cached like a real one.
				try 
				{
					var response = await EClient.ExecuteTaskAsync(req);
					if (response.StatusCode == HttpStatusCode.OK)
					{
						ObservableCollection<FeedItem> items = new ObservableCollection<FeedItem>();
						// Each Media item is converted through ToFeedItem in the order the server
						// returned them.
						foreach(var media in Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<Media>>(response.Content))
						{
							items.Add (media.ToFeedItem());
						}
						return items;
					}
				} 
				catch(Exception) 
				{
				} 
				return new ObservableCollection<FeedItem>();
			}, DateTimeOffset.Now.AddMinutes(0));

			return obs;
		}


		public async Task<Playlist> SavePlaylist(Playlist playlist)
		{
			if (Device.RuntimePlatform.Equals("Android") 
				&& CrossConnectivity.Current.IsConnected 
				&& !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)))
			{
				return new Playlist();
			}

			var js = Resolver.Resolve <IJsonSerializer>();

			// Returned unchanged, as an empty Playlist, when the server does not answer OK.
			Playlist p = new Playlist ();
			var req = new RestRequest ("/playlist", Method.POST);
			string json = js.SerializeToString (playlist);
			// The serialized playlist goes out as the raw request body with content type
			// application/json.
			req.AddParameter ("application/json", json, ParameterType.RequestBody);
			var response = await EClient.ExecuteTaskAsync(req);
			System.Console.WriteLine (response.Content);
			if (response.StatusCode == HttpStatusCode.OK) 
			{
				p = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<Playlist> (response.Content);

				string key = "playlist-key-" + p.Id;
				// The saved playlist is cached by its server-assigned Id for one year.
				await BlobCache.UserAccount.InsertObject (key, p,DateTimeOffset.Now.AddYears(1));

				//invalidate cached user playlists
				string userPlaylistsKey = "playlis-user-key-" + IxrirexConstants.USER_ID;
				// Dropping the cached list forces the next read of the user's playlists to
				// refetch. The key text must exactly match the key under which that list is
				// stored.
				await BlobCache.UserAccount.InvalidateObject<ObservableCollection<Playlist>> (userPlaylistsKey);
			}

			return p;
		}
	}
}
