/*
 * Final sign-up step. On appearance it copies the shared IxrirexConstants.CURRENT_USER into
 * CurrentUser, and both commands save that user through the REST client before navigating.
 * SignUpCompleteCommand returns to the navigation root. StartOverCommand returns to the root and
 * then pushes the user-name sign-up page.
 */
using Akavache;
using System;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using XLabs.Ioc;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace IXRIREX
{
	public class SignUpCompletePageViewModel : ViewModel
	{
		private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		private User _currentUser;

		public User CurrentUser
		{
			get { return _currentUser; }
			set { SetProperty(ref _currentUser, value); }
		}



		/// <summary>
		/// The getter builds a new Command on every read.
		/// </summary>
		public Command SignUpCompleteCommand
		{
			get
			{
				return new Command(async () =>
				{
					await RestClient.SaveUser(CurrentUser);
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopToRootAsync();
				});
			}
		}

		public Command StartOverCommand
		{
			get
			{
				return new Command(async () =>
				{
					await RestClient.SaveUser(CurrentUser);
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopToRootAsync();
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<SignUpUserNamePageViewModel, Page>() as Page);
				});
			}
		}

		public override void OnViewAppearing()
		{
			// When the shared user is null, CurrentUser keeps whatever value it already had, and
			// the commands save that value.
			if (IxrirexConstants.CURRENT_USER != null)
			{
				CurrentUser = IxrirexConstants.CURRENT_USER;
			}

		}


		public override void OnViewDisappearing()
		{
		}

	}
}
