/*
 * Collects the phone number during sign-up and requests a verification code from the REST client
 * before pushing the verification page. An enable flag tracks whether the shared current user has
 * a non-blank phone. When the view appears, it adds three Entry event triggers to Triggers
 * (Unfocused, TextChanged, Completed), and each re-runs ValidatePhoneNo on the main thread. The
 * user comes from IxrirexConstants.CURRENT_USER, and the code returned by SendCode is stored on
 * that user, where the verification page later compares input against it.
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
    /// The sign up phone number page view model.
    /// </summary>
    public class SignUpPhoneNoPageViewModel : ViewModel
    {
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService when the field initializer runs, so an
        /// IIxrirexRestClient registration must exist before this view model is built.
        /// </summary>
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        private User _currentUser;
        /// <summary>
        /// Set in OnViewAppearing only when IxrirexConstants.CURRENT_USER is non-null; its Phone is
        /// what ValidatePhoneNo checks and what SendCode receives.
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


        private bool _IsNexButtontActive;
        /// <summary>
        /// Gate for PhoneNoSendCodeCommand: ValidatePhoneNo sets it true only while
        /// CurrentUser.Phone has non-whitespace text.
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
        /// <summary>
        /// Bound by the page so its Entry receives the event triggers built in OnViewAppearing.
        /// </summary>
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
        /// Each read builds a new Command. If the flag is off it alerts and stops; otherwise it
        /// shows the messaging-rate toast, marks busy, awaits SendCode and stores the result on
        /// CurrentUser.Code. A blank result only clears busy and leaves the user on this page; any
        /// other result clears busy and navigates.
        /// </summary>
        public Command PhoneNoSendCodeCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        if (!IsNexButtontActive)
                        {
                            UserDialogs.Instance.Alert("Phone Number is required");
                            return;
                        }
                        IxrirexConstants.Toast(ToastType.WARN, "By Entering a phone number you will recieve a text to confirm. Standard text messaging rates will apply", 3);

                        IsBusy = true;
                        CurrentUser.Code = await RestClient.SendCode(CurrentUser.Phone);
                        IsNexButtontActive = true;
                        if (string.IsNullOrWhiteSpace(CurrentUser.Code))
                        {
                            IsBusy = false;
                            IsNexButtontActive = true;
                        }
                        else
                        {
                            IsBusy = false;
                            // The verification page is built by ViewFactory with a null argument
                            // and pushed on the shared navigation page; it reads the user and the
                            // stored code from IxrirexConstants.CURRENT_USER in its own
                            // OnViewAppearing.
                            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<SignUpPhonoNoVerificationPageViewModel, Page>(null) as Page);
                        }
                    });
            }
        }

        /// <summary>
        /// Phone null, "" or "   " gives false, "5" gives true; a null CurrentUser counts as empty
        /// through ?. and no format or length check is made.
        /// </summary>
        public void ValidatePhoneNo()
        {
           
            if (string.IsNullOrWhiteSpace(CurrentUser?.Phone))
            {
                // Means the Phone was cleared, Make the button In Active
                IsNexButtontActive = false;
            }
            else
            {
                IsNexButtontActive = true;
            }
        }
        /// <summary>
        /// Each call appends three triggers to Triggers, one per Entry event, all routed to
        /// ValidatePhoneNo. It then validates at once so a phone already on the user enables the
        /// command.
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
                ValidatePhoneNo();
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
                // Posted to the main thread because it changes a bound property; the view model is
                // found by casting the Entry's BindingContext, so the Entry must be bound to this
                // type.
                Device.BeginInvokeOnMainThread(() =>
                {
                    (sender.BindingContext as SignUpPhoneNoPageViewModel).ValidatePhoneNo();
                });
            }
        }

        class TextChangedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (sender.BindingContext as SignUpPhoneNoPageViewModel).ValidatePhoneNo();
                });
            }
        }

        class CompletedTrigger : TriggerAction<Entry>
        {
            protected override void Invoke(Entry sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (sender.BindingContext as SignUpPhoneNoPageViewModel).ValidatePhoneNo();
                });
            }
        }
    }
}
