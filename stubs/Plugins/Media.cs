// Stand-in for Plugin.Media: the camera and the gallery hand back the photo whose path the host or a test set beforehand
// (CrossMedia.Current.PhotoPath); with none set they answer null, as when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
	public class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
	}

	public class PickMediaOptions
	{
	}

	public class MediaFile : IDisposable
	{
		readonly Func<Stream> streamGetter;

		public MediaFile(string path, Func<Stream> streamGetter = null, Func<Stream> streamGetterForExternalStorage = null, string albumPath = null)
		{
			Path = path;
			AlbumPath = albumPath;
			this.streamGetter = streamGetter ?? (() => File.OpenRead(path));
		}

		public string Path { get; }
		public string AlbumPath { get; set; }
		public Stream GetStream() => streamGetter();

		public void Dispose()
		{
		}
	}
}

namespace Plugin.Media
{
	public class MediaImplementation
	{
		/// <summary>Host/test: the file the camera or gallery hands back for a photo (null: cancelled).</summary>
		public string PhotoPath { get; set; }

		public bool IsCameraAvailable => true;
		public bool IsTakePhotoSupported => true;
		public bool IsPickPhotoSupported => true;
		public bool IsTakeVideoSupported => true;

		public Task<bool> Initialize() => Task.FromResult(true);

		static Task<MediaFile> Hand(string path)
			=> Task.FromResult(path == null ? null : new MediaFile(path, albumPath: path));

		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Hand(PhotoPath);
		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Hand(PhotoPath);
	}

	public static class CrossMedia
	{
		public static MediaImplementation Current { get; } = new MediaImplementation();
	}
}
