/*
 * Wraps the app's REST API for users, media, playlists, follows, comments and likes in one class
 * that Xamarin.Forms DependencyService can hand out. The constructor builds one RestClient with
 * the API base URL and the shared CookieJar, and every request goes through it, so cookies the
 * server sets on one call go out with the next. Most methods first run the same connectivity
 * guard, then build a RestRequest, serialize the entity to JSON with the XLabs serializer for a
 * body or a filter string, and read the reply only on HTTP 200. Offline, or on any other status,
 * they return a blank new object, the caller's input, or an empty collection. Login state lives in
 * IxrirexConstants.USER_ID and CURRENT_USER, which three of these methods write.
 */
using System;
using System.Linq;
using System.Net;
using Acr.UserDialogs;
using System.Security.Cryptography.X509Certificates;
using System.Collections.ObjectModel;
using System.Net.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using RestSharp;
using XLabs.Ioc;
using XLabs.Serialization;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(IXRIREX.IxrirexRestClient))]
namespace IXRIREX
{
	public partial class IxrirexRestClient : IIxrirexRestClient
	{
		/// <summary>
		/// Field initializers run before the constructor body, so CookieService is already resolved
		/// when the constructor schedules its Init.
		/// </summary>
		private ICookieService CookieService = DependencyService.Get<ICookieService> ();
		private ISocketIOService SocketIOService = DependencyService.Get<ISocketIOService>();
		private IIxrirexRestClientSupport RestClientSupport = DependencyService.Get<IIxrirexRestClientSupport>();
		private IAudioInfoService AudioInfoService = DependencyService.Get<IAudioInfoService>();
        /// <summary>
        /// The single HTTP client that every request in this class shares; it is assigned only in
        /// the constructor.
        /// </summary>
        private RestClient EClient { get; set; }

        public IxrirexRestClient ()
		{
			// Adds a handler to the process-wide ServicePointManager, so it applies to every HTTPS
			// connection in the app, not only to this client; a certificate passes only when the
			// platform reports no policy errors. Each new instance adds one more handler to the
			// chain.
			ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

            // sets 'EClient' with appropriate URL 
            EClient = new RestClient(IxrirexConstants.IXRIREX_API_URL);

			// With CookieJar attached, cookies the server sets, such as a session after login, are
			// stored and sent again on later requests made through EClient.
			EClient.CookieContainer = CookieJar;

			// Redirects are followed, so callers see the status and body of the final response.
			EClient.FollowRedirects = true;

			// initialize cookie service
			Device.BeginInvokeOnMainThread(async () => {
				// Init is posted to the main thread and not awaited here, so the constructor
				// returns before Init completes.
				await CookieService.Init();
			});
		}

		public void ClearCookies()
		{
			// Clears the cookie store held by CookieService and then passes the in-memory
			// CookieJar used by EClient to ExpireAllCookies.
			CookieService.ClearCookies();
			ExpireAllCookies(CookieJar);
		}

		public async Task<bool> UserLimitReached()
		{
			// Connectivity guard shared by most methods. On Android with a reported connection the
			// reachability probe is skipped. On any other platform, or on Android without a
			// connection, the API host is probed with a 3000 ms timeout, and the method bails out
			// only if that probe fails. On iOS, for example, every call makes one probe before its
			// request.
			if(!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
				!await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
			{
				// Offline counts as the limit not being reached.
				return false;
			}

			bool reached = false;

			RestRequest eRequest = new RestRequest("/userlimitreached", Method.GET);

			IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

			// Only an exact 200 counts as success; any other code, including 0 from a transport
			// failure, leaves reached false.
			if ((int)eResponse.StatusCode == 200) {
				var result = JObject.Parse (eResponse.Content);
				// Reads the boolean property "value" from a JSON object body, so {"value":true}
				// gives true.
				reached = result.Value<bool> ("value");
			}

			return reached;
		}

		public async Task<User> Register(User user)
		{
			if(!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
				!await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
			{
                // Offline yields a blank User that carries no data from the server.
                return new User();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			User returnUser = new User();

			RestRequest eRequest = new RestRequest("/users", Method.POST);
			// Lowercases the username on the caller's own object before it is serialized, so the
			// caller sees the change as well; a null username stays null.
			user.Username = user.Username?.ToLower();
			var userString = serializer.SerializeToString(user, System.Text.Encoding.UTF8);
			eRequest.AddParameter("application/json", userString, ParameterType.RequestBody);

			IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

			// Both branches deserialize the body as a User, so an error reply is also mapped onto
			// a User object and not reported any other way.
			if ((int)eResponse.StatusCode == 200) {
				returnUser = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<User>(eResponse.Content, System.Text.Encoding.UTF8);
			} else {
				returnUser = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<User>(eResponse.Content, System.Text.Encoding.UTF8);
			}

			return returnUser;
		}

        public async Task<bool> CreateOrLoginUser()
        {
            var cookieVal = UserInfo.CookieContainer.GetCookieHeader(new Uri(IxrirexConstants.IXRIREX_API_URL));

            // retrieves the user
            RestRequest eRequest = new RestRequest("/users/me", Method.GET);

            // No connectivity guard runs here; the request depends on the session cookie in
            // CookieJar, and a transport failure shows up as a non-200 status.
            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
                // The id from the returned user JSON becomes the app-wide USER_ID, which Logout
                // later resets.
                IxrirexConstants.USER_ID = JObject.Parse(eResponse.Content).Value<string>("id");
				MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, IxrirexConstants.LOGIN_SUCCESSFUL);
                return true;
            }
            else
            {
				// On failure the raw response body is broadcast as the login status, so
				// subscribers receive the server's text in place of LOGIN_SUCCESSFUL.
				MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.LOGIN_STATUS, eResponse.Content);
                return false;
            }
        }

