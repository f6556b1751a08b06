// Stand-in for XLabs: the platform interfaces (XLabs.Platform.Device, .Mvvm, .Services, .Services.Media); the Android device and app are the Android stand-in's.
using System;
using System.IO;
using System.Threading.Tasks;
using XLabs.Platform.Services.Media;

namespace XLabs.Platform.Device
{
	public interface IDevice
	{
		string Id { get; }

		IDisplay Display { get; }

		IMediaPicker MediaPicker { get; }
	}

	public interface IDisplay
	{
		int Width { get; }
	}
}

namespace XLabs.Platform.Mvvm
{
	public interface IXFormsApp
	{
		event EventHandler Closing;
		event EventHandler<UnhandledExceptionEventArgs> Error;
		event EventHandler Initialize;
		event EventHandler Resumed;
		event EventHandler Rotation;
		event EventHandler Startup;
		event EventHandler Suspended;
	}

	public interface IXFormsApp<T> : IXFormsApp where T : class
	{
		T AppContext { get; set; }
	}

	/// <summary>Base of a platform's app object: Init gives it the platform's app and raises Initialize.</summary>
	public abstract class XFormsApp<T> : IXFormsApp<T> where T : class
	{
		public event EventHandler Closing;
		public event EventHandler<UnhandledExceptionEventArgs> Error;
		public event EventHandler Initialize;
		public event EventHandler Resumed;
		public event EventHandler Rotation;
		public event EventHandler Startup;
		public event EventHandler Suspended;

		public T AppContext { get; set; }

		/// <summary>
		/// This stub ignores initServices and raises only Initialize. Closing, Error, Resumed,
		/// Rotation, Startup and Suspended are never raised here, whereas XLabs' platform app
		/// classes raise them from the app's lifecycle.
		/// </summary>
		public void Init(T app, bool initServices = false)
		{
			AppContext = app;
			Initialize?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace XLabs.Platform.Services
{
	public interface INavigationService
	{
	}
}

namespace XLabs.Platform.Services.Media
{
	public enum CameraDevice
	{
		Rear,
		Front
	}

	public class CameraMediaStorageOptions
	{
		public CameraDevice DefaultCamera { get; set; }

		public int? MaxPixelDimension { get; set; }
	}

	public class VideoMediaStorageOptions
	{
		public CameraDevice DefaultCamera { get; set; }

		public bool SaveMediaOnCapture { get; set; }
	}

	public sealed class MediaFile
	{
		readonly Func<Stream> streamGetter;

		public MediaFile(string path, Func<Stream> streamGetter)
		{
			Path = path;
			this.streamGetter = streamGetter;
		}

		public string Path { get; private set; }

		public Stream Source
		{
			get { return streamGetter(); }
		}
	}

	public interface IMediaPicker
	{
		Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);

		Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);

		Task<MediaFile> TakeVideoAsync(VideoMediaStorageOptions options);

		Task<MediaFile> SelectVideoAsync(VideoMediaStorageOptions options);
	}
}
