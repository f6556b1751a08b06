/*
 * Backs a profile edit screen. SaveCommand validates the bound user, confirms the phone with a
 * sent code when the user has none, and rejects a taken nickname. It then uploads any chosen
 * photo, saves through the REST client and pops the navigation page. The user the server returns
 * replaces both CurrentUser and the shared IxrirexConstants.CURRENT_USER. CloseCommand pops
 * without saving, and each failed check shows a dialog and ends the save early.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using XLabs;
using XLabs.Data;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs.Example;
using Plugin.Media;

namespace IXRIREX
{
	public class ProfileEditViewModel : ViewModel
    {
        private User _currentUser;
        private MediaFile _photo;
        private bool _welcomed;

        public User CurrentUser
        {
			get { return _currentUser; }
            set { SetProperty(ref _currentUser, value); }
        }

        private IIxrirexRestClient RestClient = Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();

        public MediaFile Photo
        {
            get { return _photo; }
            set { SetProperty(ref _photo, value); }
        }

        public bool Welcomed
        {
            get { return _welcomed; }
            set { SetProperty(ref _welcomed, value); }
        }

        /// <summary>
        /// Each read builds a new Command. Its steps run in order, and any return stops the save
        /// with nothing sent to the server.
        /// </summary>
        public Command SaveCommand
        {
			get
			{
				return new Command(async () =>
								   {
					                   // Name
					                   if (string.IsNullOrWhiteSpace(CurrentUser?.NickName))
					                   {
            							   UserDialogs.Instance.Alert("Username is required", null);
						                   return;
					                   }

					                   // Email
					                   if (string.IsNullOrWhiteSpace(CurrentUser?.Email))
					                   {
						                   UserDialogs.Instance.Alert("Email is required", null);
						                   return;
					                   }

                                       // Phone
                                       if (string.IsNullOrWhiteSpace(CurrentUser?.Phone))
                                       {
                                           UserDialogs.Instance.Alert("Phone Number is required", null);
                                           return;
                                       }

                                       // Code
                                       if (string.IsNullOrWhiteSpace(CurrentUser.Code))
                                       {
                                           // The code returned by SendCode is stored on the user,
                                           // so a later save that keeps that code skips this whole
                                           // check.
                                           CurrentUser.Code = await RestClient.SendCode(CurrentUser.Phone);

                                           while (true)
                                           {
                                               // An empty code from the server leaves nothing to
                                               // compare, so the save stops.
                                               if (string.IsNullOrWhiteSpace(CurrentUser.Code))
                                                   return;

                                               PromptResult result = await UserDialogs.Instance.PromptAsync("", "Confirm Code", "OK", "Cancel", "code", InputType.Default);
                                               if (!result.Ok || string.IsNullOrWhiteSpace(result.Text))
                                                   return;

                                               // Check code
											   if (result.Text.Replace(" ", "").Equals(CurrentUser.Code.Replace(" ", "")))
                                                   break;

                                               // Choosing Retry goes back to the prompt; the same
                                               // stored code is compared again and no new one is
                                               // requested.
                                               bool retry = await UserDialogs.Instance.ConfirmAsync("Invalid Code", "", "Retry", "Cancel");
                                               if (!retry)
                                                   return;
                                           }
                                       }

                                       // Username In-use
					                   if (await IsUserNameInUse())
					                   {
						                   await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert("", "Username In-use", "OK");
						                   return;
					                   }

					                   // Photo
                                       if (Photo != null)
                                       {
                                           UserDialogs.Instance.ShowLoading("Updating profile...");

                                           var media = await RestClient.UploadImage(Photo);
                                           // The picture is stored as an address built from the
                                           // upload's filename: for filename f.jpg it becomes the
                                           // API URL followed by /s3/f.jpg.
                                           CurrentUser.Picture = IxrirexConstants.IXRIREX_API_URL + "/s3/" + media.Filename;

                                           UserDialogs.Instance.HideLoading();
                                       }

                                       // Send to API
                                       var serverResponse = await RestClient.SaveUser(CurrentUser);

					                   // Replacing CurrentUser raises a change notification, so
					                   // bound views show the server's copy.
					                   CurrentUser = serverResponse;
					                   IxrirexConstants.CURRENT_USER = CurrentUser;

					                   await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				                   });
			}
        }

        public Command CloseCommand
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
        /// SaveCommand calls this only after the nickname is known to be non-blank; the server's
        /// answer decides the result.
        /// </summary>
        public async Task<bool> IsUserNameInUse() => await RestClient.NickNameInUse(CurrentUser?.NickName);
    }
}
