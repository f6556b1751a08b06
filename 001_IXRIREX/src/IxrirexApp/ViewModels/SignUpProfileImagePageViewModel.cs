/*
 * Profile-picture sign-up step. OnViewAppearing copies the shared user and picks "add" or "edit"
 * texts depending on whether the user already has a picture URL. ImageSelectCommand lets the user
 * take, pick or remove a photo, updating Photo, the preview and the texts. DoneCommand uploads
 * Photo if one is set and writes the resulting URL into CurrentUser.Picture. It then marks the
 * user welcomed and active, saves the user, stores local flags in Akavache's UserAccount cache,
 * publishes the saved user, and pushes the follow-producers page. A photo only reaches the server
 * if it was chosen before Done runs.
 */
using Akavache;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using XLabs.Ioc;
using Acr.UserDialogs;

namespace IXRIREX
{
	public class SignUpProfileImagePageViewModel : ViewModel
	{

		private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();

		private User _currentUser;
		private string _mainLabelText;
		private string _subLabelText;
		private string _uploadImageButtonText;
		private string _doneLabelText;
		private string _uploadImageButtonClassId;
		private ImageSource _profileImageSource = null;
		/// <summary>
		/// Holds the file picked in this page until DoneCommand uploads it. Null means no new photo
		/// was chosen.
		/// </summary>
		private MediaFile _photo = null;

		public User CurrentUser {
			get { return _currentUser; }
			set { SetProperty (ref _currentUser, value); }
		}

		public string MainLabelText {
			get { return _mainLabelText; }
			set { SetProperty (ref _mainLabelText, value); }
		}

		public string SubLabelText {
			get { return _subLabelText; }
			set { SetProperty (ref _subLabelText, value); }
		}

		public string UploadImageButtonText {
			get { return _uploadImageButtonText; }
			set { SetProperty (ref _uploadImageButtonText, value); }
		}

		public string DoneLabelText {
			get { return _doneLabelText; }
			set { SetProperty (ref _doneLabelText, value); }
		}

		public string UploadImageButtonClassId {
			get { return _uploadImageButtonClassId; }
			set { SetProperty (ref _uploadImageButtonClassId, value); }
		}

		public ImageSource ProfileImageSource {
			get { return _profileImageSource; }
			set { SetProperty (ref _profileImageSource, value); }
		}

		public MediaFile Photo {
			get { return _photo; }
			set { SetProperty (ref _photo, value); }
		}

		/// <summary>
		/// Placeholder preview shown when there is no picture. The same file name is written out
		/// literally in OnViewAppearing.
		/// </summary>
		private readonly string DefaultImageURl = "camera_black.png";


		/// <summary>
		/// "add" selects the add-photo texts with "Skip" as the done label. Any other value, such
		/// as "edit", selects the change-photo texts with "Done". The argument is also exposed as
		/// UploadImageButtonClassId.
		/// </summary>
		public void ChangeLabel(string type) {

			if (type == "add") {
				MainLabelText = "Add Profile Picture";
				SubLabelText = "Add a Profile photo so your friends knows its you";
				UploadImageButtonText = "Add a photo";
				DoneLabelText = "Skip";
			}
			else {
				MainLabelText = "Change Profile Picture";
				SubLabelText = "Don't like your profile photo? You can change it";
				UploadImageButtonText = "Change Photo";
				DoneLabelText = "Done";
			}

			UploadImageButtonClassId = type;
		}


		/**
        * Logic for doneCommand
        * @description uploads the user settings(on upload not avail)
        */
		public Command DoneCommand {
			get {
				return new Command (() => {

					// The work is queued on the main thread, so the command returns before the
					// upload and save finish.
					Device.BeginInvokeOnMainThread (async () => {
						if (Photo != null) {
							UserDialogs.Instance.ShowLoading ("Updating profile...");

							try {
								MediaImage media = await RestClient.UploadImage (Photo);
								// The picture URL is the API URL plus "/s3/" plus the returned
								// file name. If the upload returns null, Picture keeps its
								// previous value.
								if (media != null) {
									CurrentUser.Picture = IxrirexConstants.IXRIREX_API_URL + "/s3/" + media.Filename;
								}
							} catch (Exception) {
								// A failed upload only shows a warning toast. The flow continues
								// and saves the user with the picture it already had.
								IxrirexConstants.Toast (ToastType.WARN, "Image upload failed", 2);
							} finally {
								UserDialogs.Instance.HideLoading ();
							}
						} else {
							// With no new photo and no existing picture, a fixed default image URL
							// is assigned, so the saved user always has a non-empty Picture.
							if (string.IsNullOrEmpty (CurrentUser.Picture)) {
								CurrentUser.Picture = IxrirexConstants.IXRIREX_API_URL + "/s3/82a06990-cd65-11e5-91c0-218437c3cf10.jpg";
							}
						}

						CurrentUser.Welcome = true;
						CurrentUser.Status = true;

						// The user returned by the server replaces CurrentUser, so the Code check
						// and the published user below both reflect the server's copy.
						User user = await RestClient.SaveUser (CurrentUser);

						CurrentUser = user;

						// The welcome flag is always cached. The phone-validated flag is cached
						// only when the saved user has a non-blank Code.
						await BlobCache.UserAccount.InsertObject ("welcome", true);

						if (!string.IsNullOrWhiteSpace (CurrentUser.Code)) {
							await BlobCache.UserAccount.InsertObject ("phone-validated", true);
						}

						// Publishing the saved user to the shared static lets later pages pick it
						// up in their OnViewAppearing.
						IxrirexConstants.CURRENT_USER = CurrentUser;

						await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync (ViewFactory.CreatePage<SignUpFollowProducersPageViewModel, Page> () as Page);
					});

				});
			}
		}

