using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xunit;

namespace IXRIREX.Tests
{
    /// <summary>The screens nothing reaches from the start, each opened through its ViewFactory registration and pushed as the app pushes pages.</summary>
    [Collection("app")]
    public class ScreensTests
    {
        readonly AppFixture app;

        public ScreensTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task CartSaysComingSoonUnderItsTitle()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var toolbar = new TopToolbar(AppFixture.Nav.CurrentPage);
                await Push(ViewFactory.CreatePage<CartViewModel, Page>(null, toolbar, new BottomBar()) as Page);
                Assert.IsType<CartPage>(AppFixture.Shown);
                Assert.Equal("CART", toolbar.TitleLabel.Text);
                Assert.Same(toolbar, AppFixture.Find<TopToolbar>(AppFixture.Shown));
                Assert.NotNull(AppFixture.Find<Label>(AppFixture.Shown, l => l.Text == "Coming Soon..."));
            }
            finally
            {
                await BackToMain();
            }
        }

        [Fact]
        public async Task FirstTimePicksFavouriteTagsAndSavesThemOnTheUser()
        {
            await AppFixture.UntilMainPage();
            try
            {
                await Push(ViewFactory.CreatePage<FirstTimePageViewModel, Page>() as Page);
                var page = (FirstTimePage)AppFixture.Shown;
                var grid = AppFixture.Find<GridViewExtended>(page);
                await AppFixture.Until(() => grid.Children.Count >= 2, "the tags");
                var titles = page.Descendants().OfType<Label>().Where(l => l.Text?.StartsWith("#") == true).Select(l => l.Text).ToArray();
                Assert.Equal(((FirstTimePageViewModel)page.BindingContext).Tags.Select(t => "#" + t.Id), titles);

                AppFixture.Tap(grid.Children[0]);
                AppFixture.Tap(grid.Children[1]);
                AppFixture.Tap(grid.Children[1]);   // changed their mind
                var chosen = ((Tag)grid.Children[0].BindingContext).Id;
                AppFixture.Find<Button>(page, b => b.Text == "Done").SendClicked();
                await AppFixture.UntilMainPage();
                await AppFixture.Until(() => app.Server.Documents("users").Any(u => (string)u["username"] == AppFixture.Username && u["tags"]?.ToObject<string[]>().SequenceEqual(new[] { chosen }) == true)
                    && IxrirexConstants.CURRENT_USER.Tags?.SequenceEqual(new[] { chosen }) == true, "the tag saved on the user");
            }
            finally
            {
                await BackToMain();
            }
        }

        [Fact]
        public async Task DrawerMenuOpensContactUsAndTheOwnProfile()
        {
            await AppFixture.UntilMainPage();
            var main = (IxrirexMainPage)AppFixture.Nav.CurrentPage;
            try
            {
                main.IsPresented = true;
                var menu = (MenuPage)main.Master;
                Assert.Equal(new[] { "Profile", "Contact Us", "Sign-Out" }, menu.MenuFooter.ItemsSource.Cast<IxrirexMenuItem>().Select(m => m.Title));

                menu.MenuFooter.SelectedItem = menu.MenuFooter.ItemsSource.Cast<IxrirexMenuItem>().ElementAt(1);
                await AppFixture.Until(() => AppFixture.Shown is ContactUsPage, "Contact Us");
                Assert.False(main.IsPresented);
                Assert.Null(menu.MenuFooter.SelectedItem);
                await AppFixture.Nav.PopAsync();

                main.IsPresented = true;
                AppFixture.Tap(AppFixture.Find<LabelButton>(menu));   // the user's name
                await AppFixture.Until(() => AppFixture.Shown is ProfileRemotePage && AppFixture.Find<Button>(AppFixture.Shown, b => b.Text == "Edit Profile") != null, "the own profile");
                Assert.Equal("", IxrirexConstants.REMOTE_USER_ID);
            }
            finally
            {
                main.IsPresented = false;
                await BackToMain();
            }
        }

        [Fact]
        public async Task PhoneSignUpTextsACodeAndVerifiesIt()
        {
            await AppFixture.UntilMainPage();
            await UntilHomeLoadedTheUser();
            var user = IxrirexConstants.CURRENT_USER;
            var phone = user.Phone;
            try
            {
                await Push(ViewFactory.CreatePage<SignUpPhoneNoPageViewModel, Page>() as Page);
                var page = AppFixture.Shown;
                var send = AppFixture.Find<CustomButton>(page, b => b.Text == "Send Code");
                AppFixture.Find<CustomEntry>(page).Text = "";
                await AppFixture.Until(() => !((SignUpPhoneNoPageViewModel)page.BindingContext).IsNexButtontActive, "no number");
                var dialogs = Acr.UserDialogs.UserDialogs.Shown.Count;
                send.SendClicked();
                Assert.Equal("Phone Number is required", Acr.UserDialogs.UserDialogs.Shown.Skip(dialogs).Single().Message);

                var number = "555" + new Random().Next(1000000, 9999999);
                AppFixture.Find<CustomEntry>(page).Text = number;
                await AppFixture.Until(() => ((SignUpPhoneNoPageViewModel)page.BindingContext).IsNexButtontActive, "the number accepted");
                send.SendClicked();
                await AppFixture.Until(() => AppFixture.Shown is SignUpPhonoNoVerificationPage, "the verification step");
                var texted = app.Server.Documents("codes").Last(c => (string)c["phone"] == number);
                Assert.Equal(IxrirexConstants.USER_ID, (string)texted["userid"]);

                var verify = AppFixture.Shown;
                var code = AppFixture.Find<CustomEntry>(verify);
                await AppFixture.Until(() => ((SignUpPhonoNoVerificationPageViewModel)verify.BindingContext).CurrentUser?.Code != null, "the texted code kept on the user");
                var wrong = ((string)texted["code"]) == "000000" ? "111111" : "000000";
                code.Text = wrong;
                await AppFixture.Until(() => ((SignUpPhonoNoVerificationPageViewModel)verify.BindingContext).IsNexButtontActive, "six digits accepted");
                dialogs = Acr.UserDialogs.UserDialogs.Shown.Count;
                AppFixture.Find<CustomButton>(verify, b => b.Text == "Verify").SendClicked();
                Assert.Equal("Invalid Code", Acr.UserDialogs.UserDialogs.Shown.Skip(dialogs).Single().Message);

                AppFixture.Find<XLabs.Forms.Controls.ExtendedButton>(verify, b => b.Text == "Resend Code").SendClicked();
                await AppFixture.Until(() => Acr.UserDialogs.UserDialogs.Shown.Last().Message == "Code has been re-sent", "the code re-sent");
                texted = app.Server.Documents("codes").Last(c => (string)c["phone"] == number);
                code.Text = (string)texted["code"];
                AppFixture.Find<CustomButton>(verify, b => b.Text == "Verify").SendClicked();
                await AppFixture.Until(() => AppFixture.Shown is SignUpProfileImagePage, "the profile photo step");
            }
            finally
            {
                user.Phone = phone;
                await BackToMain();
            }
        }

        [Fact]
        public async Task SignUpCompleteStartsOverAtTheUsername()
        {
            await AppFixture.UntilMainPage();
            try
            {
                await Push(ViewFactory.CreatePage<SignUpCompletePageViewModel, Page>() as Page);
                Assert.NotNull(AppFixture.Find<Label>(AppFixture.Shown, l => l.Text == "Sign-up complete"));
                AppFixture.Tap(((SignUpCompletePage)AppFixture.Shown).StartOverCompleteLabel);
                await AppFixture.Until(() => AppFixture.Shown is SignUpUserNamePage && AppFixture.Nav.Navigation.NavigationStack.Count == 2, "the username step over the main page");
            }
            finally
            {
                await BackToMain();
            }
        }

        /// <summary>Home loads the user again whenever it appears (NewHomePage.OnAppearing waits 100 ms, then ends with GetUser, which
        /// replaces CURRENT_USER); the sign-up steps share CURRENT_USER, so let Home appear and finish that load first.</summary>
        static async Task UntilHomeLoadedTheUser()
        {
            await Push(new ContentPage());
            await AppFixture.Nav.PopAsync();
            await Task.Delay(100);
            var before = IxrirexConstants.CURRENT_USER;
            await AppFixture.Until(() => IxrirexConstants.CURRENT_USER != before, "Home's load of the user");
        }

        /// <summary>Pushes a page on the app's navigation page, as the app's own code does.</summary>
        static async Task Push(Page page)
        {
            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
            await AppFixture.Until(() => AppFixture.Shown == page, page.GetType().Name);
        }

        /// <summary>Pops popups, modals and pushed pages, back to the main page.</summary>
        static async Task BackToMain()
        {
            while (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            while (AppFixture.Nav.Navigation.ModalStack.Count > 0)
                await AppFixture.Nav.Navigation.PopModalAsync();
            if (AppFixture.Nav.Navigation.NavigationStack.Count > 1)
                await AppFixture.Nav.PopToRootAsync();
            await AppFixture.UntilMainPage();
        }
    }
}
