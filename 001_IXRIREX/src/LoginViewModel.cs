/*
 * Backs a login screen: two bound text properties raise change notifications through SetProperty,
 * and each command resolves the REST client from DependencyService when it runs. The social logins
 * pass null credentials, while local login passes the bound values and, on success, clears them
 * and pops the page.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class LoginViewModel : ViewModel
    {
        private string _username;
        public string Username {
            get { return _username; }
            set { SetProperty<string>(ref _username, value, "Username"); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty<string>(ref _password, value, "Password"); }
        }

        /// <summary>
        /// This is an expression-bodied property, so every read builds a new Command. The result of
        /// Login is ignored here.
        /// </summary>
        public Command FacebookLoginCommand => new Command(async () =>
        {
            await DependencyService.Get<IIxrirexRestClient>().Login(LoginType.Facebook, null, null);
        });

        public Command GoogleLoginCommand => new Command(async () =>
        {
            await DependencyService.Get<IIxrirexRestClient>().Login(LoginType.Google, null, null);
        });

        public Command TwitterLoginCommand => new Command(async () =>
        {
            await DependencyService.Get<IIxrirexRestClient>().Login(LoginType.Twitter, null, null);
        });

        public Command LocalLoginCommand => new Command(async () =>
        {
            // The fields are cleared and the page popped only when Login returns true. On false,
            // the entered values stay bound for retry.
            if (await DependencyService.Get<IIxrirexRestClient>().Login(LoginType.Local, Username, Password))
            {
                Username = "";
                Password = "";
                await Navigation.PopAsync(true);
            }
        });

        public Command ForgotPasswordCommand => new Command(async () =>
        {
            await Navigation.PushAsync(ViewFactory.CreatePage<ForgotPasswordViewModel, Page>() as Page);
        });

        public LoginViewModel() { }

        public override void OnViewAppearing()
        {

        }

        public override void OnViewDisappearing()
        {
        }
    }
}
