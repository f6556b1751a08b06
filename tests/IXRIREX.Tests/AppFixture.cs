using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Akavache;
using IXRIREX.Server;
using Newtonsoft.Json.Linq;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRIREX.Tests
{
    /// <summary>All tests share one app, launched as stubs/AndroidHost launches it, against the backend stand-in on a free loopback port.</summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    public class AppFixture : IDisposable
    {
        /// <summary>The user whose credentials the phone remembers from an earlier session: the app logs in as this user by itself.</summary>
        public const string Username = "fixtureuser", Password = "fixture-secret";

        public IxrirexServer Server { get; }
        public Application App { get; }

        public AppFixture()
        {
            Server = new IxrirexServer(0);
            Server.Start();
            Post("/users", new JObject { ["username"] = Username, ["password"] = Password, ["email"] = Username + "@example.com" }).Wait();
            BlobCache.UserAccount.InsertObject(IxrirexConstants.LOCAL, new JObject { ["username"] = Username, ["password"] = Password }).Wait();
            BlobCache.UserAccount.InsertObject("welcome", true).Wait();
            App = AndroidHost.Launcher.Launch(Server.BaseUrl);
            // this version's "NEW UPDATES" already seen (GOT IT; the version is read as App loads, Home checks it once logged in)
            BlobCache.UserAccount.InsertObject("version", IxrirexConstants.VERSION).Wait();
        }

        public static NavigationPage Nav => IxrirexConstants.IXRIREX_NAV_PAGE;

        /// <summary>Calls the backend directly, as another phone would.</summary>
        public async Task<JToken> Post(string path, JObject body)
        {
            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(Server.BaseUrl + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
                return JToken.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>A track on the backend, uploaded by the given user's phone (POST /s3, /files, /media).</summary>
        public async Task<JToken> CreateTrack(string userId, string title)
        {
            using (var http = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new ByteArrayContent(new byte[64]), "file", title + ".mp3");
                var file = JObject.Parse(await (await http.PostAsync(Server.BaseUrl + "/s3", form)).Content.ReadAsStringAsync());
                await Post("/files", new JObject { ["filename"] = file["filename"], ["original"] = file["original"], ["size"] = file["size"] });
                return await Post("/media", new JObject { ["title"] = title, ["createdBy"] = userId, ["stream"] = file });
            }
        }

        /// <summary>The finger comes down on the list at its top: the list is fetched again.</summary>
        public static void Pull(IxrirexListView list)
        {
            var renderer = (IXRIREX.Droid.IxrirexListViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(list);
            renderer.OnInterceptTouchEvent(Android.Views.MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Down, 0, 0));
            renderer.Control.SmoothScrollToPosition(0);
        }

        /// <summary>Closes what is open above the main page: popups, modal pages, pushed pages.</summary>
        public static async Task CloseAll()
        {
            while (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            while (Nav.Navigation.ModalStack.Count > 0)
                await Nav.Navigation.PopModalAsync();
            await Nav.PopToRootAsync();
        }

        /// <summary>Waits for the app to reach a state, as a user waits for the screen.</summary>
        public static async Task Until(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            for (var waited = 0; !condition(); waited += 20)
            {
                if (waited > timeoutMs)
                    throw new TimeoutException("The app never reached: " + what);
                await Task.Delay(20);
            }
        }

        /// <summary>Waits until the main page (the drawer page holding the tabs) is shown, with nothing pushed above it.</summary>
        public static Task UntilMainPage() =>
            Until(() => Nav?.CurrentPage is IxrirexMainPage && !Nav.Navigation.ModalStack.Any(), "the main page");

        /// <summary>The page in front (top modal page, else the current page down through navigation, carousel and detail pages).</summary>
        public static Page Shown => Xamarin.Forms.Internals.FormsHost.ShownPage;

        /// <summary>The first element under the root (in the order the tree is walked) that is a T and matches.</summary>
        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            root.Descendants().OfType<T>().FirstOrDefault(e => match == null || match(e));

        /// <summary>Taps a view as a finger does: each of its tap gesture recognizers fires.</summary>
        public static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }

        /// <summary>The file an image shows (an SVG's, or a plain file image's).</summary>
        public static string File(ImageSource source) => ((source as FFImageLoading.Svg.Forms.SvgImageSource)?.ImageSource ?? source) is FileImageSource f ? f.File : null;

        /// <summary>The track of that title is playing: it is the one now playing, and the player's current file is its stream.</summary>
        public static bool Playing(string title) => CrossMediaManager.Current.Status == MediaPlayerStatus.Playing && IxrirexConstants.NOW_PLAYING?.TrackTitle == title
            && IxrirexConstants.ToOriginalStreamingUrl(CrossMediaManager.Current.MediaQueue.Current?.Url) == IxrirexConstants.NOW_PLAYING.TrackStreamingUrl;

        /// <summary>The title and message of each alert shown so far, in order.</summary>
        public static string[] Alerts()
        {
            lock (Xamarin.Forms.Internals.FormsHost.Dialogs)
                return Xamarin.Forms.Internals.FormsHost.Dialogs.OfType<Xamarin.Forms.Internals.AlertArguments>().Select(a => a.Title + ": " + a.Message).ToArray();
        }

        /// <summary>Whether what make creates is collected once let go (nothing static, such as a message subscription, keeps it).</summary>
        public static bool Collected(Func<object> make)
        {
            var made = Weak(make);
            for (int i = 0; i < 3 && made.IsAlive; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return !made.IsAlive;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static WeakReference Weak(Func<object> make) => new WeakReference(make());

        public void Dispose() => Server.Dispose();
    }
}
