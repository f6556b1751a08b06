/*
 * Drives the running app through its account flows by finding views in the page tree, clicking or
 * tapping them, and polling with Until until the app reacts. The tests share one app and test
 * server through AppFixture, and xUnit runs the tests of one collection one after another. Each
 * test first waits for the main page, then changes the session or the user. In its finally block
 * it puts the app back on the main page as the fixture user, through RestoreFixtureUser or
 * LeaveToHome, so the next test starts from the same place. A login counts as finished only once
 * every LoginPage that LogOut has seen has raised its "Login" event; that count is what the static
 * loginPages and logins track.
 */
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
    /// <summary>Account and session.</summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// The shared fixture instance, used here for its test server (Post, Server); the app
        /// itself is reached through AppFixture's static members.
        /// </summary>
        readonly AppFixture app;

        public AccountTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Same wait as AppFixture.Until, but a timeout's message also carries Dump's snapshot, so
        /// a failed run shows where the flow stopped.
        /// </summary>
        static async Task Until(Func<bool> condition, string what)
        {
            try { await AppFixture.Until(condition, what); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + " " + Dump()); }
        }

        /// <summary>
        /// One line of state: the navigation stack's page types (a carousel with its current page
        /// in brackets), the popups, the last five alerts, and the current user's name and ids. For
        /// each main page on the stack it adds the shown profile's id and its edit or follow button
        /// text, or "-" when its detail holds no profile page.
        /// </summary>
        static string Dump() => "stack=" + string.Join(",", AppFixture.Nav.Navigation.NavigationStack.Select(p => p.GetType().Name + (p is CarouselPage c ? "[" + c.CurrentPage?.GetType().Name + "]" : "")))
            + " popups=" + string.Join(",", Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Select(p => p.GetType().Name))
            + " alerts=" + string.Join("|", AppFixture.Alerts().TakeLast(5)) + " user=" + IxrirexConstants.CURRENT_USER?.Username + " uid=" + IxrirexConstants.USER_ID + " remote=" + IxrirexConstants.REMOTE_USER_ID + " profile=" + string.Join(",", AppFixture.Nav.Navigation.NavigationStack.OfType<IxrirexMainPage>().Select(m => AppFixture.Find<TwinTechs.Controls.PageViewContainer>(m.Detail)?.Content is ProfilePage pp ? (pp.BindingContext as User)?.Id + "/" + AppFixture.Find<Button>(pp, b => b.Text == "Edit Profile" || b.Text == "follow" || b.Text == "following")?.Text : "-"));

        [Fact]
        public async Task StartWithRememberedCredentialsLogsInAndShowsHome()
        {
            // Only waits and checks: with no login input from the test, the main page must come up
            // with the fixture user as current user and the home tabbed page as its detail.
            await AppFixture.UntilMainPage();
            Assert.Equal(AppFixture.Username, IxrirexConstants.CURRENT_USER?.Username);
            Assert.IsType<MainTabbedPage>(((IxrirexMainPage)AppFixture.Nav.CurrentPage).Detail);
        }
    
        [Fact]
        public async Task LogInWithUsernameAndPasswordShowsHome()
        {
            // A unique name per run (8 hex digits of a new GUID), so users left on the server by
            // earlier runs never clash with it.
            var name = "j2user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The user is made straight on the server, so only the app's login is under test here,
            // not its sign-up.
            await app.Post("/users", new JObject { ["username"] = name, ["password"] = "j2-secret", ["email"] = name + "@example.com" });
            await AppFixture.UntilMainPage();
            try
            {
                await LogOut();
                await LogIn(name, "j2-secret");
                Assert.Equal(name, IxrirexConstants.CURRENT_USER.Username);
                // The login is also saved in the local account cache under the LOCAL key, with the
                // username just used.
                Assert.Equal(name, (await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.LOCAL)).Value<string>("username"));
            }
            finally
            {
                // Runs even when an assertion fails, so the next test still finds the fixture user
                // logged in on the main page.
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task SignInThroughAProviderLogsItsAccountInAndTwitterWithoutABackendSessionFails()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                // The landing view's "LOG IN" opens the login view. The text is compared trimmed,
                // so padding around it in the button does not matter.
                AppFixture.Find<Button>(login.CurrentPage, b => b.Text.Trim() == "LOG IN").SendClicked();
                var twitter = AppFixture.Find<CustomFrame>(login.CurrentPage, f => AppFixture.Find<Label>(f, l => l.Text == "Log in with Twitter") != null);
                // Each tap makes a new authenticator. Keeping the old one lets the wait below tell
                // the fresh sign-in from an earlier one.
                var before = Xamarin.Auth.Authenticator.Current;
                AppFixture.Tap(twitter);
                await Until(() => AppFixture.Find<TitleWebView>(AppFixture.Nav.CurrentPage) != null && Xamarin.Auth.Authenticator.Current != before, "the sign-in page");
                // The sign-in page loads the backend's Twitter route with a redirect URL, not the
                // provider directly.
                Assert.Contains("/auth/twitter?redirectURL=", ((UrlWebViewSource)AppFixture.Find<TitleWebView>(AppFixture.Nav.CurrentPage).Source).Url);

                // Alert count taken before the sign-in finishes, so the waits below search only
                // alerts raised after this point.
                var alerts = AppFixture.Alerts().Length;
                // Plays the provider finishing with success. The tokens in the account are what
                // the app stores under the TWITTER key.
                Xamarin.Auth.Authenticator.Current.OnSucceeded(new Xamarin.Auth.Account("j3user", new Dictionary<string, string> { ["oauth_token"] = "j3-token", ["oauth_token_secret"] = "j3-secret" }));
                await Until(() => AppFixture.Nav.CurrentPage == login, "the sign-in page dismissed");
                Assert.Equal("j3-token", (await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.TWITTER)).Value<string>("oauth_token"));
                await Until(() => AppFixture.Alerts().Skip(alerts).Contains("Login Failure: Not signed in"), "the backend asked for the signed-in user");   // which has no session for it

                // signed in with Twitter on the phone, but the backend has no session for it: GET /users/me answers "Not signed in"
                alerts = AppFixture.Alerts().Length;
                // Second try with the tokens now stored: the wait needs both a new failure alert
                // and a sign-in page shown again, which is then left through its Cancel button.
                AppFixture.Tap(twitter);
                await Until(() => AppFixture.Alerts().Skip(alerts).Contains("Login Failure: Not signed in") && AppFixture.Find<TitleWebView>(AppFixture.Nav.CurrentPage) != null, "the backend asked for the user");
                AppFixture.Find<Button>(AppFixture.Nav.CurrentPage, b => b.Text == "Cancel").SendClicked();
                await Until(() => AppFixture.Nav.CurrentPage == login, "the sign-in page cancelled");

                // Facebook has signed its user in: the backend makes the user, the app logs them in and shows Home
                var name = "j3fb" + Guid.NewGuid().ToString("N").Substring(0, 8);
                // Primes the test server to answer the next facebook sign-in with this profile.
                // The tap goes through LogIn, so the wait covers every login page before Home is
                // checked.
                app.Server.SignInNext("facebook", new JObject { ["username"] = name, ["email"] = name + "@example.com", ["name"] = "J3 Facebook" });
                await LogIn(() => AppFixture.Tap(AppFixture.Find<CustomFrame>(login.CurrentPage, f => AppFixture.Find<Label>(f, l => l.Text == "Log in with Facebook") != null)));
                Assert.Equal(name, IxrirexConstants.CURRENT_USER.Username);
            }
            finally
            {
                // Pops a sign-in page that a failed step left in front.
                if (AppFixture.Find<TitleWebView>(AppFixture.Nav.CurrentPage) != null)
                    await AppFixture.Nav.PopAsync();
                // Drops the Twitter tokens this test stored, before the fixture user is logged
                // back in.
                await BlobCache.UserAccount.InvalidateObject<JObject>(IxrirexConstants.TWITTER);
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task RegisterLogsTheNewUserInAndStartsOnboarding()
        {
            // The email doubles as the username, as the assertions below check.
            var email = "j4user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                AppFixture.Find<Button>(login.CurrentPage, b => b.Text == "SIGN UP").SendClicked();
                var view = Assert.IsType<RegisterView>(login.CurrentPage);
                AppFixture.Find<Entry>(view, e => e.Placeholder == "enter email address").Text = email;
                AppFixture.Find<Entry>(view, e => e.Placeholder == "password").Text = "j4-secret";
                AppFixture.Find<Entry>(view, e => e.Placeholder == "verify password").Text = "j4-secret";
                // Reset just before the click: a successful sign-up logs the new user in, and
                // every remembered login page must handle that before the onboarding is looked
                // for.
                logins = 0;
                AppFixture.Find<Button>(view, b => b.Text == "Sign Up").SendClicked();
                await Until(() => logins >= loginPages.Count, "every login page done");
                await Until(() => AppFixture.Nav.CurrentPage is SignUpUserNamePage, "the onboarding's first step");
                Assert.Equal(email, IxrirexConstants.CURRENT_USER.Username);
                // The sign-up also reached the server: a user document with this email as its
                // username exists.
                Assert.Contains(app.Server.Documents("users"), u => (string)u["username"] == email);
            }
            finally
            {
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task ForgotPasswordTakesAnEmailAndSaysComingSoon()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                AppFixture.Find<Button>(login.CurrentPage, b => b.Text.Trim() == "LOG IN").SendClicked();
                AppFixture.Find<Button>(login.CurrentPage, b => b.Text == "Forgot your password?").SendClicked();
                await Until(() => AppFixture.Nav.CurrentPage is ForgotPasswordPage, "Forgot Password");
                var page = AppFixture.Nav.CurrentPage;
                var email = AppFixture.Find<Entry>(page, e => e.Placeholder == "Email");
                var send = AppFixture.Find<Button>(page, b => b.Text == "Send Login Link");
                // Send follows the email's validity. An address that is not an email disables it,
                // and a well-formed one enables it again.
                email.Text = "not an email";
                await Until(() => !send.IsEnabled, "Send disabled");
                email.Text = AppFixture.Username + "@example.com";
                await Until(() => send.IsEnabled, "Send enabled");
                var alerts = AppFixture.Alerts().Length;
                send.SendClicked();
                // An exact match on a whole alert text, searched only among alerts raised after
                // the click.
                await Until(() => AppFixture.Alerts().Skip(alerts).Contains(": Coming Soon!"), "Coming Soon!");
                AppFixture.Tap(AppFixture.Find<LabelButton>(page, b => b.Text == "Back To Log In"));
                await Until(() => AppFixture.Nav.CurrentPage == login, "back on the login page");
            }
            finally
            {
                // Leaves Forgot Password if a failed step stopped on it, so RestoreFixtureUser
                // starts from the login page.
                if (AppFixture.Nav.CurrentPage is ForgotPasswordPage)
                    await AppFixture.Nav.PopAsync();
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task OnboardingSetsNicknameAndPhotoAndFollowsAProducer()
        {
            // One tag shared by the producers' names, the photo file and the new nickname, keeping
            // them unique per run.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var producers = new[] { "j6beats" + tag, "j6loops" + tag };
            var ids = new List<string>();
            foreach (var p in producers)
                ids.Add((string)(await app.Post("/users", new JObject { ["username"] = p, ["password"] = "x", ["nickname"] = p, ["isProducer"] = true }))["id"]);
            var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "j6-" + tag + ".jpg");
            // A small file at a unique temp path, which the media picker below is pointed at.
            System.IO.File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            await AppFixture.UntilMainPage();
            // With the welcome flag gone, Home pushes the onboarding the next time it loads.
            await BlobCache.UserAccount.InvalidateObject<bool>("welcome");
            try
            {
                // Switching to Search and back to Home makes Home load again and find the flag
                // missing.
                TapTab(Pages.SEARCH);
                TapTab(Pages.HOME);
                // Waits for the step's view model to hold the current user, not just for the page,
                // so the nickname check below works on this user.
                await Until(() => (AppFixture.Nav.CurrentPage as SignUpUserNamePage)?.BindingContext is SignUpUserNamePageViewModel vm
                    && vm.CurrentUser == IxrirexConstants.CURRENT_USER, "the nickname step");
                var step = AppFixture.Nav.CurrentPage;
                var image = AppFixture.Find<FFImageLoading.Svg.Forms.SvgCachedImage>(step);
                var nickname = AppFixture.Find<Entry>(step, e => e.Placeholder == "Username");
                var next = AppFixture.Find<Button>(step, b => b.Text == "Next");
                // A producer's nickname is taken, so the status image turns to the red cross; a
                // fresh nickname turns it to the accepted image.
                nickname.Text = producers[0];
                await Until(() => Shows(image, IxrirexConstants.CircleXRed), "a taken nickname refused");
                nickname.Text = "j6me" + tag;
                await Until(() => Shows(image, IxrirexConstants.ValidUserNameIMG), "the nickname accepted");
                next.SendClicked();

                // "Add a photo", or "Change Photo" when the user already has one
                Func<Page, Button> photoButton = p => AppFixture.Find<Button>(p, b => b.Text == "Add a photo" || b.Text == "Change Photo");
                await Until(() => AppFixture.Nav.CurrentPage is SignUpProfileImagePage p && photoButton(p) != null, "the photo step");
                step = AppFixture.Nav.CurrentPage;
                // The picker returns the temp file. The queued answer picks the library option
                // when the photo button shows its action sheet.
                Plugin.Media.CrossMedia.Current.PhotoPath = photo;
                Xamarin.Forms.Internals.FormsHost.ActionSheetAnswers.Enqueue("Choose from Library");
                photoButton(step).SendClicked();
                // The picked photo is shown from a stream, before any upload.
                await Until(() => AppFixture.Find<FFImageLoading.Forms.CachedImage>(step).Source is StreamImageSource, "the photo picked");
                AppFixture.Tap(AppFixture.Find<LabelButton>(step, l => l.Text == "Done"));

                await Until(() => AppFixture.Nav.CurrentPage is SignUpFollowProducersPage, "the producers step");
                step = AppFixture.Nav.CurrentPage;
                var list = AppFixture.Find<ListView>(step);
                // The producers list loads asynchronously, so the wait is for both new producers
                // to have cells.
                await Until(() => producers.All(p => list.TemplatedItems.Any(c => ((User)c.BindingContext).NickName == p)), "both producers listed");
                // Cast to the producer cell type to reach its follow button.
                var cell = (SignUpProducerListViewCell)list.TemplatedItems.First(c => ((User)c.BindingContext).NickName == producers[0]);
                cell.FollowButton.SendClicked();
                await Until(() => cell.FollowButton.Text == "following", "following shown");
                AppFixture.Find<Button>(step, b => b.Text == "Done").SendClicked();
                // Done ends the onboarding, which leads back to the main page.
                await AppFixture.UntilMainPage();

                // The fixture user's server document must hold the new nickname and an uploaded
                // picture path, and there must be an active follow from its _id to the first
                // producer.
                var me = app.Server.Documents("users").Single(u => (string)u["username"] == AppFixture.Username);
                Assert.Equal("j6me" + tag, (string)me["nickname"]);
                Assert.Contains("/s3/", (string)me["picture"]);
                Assert.Contains(app.Server.Documents("follows"), f => (string)f["createdBy"] == (string)me["_id"] && (string)f["following"] == ids[0] && (bool)f["status"]);
                // Finishing the onboarding sets the welcome flag again.
                Assert.True(await BlobCache.UserAccount.GetObject<bool>("welcome"));
            }
            finally
            {
                // Restores the flag even on failure, so Home does not push the onboarding during
                // later tests.
                await BlobCache.UserAccount.InsertObject("welcome", true);
                await AppFixture.Nav.PopToRootAsync();
            }
        }

        [Fact]
        public async Task ChangePasswordSaveIsEnabledOnlyWhenTheNewPasswordsMatch()
        {
            await AppFixture.UntilMainPage();
            try
            {
                // The password change stays logged in, so this test leaves through LeaveToHome
                // rather than RestoreFixtureUser.
                var settings = await OpenSettings();
                AppFixture.Tap(AppFixture.Find<StackLayoutButton>(settings, b => b.Children.OfType<Label>().Any(l => l.Text == "Change Password")));
                await Until(() => AppFixture.Nav.CurrentPage is ChangePasswordPage, "Change Password");
                var page = AppFixture.Nav.CurrentPage;
                var save = AppFixture.Find<Button>(page, b => b.Text == "Save");
                AppFixture.Find<Entry>(page, e => e.Placeholder == "Enter Old Password").Text = AppFixture.Password;
                AppFixture.Find<Entry>(page, e => e.Placeholder == "Enter New Password").Text = "j8-new";
                var confirm = AppFixture.Find<Entry>(page, e => e.Placeholder == "Enter New Password, Again");
                // The new password and its confirmation differ here, so Save must turn disabled;
                // matching them turns it back on.
                confirm.Text = "j8-other";
                await Until(() => !save.IsEnabled, "Save disabled");
                confirm.Text = "j8-new";
                await Until(() => save.IsEnabled, "Save enabled");
                save.SendClicked();
                // A successful save pops back to Settings.
                await Until(() => AppFixture.Nav.CurrentPage == settings, "back on Settings");
            }
            finally
            {
                await LeaveToHome();
            }
        }

        [Fact]
        public async Task EditProfileSavesNameNicknameBioWebsitePhoneAndPhoto()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // A seven-digit tail from 1000000 to 9999999 (the upper bound of Next is exclusive),
            // giving a new phone number on most runs.
            var phone = "+1555" + Random.Shared.Next(1000000, 10000000);
            var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "j9-" + tag + ".jpg");
            System.IO.File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            await AppFixture.UntilMainPage();
            try
            {
                var profile = await OpenOwnProfile();
                AppFixture.Find<Button>(profile, b => b.Text == "Edit Profile").SendClicked();
                await Until(() => AppFixture.Nav.CurrentPage is ProfileEdit, "Edit Profile");
                var edit = AppFixture.Nav.CurrentPage;
                AppFixture.Find<Entry>(edit, e => e.Placeholder == "Name").Text = "J9 Name " + tag;
                AppFixture.Find<Entry>(edit, e => e.Placeholder == "Username").Text = "j9me" + tag;
                AppFixture.Find<Entry>(edit, e => e.Placeholder == "Website").Text = "http://j9.example.com/" + tag;
                AppFixture.Find<Editor>(edit).Text = "j9 bio " + tag;
                AppFixture.Find<Entry>(edit, e => e.Placeholder == "Phone").Text = phone;
                Plugin.Media.CrossMedia.Current.PhotoPath = photo;
                Xamarin.Forms.Internals.FormsHost.ActionSheetAnswers.Enqueue("Choose from Library");
                // The view model is taken before the tap so the wait can watch its Photo.
                var vm = (ProfileEditViewModel)edit.BindingContext;
                AppFixture.Tap(AppFixture.Find<CachedImageButton>(edit));
                await Until(() => vm.Photo != null, "the photo picked");
                // the code texted to the phone, read as the prompt asks for it
                Acr.UserDialogs.UserDialogs.Answers.Enqueue(new Func<object>(() => (string)app.Server.Documents("users").Single(u => (string)u["_id"] == IxrirexConstants.USER_ID)["code"]));
                AppFixture.Find<Button>(edit, b => b.Text == "Save").SendClicked();
                // Saving pops the edit page back to the main page that holds the profile.
                await Until(() => AppFixture.Nav.CurrentPage is IxrirexMainPage, "back on the profile");

                var me = app.Server.Documents("users").Single(u => (string)u["username"] == AppFixture.Username);
                Assert.Equal("J9 Name " + tag, (string)me["name"]);
                Assert.Equal("j9me" + tag, (string)me["nickname"]);
                Assert.Equal("j9 bio " + tag, (string)me["bio"]);
                Assert.Equal("http://j9.example.com/" + tag, (string)me["website"]);
                Assert.Equal(phone, (string)me["phone"]);
                Assert.Contains("/s3/", (string)me["picture"]);
                // The profile page kept from before the edit must show the new nickname in its
                // toolbar title.
                await Until(() => AppFixture.Find<TopToolbar>(profile)?.TitleLabel.Text == "j9me" + tag, "the new nickname on the profile");
            }
            finally
            {
                await LeaveToHome();
            }
        }

        [Fact]
        public async Task WrongPasswordShowsLoginFailure()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                // Reset so that the check below proves no login page raised a Login event for the
                // refused password.
                logins = 0;
                SubmitLogin(login, AppFixture.Username, "not-the-password");
                await Until(() => AppFixture.Alerts().Any(a => a.StartsWith("Login Failure")), "a login failure alert");
                // The app stays on the same login page.
                Assert.Same(login, AppFixture.Nav.CurrentPage);
                Assert.Equal(0, logins);
            }
            finally
            {
                await RestoreFixtureUser();
            }
        }

        [Fact]
        public async Task SignUpIsRefusedWhenTheUserLimitIsReached()
        {
            var email = "limit" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The server's limit is kept so the finally block can put it back.
            var limit = app.Server.UserLimit;
            await AppFixture.UntilMainPage();
            try
            {
                var login = await LogOut();
                // The limit equals the current number of users, so the next sign-up is one too
                // many.
                app.Server.UserLimit = app.Server.Documents("users").Length;
                var alerts = AppFixture.Alerts().Length;
                AppFixture.Find<Button>(login.CurrentPage, b => b.Text == "SIGN UP").SendClicked();
                var view = Assert.IsType<RegisterView>(login.CurrentPage);
                AppFixture.Find<Entry>(view, e => e.Placeholder == "enter email address").Text = email;
                AppFixture.Find<Entry>(view, e => e.Placeholder == "password").Text = "limit-secret";
                AppFixture.Find<Entry>(view, e => e.Placeholder == "verify password").Text = "limit-secret";
                AppFixture.Find<Button>(view, b => b.Text == "Sign Up").SendClicked();
                // Refused means both the limit alert and the login page back on its landing view.
                await Until(() => AppFixture.Alerts().Skip(alerts).Contains("Max Users: User Limit Reached!") && login.CurrentPage is LandingView, "the limit shown");
                // No user with this email reached the server.
                Assert.DoesNotContain(app.Server.Documents("users"), u => (string)u["username"] == email);
            }
            finally
            {
                app.Server.UserLimit = limit;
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
                // Log out removed both the saved login and the welcome flag. Reading a missing key
                // from the cache throws KeyNotFoundException.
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
        /// <summary>
        /// Incremented with Interlocked because messages may arrive on other threads. Tests reset
        /// it before a login and compare it with loginPages.Count.
        /// </summary>
        static int logins;

        /// <summary>
        /// Subscribes once for the whole class, with the static loginPages set as subscriber. Since
        /// MessagingCenter keeps its subscribers only weakly, this subscription lives as long as
        /// the class does.
        /// </summary>
        static AccountTests()
        {
            MessagingCenter.Subscribe<ApplicationMessagingPage, IxrirexMixEvent>(loginPages, "mix-event", (sender, e) =>
            {
                // Only Login events are counted; other mix events go through untouched.
                if (e.EventType == IxrirexMixEventType.Login)
                    Interlocked.Increment(ref logins);
            });
        }

        /// <summary>Whether an (SVG) image shows the given file.</summary>
        static bool Shows(FFImageLoading.Forms.CachedImage image, string file) =>
            ((image.Source as FFImageLoading.Svg.Forms.SvgImageSource)?.ImageSource as FileImageSource)?.File == file;

        /// <summary>The Profile tab (the avatar on the bottom bar), once it shows the user's own profile.</summary>
        static async Task<ProfilePage> OpenOwnProfile()
        {
            // Assumes the main page is in front.
            var main = (IxrirexMainPage)AppFixture.Nav.CurrentPage;
            // The avatar button on the bottom bar, picked out by its ClassId.
            AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(main.Detail, b => b.ClassId == "ProfileImage"));
            // The tab's page is hosted in a PageViewContainer and is taken at once. The wait below
            // covers it first showing another user or lacking its button.
            var profile = (ProfilePage)AppFixture.Find<TwinTechs.Controls.PageViewContainer>(main.Detail).Content;
            await Until(() => AppFixture.Find<Button>(profile, b => b.Text == "Edit Profile") != null
                && (profile.BindingContext as User)?.Id == IxrirexConstants.USER_ID, "own profile");
            return profile;
        }

        /// <summary>Profile tab, then its gear.</summary>
        static async Task<Page> OpenSettings()
        {
            // The gear is the first image button among the toolbar's right icons.
            AppFixture.Tap(AppFixture.Find<TopToolbar>(await OpenOwnProfile()).RightIcons.Children.OfType<SvgCachedImageButton>().First());
            await Until(() => AppFixture.Nav.CurrentPage is SettingsPage, "Settings");
            return AppFixture.Nav.CurrentPage;
        }

        /// <summary>Taps a tab of the bottom bar.</summary>
        static void TapTab(Pages tab) =>
            AppFixture.Tap(AppFixture.Find<BarButton>(((IxrirexMainPage)AppFixture.Nav.CurrentPage).Detail, b => b.Order == tab).BarIxrirexIconButton);

        /// <summary>Pops what is pushed (pages and popups) and puts back the Home tab.</summary>
        static async Task LeaveToHome()
        {
            // Pages first, then any popups. Home is tapped only if the main page is in front
            // afterwards.
            await AppFixture.Nav.PopToRootAsync();
            if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
            if (AppFixture.Nav.CurrentPage is IxrirexMainPage)
                TapTab(Pages.HOME);
        }

        /// <summary>Settings, Log Out: waits for the login page's landing view.</summary>
        static async Task<LoginPage> LogOut()
        {
            // Home, just shown, waits 100 ms, loads (its first check of the playlists ends with "mylikes" cached), then reads the "welcome" flag
            // (and pushes the onboarding if the flag is gone): a user does not log out within that time.
            await AppFixture.Until(() => BlobCache.UserAccount.GetAllKeys().Wait().Contains("mylikes"), "Home's first check of the playlists");
            await Task.Delay(100);
            // Log Out is found on Settings by its label.
            AppFixture.Tap(AppFixture.Find<StackLayoutButton>(await OpenSettings(), b => b.Children.OfType<Label>().Any(l => l.Text == "Log Out")));
            // Exactly two pages must be on the stack, with the login page on top showing its
            // landing view, so nothing else is left pushed.
            await Until(() => AppFixture.Nav.CurrentPage is LoginPage l && l.CurrentPage is LandingView && AppFixture.Nav.Navigation.NavigationStack.Count == 2, "the login page");
            var login = (LoginPage)AppFixture.Nav.CurrentPage;
            // Joins the set that LogIn's wait counts against. A page seen twice is counted once.
            loginPages.Add(login);
            return login;
        }

        /// <summary>From the landing view, "LOG IN", then the credentials and "Log In" on LoginView.</summary>
        static void SubmitLogin(LoginPage login, string username, string password)
        {
            // Three starting points: on the landing view LOG IN is pressed, on the login view
            // nothing is needed, and on any other page of the carousel the login view is selected
            // directly.
            if (login.CurrentPage is LandingView landing)
                AppFixture.Find<Button>(landing, b => b.Text.Trim() == "LOG IN").SendClicked();
            else if (!(login.CurrentPage is LoginView))
                login.CurrentPage = login.Children.OfType<LoginView>().Single(); // swiped to
            var view = (LoginView)login.CurrentPage;
            AppFixture.Find<Entry>(view, e => e.Placeholder == "enter email address").Text = username;
            // The password entry is the one marked IsPassword.
            AppFixture.Find<Entry>(view, e => e.IsPassword).Text = password;
            AppFixture.Find<Button>(view, b => b.Text == "Log In").SendClicked();
        }

        /// <summary>Logs in on the login page shown (as a user whose onboarding is done) and waits until every login page has handled it.</summary>
        static Task LogIn(string username, string password) => LogIn(() => SubmitLogin((LoginPage)AppFixture.Nav.CurrentPage, username, password));

        /// <summary>Logs in (as a user whose onboarding is done) the way the action does, and waits until every login page has handled it.</summary>
        static async Task LogIn(Action submit)
        {
            // Set before logging in, so Home does not push the onboarding after this login.
            await BlobCache.UserAccount.InsertObject("welcome", true);
            // Reset just before submitting, so only events from this login are counted.
            logins = 0;
            submit();
            await Until(() => logins >= loginPages.Count, "every login page done");
            // The last login page pops after its event, so the main page is awaited as well.
            await AppFixture.UntilMainPage();
        }

        /// <summary>Back to the fixture user on the main page: logs out whoever is in, then logs in as the fixture user.</summary>
        static async Task RestoreFixtureUser()
        {
            // Set first, so the login below does not end in the onboarding.
            await BlobCache.UserAccount.InsertObject("welcome", true);
            // While a login page sits under other pushed pages (a sign-in page, Forgot Password),
            // pops until it is in front.
            while (AppFixture.Nav.Navigation.NavigationStack.OfType<LoginPage>().Any() && !(AppFixture.Nav.CurrentPage is LoginPage))
                await AppFixture.Nav.PopAsync();
            // With no login page in front, the app goes back to the root, and logs out only when
            // someone other than the fixture user is in.
            if (!(AppFixture.Nav.CurrentPage is LoginPage))
            {
                await AppFixture.Nav.PopToRootAsync();
                if (IxrirexConstants.CURRENT_USER?.Username != AppFixture.Username)
                    await LogOut();
            }
            // A login page in front, found or left by the log out, is answered with the fixture
            // user's credentials.
            if (AppFixture.Nav.CurrentPage is LoginPage)
                await LogIn(AppFixture.Username, AppFixture.Password);
            // Any popups left over are closed last.
            if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
        }
    }
}