		/**
        * Logic for ImageSelectCommand
        * @description an action sheet showing remove current photo, take photo and choose from library
        */
		public Command ImageSelectCommand {
			get {
				return new Command (async () => {
					// The media plugin is initialized before its camera and picker capabilities
					// are queried.
					await CrossMedia.Current.Initialize ();

					List<string> options = new List<string> ();


					// Removal is offered only when Photo is set, not when the picture merely comes
					// from an existing URL.
					if (Photo != null) {
						options.Add ("Remove Current Photo");
					}

					options.Add ("Take Photo");
					options.Add ("Choose from Library");

					// Cancel, or dismissing the sheet, returns a value that matches none of the
					// branches below, so nothing changes.
					string action = await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayActionSheet ("Change Profile Picture", "Cancel", null, options.ToArray ());

					if (action == "Remove Current Photo") {
						ProfileImageSource = DefaultImageURl;
						Photo = null;
						// With Picture cleared and Photo null, a later DoneCommand falls back to
						// the default image URL.
						CurrentUser.Picture = null;

						ChangeLabel ("add");
					} else if (action == "Take Photo") {
						Device.BeginInvokeOnMainThread (async () => {
							if (CrossMedia.Current.IsCameraAvailable) {
								if (CrossMedia.Current.IsTakePhotoSupported) {
									// Captured photos are stored under the "IxrirexImages"
									// directory.
									MediaFile photo = await CrossMedia.Current.TakePhotoAsync (new StoreCameraMediaOptions {
										Directory = "IxrirexImages"
									});

									if (photo != null) {
										Photo = photo;

										// The factory opens a fresh stream from the file each time
										// the image source is loaded.
										ProfileImageSource = ImageSource.FromStream (() => {

											return photo.GetStream ();
										});

										ChangeLabel ("edit");
									}
								} else {
									await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert ("Error", "Un-Supported", "OK");
								}
							} else {
								IxrirexConstants.Toast (ToastType.WARN, "Camera not available", 2);
							}
						});
					} else if (action == "Choose from Library") {
						Device.BeginInvokeOnMainThread (async () => {
							if (CrossMedia.Current.IsPickPhotoSupported) {
								MediaFile photo = await CrossMedia.Current.PickPhotoAsync ();

								if (photo != null) {
									Photo = photo;

									ProfileImageSource = ImageSource.FromStream (() => {
										
										return photo.GetStream ();
									});
									ChangeLabel ("edit");
								}
							} else {
								await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert ("Error", "Un-Supported", "OK");
							}
						});
					}

				});
			}
		}


		public override void OnViewAppearing ()
		{
			if (IxrirexConstants.CURRENT_USER != null) {
				CurrentUser = IxrirexConstants.CURRENT_USER;
			}

			ChangeLabel ("add");
			// Requires CurrentUser to be non-null at this point. The picture URL string is
			// converted implicitly to an ImageSource. The "add" texts set above are switched to
			// "edit" when a picture exists.
			ProfileImageSource = string.IsNullOrEmpty (CurrentUser.Picture) ? "camera_black.png" : CurrentUser.Picture;

			if (!string.IsNullOrEmpty (CurrentUser.Picture)) {
				ChangeLabel ("edit");
			}
		}

		public override void OnViewDisappearing ()
		{
			// Releases the preview while the page is hidden. OnViewAppearing rebuilds it from
			// CurrentUser.Picture, not from Photo.
			ProfileImageSource = null;
		}

	}
}
