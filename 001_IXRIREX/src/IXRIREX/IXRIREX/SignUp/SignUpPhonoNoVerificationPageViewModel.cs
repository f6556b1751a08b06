/*
 * Checks the verification code the user types against the code that the phone number page stored
 * on the shared current user, and moves on to the profile image page when they match. The enable
 * flag is true only when the typed Code has six characters once spaces are removed. Three Entry
 * event triggers, added when the view appears, recompute that flag on the main thread through the
 * Entry's BindingContext. The resend command calls SendCode again and overwrites CurrentUser.Code,
 * so afterwards only the newest code matches.
 */
namespace IXRIREX
{
    using System;
    using System.Collections.ObjectModel;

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
    /// The sign up phone number verification page view model.
    /// </summary>
    public class SignUpPhonoNoVerificationPageViewModel : ViewModel
    {
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        private User _currentUser;

        /// <summary>
        /// Taken from IxrirexConstants.CURRENT_USER when the view appears: its Code is the expected
        /// value and its Phone the number used for resends.
        /// </summary>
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
        private string _code;
        /// <summary>
        /// Text typed by the user; spaces are removed before both the length check and the
        /// comparison, other whitespace is kept.
        /// </summary>
        public string Code
        {
            set
            {
                SetProperty(ref _code, value);
            }
            get
            {
                return _code;
            }
        }
        private bool _IsNexButtontActive;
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
        /// Runs two checks in order: the flag (six characters without spaces), then an exact
        /// case-sensitive match with CurrentUser.Code with spaces removed from both. Typed "123
        /// 456" against stored "123456" passes, and "12345" stops at "Valid Code is required".
        /// </summary>
        public Command PhoneNoVerifyCodeCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        if (!IsNexButtontActive)
                        {
                            UserDialogs.Instance.Alert("Valid Code is required");
                            return;
                        }

                        // Equals(string) compares ordinally, so letters must match in case as well
                        // as in order.
                        if (!Code.Replace(" ", "").Equals(CurrentUser.Code.Replace(" ", "")))
                        {
                            UserDialogs.Instance.Alert("Invalid Code");
                            return;
                        }

                        // Navigate to Profile Image Page
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<SignUpProfileImagePageViewModel, Page>(null) as Page);
                    });
            }
        }


        /// <summary>
        /// Marks busy, awaits a new code for the same phone and replaces CurrentUser.Code, then
        /// shows the re-sent alert and clears busy; the alert appears whatever SendCode returned.
        /// </summary>
        public Command PhoneNoResendCodeCommand
        {
            get
            {
                return new Command(

                  async () =>
                  {
                      IsBusy = true;
                      CurrentUser.Code = await RestClient.SendCode(CurrentUser.Phone);
                      UserDialogs.Instance.Alert("Code has been re-sent");
                      IsBusy = false;
                  });
            }
        }

        /// <summary>
        /// "12 34 56" becomes "123456" of length 6 and enables; "1234567" or null disables. The
        /// whitespace test runs first, so Replace is never reached on a null Code.
        /// </summary>
        public void ValidateVerificationCode()
        {

            if (!string.IsNullOrWhiteSpace(Code) && Code.Replace(" ","").Length == 6)
            {
                IsNexButtontActive = true;
                return;
            }

            IsNexButtontActive = false;
        }
        /// <summary>
        /// Appends the same three event triggers on each call. The first validation is posted to
        /// the main thread rather than run inline, like the trigger actions.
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
                Device.BeginInvokeOnMainThread(() => { ValidateVerificationCode();});
                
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
                // Casts the Entry's BindingContext to this view model, so the Entry must be bound
                // to it for the validation to run.
                Device.BeginInvokeOnMainThread(() =>
                {
                    (sender.BindingContext as SignUpPhonoNoVerificationPageViewModel).ValidateVerificationCode();
                });
            }
        }

        class TextChangedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (sender.BindingContext as SignUpPhonoNoVerificationPageViewModel).ValidateVerificationCode();
                });
            }
        }

        class CompletedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (sender.BindingContext as SignUpPhonoNoVerificationPageViewModel).ValidateVerificationCode();
                });
            }
        }
    }
}
