// Stand-in for Xamarin.Forms: image sources (file, URI, stream), kept as data for whoever shows or reads them.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public abstract class ImageSource : Element
	{
		public virtual bool IsEmpty => false;

		public static ImageSource FromFile(string file) => new FileImageSource { File = file };

		public static ImageSource FromUri(Uri uri)
		{
			if (!uri.IsAbsoluteUri)
				throw new ArgumentException("uri is relative");
			return new UriImageSource { Uri = uri };
		}

		public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };

		public static implicit operator ImageSource(string source) =>
			Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public static readonly BindableProperty FileProperty = BindableProperty.Create("File", typeof(string), typeof(FileImageSource), null);

		public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

		public override bool IsEmpty => string.IsNullOrEmpty(File);

		public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
	}

	public sealed class UriImageSource : ImageSource
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(Uri), typeof(UriImageSource), null,
			validateValue: (b, v) => v == null || ((Uri)v).IsAbsoluteUri);

		public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
		/// <summary>
		/// CachingEnabled and CacheValidity are plain properties here, so they cannot be bound or
		/// styled and raise no change notice. In Xamarin.Forms both are bindable properties, with
		/// the same defaults.
		/// </summary>
		public bool CachingEnabled { get; set; } = true;
		public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);

		public override bool IsEmpty => Uri == null;
	}

	public sealed class StreamImageSource : ImageSource
	{
		public static readonly BindableProperty StreamProperty = BindableProperty.Create("Stream", typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);

		public Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }

		public override bool IsEmpty => Stream == null;
	}
}
