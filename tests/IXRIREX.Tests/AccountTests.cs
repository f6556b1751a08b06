using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace IXRIREX.Tests
{
    /// <summary>J1–J9: account and session.</summary>
    [Collection("app")]
    public class AccountTests
    {
        readonly AppFixture app;

        public AccountTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task StartWithRememberedCredentialsLogsInAndShowsHome()
        {
            await AppFixture.UntilMainPage();
            Assert.Equal(AppFixture.Username, IxrirexConstants.CURRENT_USER?.Username);
            Assert.IsType<MainTabbedPage>(((IxrirexMainPage)AppFixture.Nav.CurrentPage).Detail);
        }
    
        [Fact]
        public async Task LogInWithUsernameAndPasswordShowsHome()
        {
            var name = "j2user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await app.Post("/users", new JObject { ["username"] = name, ["password"] = "j2-secret", ["email"] = name + "@example.com" });
            await AppFixture.UntilMainPage();
            try
            {
                await LogOut();
                await LogIn(name, "j2-secret");
                Assert.Equal(name, IxrirexConstants.CURRENT_USER.Username);
                Assert.Equal(name, (await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.LOCAL)).Value<string>("username"));
            }
            finally
            {
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task WrongPasswordShowsLoginFailure()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                logins = 0;
                SubmitLogin(login, AppFixture.Username, "not-the-password");
                await AppFixture.Until(() => AppFixture.Alerts().Any(a => a.StartsWith("Login Failure")), "a login failure alert");
                Assert.Same(login, AppFixture.Nav.CurrentPage);
                Assert.Equal(0, logins);
            }
            finally
            {
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task LogOutFromSettingsShowsLoginPage()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                Assert.IsType<LandingView>(login.CurrentPage);
                await Assert.ThrowsAsync<KeyNotFoundException>(async () => await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.LOCAL));
                await Assert.ThrowsAsync<KeyNotFoundException>(async () => await BlobCache.UserAccount.GetObject<bool>("welcome"));
            }
            finally
            {
                await RestoreFixtureUser();
            }
        }

        // Every LoginPage made subscribes to the login status for good, so each one handles (and pops after) every later login:
        // the pages seen here, and the count of their "Login" events, tell when all of them are done.
        static readonly HashSet<LoginPage> loginPages = new HashSet<LoginPage>();
        static int logins;

        static AccountTests()
        {
            MessagingCenter.Subscribe<ApplicationMessagingPage, IxrirexMixEvent>(loginPages, "mix-event", (sender, e) =>
            {
                if (e.EventType == IxrirexMixEventType.Login)
                    Interlocked.Increment(ref logins);
            });
        }

        /// <summary>Profile tab, gear, Settings, Log Out: waits for the login page's landing view.</summary>
        static async Task<LoginPage> LogOut()
        {
            var main = (IxrirexMainPage)AppFixture.Nav.CurrentPage;
            AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(main.Detail, b => b.ClassId == "ProfileImage"));
            var profile = (ProfilePage)AppFixture.Find<TwinTechs.Controls.PageViewContainer>(main.Detail).Content;
            await AppFixture.Until(() => AppFixture.Find<Button>(profile, b => b.Text == "Edit Profile") != null, "own profile");
            AppFixture.Tap(AppFixture.Find<TopToolbar>(profile).RightIcons.Children.OfType<SvgCachedImageButton>().First());
            await AppFixture.Until(() => AppFixture.Nav.CurrentPage is SettingsPage, "Settings");
            AppFixture.Tap(AppFixture.Find<StackLayoutButton>(AppFixture.Nav.CurrentPage, b => b.Children.OfType<Label>().Any(l => l.Text == "Log Out")));
            await AppFixture.Until(() => AppFixture.Nav.CurrentPage is LoginPage l && l.CurrentPage is LandingView && AppFixture.Nav.Navigation.NavigationStack.Count == 2, "the login page");
            var login = (LoginPage)AppFixture.Nav.CurrentPage;
            loginPages.Add(login);
            return login;
        }

        /// <summary>From the landing view, "LOG IN", then the credentials and "Log In" on LoginView.</summary>
        static void SubmitLogin(LoginPage login, string username, string password)
        {
            if (login.CurrentPage is LandingView landing)
                AppFixture.Find<Button>(landing, b => b.Text.Trim() == "LOG IN").SendClicked();
            var view = Assert.IsType<LoginView>(login.CurrentPage);
            AppFixture.Find<Entry>(view, e => e.Placeholder == "enter email address").Text = username;
            AppFixture.Find<Entry>(view, e => e.IsPassword).Text = password;
            AppFixture.Find<Button>(view, b => b.Text == "Log In").SendClicked();
        }

        /// <summary>Logs in on the login page shown (as a user whose onboarding is done) and waits until every login page has handled it.</summary>
        static async Task LogIn(string username, string password)
        {
            await BlobCache.UserAccount.InsertObject("welcome", true);
            logins = 0;
            SubmitLogin((LoginPage)AppFixture.Nav.CurrentPage, username, password);
            await AppFixture.Until(() => logins >= loginPages.Count, "every login page done");
            await AppFixture.UntilMainPage();
        }

        /// <summary>Back to the fixture user on the main page: logs out whoever is in, then logs in as the fixture user.</summary>
        static async Task RestoreFixtureUser()
        {
            await BlobCache.UserAccount.InsertObject("welcome", true);
            if (!(AppFixture.Nav.CurrentPage is LoginPage))
            {
                await AppFixture.Nav.PopToRootAsync();
                if (IxrirexConstants.CURRENT_USER?.Username == AppFixture.Username)
                    return;
                await LogOut();
            }
            await LogIn(AppFixture.Username, AppFixture.Password);
        }
    }
}
