/*
 * Loads the user list when its view appears. A background task waits 300 ms, sets IsBusy, fetches
 * users from the REST client, publishes them and clears IsBusy, then sends a "users" screen event
 * through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;


namespace IXRIREX
{
	public class QuickLunchUsersPageViewModel : ViewModel
	{
		private ObservableCollection<User> _users;
		public ObservableCollection<User> Users 
		{ 
			get { return _users; }
			set { SetProperty (ref _users, value); } 
		}

		IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();


		public override void OnViewAppearing ()
		{
			Task.Run (async () => {

				await Task.Delay(300);

				Device.BeginInvokeOnMainThread (() => IsBusy = true);

				var users = await RestClient.GetUsers();

				// The work runs on a thread-pool thread, so bound properties are changed only
				// through BeginInvokeOnMainThread.
				Device.BeginInvokeOnMainThread (() => {
					Users = users;
					IsBusy = false;
				});

				MessagingCenter.Send (ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent { EventType = IxrirexMixEventType.Screen, Properties = new Dictionary<string, object>{{"page", "users"}}});

				return false;
			});
		}

	}
}
