/*
 * View model with two navigation commands. One pops the current page off the app-wide navigation
 * page. The other pushes a settings page built by the view factory.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs;
using XLabs.Forms;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace IXRIREX
{
	public class ProfileViewModel : ViewModel
	{
		public ProfileViewModel ()
		{
		}

        public Command BackCommand
		{
			get
			{
				// Each read of the property builds a new Command.
				return new Command(async () => 
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
			}
		}

		public Command SettingsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<SettingsViewModel, Page>() as Page);
				});
			}
		}
	}
}
