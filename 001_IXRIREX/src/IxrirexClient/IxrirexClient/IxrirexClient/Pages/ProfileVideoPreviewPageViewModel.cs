/*
 * Backs a page that previews one of the user's videos and exposes commands to navigate, to save or
 * publish it, to open an options sheet and to download it into the photo album. Save and publish
 * first check the description, then go through SaveOrPublishProject, which sets the published
 * flag, broadcasts "video-updated", marks the home feed as changed and sends the project to the
 * REST client. The download path runs CheckAccess for photo permission and resolves the streaming
 * URL. It then lets the download manager write the file under IxrirexConstants.FilePath and saves
 * that file to the album once the download completes.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using SkiaSharp;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;

namespace IXRIREX
{
	public class ProfileVideoPreviewPageViewModel : ViewModel
	{
		Song _project;

		string _recordingFilePath;

		string _recordingImageFilePath;

		IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		IOutputSourceValidatorService OVS = DependencyService.Get<IOutputSourceValidatorService>();

		IAudioMixService AudioMixService = DependencyService.Get<IAudioMixService>();

		IAudioInfoService AudioInfoService = DependencyService.Get<IAudioInfoService>();

		IRecordService RecordService = DependencyService.Get<IRecordService>();

		IPhotoAlbumService PhotoAlbumService = DependencyService.Get<IPhotoAlbumService>();

		NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

		public ProfileVideoPreviewPageViewModel()
		{
		}

		public Song Project
		{
			get
			{
				return _project;
			}
			set
			{
				SetProperty(ref _project, value);
			}
		}

		public string RecordingFilePath
		{
			get
			{
				return _recordingFilePath;
			}
			set
			{
				SetProperty(ref _recordingFilePath, value);
			}
		}

		public string RecordingImageFilePath
		{
			get
			{
				return _recordingImageFilePath;
			}
			set
			{
				SetProperty(ref _recordingImageFilePath, value);
			}
		}

		/// <summary>
		/// Each read of a command property builds a new Command. This one pops the top page off the
		/// app's shared navigation page.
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

		public Command MoreCommand
		{
			get
			{
				return new Command(() =>{
					ShowOptions(Project);
				});
			}

		}

		public Command DownloadCommand
		{
			get
			{
				return new Command(() =>
				{

					SaveToPhotos();
				});
			}

		}

		public Command SaveVideoCommand
		{
			get
			{
				return new Command(async () =>
				{
					// The placeholder text counts as an empty description, so an untouched field
					// is rejected before any network call.
					if (Project.Description == "Description with #hashtag" || string.IsNullOrWhiteSpace(Project.Description))
					{
						await Application.Current.MainPage.DisplayAlert("", "Description is required", "OK");
						return;
					}

					// The loading overlay is hidden on both the failure and the success path
					// before an alert or a pop, so it never stays over the next screen.
					UserDialogs.Instance.ShowLoading("saving project...");
					try
					{
						// Passing publish as false stores Project.Published as false, which keeps
						// the video as a saved project.
						await SaveOrPublishProject(false, true);
					}
					catch (Exception)
					{
						UserDialogs.Instance.HideLoading();
						await Application.Current.MainPage.DisplayAlert("", "Could not save project", "OK");
						return;
					}
					UserDialogs.Instance.HideLoading();
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}

		}

		public Command PublishVideoCommand
		{
			get
			{
				return new Command(async () =>
				{
					if (Project.Description == "Description with #hashtag" || string.IsNullOrWhiteSpace(Project.Description))
					{
						await Application.Current.MainPage.DisplayAlert("", "Description is required", "OK");
						return;
					}

					UserDialogs.Instance.ShowLoading("publishing project...");
					try
					{
						// Passing publish as true sets Project.Published to true before the save.
						await SaveOrPublishProject(true, false);
					}
					catch (Exception)
					{
						UserDialogs.Instance.HideLoading();
						await Application.Current.MainPage.DisplayAlert("", "Could not publish project", "OK");
						return;
					}
					UserDialogs.Instance.HideLoading();
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}

		}

		public Command BeatsCommand
		{
			get
			{
				return new Command(async () =>
				{
					// If the detail page is already on top, nothing happens. Otherwise any copy
					// deeper in the stack is removed first, so at most one copy stays on the
					// stack.
					if (IxrirexConstants.IXRIREX_NAV_PAGE.CurrentPage.GetType() == typeof(BeatsDetailPage))
					{
						return;
					}

					IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));

					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, page) =>
					{
						// A null Project gives the detail view model a null Item instead of
						// throwing inside the converter.
						vm.Item = Project == null ? null : Converter.ToFeedItemFromSong(Project);
					}) as Page);
				});
			}

		}

		public Command UserProfileCommand
		{
			get
			{
				return new Command(() =>
				{
					// The null-conditional chain sends a null id when there is no project or
					// artist.
					MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Project?.Artist?.Id);
				});
			}

		}

		public Command CommentsCommand
		{
			get
			{
				return new Command(async () =>
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(new CommentPage(Converter.ToFeedItemFromSong(Project)));
				});
			}

		}


		/// <summary>
		/// The "video-updated" message goes out before the server call, so listeners see the change
		/// even if SaveProject then throws. Exceptions reach the calling command, which shows the
		/// error alert.
		/// </summary>
		async Task<Project> SaveOrPublishProject(bool publish = false, bool toAlbum = false)
		{
			this.Project.Description = Project.Description;
			Project.Published = publish;
			MessagingCenter.Send<MessagingPage, Song>(IxrirexConstants.MESSAGE_PAGE, "video-updated", this.Project);
			var project = this.Project;
			NewHomePageVideosPageViewModel.changed = true;
		
			return await RestClient.SaveProject(project);
		}

		/// <summary>
		/// Owners get Delete as the destructive choice plus "Feature A Friend" and "Save To
		/// Photos". Everyone else gets Report plus Share and Copy Link. Because the method is async
		/// void, the outer catch is the only thing that stops a failure here from escaping.
		/// </summary>
		public async void ShowOptions(Song video)
		{
			try
			{

			string actionOption = "Delete"; string[] options = new string[] { "Feature A Friend", "Save To Photos" };
			if (!Project.IsOwner)
			{
				actionOption = "Report"; options = new string[] { "Share", "Copy Link" };
			}
			string option = await UserDialogs.Instance.ActionSheetAsync(null, "Cancel", actionOption, null, options);
			if (option.Equals("Delete"))
			{
				// The delete runs only when the confirm dialog returns true.
				var delete = await UserDialogs.Instance.ConfirmAsync("Are you sure?", "Delete Video", "Delete");
				if (delete)
				{
					UserDialogs.Instance.ShowLoading("deleting video...");
					try
					{
						await RestClient.DeleteProject(video);
						// "video-deleted" is sent only after DeleteProject returns without
						// throwing.
						MessagingCenter.Send<MessagingPage, Song>(IxrirexConstants.MESSAGE_PAGE, "video-deleted", video);
					}
					catch (Exception)
					{
						UserDialogs.Instance.HideLoading();
						await Application.Current.MainPage.DisplayAlert("", "Could not delete video", "OK");
						return;
					}
					UserDialogs.Instance.HideLoading();
				}
			}
			else if (option.Equals("Feature A Friend") || option.Equals("Share"))
			{
				try
				{
					await CrossShare.Current.Share(new ShareMessage { Text = $"Hey, come rap on this ♬ beat with me! http://bit.ly/rapstudio ", Title = $"Instrumental.ly Rap Maker", Url = $"http://bit.ly/rapstudio" });
				}
				catch (Exception ex)
				{

				}
			}
			else if (option.Equals("Report"))
			{
				// This branch has no inner try, so a failed report falls to the outer catch and no
				// toast is shown.
				await RestClient.ReportMedia(video?.Id);
				IxrirexConstants.Toast(ToastType.WARN, video.Title + " Reported!", 2);
			}
			else if (option.Equals("Save To Photos"))
			{
				SaveToPhotos();
			}
			else if (option.Equals("Copy Link"))
			{
				try
				{
					DependencyService.Get<IClipboardService>().CopyToClipboard($"{IxrirexConstants.IXRIREX_API_URL}/share?uid={IxrirexConstants.USER_ID}&tid={Converter.ToFeedItemFromSong(Project)?.FeedItemId}&a={WebUtility.UrlEncode(option)}");

				}
				catch (Exception ex)
				{

				}

			}

}
catch (Exception ex)
{
}
		}

		/// <summary>
		/// Permission comes first, then the URL is resolved. The manager then gets a fixed target
		/// path, a status listener and the start call, so the listener is attached before the
		/// download begins.
		/// </summary>
		public async void SaveToPhotos()
		{
			try
			{
				var permissionStatus = await CheckAccess();
				if (permissionStatus == PermissionStatus.Granted)
				{
					UserDialogs.Instance.ShowLoading("downloading video...");
					// If any part of the null-conditional chain is null, awaiting the null task
					// throws and the outer catch hides the loading overlay.
					string PathFile = await Project?.Song?.Filename?.ToStreamingUrl()?.ToAbsoluteStreamingUrl(RestClient);

					var filename = Project?.Song?.Filename;
					var downloadManager = CrossDownloadManager.Current;

					var PathFileT = string.Empty;
					PathFileT = Path.Combine(IxrirexConstants.FilePath, filename);

					// The callback ignores the file it is given and always returns PathFileT,
					// which is the same path later passed to SaveVideo.
					downloadManager.PathNameForDownloadedFile = file =>
					{
						return PathFileT;
					};

					try
					{

						var file = downloadManager.CreateDownloadFile(PathFile);
						file.PropertyChanged += (s, e) =>
						{
							if (e.PropertyName != nameof(IDownloadFile.Status))
							{
								return;
							}
							var status = file.Status;
							// Completed, failed and canceled are all end states, so each one hides
							// the overlay. Only a completed download is saved to the album.
							if (status == DownloadFileStatus.COMPLETED || status == DownloadFileStatus.FAILED || status == DownloadFileStatus.CANCELED)
							{
								// BeginInvokeOnMainThread runs the dialog and album calls on the
								// UI thread, whatever thread raised the event.
								Device.BeginInvokeOnMainThread(() =>
								{
									UserDialogs.Instance.HideLoading();
									if (status == DownloadFileStatus.COMPLETED)
									{
										DependencyService.Get<IPhotoAlbumService>().SaveVideo(PathFileT);
									}
								});
							}
						};
						downloadManager.Start(file, true);

					}
					catch (Exception ex)
					{
						UserDialogs.Instance.HideLoading();
					}
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
			}
		}

		/// <summary>
		/// Returns the current photo permission if it is already granted. Otherwise it may show a
		/// rationale alert and then requests the permission. It returns the requested result when
		/// that result contains Photos, and the original status when it does not.
		/// </summary>
		public async Task<PermissionStatus> CheckAccess()
		{
			var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
			if (status != PermissionStatus.Granted)
			{
				if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert("Need Photos", "Gunna need photos to save video", "OK");
				}

				var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
				if (results.ContainsKey(Permission.Photos))
				{
					status = results[Permission.Photos];
				}

			}
			return status;
		}
	}
}
