// Stand-in for Mono.Android: the camera (Android.Hardware.Camera), the recorder that films through it (Android.Media.MediaRecorder) and the
// surface a camera view shows (Android.Views.SurfaceView, its holder and Surface). Devices: nothing is filmed here; when the recorder stops it writes its output
// file as an empty MPEG-4 movie (its file-type box only).
using System;
using System.IO;
using Android.Content;
using Android.Views;

namespace Android.Hardware
{
	public class Camera : Java.Lang.Object
	{
		/// <summary>
		/// Any id gives a new camera with no device behind it, unlike Android, where Open throws
		/// when the camera cannot be opened.
		/// </summary>
		public static Camera Open(int cameraId) => new Camera();

		public void Unlock()
		{
		}

		public void Release()
		{
		}
	}
}

namespace Android.Media
{
	public enum AudioSource
	{
		Camcorder = 5
	}

	public enum VideoSource
	{
		Camera = 1
	}

	public enum CamcorderQuality
	{
		High = 1
	}

	public class CamcorderProfile : Java.Lang.Object
	{
		public static CamcorderProfile Get(int cameraId, CamcorderQuality quality) => new CamcorderProfile();
	}

	public class MediaRecorder : Java.Lang.Object
	{
		static readonly byte[] EmptyMovie = { 0, 0, 0, 20, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m' };

		string outputFile;
		bool recording;

		public void SetCamera(Hardware.Camera camera)
		{
		}

		public void SetAudioSource(AudioSource audioSource)
		{
		}

		public void SetVideoSource(VideoSource videoSource)
		{
		}

		public void SetProfile(CamcorderProfile profile)
		{
		}

		public void SetOutputFile(string path) => outputFile = path;

		public void SetPreviewDisplay(Surface surface)
		{
		}

		public void Prepare()
		{
			if (outputFile == null)
				throw new InvalidOperationException("No output file set");
		}

		public void Start() => recording = true;

		public void Stop()
		{
			if (!recording)
				throw new InvalidOperationException("Not recording");
			recording = false;
			File.WriteAllBytes(outputFile, EmptyMovie);
		}

		public void Release()
		{
		}
	}
}

namespace Android.Views
{
	public class Surface : Java.Lang.Object
	{
	}

	public interface ISurfaceHolder
	{
		Surface Surface { get; }
	}

	public class SurfaceView : View, ISurfaceHolder
	{
		readonly Surface surface = new Surface();

		public SurfaceView(Context context) : base(context)
		{
		}

		public ISurfaceHolder Holder => this;

		Surface ISurfaceHolder.Surface => surface;
	}
}
