// Stand-in for XLabs' Android parts: XFormsApplicationDroid (the activity base), XFormsAppDroid (the app object: Init, AppDataDirectory, AppContext),
// and AndroidDevice (XLabs.Platform.Device.IDevice for this phone, with its display and a media picker that hands back the file the host names).
using System;
using System.IO;
using System.Threading.Tasks;
using XLabs.Platform.Device;
using XLabs.Platform.Mvvm;
using XLabs.Platform.Services.Media;

namespace XLabs.Forms
{
	public class XFormsApplicationDroid : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
	}

	public class XFormsAppDroid : XFormsApp<XFormsApplicationDroid>
	{
		/// <summary>The app's private files folder.</summary>
		public string AppDataDirectory
		{
			get
			{
				var directory = Path.Combine(Path.GetTempPath(), "IXRIREX.Droid", "files");
				Directory.CreateDirectory(directory);
				return directory;
			}
		}
	}
}

namespace XLabs.Platform.Device
{
	public class AndroidDevice : IDevice
	{
		AndroidDevice()
		{
		}

		public static IDevice CurrentDevice { get; } = new AndroidDevice();

		public string Id => "0123456789abcdef";

		public IDisplay Display { get; } = new Display();

		public IMediaPicker MediaPicker { get; } = new MediaPicker();
	}

	public class Display : IDisplay
	{
		public int Width => global::Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
	}
}

namespace XLabs.Platform.Services.Media
{
	/// <summary>The camera and gallery hand back the file whose path the host or a test set beforehand; with none set the pick is cancelled.</summary>
	public class MediaPicker : IMediaPicker
	{
		public string PhotoPath { get; set; }

		public string VideoPath { get; set; }

		static Task<MediaFile> Hand(string path)
			=> path == null ? Task.FromCanceled<MediaFile>(new System.Threading.CancellationToken(true)) : Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));

		public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options) => Hand(PhotoPath);

		public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options) => Hand(PhotoPath);

		public Task<MediaFile> TakeVideoAsync(VideoMediaStorageOptions options) => Hand(VideoPath);

		public Task<MediaFile> SelectVideoAsync(VideoMediaStorageOptions options) => Hand(VideoPath);
	}
}
