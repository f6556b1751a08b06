using System.Threading.Tasks;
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
    }
}
