/*
 * Drives the video recording screen: after a countdown it plays the selected beat, then saves or
 * publishes the recorded file as a project. The beat lives in the shared static
 * IxrirexConstants.SELECTED_FOR_RECORDING, set by Init, and the player comes from the shared
 * NowPlayingViewModel; Init, or OnViewAppearing with a beat selected, must run before PlayItem or
 * StopItem use MediaPlayer. RecordCommand works as a toggle: the first press checks permissions,
 * downloads the beat if needed, counts down and starts playback; the next press stops playback and
 * shows the save view. The save and publish commands check the description, then
 * SaveOrPublishProject builds a one-part project, uploads files and saves it through the REST
 * client.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using XLabs.Forms.Mvvm;

using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;

using Acr.UserDialogs;

using System.Collections.ObjectModel;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using XLabs.Platform.Services.Media;

namespace IXRIREX
{
    public class RecordVideoViewModel : ViewModel
    {

        /// <summary>
        /// The platform services are resolved through DependencyService once, when the view model
        /// is created.
        /// </summary>
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        IOutputSourceValidatorService OVS = DependencyService.Get<IOutputSourceValidatorService>();
        IAudioMixService AudioMixService = DependencyService.Get<IAudioMixService>();
        IAudioInfoService AudioInfoService = DependencyService.Get<IAudioInfoService>();
        IRecordService RecordService = DependencyService.Get<IRecordService>();
        IPhotoAlbumService PhotoAlbumService = DependencyService.Get<IPhotoAlbumService>();


        /// <summary>
        /// Null until Init or OnViewAppearing assigns it from the shared now-playing model.
        /// </summary>
        IMediaManager MediaPlayer;
        IPlaybackController PlaybackController;

        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        /// <summary>
        /// Created by SaveOrPublishProject and reused if a save is retried; cleared when the view
        /// disappears so the next visit starts a new project.
        /// </summary>
        Project _project = null;
        public Project Project
        {
            get
            {
                return _project;
            }
            set { SetProperty(ref _project, value); }
        }

        string _recordingFilePath;
        public string RecordingFilePath
        {
            get { return _recordingFilePath; }
            set { SetProperty(ref _recordingFilePath, value); }
        }

        string _recordingImageFilePath;
        public string RecordingImageFilePath
        {
            get { return _recordingImageFilePath; }
            set { SetProperty(ref _recordingImageFilePath, value); }
        }

        /// <summary>
        /// Placeholder shown until a beat is selected; OnViewDisappearing puts it back.
        /// </summary>
        string _AlbumTitle = "+ Add Music";
        public string AlbumTitle
        {
            get { return _AlbumTitle; }
            set { SetProperty(ref _AlbumTitle, value); }
        }

        string _AlbumSubtitle = "";
        public string AlbumSubtitle
        {
            get { return _AlbumSubtitle; }
            set { SetProperty(ref _AlbumSubtitle, value); }
        }

        /// <summary>
        /// The default text is also the marker the save and publish commands reject, so the user
        /// must replace it.
        /// </summary>
        string _VideoDescription = "Description with #hashtag";
        public string VideoDescription
        {
            get { return _VideoDescription; }
            set { SetProperty(ref _VideoDescription, value); }
        }


        CameraDevice _cameraPosition;
        public CameraDevice CameraPosition
        {
            get { return _cameraPosition; }
            set { SetProperty(ref _cameraPosition, value); }
        }

        bool _showSaveView;
        public bool ShowSaveView
        {
            get { return _showSaveView; }
            // Opening the save view resets the description to the placeholder before the flag
            // changes, so every save prompt starts from the default text.
            set { if (value) VideoDescription = "Description with #hashtag";  SetProperty(ref _showSaveView, value); }
        }

        bool _showCountDown;
        public bool ShowCountDown
        {
            get { return _showCountDown; }
            set { SetProperty(ref _showCountDown, value); }
        }

        bool _isRecording;
        public bool IsRecording
        {
            get { return _isRecording; }
            set { SetProperty(ref _isRecording, value); }
        }

        string _countDownText = "3";
        public string CountDownText
        {
            get { return _countDownText; }
            set { SetProperty(ref _countDownText, value); }
        }

        bool _disabled;
        public bool Disabled
        {
            get { return _disabled; }
            set { SetProperty(ref _disabled, value); }
        }

        /// <summary>
        /// Each read of a command property builds a new Command; this one hides the save view
        /// before leaving the page.
        /// </summary>
        public Command BackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    ShowSaveView = false;
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();

                });
            }
        }

        public Command AddMusicCommand
        {
            get
            {
                return new Command(async () =>
                {

                    await((Page)IxrirexConstants.IXRIREX_NAV_PAGE).Navigation.PushAsync(
                        XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProjectSelectMusicViewModel, Page>() as Page);
          
                });
            }
        }

        public Command ReverseCameraCommand
        {
            get
            {
                return new Command(() =>
                   {
                       // Any value other than Rear switches to Rear, so the first press from an
                       // unset position selects the rear camera.
                       if (CameraPosition == CameraDevice.Rear)
                           CameraPosition = CameraDevice.Front;
                       else
                           CameraPosition = CameraDevice.Rear;
                   });
            }
        }
        public Command MoreCommand
        {
            get
            {
                return new Command(() =>
                {

                }
               );
            }
        }

        public Command RecordCommand
        {
            get
            {
                return new Command(() =>
                {

                    // Without a selected beat nothing starts; a warning toast is shown for 2
                    // seconds.
                    if (IxrirexConstants.SELECTED_FOR_RECORDING == null)
                    {
                        IxrirexConstants.Toast(ToastType.WARN, "Uh-Oh No Beat Selected", 2);
                        return;
                    }

                    // A second press while recording stops playback on the main thread without
                    // waiting for it, and shows the save view at once.
                    if (IsRecording)
                    {
                        IsRecording = false;
                        Device.BeginInvokeOnMainThread(async () => await StopItem());
                        ShowSaveView = true;
                        return;
                    }

                    // The dialog is created hidden; it only appears once a download progress
                    // message arrives, so no dialog shows when the beat is already on disk.
                    var progress = UserDialogs.Instance.Progress(new ProgressDialogConfig
                    {
                        Title = "Preparing Audio...",
                        MaskType = MaskType.None,
                        IsDeterministic = true,
                        AutoShow = false,
                    });

                    MessagingCenter.Subscribe<MessagingPage, int>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.DOWNLOAD_PROGRESS, (sender, p) =>
                    {
                        if (!progress.IsShowing)
                            progress.Show();

                        progress.PercentComplete = p;
                    });

                    MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.DOWLOAD_COMPLETE, (sender) =>
                    {
                        progress.Hide();
                    });

                    // Runs in the background so the permission prompts and the download can be
                    // awaited without blocking the UI; nothing happens if the returned status is
                    // not Granted.
                    Task.Run(async () =>
                    {

                        var status = await CheckAccess();

                        if (status == PermissionStatus.Granted)
                        {

                            // The beat is downloaded only when it has no local path, and the path
                            // is stored on the shared part so later presses reuse the file.
                            if (String.IsNullOrWhiteSpace(IxrirexConstants.SELECTED_FOR_RECORDING.LocalFile))
                            {
                                IxrirexConstants.SELECTED_FOR_RECORDING.LocalFile =
                                    await RestClient.GetSoundFile(IxrirexConstants.SELECTED_FOR_RECORDING.OriginalFeedItem);
                            }

                            ShowCountDown = true;

                            // Trace: "3" is shown now; after 1 s the count goes to 2, after 2 s to
                            // 1, and after 3 s playback starts, recording is flagged, the
                            // countdown hides and returning false stops the timer.
                            int count = 3;
                            CountDownText = count.ToString();
                            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                            {
                                if (count > 1)
                                {
                                    CountDownText = (--count).ToString();
                                    return true;
                                }

                                // Playback is queued on the main thread, and IsRecording is set
                                // without waiting for it to start.
                                Device.BeginInvokeOnMainThread(async () => await PlayItem());
                                IsRecording = true;
                                ShowCountDown = false;
                                return false;
                            });

                        }

                    });
                }
               );
            }
        }

        public async Task PlayItem()
        {
            // Playback is skipped when the path is null; an empty path is still passed to the
            // player.
            if (IxrirexConstants.SELECTED_FOR_RECORDING.LocalFile != null)
            {
                await MediaPlayer.Play(IxrirexConstants.SELECTED_FOR_RECORDING.LocalFile);
            }
        }

        public async Task StopItem()
        {

            // Any error from stopping is ignored, so the awaited task does not fault.
            try { await MediaPlayer.Stop(); } catch (Exception ex) { }

        }

        /// <summary>
        /// Checks the camera and then the photos permission, requesting each one that is not
        /// granted and showing an explanation first when the platform asks for one. The camera
        /// status is returned unless the camera is granted and photos had to be requested, in which
        /// case the photos result is returned; for example, camera granted and photos denied gives
        /// Denied, while a denied camera gives Denied whatever photos returns.
        /// </summary>
        public async Task<PermissionStatus> CheckAccess()
        {

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    await ShowAlertOnMainThread("Need Camera", "Gunna need that camera", "OK");
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                // If the result has no camera entry, the status from the earlier check is kept.
                if (results.ContainsKey(Permission.Camera))
                    status = results[Permission.Camera];
                
            }

            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos) != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                {
                    await ShowAlertOnMainThread("Need Photos", "Gunna need photos to save video", "OK");
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);

                if (results.ContainsKey(Permission.Photos) && status == PermissionStatus.Granted)
                    status = results[Permission.Photos];
               
            }

            return status;

        }

        /// <summary>
        /// Shows an alert on the main thread and returns a task that completes when it is
        /// dismissed, or faults with the alert's exception, so background code can await it.
        /// </summary>
        private Task ShowAlertOnMainThread(string title, string message, string cancel)
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert(title, message, cancel);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }

        public Command SaveVideoCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The description must be changed from the placeholder and must not be blank.
                    if (VideoDescription == "Description with #hashtag" || String.IsNullOrWhiteSpace(VideoDescription))
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Description is required", "OK");
                        return;
                    }

                    UserDialogs.Instance.ShowLoading("saving project...");

                    try
                    {
                        // Saving also stores the video in the photo album but uploads only the
                        // thumbnail. On failure a toast is shown and the save view stays open; the
                        // loading indicator is hidden either way, and the page closes only on
                        // success.
                        Project = await SaveOrPublishProject(false, true);
                        ShowSaveView = false;
                    }
                    catch (Exception)
                    {
                        IxrirexConstants.Toast(ToastType.WARN, "Could not save project", 2);
                        return;
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                    }

                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();

                }
                );
            }
        }

        public Command PublishVideoCommand
        {
            get
            {
                return new Command(async () =>
                {

                    if (VideoDescription == "Description with #hashtag" || String.IsNullOrWhiteSpace(VideoDescription))
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Description is required", "OK");
                        return;
                    }

                    UserDialogs.Instance.ShowLoading("publishing project...");

                    try
                    {
                        // Publishing uploads the video itself and marks the project published, but
                        // does not store it in the album.
                        Project = await SaveOrPublishProject(true, false);
                        ShowSaveView = false;
                    }
                    catch (Exception)
                    {
                        IxrirexConstants.Toast(ToastType.WARN, "Could not publish project", 2);
                        return;
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                    }

                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();

                }
                );
            }
        }


        /// <summary>
        /// Fills the project from the current recording and description, uploads files, and returns
        /// the project as saved by the server.
        /// </summary>
        private async Task<Project> SaveOrPublishProject(bool publish = false, bool toAlbum = false)
        {

            
            if (Project == null)
                Project = new Project() { };

            // The duration is read from the recorded file and used for both the local part and its
            // remote stream.
            double duration = AudioInfoService.GetDuration(RecordingFilePath);

            Project.IsVideo = true;
            // The title is the description shortened with Truncate(10); the full text goes into
            // Description.
            Project.Title = VideoDescription.Truncate(10);
            Project.Description = VideoDescription;
            Project.MediaId = IxrirexConstants.SELECTED_FOR_RECORDING?.MediaId;

            // A photo derived from the recording is saved, and its path is uploaded below as the
            // project image.
            this.RecordingImageFilePath = PhotoAlbumService.SavePhoto(RecordingFilePath, false, false);

            if (toAlbum)
            {
                PhotoAlbumService.SaveVideo(RecordingFilePath);
            }

           
            Project.ProjectImage = await RestClient.UploadImage(
                                new Plugin.Media.Abstractions.MediaFile(this.RecordingImageFilePath));

            if (publish)
            {
                // The song is set only when publishing, so a saved-only project's part has no
                // remote file unless an earlier publish set one.
                Project.Song = await RestClient.UploadMedia(new Plugin.Media.Abstractions.MediaFile(RecordingFilePath));

                Project.Published = true;
            }


            // Any earlier parts are replaced by one combined audio-and-video part covering the
            // whole recording, at offset 0 and full volume.
            Project.Parts = new ObservableCollection<ProjectPart>()
            {
                new ProjectPart()
                        {
                                Type = RecordingType.Combination,
                                Enabled = true,
                                HasAudio = true,
                                HasVideo = true,
                                Muted = false,
                                Offset = 0,
                                Volume = 1,
                                Title = Project.Title,
                                LocalFile = RecordingFilePath,
                                RemoteFile = Project.Song?.ToMediaStream(duration),
                                Duration = duration,
                                MediaId = IxrirexConstants.SELECTED_FOR_RECORDING?.MediaId
                        }
            };

            return await RestClient.SaveProject(Project);

        }

        /// <summary>
        /// With a beat selected, this takes over the shared player, stops anything it is playing
        /// and shows the beat's title and producer cut to 15 characters.
        /// </summary>
        public override void OnViewAppearing()
        {
            
            if (IxrirexConstants.SELECTED_FOR_RECORDING != null) 
            {
                MediaPlayer = _vm.MediaPlayer;
                PlaybackController = MediaPlayer.PlaybackController;

                if (_vm.IsPlaying)
                    MediaPlayer.Stop();

                AlbumTitle = IxrirexConstants.SELECTED_FOR_RECORDING?.Title.Truncate(15);
                AlbumSubtitle = IxrirexConstants.SELECTED_FOR_RECORDING?.Producer.Truncate(15);
            }

            // The permission check starts on every appearance, with or without a beat, and its
            // result is discarded, so the prompts come up before the first recording.
            Task.Run(async () =>
                {
                    await CheckAccess();
                });


        }

        /// <summary>
        /// Restores the music placeholders and drops the project.
        /// </summary>
        public override void OnViewDisappearing()
        {
            AlbumTitle = "+ Add Music";
            AlbumSubtitle = "";
            Project = null;
        }

       


        /// <summary>
        /// Takes the shared player and turns the feed item into the selected recording part; a null
        /// item clears the selection, so RecordCommand will warn.
        /// </summary>
        public void Init(FeedItem item)
        {
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;
            IxrirexConstants.SELECTED_FOR_RECORDING = item?.ToProjectPart(1);
        }




    }
}
