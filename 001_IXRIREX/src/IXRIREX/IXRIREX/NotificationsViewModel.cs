/*
 * Supplies the notifications page. When the view appears with nothing loaded, it fetches the first
 * page of notifications and sets the two visibility flags that switch the page between the list
 * and the empty message. Property setters go through SetProperty so that bound views see each
 * change.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Plugin.Connectivity;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using TwinTechs.Controls;

namespace IXRIREX {
	public class NotificationsViewModel : ViewModel {
		public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();

		/// <summary>
		/// Page size passed to GetNotifications.
		/// </summary>
		public int FeedLimit = 20;

		ObservableCollection<Notification> _notifications = new ObservableCollection<Notification> ();

		bool _IsNoDataFoundViewVisible;
		public bool IsNoDataFoundViewVisible {
			get {
				return _IsNoDataFoundViewVisible;
			}
			set {
				SetProperty (ref _IsNoDataFoundViewVisible, value);
			}
		}
		bool _IsListViewVisible;
		public bool IsListViewVisible {
			get {
				return _IsListViewVisible;
			}
			set {
				SetProperty (ref _IsListViewVisible, value);
			}
		}

		public ObservableCollection<Notification> Notifications {
			get {
				return _notifications;
			}
			set {
				SetProperty (ref _notifications, value);
			}
		}

		ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
		public ObservableCollection<TriggerBase> Triggers {
			get {
				return _triggers;
			}
			set {
				SetProperty (ref _triggers, value);
			}
		}

		public override async void OnViewAppearing () {

			// A fetch happens only when the collection is empty, so returning to the page keeps
			// the list already loaded. The offset passed is Notifications.Count, which is 0 here,
			// so the request is always for the first 20 items.
			if (Notifications.Count == 0) {

				IsBusy = true;

				// Replaces the collection rather than adding to it. The setter raises a change
				// notification, so the ListView bound to Notifications picks up the new one.
				Notifications = await RestClient.GetNotifications (FeedLimit, Notifications.Count);

				IsBusy = false;

				// For example, 5 returned items show the list and hide the message, while 0 items
				// do the reverse.
				if (Notifications.Count > 0) {
					IsNoDataFoundViewVisible = false;
					IsListViewVisible = true;
				} else {
					IsNoDataFoundViewVisible = true;
					IsListViewVisible = false;
				}
			}

			// Runs on every appearance, so Triggers gains one more EventTrigger each time the view
			// appears.
			var itemAppearingTrigger = new EventTrigger {
				Event = "ItemAppearing"
			};
			itemAppearingTrigger.Actions.Add (new ItemAppearingTrigger ());
			Triggers.Add (itemAppearingTrigger);
		}

		private class ItemAppearingTrigger : TriggerAction<IxrirexListView> {
			protected override void Invoke(IxrirexListView sender) {
				Device.BeginInvokeOnMainThread(() => {
				});
			}
		}

		public override void OnViewDisappearing () {
		}

		/// <summary>
		/// A new Command is built on each get. Executing it pops the top page of IXRIREX_NAV_PAGE
		/// and ignores the tapped item the page passes in.
		/// </summary>
		public Command NotificationTappedCommand {
			get {
				return new Command (async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}

		public Command FollowCommand {
			get {
				return new Command (() => {

				});
			}
		}
	}
}
