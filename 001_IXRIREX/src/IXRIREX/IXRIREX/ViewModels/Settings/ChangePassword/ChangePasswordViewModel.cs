/*
 * Backs a change-password screen with three password fields, a save-enabled flag and commands that
 * pop the shared navigation page. OnViewAppearing builds Unfocused, TextChanged and Completed
 * event triggers for each field's trigger collection. Each trigger's action calls
 * ValidateVerificationCode through the entry's BindingContext, so those triggers work only on
 * entries whose BindingContext is this view model. Validation enables save only when all three
 * fields are non-empty and the new and confirmation values match.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class ChangePasswordViewModel : ViewModel
	{
		public ChangePasswordViewModel ()
		{
		}

		User _currentUser;
		public User CurrentUser
		{
			get { return _currentUser; }
			set
			{
				SetProperty(ref _currentUser, value);
			}
		}

		/// <summary>
		/// Fields start as empty strings, so validation keeps save disabled until each one is
		/// filled.
		/// </summary>
		string _OldPassword = string.Empty;
		public string OldPassword
		{
			get { return _OldPassword; }
			set
			{
				SetProperty(ref _OldPassword, value);
			}
		}

		string _NewPassword = string.Empty;
		public string NewPassword
		{
			get { return _NewPassword; }
			set
			{
				SetProperty(ref _NewPassword, value);
			}
		}

		string _ConfirmPassword = string.Empty;
		public string ConfirmPassword
		{
			get { return _ConfirmPassword; }
			set
			{
				SetProperty(ref _ConfirmPassword, value);
			}
		}

		/// <summary>
		/// Written only by ValidateVerificationCode in this class.
		/// </summary>
		bool _IsSaveButtontActive = false;
		public bool IsSaveButtontActive
		{
			get 
			{ 
				return _IsSaveButtontActive; 
			}
			set
			{
				SetProperty(ref _IsSaveButtontActive, value);
			}
		}

		/// <summary>
		/// Each get builds a new Command; this one pops the top page of
		/// IxrirexConstants.IXRIREX_NAV_PAGE.
		/// </summary>
		public Command BackCommand
		{
			get
			{
				return new Command(async () =>
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}

		/// <summary>
		/// Pops the same navigation page as BackCommand.
		/// </summary>
		public Command SaveCommand
		{
			get
			{
				return new Command(async () =>
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}

		/// <summary>
		/// Each trigger collection receives three EventTriggers in OnViewAppearing; they take
		/// effect only once attached to an Entry.
		/// </summary>
		ObservableCollection<TriggerBase> _oldpasswordtriggers = new ObservableCollection<TriggerBase>();
		public ObservableCollection<TriggerBase> OldPasswordTriggers
		{
			get { return _oldpasswordtriggers; }
			set
			{
				SetProperty(ref _oldpasswordtriggers, value);
			}
		}

		ObservableCollection<TriggerBase> _newpasswordtriggers = new ObservableCollection<TriggerBase>();
		public ObservableCollection<TriggerBase> NewPasswordTriggers
		{
			get { return _newpasswordtriggers; }
			set
			{
				SetProperty(ref _newpasswordtriggers, value);
			}
		}

		ObservableCollection<TriggerBase> _confirmpasswordtriggers = new ObservableCollection<TriggerBase>();
		public ObservableCollection<TriggerBase> ConfirmPasswordTriggers
		{
			get { return _confirmpasswordtriggers; }
			set
			{
				SetProperty(ref _confirmpasswordtriggers, value);
			}
		}

		/// <summary>
		/// Posts validation to the main thread; the Entry's BindingContext must be a
		/// ChangePasswordViewModel, or the cast yields null and the call throws.
		/// </summary>
		class UnFocusedTrigger : TriggerAction<Entry>
		{
			protected override void Invoke(Entry sender)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					(sender.BindingContext as ChangePasswordViewModel).ValidateVerificationCode();
				});
			}
		}

		/// <summary>
		/// Same action as UnFocusedTrigger, attached to TextChanged so validation reruns on every
		/// text change.
		/// </summary>
		class TextChangedTrigger : TriggerAction<Entry>
		{
			protected override void Invoke(Entry sender)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					(sender.BindingContext as ChangePasswordViewModel).ValidateVerificationCode();
				});
			}
		}

		/// <summary>
		/// Same action again, attached to Completed.
		/// </summary>
		class CompletedTrigger : TriggerAction<Entry>
		{
			protected override void Invoke(Entry sender)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					(sender.BindingContext as ChangePasswordViewModel).ValidateVerificationCode();
				});
			}
		}

		/// <summary>
		/// string.Equals compares ordinally, so NewPassword Abc1 with ConfirmPassword abc1 disables
		/// save, and an empty OldPassword disables it even when the other two match.
		/// </summary>
		public void ValidateVerificationCode()
		{
			if (!string.IsNullOrEmpty(OldPassword) && 
			    !string.IsNullOrEmpty(NewPassword) &&
			    !string.IsNullOrEmpty(ConfirmPassword) && 
			    string.Equals(NewPassword, ConfirmPassword))
			{
				IsSaveButtontActive = true;
			}
			else
			{
				IsSaveButtontActive = false;
			}
		}

		public override void OnViewAppearing()
		{
			// Every call appends three new triggers per collection; nothing here clears earlier
			// ones.
			var OldPasswordUnfocusedTrigger = new EventTrigger { Event = "Unfocused" };
			OldPasswordUnfocusedTrigger.Actions.Add(new UnFocusedTrigger());
			OldPasswordTriggers.Add(OldPasswordUnfocusedTrigger);

			var OldPasswordTextChangedTrigger = new EventTrigger { Event = "TextChanged" };
			OldPasswordTextChangedTrigger.Actions.Add(new TextChangedTrigger());
			OldPasswordTriggers.Add(OldPasswordTextChangedTrigger);

			var OldPasswordCompletedTrigger = new EventTrigger { Event = "Completed" };
			OldPasswordCompletedTrigger.Actions.Add(new CompletedTrigger());
			OldPasswordTriggers.Add(OldPasswordCompletedTrigger);

			var NewPasswordUnfocusedTrigger = new EventTrigger { Event = "Unfocused" };
			NewPasswordUnfocusedTrigger.Actions.Add(new UnFocusedTrigger());
			NewPasswordTriggers.Add(NewPasswordUnfocusedTrigger);

			var NewPasswordTextChangedTrigger = new EventTrigger { Event = "TextChanged" };
			NewPasswordTextChangedTrigger.Actions.Add(new TextChangedTrigger());
			NewPasswordTriggers.Add(NewPasswordTextChangedTrigger);

			var NewPasswordCompletedTrigger = new EventTrigger { Event = "Completed" };
			NewPasswordCompletedTrigger.Actions.Add(new CompletedTrigger());
			NewPasswordTriggers.Add(NewPasswordCompletedTrigger);

			var ConfirmPasswordUnfocusedTrigger = new EventTrigger { Event = "Unfocused" };
			ConfirmPasswordUnfocusedTrigger.Actions.Add(new UnFocusedTrigger());
			ConfirmPasswordTriggers.Add(ConfirmPasswordUnfocusedTrigger);

			var ConfirmPasswordTextChangedTrigger = new EventTrigger { Event = "TextChanged" };
			ConfirmPasswordTextChangedTrigger.Actions.Add(new TextChangedTrigger());
			ConfirmPasswordTriggers.Add(ConfirmPasswordTextChangedTrigger);

			var ConfirmPasswordCompletedTrigger = new EventTrigger { Event = "Completed" };
			ConfirmPasswordCompletedTrigger.Actions.Add(new CompletedTrigger());
			ConfirmPasswordTriggers.Add(ConfirmPasswordCompletedTrigger);

			// A null shared user leaves CurrentUser at its previous value.
			if (IxrirexConstants.CURRENT_USER != null)
			{
				CurrentUser = IxrirexConstants.CURRENT_USER;
			}

			// Runs once so the flag matches the values present when the view appears; with the
			// empty defaults it is false.
			ValidateVerificationCode();
		}

		public override void OnViewDisappearing()
		{
			
		}
	}
}
