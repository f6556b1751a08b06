/*
 * Backs a forgot-password screen by holding the typed email, checking it against an email pattern
 * to turn the send button on or off, and offering back, social-login and send-link commands.
 * OnViewAppearing fills Triggers with event triggers for Unfocused, TextChanged and Completed.
 * Each trigger's action reaches this view model through the sending Entry's BindingContext and
 * queues ValidateVerificationCode, which writes IsSendButtontActive for the bound button.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
namespace IXRIREX
{
	public class ForgotPasswordViewModel : global::XLabs.Forms.Mvvm.ViewModel
	{


		private System.Collections.ObjectModel.ObservableCollection<TriggerBase> _triggers = new System.Collections.ObjectModel.ObservableCollection<TriggerBase>();
		private bool _IsSendButtontActive;
		private string _Email = string.Empty;
		public ForgotPasswordViewModel()
		{
		}
		public System.Collections.ObjectModel.ObservableCollection<TriggerBase> Triggers { get { return _triggers; } set { SetProperty (ref _triggers, value); }}
		public bool IsSendButtontActive
		{
			get
			{
				return _IsSendButtontActive;
			}

			set
			{
				SetProperty(ref _IsSendButtontActive, value);
			}
		}
		public string Email
		{
			get {
				return _Email;
			}

			set {
				SetProperty (ref _Email, value);
			}
		}
		public Command BackCommand
		{
			get
			{
				// A new Command is built on every read; it pops the shared navigation page rather
				// than this view model's Navigation.
				return new Command(async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync ();
				});
			}
		}

		public global::Xamarin.Forms.Command FacebookLoginCommand
		{
			get
			{
				return new Command(async () =>
					{
						// The page is popped only when Login returns true, so a failed login
						// leaves the user here.
						if (await global::Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>().Login(LoginType.Facebook, null, null))
						{
							await Navigation.PopAsync (true);
						}
					});
			}
		}
		public global::Xamarin.Forms.Command GoogleLoginCommand
		{
			get
			{
				return new Command(async () =>
					{
						if (await global::Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>().Login(LoginType.Google, null, null))
						{
							await Navigation.PopAsync (true);
						}
					});
			}
		}
		public global::Xamarin.Forms.Command SendLinkCommand
		{
			get
			{
				return new Command(async () => {
					// Only shows an alert: no request is made and IsSendButtontActive is not
					// checked.
					await  global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("","Coming Soon!", "OK");
				});
			}
		}
		void ValidateVerificationCode()
		{
			// Email starts as an empty string, which fails the pattern, so the button starts
			// inactive.
			IsSendButtontActive = false;
			var input = Email;
			var pattern = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";

			var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			IsSendButtontActive = regex.IsMatch(input);
		}
		public override void OnViewAppearing()
		{
			#region Triggers and Behaviors
			var trigger = new EventTrigger { Event = "Unfocused" };
			trigger.Actions.Add(new UnFocusedTrigger());
			Triggers.Add(trigger);
			var trigger2 = new EventTrigger { Event = "TextChanged" };
			trigger2.Actions.Add(new TextChangedTrigger());
			Triggers.Add(trigger2);
			var trigger3 = new EventTrigger { Event = "Completed" };
			trigger3.Actions.Add(new CompletedTrigger());
			Triggers.Add(trigger3);
			#endregion
			ValidateVerificationCode();
		}
		public override void OnViewDisappearing()
		{

		}
		private class UnFocusedTrigger : TriggerAction<Xamarin.Forms.Entry>
		{
			protected override void Invoke(Xamarin.Forms.Entry sender)
			{
				// The action casts the Entry's BindingContext to ForgotPasswordViewModel, so the
				// entry must be bound to this view model.
				Device.BeginInvokeOnMainThread(() =>
					{
						((sender.BindingContext as ForgotPasswordViewModel) as ForgotPasswordViewModel).ValidateVerificationCode();
					});
			}
		}
		private class TextChangedTrigger : TriggerAction<Xamarin.Forms.Entry>
		{
			protected override void Invoke(Xamarin.Forms.Entry sender)
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						((sender.BindingContext as ForgotPasswordViewModel)).ValidateVerificationCode();
					});
			}
		}
		private class CompletedTrigger : TriggerAction<Xamarin.Forms.Entry>
		{
			protected override void Invoke(Xamarin.Forms.Entry sender)
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						((sender.BindingContext as ForgotPasswordViewModel)).ValidateVerificationCode();
					});
			}
		}

	}
}
