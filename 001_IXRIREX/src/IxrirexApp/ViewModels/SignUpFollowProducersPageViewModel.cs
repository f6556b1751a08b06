/*
 * Sign-up step that offers producers to follow. On its first appearance it loads up to 20 top
 * producers into Producers, copies the shared current user, and registers an ItemAppearing event
 * trigger in Triggers for the view to bind. SkipCommand and DoneCommand run the same code: an
 * animated pop to the navigation root.
 */
using Akavache;
using Plugin.Media.Abstractions;
using Plugin.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;
using Acr.UserDialogs;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;


namespace IXRIREX
{
	public class SignUpFollowProducersPageViewModel : ViewModel {

		private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		private User _currentUser;

		private ObservableCollection<User> _Producers = new ObservableCollection<User>();
		private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();

		public User CurrentUser {
			get { return _currentUser; }
			set { SetProperty(ref _currentUser,value); }
		}

		public ObservableCollection<User> Producers {
			get { return _Producers; }
			set { SetProperty(ref _Producers, value); }
		}

		public ObservableCollection<TriggerBase> Triggers {
			get { return this._triggers; }
			set { SetProperty(ref this._triggers, value); }
		}

		/// <summary>
		/// Action attached to the list's ItemAppearing event by the trigger built in
		/// OnViewAppearing. It only queues an empty delegate on the main thread.
		/// </summary>
		class ItemAppearingTrigger: TriggerAction<IxrirexListView>{
			protected override void Invoke (IxrirexListView sender)
			{
				Device.BeginInvokeOnMainThread (async () => {

				});
			}
		
		}

		public Command SkipCommand {
			get { return new Command (async () => {
		
				await IxrirexConstants.IXRIREX_NAV_PAGE.PopToRootAsync (true);

			}); }
		}


		public Command DoneCommand {
			get { return new Command (async () => {

				await IxrirexConstants.IXRIREX_NAV_PAGE.PopToRootAsync (true);

			}); }
		}

		public override async void OnViewAppearing ()
		{
			if (IxrirexConstants.CURRENT_USER != null) {
				CurrentUser = IxrirexConstants.CURRENT_USER;
			}

			// Producers are fetched only while the collection is empty, so returning to the page
			// does not add duplicates. The offset passed here is therefore 0.
			if (Producers.Count == 0) {
				IxrirexConstants.AddAll (Producers, await RestClient.GetTopProducers(20, Producers.Count));
			}

			// A new trigger is added on every appearance, so Triggers grows by one each time the
			// page is shown.
			EventTrigger trigger = new EventTrigger ();
			trigger.Event = "ItemAppearing";
			trigger.Actions.Add (new ItemAppearingTrigger ());
			Triggers.Add (trigger);
		}

		public override void OnViewDisappearing ()
		{
			
		}
	}
}
