namespace IXRIREX
{
    /// <summary>
    /// View model of RegisterView: the new user (its Username is the email) and, from LoginViewModel, the social sign-up commands.
    /// The view itself checks the user limit, registers and logs in.
    /// </summary>
    public class RegisterViewModel : LoginViewModel
    {
        private User _currentUser = new User();
        public User CurrentUser
        {
            get { return _currentUser; }
            set { SetProperty(ref _currentUser, value); }
        }
    }
}
