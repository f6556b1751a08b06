/*
 * Checks the nickname the user types against the server during sign-up and shows an image marking
 * it as taken or free. ValidateUserName asks IsUserNameInUse, which treats a blank name the same
 * as one the server reports as in use, and the answer sets both UserNameValidImage and the enable
 * flag. Triggers added on appearance run that check on focus loss, each text change and
 * completion, so every keystroke causes a NickNameInUse request. NextCommand runs the check once
 * more and navigates to the profile image page only when it passes.
 */
namespace IXRIREX
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    using Acr.UserDialogs;

    using Newtonsoft.Json;

    using Splat;

    using XLabs;
    using XLabs.Forms;
    using XLabs.Forms.Mvvm;
    using XLabs.Platform;
    using XLabs.Platform.Device;

    using Xamarin.Forms;

    /// <summary>
    /// The sign up user name page view model.
    /// </summary>
    public class SignUpUserNamePageViewModel : ViewModel
    {
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        private User _currentUser;
        public User CurrentUser
        {
            set
            {
                SetProperty(ref _currentUser, value);
            }
            get
            {
                return _currentUser;
            }
        }

        /// <summary>
        /// Switched by ValidateUserName between IxrirexConstants.CircleXRed for a taken or blank
        /// name and ValidUserNameIMG otherwise.
        /// </summary>
        private ImageSource _UserNameValidImage = string.Empty;
        public ImageSource UserNameValidImage
        {
            get { return _UserNameValidImage; }
            set
            {
                SetProperty(ref _UserNameValidImage, value);
            }
        }

        private bool _IsNexButtontActive;
        /// <summary>
        /// Set only by ValidateUserName; NextCommand reads it straight after a fresh validation.
        /// </summary>
        public bool IsNexButtontActive
        {
            get { return _IsNexButtontActive; }
            set
            {
                SetProperty(ref _IsNexButtontActive, value);
            }
        }

        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        public ObservableCollection<TriggerBase> Triggers
        {
            set
            {
                SetProperty(ref _triggers, value);
            }
            get
            {
                return _triggers;
            }
        }



        /// <summary>
        /// Validates again before deciding, so navigation depends on a server answer for the
        /// current nickname rather than on whatever the last trigger left in the flag.
        /// </summary>
        public Command NextCommand
        {
            get
            {
                return new Command(
                  async () =>
                  {
                      await ValidateUserName();
                      if (IsNexButtontActive)
                      {
                          // Navigate 
                         await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<SignUpProfileImagePageViewModel, Page>(null) as Page);
                      }
                  });
            }
        }


        /// <summary>
        /// IsValid holds the in-use answer: true (taken or blank) shows the red image and turns the
        /// flag off; false shows the valid image and turns it on. The bare block below runs only
        /// when the early return was not taken.
        /// </summary>
        public async Task ValidateUserName()
        {

            bool IsValid = await IsUserNameInUse();
            if (IsValid)
            {
                UserNameValidImage = (ImageSource)IxrirexConstants.CircleXRed;
                IsNexButtontActive = false;
                return;
            }

            {
                UserNameValidImage = IxrirexConstants.ValidUserNameIMG;
                IsNexButtontActive = true;
            }
        }

        public async Task<bool> IsUserNameInUse()
        {
           // The server is queried first, even for a null or blank name passed through ?.; because
           // || short-circuits, a server "in use" answer skips the blank test. An empty nickname
           // the server calls free still returns true through IsNullOrWhiteSpace.
           return await RestClient.NickNameInUse(CurrentUser?.NickName) || string.IsNullOrWhiteSpace(CurrentUser?.NickName);
        }

        /// <summary>
        /// Unlike the phone pages, no validation runs here, so the image and flag keep their
        /// initial values until a trigger fires or Next is pressed.
        /// </summary>
        public override void OnViewAppearing()
        {
            var f = new EventTrigger();
            f.Event = "Unfocused";
            f.Actions.Add(new UnFocusedTrigger());
            Triggers.Add(f);

            var g = new EventTrigger();
            g.Event = "TextChanged";
            g.Actions.Add(new TextChangedTrigger());
            Triggers.Add(g);

            var h = new EventTrigger();
            h.Event = "Completed";
            h.Actions.Add(new CompletedTrigger());
            Triggers.Add(h);

            if (IxrirexConstants.CURRENT_USER != null)
            {
                CurrentUser = IxrirexConstants.CURRENT_USER;
            }
        }

        /// <summary>
        /// Called when view is disappearing.
        /// </summary>
        public override void OnViewDisappearing()
        {
        }

        class UnFocusedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                // The async lambda is posted to the main thread, so Invoke returns before the
                // server answers and the bound properties are updated on that thread once it does.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await (sender.BindingContext as SignUpUserNamePageViewModel).ValidateUserName();
                });
            }
        }

        class TextChangedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await  (sender.BindingContext as SignUpUserNamePageViewModel).ValidateUserName();
                });
            }
        }

        class CompletedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await (sender.BindingContext as SignUpUserNamePageViewModel).ValidateUserName();
                });
            }
        }
    }
}
