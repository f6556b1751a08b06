/*
 * Drives photo and video capture or selection through an IMediaPicker and exposes each action as a
 * Command for binding. Setup resolves the picker once, and later calls from the constructor and
 * from each action reuse it. Photo actions clear ImageSource, then set it from the chosen file's
 * stream and write failures to Status. Video actions report progress, the size in megabytes or the
 * error through VideoInfo.
 */
using System;

using XLabs;
using XLabs.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Enums;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;

using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace IXRIREX
{
	public class RecordPageViewModel : XLabs.Forms.Mvvm.ViewModel
	{
		/// <summary>
		/// Captured from the thread that constructs the view model, and TakePicture's continuation
		/// runs on it. The view model must therefore be constructed on the UI thread for those
		/// property updates to happen there.
		/// </summary>
		private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();

		private XLabs.Platform.Services.Media.IMediaPicker _mediaPicker;

		private ImageSource _imageSource;
		public ImageSource ImageSource
		{
			get { return _imageSource; }
			set { SetProperty(ref _imageSource, value); }
		}

		private string _videoInfo;
		public string VideoInfo
		{
			get { return _videoInfo; }
			set { SetProperty(ref _videoInfo, value); }
		}

		private Command _takePictureCommand, _selectPictureCommand, _selectVideoCommand, _takeVideoCommand;
		public Command TakePictureCommand
		{
			get
			{
				// Each command is created on first read and cached; its can-execute check always
				// returns true.
				return _takePictureCommand ?? (_takePictureCommand = new Command(
					async () => await TakePicture(),
					() => true));
			}
		}
		public Command SelectVideoCommand
		{
			get
			{
				return _selectVideoCommand ?? (_selectVideoCommand = new Command(
					async () => await SelectVideo(),
					() => true));
			}
		}
		public Command TakeVideoCommand
		{
			get
			{
				return _takeVideoCommand ?? (_takeVideoCommand = new Command(
					async () => await TakeVideo(),
					() => true));
			}
		}
		public Command SelectPictureCommand
		{
			get
			{
				return _selectPictureCommand ?? (_selectPictureCommand = new Command(
					async () => await SelectPicture(),
					() => true));
			}
		}

		private string _status;
		public string Status
		{
			get { return _status; }
			private set { SetProperty(ref _status, value); }
		}

		public RecordPageViewModel()
		{
			Setup();
		}

		private void Setup()
		{
			if (_mediaPicker != null)
			{
				return;
			}
			var device = IxrirexConstants.DEVICE;
			// A DependencyService registration wins; the device's own MediaPicker is used only
			// when none is registered.
			_mediaPicker = DependencyService.Get<XLabs.Platform.Services.Media.IMediaPicker>() ?? device.MediaPicker;
		}

		private async Task<MediaFile> TakePicture()
		{
			Setup();
			ImageSource = null;

			var media = _mediaPicker.TakePhotoAsync(new CameraMediaStorageOptions
				{
					DefaultCamera = CameraDevice.Front,
					MaxPixelDimension = 400
				});
			// The continuation runs on _scheduler. A fault puts the inner exception's text in
			// Status and a cancel sets "Canceled", and both return null; success shows the photo
			// and returns the file.
			return await media.ContinueWith(t =>
				{
					if (t.IsFaulted)
					{
						Status = t.Exception.InnerException.ToString();
					}
					else if (t.IsCanceled)
					{
						Status = "Canceled";
					}
					else
					{
						var mediaFile = t.Result;

						ImageSource = ImageSource.FromStream(() => mediaFile.Source);
						return mediaFile;
					}
					return null;
				}, _scheduler);
		}

		private async Task SelectPicture()
		{
			Setup();
			ImageSource = null;

			try
			{
				var mediaFile = await _mediaPicker.SelectPhotoAsync(new CameraMediaStorageOptions
					{
						DefaultCamera = CameraDevice.Front,
						MaxPixelDimension = 400
					});
				ImageSource = ImageSource.FromStream(() => mediaFile.Source);
			}
			catch (Exception ex)
			{
				Status = ex.Message;
			}
		}

		private async Task SelectVideo()
		{
			Setup();

			VideoInfo = "Selecting video";

			try
			{
				MediaFile media = await _mediaPicker.SelectVideoAsync(new VideoMediaStorageOptions());

				VideoInfo = media != null ? string.Format("Your video size {0} MB", ConvertBytesToMegabytes(media.Source.Length)) : "No video was selected";
			}
			catch (Exception ex)
			{
				// Cancellation gets its own message; any other exception's message replaces the
				// progress text.
				if (ex is TaskCanceledException)
				{
					VideoInfo = "Selecting video canceled";
					return;
				}
				VideoInfo = ex.Message;
			}
		}

		private async Task TakeVideo()
		{
			Setup();

			VideoInfo = "Take video";

			try
			{
				// SaveMediaOnCapture asks the picker to keep the recorded video; like the photo
				// calls, recording starts on the front camera.
				MediaFile media = await _mediaPicker.TakeVideoAsync(new VideoMediaStorageOptions
					{
						DefaultCamera = CameraDevice.Front,
						SaveMediaOnCapture = true
					});

				VideoInfo = media != null ? string.Format("Your video size {0} MB", ConvertBytesToMegabytes(media.Source.Length)) : "No video was selected";
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					VideoInfo = "Take video canceled";
					return;
				}
				VideoInfo = ex.Message;
			}
		}

		private static double ConvertBytesToMegabytes(long bytes)
		{
			// Divides twice by 1024 in floating point, so 1,572,864 bytes gives 1536 and then 1.5.
			return (bytes / 1024f) / 1024f;
		}
	}
}