        public async Task<bool> Logout()
		{
			// Only the stored id is reset to "0"; cookies are left as they are, and ClearCookies
			// is the separate call that removes them.
			IxrirexConstants.USER_ID = "0";
			return true;
		}

        public async Task<User> SaveUser(User user)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new User();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

            User returnUser = new User();

            // Uses the same POST /users endpoint as Register, but sends the username unchanged.
            RestRequest eRequest = new RestRequest("/users", Method.POST);
            eRequest.AddParameter("application/json", serializer.SerializeToString(user, 
				System.Text.Encoding.UTF8), ParameterType.RequestBody);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200) {
				returnUser = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<User>(eResponse.Content, System.Text.Encoding.UTF8);
				// On success the saved user is fetched again by its returned Id and stored as
				// CURRENT_USER; this second request runs only after a 200.
				IxrirexConstants.CURRENT_USER = await GetUser(returnUser.Id);
            }

            return returnUser;

        }

        public async Task<Media> SaveMedia(Media media)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new Media();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

            Media returnMedia = new Media();

            // POSTs the media as JSON; any non-200 reply gives a blank Media.
            RestRequest eRequest = new RestRequest("/media", Method.POST);
            eRequest.AddParameter("application/json", serializer.SerializeToString(media,
				System.Text.Encoding.UTF8), ParameterType.RequestBody);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				returnMedia = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<Media>(eResponse.Content, System.Text.Encoding.UTF8);
            }

            return returnMedia;

        }
    
        public async Task<User> GetUser(User user)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                // The same object that was passed in comes back when offline, when Id is null, or
                // when the reply is not 200, so callers cannot tell from the result alone whether
                // it was refreshed.
                return user;
            }

			if (user.Id == null)
				return user;

            RestRequest eRequest = new RestRequest("/users/{id}", Method.GET);

            // AddUrlSegment fills the {id} placeholder, so an Id of "42" gives GET /users/42.
            eRequest.AddUrlSegment("id", user.Id);

            IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				user = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<User>(eResponse.Content, System.Text.Encoding.UTF8);
            }

            return user;
        }

        public async Task<Media> GetMedia(Media media)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return media;
            }

			// Unlike GetUser, an empty or whitespace Id also skips the request here.
			if (string.IsNullOrWhiteSpace(media.Id))
                return media;

            RestRequest eRequest = new RestRequest("/media/{id}", Method.GET);

            eRequest.AddUrlSegment("id", media.Id);

            IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				media = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<Media>(eResponse.Content, System.Text.Encoding.UTF8);
            }

            return media;
        }

		public async Task<Playlist> GetPlaylist(Playlist playlist)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
					!await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
			{
				return playlist;
			}

			RestRequest eRequest = new RestRequest("/playlist2", Method.GET);
			// The id goes out as a query parameter; hasItems is added only when true, as "True"
			// from bool.ToString, and a false value is left out.
			eRequest.AddQueryParameter("id", playlist.Id);
			if (playlist.HasItems)
			{
				eRequest.AddQueryParameter("hasItems", playlist.HasItems.ToString());
			}
			IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);
			if ((int)eResponse.StatusCode == 200)
			{
				var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();
				// The endpoint answers with an array; its first element replaces the input, and a
				// null or empty array keeps the caller's playlist.
				var collection = serializer.DeserializeFromString<ObservableCollection<Playlist>>(eResponse.Content, System.Text.Encoding.UTF8);
				if (collection == null || collection.Count == 0)
				{
					return playlist;
				}
				else
				{
					return collection.FirstOrDefault();
				}
			}
			return playlist;
		}

		public async Task<ObservableCollection<Playlist>> GetPlaylists(string userId)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
					!await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
			{
				return new ObservableCollection<Playlist>();
			}

			ObservableCollection<Playlist> playlists = new ObservableCollection<Playlist>();

			// The filter is a raw JSON object placed after '?'. JsonConvert.ToString quotes and
			// escapes the id, so userId abc gives
			// {"createdBy":"abc","$sort":{"lastModifiedDate":-1}}.
			RestRequest eRequest = new RestRequest("/playlist2?{\"createdBy\":" + JsonConvert.ToString(userId) + ",\"$sort\":{\"lastModifiedDate\":-1}}", Method.GET);

			IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

			if ((int)eResponse.StatusCode == 200)
			{
				// The empty default is replaced only on a 200, so any failure gives an empty
				// collection.
				playlists = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<ObservableCollection<Playlist>>(eResponse.Content, System.Text.Encoding.UTF8);
			}

			return playlists;
		}

		public async Task<Playlist> DeletePlaylist(Playlist playlist)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
					!await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
			{
				return new Playlist();
			}

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Playlist returnPlaylist = new Playlist();

			// Unlike the GET calls, the playlist travels as a JSON body on the DELETE request to
			// /playlist.
			RestRequest eRequest = new RestRequest("/playlist", Method.DELETE);
			eRequest.AddParameter("application/json", serializer.SerializeToString(playlist, System.Text.Encoding.UTF8), ParameterType.RequestBody);

			IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

			if ((int)eResponse.StatusCode == 200)
			{
				returnPlaylist = serializer.DeserializeFromString<Playlist>(eResponse.Content, System.Text.Encoding.UTF8);
			}

			return returnPlaylist;
		}

		public async Task<Follow> SaveFollow(Follow follow)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new Follow();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Follow returnFollow = new Follow();

            RestRequest eRequest = new RestRequest("/follow", Method.POST); 
			var followString = serializer.SerializeToString(follow, System.Text.Encoding.UTF8);
			eRequest.AddParameter("application/json", followString, ParameterType.RequestBody);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				// The server's reply replaces the blank default only on a 200; otherwise the
				// caller gets an empty Follow.
				returnFollow = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<Follow>(eResponse.Content, System.Text.Encoding.UTF8);
            }

			return returnFollow;
        }

		public async Task<Follow> GetFollow(Follow follow)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return follow;
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();
			var followString = serializer.SerializeToString(follow, System.Text.Encoding.UTF8);
			// The whole serialized Follow is appended after '?' as the filter, so the server
			// receives the same JSON the entity would carry as a body.
			RestRequest eRequest = new RestRequest("/follow?" + followString, Method.GET);
			IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);
			if ((int)eResponse.StatusCode == 200)
			{
				// Only the first match replaces the input; when nothing matches, the caller's
				// Follow comes back unchanged.
				var collection = serializer.DeserializeFromString<ObservableCollection<Follow>>(eResponse.Content, System.Text.Encoding.UTF8);
				if (collection != null && collection.Count > 0)
				{
					follow = collection[0];
				}
            }
			return follow;
        }

		public async Task<ObservableCollection<Follow>> GetFollowers(string userId)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
				return new ObservableCollection<Follow>();
            }

			ObservableCollection<Follow> followers = new ObservableCollection<Follow>();

			// Followers are follow records whose following field equals userId and whose status is
			// true; the id is quoted the same way as in GetPlaylists.
			RestRequest eRequest = new RestRequest("/follow?{\"following\":" + JsonConvert.ToString(userId) + ",\"$sort\":{\"lastModifiedDate\":-1},\"status\":true}", Method.GET);

            IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

			if ((int)eResponse.StatusCode == 200)
			{
				followers = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<ObservableCollection<Follow>>(eResponse.Content, System.Text.Encoding.UTF8);
			}

			return followers;
        }

		public async Task<ObservableCollection<Follow>> GetFollowing(string userId)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
				return new ObservableCollection<Follow>();
            }

			ObservableCollection<Follow> followers = new ObservableCollection<Follow>();

			// Differs from GetFollowers only in filtering on createdBy, so it returns the follow
			// records this user made.
			RestRequest eRequest = new RestRequest("/follow?{\"createdBy\":" + JsonConvert.ToString(userId) + ",\"$sort\":{\"lastModifiedDate\":-1},\"status\":true}", Method.GET);

            IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

			if ((int)eResponse.StatusCode == 200)
			{
				followers = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<ObservableCollection<Follow>>(eResponse.Content, System.Text.Encoding.UTF8);
			}

			return followers;
		}

        public async Task<Comment> SaveComment(Comment comment)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new Comment();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Comment returnComment = new Comment();

            RestRequest eRequest = new RestRequest("/comment", Method.POST);
			// The comment is sent as a JSON body to /comment; the reply is read only on a 200,
			// else a blank Comment is returned.
			var commentString = serializer.SerializeToString(comment, System.Text.Encoding.UTF8);
			eRequest.AddParameter("application/json", commentString, ParameterType.RequestBody);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				returnComment = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<Comment>(eResponse.Content, System.Text.Encoding.UTF8);
            }

			return returnComment;

		}

        public async Task<Comment> GetComment(Comment comment)
        {
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                // Unlike GetFollow, both offline and a missing match give a blank Comment, not the
                // input.
                return new Comment();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Comment returnComment = new Comment();

			var commentString = serializer.SerializeToString(comment, System.Text.Encoding.UTF8);
			RestRequest eRequest = new RestRequest("/comment?" + commentString, Method.GET);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				// The reply is read as a plain List, and only its first element is kept.
				var comments = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<System.Collections.Generic.List<Comment>>(eResponse.Content, System.Text.Encoding.UTF8);
				if (comments.Count > 0)
					returnComment = comments[0];
            }

            return returnComment;
        }

		public async Task<Comment> DeleteComment(Comment comment)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new Comment();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Comment returnComment = new Comment();

            // Deletion goes to /comment2 with the comment as a JSON body, while saving and single
            // lookup use /comment.
            RestRequest eRequest = new RestRequest("/comment2", Method.DELETE);
			var commentString = serializer.SerializeToString(comment, System.Text.Encoding.UTF8);
			eRequest.AddParameter("application/json", commentString, ParameterType.RequestBody);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				returnComment = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<Comment>(eResponse.Content, System.Text.Encoding.UTF8);
            }

			return returnComment;
		}

		public async Task<ObservableCollection<Comment>> GetComments(string mediaId, long limit = -1, long skip = 0)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
				return new ObservableCollection<Comment>();
            }

			ObservableCollection<Comment> comments = new ObservableCollection<Comment>();

			// Filters on mediaid, quoted by JsonConvert.ToString, so mediaId m1 gives
			// {"mediaid":"m1"}.
			RestRequest eRequest = new RestRequest("/comment2?{\"mediaid\":" + JsonConvert.ToString(mediaId) + "}", Method.GET);

			IRestResponse eResponse = await EClient.ExecuteGetTaskAsync(eRequest);

			if ((int)eResponse.StatusCode == 200)
			{
				comments = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<ObservableCollection<Comment>>(eResponse.Content, System.Text.Encoding.UTF8);
			}

			return comments;
		}

		public async Task<Like> SaveLike(Like like)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new Like();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Like returnLike = new Like();

            RestRequest eRequest = new RestRequest("/like", Method.POST);
			var likeString = serializer.SerializeToString(like, System.Text.Encoding.UTF8);
			// POSTs the Like as JSON to /like; a blank Like comes back offline or on any non-200
			// reply.
			eRequest.AddParameter("application/json", likeString, ParameterType.RequestBody);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				returnLike = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<Like>(eResponse.Content, System.Text.Encoding.UTF8);
            }

			return returnLike;
		}

		public async Task<Like> GetLike(Like like)
		{
			if (!(Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected) &&
                !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new Like();
            }

			var serializer = Resolver.Resolve<XLabs.Serialization.IJsonSerializer>();

			Like returnLike = new Like();

			var likeString = serializer.SerializeToString(like, System.Text.Encoding.UTF8);
			// Lookup goes to /like2, while saving goes to /like. The serialized Like is the query
			// filter; the first match is returned if there is one, else a blank Like.
			RestRequest eRequest = new RestRequest("/like2?" + likeString, Method.GET);

            IRestResponse eResponse = await EClient.ExecuteTaskAsync(eRequest);

            if ((int)eResponse.StatusCode == 200)
            {
				var likes = Resolver.Resolve<XLabs.Serialization.IJsonSerializer> ().DeserializeFromString<System.Collections.Generic.List<Like>>(eResponse.Content, System.Text.Encoding.UTF8);
				if (likes.Count > 0)
					returnLike = likes[0];

            }

            return returnLike;
        }
    }
}
