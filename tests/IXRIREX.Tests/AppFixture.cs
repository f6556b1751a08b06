using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Akavache;
using IXRIREX.Server;
using Newtonsoft.Json.Linq;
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

        public void Dispose() => Server.Dispose();
    }
}
