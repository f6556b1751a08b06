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
                await AppFixture.Until(() => app.Server.Documents("users").Any(u => (string)u["username"] == AppFixture.Username && u["tags"]?.ToObject<string[]>().SequenceEqual(new[] { chosen }) == true), "the tag saved on the user");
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
