/*
 * Lists a user's songs on a profile and lets the user change them through an options menu.
 * OnViewAppearing uses the remote user id if one is set and the signed-in user's id otherwise, and
 * refetches only when the list is empty or the user has changed. LoadMore pages further.
 * ShowOptions handles delete, share, publish, rename and photo edits; each saves through
 * RestClient and then patches the matching item in Songs by Id. Delete, publish and photo changes
 * also set NewHomePageVideoDetailsViewModel.changed. Photo edits pass the target song to SavePhoto
 * through SelectedSongForOptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Messaging;
using Xamarin.Forms;

namespace IXRIREX
{
    public class ProfilePageSongsPageViewModel : SongsPageViewModel
    {
        public ProfilePageSongsPageViewModel() { }

        private string UserId { get; set; }
        /// <summary>
        /// Init sets this when the user id differs from the last one, and OnViewAppearing clears it
        /// once it has emptied the list for the new user.
        /// </summary>
        private bool changed { get; set; }
        public void Init(string currentUserId)
        {
            // When the id passed in is non-null, the first call always marks changed, because
            // UserId starts out null.
            if (UserId != currentUserId)
            {
                changed = true;
            }
            UserId = currentUserId;
        }

        /// <summary>
        /// Backing list for this class's Songs property; assigning Songs goes through SetProperty.
        /// </summary>
        private ObservableCollection<Song> _Songs = new ObservableCollection<Song>();
        public ObservableCollection<Song> Songs
        {
            get { return _Songs; }
            set { SetProperty(ref _Songs, value); }
        }

        public override async void OnViewAppearing()
        {
            // A non-empty REMOTE_USER_ID means another user's profile is open; otherwise the
            // signed-in user's own songs are shown.
            Init(!string.IsNullOrEmpty(IxrirexConstants.REMOTE_USER_ID) ? IxrirexConstants.REMOTE_USER_ID : IxrirexConstants.USER_ID);

            // When songs are already loaded and the user is the same, the fetch is skipped, so
            // repeat appearances keep the list without a network call.
            if (Songs.Count == 0 || changed)
            {
                if (changed)
                {
                    Songs.Clear();
                    changed = false;
                }
                // The list is empty at this point, so Songs.Count is 0 and the first page is
                // requested. The last argument is true only when the profile belongs to the
                // signed-in user.
                var songs = await RestClient.GetSongsByUser(UserId, FeedLimit, Songs.Count, false,true,
                    UserId == IxrirexConstants.USER_ID);
                // A null or empty reply leaves Songs as it is instead of replacing it.
                if (songs != null && songs.Count > 0)
                {
                    Songs.Clear();
                    IxrirexConstants.AddAll(Songs, songs);
                }

            }

            // Exactly one of the empty-state view and the list view is made visible, depending on
            // whether any songs are loaded.
            if (Songs.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }


        public override async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            if (loadNew)
            {
                // Clearing first makes Songs.Count 0, so a restart requests offset 0. The append
                // path below uses the current count: 30 songs loaded gives offset 30.
                Songs.Clear();
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByUser(UserId, FeedLimit, Songs.Count, false,true,
                    UserId == IxrirexConstants.USER_ID));
            }
            else
            {
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByUser(UserId, FeedLimit, Songs.Count, false, true,
                    UserId == IxrirexConstants.USER_ID));
            }
            IsBusy = false;
            if (Songs.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }



        /// <summary>
        /// Callers cannot await this async void method. An exception from any menu action except
        /// sharing lands in the outer catch, which hides the loading dialog and shows a warning
        /// toast.
        /// </summary>
        public async void ShowOptions(Song song)
        {
            try
            {
                var option = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(null,
                    "Cancel", "Delete", null,
                    "Feature A Friend",
                    "Make Song Public",
                    "Edit Photo",
                    "Rename Song");

                // The result is compared with the button labels passed above, so renaming a label
                // means changing the matching comparison too.
                if (option.Equals("Delete"))
                {
                    var confirmed =
                        await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Are you sure?", "Delete Song", "Delete",
                            "Cancel");

                    if (confirmed)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.ShowLoading("deleting song...");
                        // The song leaves the local list only after the server delete completes.
                        // If DeleteProject throws, the outer catch runs and the list stays
                        // unchanged.
                        await RestClient.DeleteProject(song);
                        Songs.Remove(song);
                        NewHomePageVideoDetailsViewModel.changed = true;
                        if (Songs.Count == 0)
                        {
                            IsNoDataFoundViewVisible = true;
                            IsListViewVisible = false;
                        }
                        else
                        {
                            IsNoDataFoundViewVisible = false;
                            IsListViewVisible = true;
                        }
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    }
                }
                else if (option.Equals("Feature A Friend"))
                {
                    // Share errors are swallowed here, so a failed share does not raise the outer
                    // catch's "Could not update song" toast.
                    try
                    {
                        await Plugin.Share.CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage
                        {
                            Text =
                            "Hey, come rap on this 🔥 beat with me! http://share.example/app ",
                            Title = "Instrumental.ly Rap Maker",
                            Url = "http://share.example/app"
                        });
                    }
                    catch (Exception e)
                    {

                    }

                }
                else if (option.Equals("Make Song Public"))
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("updating song...");
                    // The passed-in song is changed and saved. The lookup by Id then copies the
                    // flag onto the instance held in Songs, which may be a different object.
                    song.Published = true;
                    await RestClient.SaveProject(song);
                    if (Songs.FirstOrDefault(Song => Song.Id == song.Id) != null)
                    {
                        Songs.FirstOrDefault(Song => Song.Id == song.Id).Published = song.Published;
                    }
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    NewHomePageVideoDetailsViewModel.changed = true;
                }
                else if (option.Equals("Edit Photo"))
                {
                    // Stored in a field because SavePhoto, called below, reads its target song
                    // from SelectedSongForOptions.
                    SelectedSongForOptions = song;
                    var choice = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(
                        "Change Profile Picture",
                        "Cancel", null, null, "Take Photo", "Choose from Library");

                    if (choice.Equals("Take Photo"))
                    {
                        if (Plugin.Media.CrossMedia.Current.IsCameraAvailable)
                        {
                            if (Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                            {
                                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                                    new Plugin.Media.Abstractions.StoreCameraMediaOptions() { Directory = "IxrirexImages" });

                                if (file != null)
                                {
                                    // SavePhoto is async void and not awaited, so ShowOptions
                                    // finishes before the upload does. Upload errors are handled
                                    // inside SavePhoto, not by this method's catch.
                                    SavePhoto(file.GetStream());
                                }
                            }
                            else
                            {
                                await
                                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error", "Un-Supported", "OK");
                            }
                        }
                        else
                        {
                            IxrirexConstants.Toast(ToastType.WARN, "Camera not available", 2);
                        }
                    }
                    else if (choice.Equals("Choose from Library"))
                    {
                        if (Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                        {
                            var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();

                            if (file != null)
                            {
                                SavePhoto(file.GetStream());
                            }
                        }
                        else
                        {
                            await
                                Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error", "Un-Supported", "OK");
                        }
                    }

                }
                else if (option.Equals("Rename Song"))
                {
                    var recordingTrack = Songs.FirstOrDefault(Song => Song.Id == song.Id);
                    var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig
                    {
                        InputType = Acr.UserDialogs.InputType.Default,
                        OnTextChanged = (args) =>
                        {
                            // An empty text marks the prompt input invalid while the user types;
                            // whitespace-only names are rejected after the prompt closes.
                            if (args.Value.Length < 1)
                            {
                                args.IsValid = false;
                            }
                        },
                        Text = song.Title,
                        Title = "Rename song",
                        OkText = "Save",
                        CancelText = "Cancel",
                        Placeholder = "Enter song name"
                    });
                    if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                    {
                        // Renaming goes ahead only if a song with the same Id is in Songs.
                        if (recordingTrack != null)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("updating song...");
                            song.Title = result.Text;
                            await RestClient.SaveProject(song);
                            if (Songs.FirstOrDefault(Song => Song.Id == song.Id) != null)
                            {
                                Songs.FirstOrDefault(Song => Song.Id == song.Id).Title = result.Text;
                            }
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Hides the loading dialog no matter which action failed, since several branches
                // show it before awaiting a server call.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                IxrirexConstants.Toast(ToastType.WARN, "Could not update song", 2);
            }
        }

        /// <summary>
        /// Writes the photo stream to a temporary file with a random name and uploads it, storing
        /// the result on SelectedSongForOptions.ProjectImage. It then saves the project and copies
        /// the server's returned ProjectImage onto the matching list item.
        /// </summary>
        async void SavePhoto(System.IO.Stream stream)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("updating song...");
            string fileToSave = null;
            try
            {
                fileToSave =
                    DependencyService.Get<IGalleryImageService>().SaveFile(stream, System.IO.Path.GetRandomFileName());
                SelectedSongForOptions.ProjectImage =
                    await RestClient.UploadImage(new Plugin.Media.Abstractions.MediaFile(fileToSave, null));
                var song = await RestClient.SaveProject(SelectedSongForOptions);
                if (song != null && Songs.FirstOrDefault(Song => Song.Id == SelectedSongForOptions.Id) != null)
                {
                    Songs.FirstOrDefault(Song => Song.Id == SelectedSongForOptions.Id).ProjectImage = song.ProjectImage;
                }

                NewHomePageVideoDetailsViewModel.changed = true;
            }
            catch (Exception)
            {
                IxrirexConstants.Toast(ToastType.WARN, "Could not update song", 2);
            }
            finally
            {
                // The temporary file is deleted whether or not the upload succeeded, but only if
                // SaveFile got far enough to return a path.
                if (fileToSave != null)
                {
                    DependencyService.Get<IGalleryImageService>().DeleteFile(fileToSave);
                }
                // The loading dialog shown at the start is hidden on every exit path.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
    }
}
