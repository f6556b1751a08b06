// Stand-in for FFImageLoading (Forms, Svg.Forms, Transformations, Work, Cache): CachedImage and SvgCachedImage are Forms views
// with their bindable properties. Setting Source loads it in the background as the real view does: a file, stream or URL
// is read and decoded (SkiaSharp) for its size, raising Success (or Error, after RetryCount retries) and then Finish.
// A bare file name is an app resource and always loads; SVG sources are not decoded. Transformations are plain data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
	public interface ITransformation
	{
	}

	public enum LoadingResult
	{
		Internet,
		Disk,
		CompiledResource,
		Stream,
		Failed
	}

	public class ImageInformation
	{
		public string Path { get; set; }
		public int OriginalWidth { get; set; }
		public int OriginalHeight { get; set; }
		public int CurrentWidth { get; set; }
		public int CurrentHeight { get; set; }
	}
}

namespace FFImageLoading.Cache
{
	/// <summary>The files import this namespace but use nothing from it: where an image is cached.</summary>
	public enum CacheType
	{
	}
}

namespace FFImageLoading.Transformations
{
	/// <summary>
	/// Holds its values only, whereas in the library this transformation crops the bitmap to a
	/// circle and draws the border.
	/// </summary>
	public class CircleTransformation : ITransformation
	{
		public CircleTransformation(double borderSize, string borderHexColor)
		{
			BorderSize = borderSize;
			BorderHexColor = borderHexColor;
		}

		public double BorderSize { get; set; }
		public string BorderHexColor { get; set; }
	}
}

namespace FFImageLoading.Forms
{
	public static class CachedImageEvents
	{
		public class SuccessEventArgs : EventArgs
		{
			public SuccessEventArgs(ImageInformation imageInformation, LoadingResult loadingResult)
			{
				ImageInformation = imageInformation;
				LoadingResult = loadingResult;
			}

			public ImageInformation ImageInformation { get; }
			public LoadingResult LoadingResult { get; }
		}

		public class ErrorEventArgs : EventArgs
		{
			public ErrorEventArgs(Exception exception)
			{
				Exception = exception;
			}

			public Exception Exception { get; }
		}

		public class FinishEventArgs : EventArgs
		{
			public FinishEventArgs(bool succeeded)
			{
				Succeeded = succeeded;
			}

			public bool Succeeded { get; }
		}
	}

	public class CachedImage : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(CachedImage), null,
			propertyChanged: (b, o, n) => ((CachedImage)b).Load(), coerceValue: (b, v) => ((CachedImage)b).CoerceImageSource(v));
		/// <summary>
		/// Aspect, Transformations, DownsampleToViewSize, TransparencyEnabled and
		/// BitmapOptimizations are stored but never read in this stub, while the library applies
		/// them when decoding and drawing the image.
		/// </summary>
		public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
		public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create("LoadingPlaceholder", typeof(ImageSource), typeof(CachedImage), null);
		public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create("ErrorPlaceholder", typeof(ImageSource), typeof(CachedImage), null);
		public static readonly BindableProperty TransformationsProperty = BindableProperty.Create("Transformations", typeof(List<ITransformation>), typeof(CachedImage), null,
			defaultValueCreator: b => new List<ITransformation>());
		public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create("DownsampleToViewSize", typeof(bool), typeof(CachedImage), false);
		public static readonly BindableProperty RetryCountProperty = BindableProperty.Create("RetryCount", typeof(int), typeof(CachedImage), 3);
		public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create("RetryDelay", typeof(int), typeof(CachedImage), 250);
		public static readonly BindableProperty TransparencyEnabledProperty = BindableProperty.Create("TransparencyEnabled", typeof(bool?), typeof(CachedImage), null);
		public static readonly BindableProperty BitmapOptimizationsProperty = BindableProperty.Create("BitmapOptimizations", typeof(bool?), typeof(CachedImage), null);
		public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create("IsLoading", typeof(bool), typeof(CachedImage), false);

		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		int loads;

		public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

		/// <summary>The source the view keeps for what it is given.</summary>
		protected virtual ImageSource CoerceImageSource(object newValue) => newValue as ImageSource;

		public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
		public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
		public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
		public List<ITransformation> Transformations { get => (List<ITransformation>)GetValue(TransformationsProperty); set => SetValue(TransformationsProperty, value); }
		public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
		public int RetryCount { get => (int)GetValue(RetryCountProperty); set => SetValue(RetryCountProperty, value); }
		public int RetryDelay { get => (int)GetValue(RetryDelayProperty); set => SetValue(RetryDelayProperty, value); }
		public bool? TransparencyEnabled { get => (bool?)GetValue(TransparencyEnabledProperty); set => SetValue(TransparencyEnabledProperty, value); }
		public bool? BitmapOptimizations { get => (bool?)GetValue(BitmapOptimizationsProperty); set => SetValue(BitmapOptimizationsProperty, value); }
		public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); private set => SetValue(IsLoadingProperty, value); }

		/// <summary>What the view shows: the loaded source, the loading placeholder while loading, or the error placeholder.</summary>
		public ImageSource CurrentImage { get; private set; }

		/// <summary>Completes when the latest load has ended (host/test).</summary>
		public Task Loading { get; private set; } = Task.CompletedTask;

		public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
		public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
		public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

		void Load()
		{
			var source = Source;
			var load = Interlocked.Increment(ref loads);
			if (source == null || source.IsEmpty)
			{
				CurrentImage = null;
				return;
			}
			IsLoading = true;
			CurrentImage = LoadingPlaceholder;
			Loading = Task.Run(async () =>
			{
				ImageInformation info = null;
				LoadingResult result = LoadingResult.Failed;
				Exception error = null;
				for (int attempt = 0; ; attempt++)
				{
					try
					{
						(info, result) = await Read(source);
						break;
					}
					catch (Exception ex) when (attempt < RetryCount && source is UriImageSource)
					{
						await Task.Delay(RetryDelay);
					}
					catch (Exception ex)
					{
						error = ex;
						break;
					}
				}
				if (load != loads)
					return;
				IsLoading = false;
				CurrentImage = error == null ? source : ErrorPlaceholder;
				if (error == null)
					Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(info, result));
				else
					Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(error));
				Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs(error == null));
			});
		}

		/// <summary>
		/// Each load reads its source anew in this stub, while the library serves repeated sources
		/// from its memory and disk caches.
		/// </summary>
		protected virtual async Task<(ImageInformation, LoadingResult)> Read(ImageSource source)
		{
			switch (source)
			{
				// A relative name counts as loaded without any lookup, so a resource that does not
				// exist still raises Success here, where the library would raise Error.
				case FileImageSource file when !Path.IsPathRooted(file.File):
					return (new ImageInformation { Path = file.File }, LoadingResult.CompiledResource);
				case FileImageSource file:
					return (Decode(File.ReadAllBytes(file.File), file.File), LoadingResult.Disk);
				case UriImageSource uri:
					return (Decode(await http.GetByteArrayAsync(uri.Uri), uri.Uri.ToString()), LoadingResult.Internet);
				case StreamImageSource stream:
					using (var s = await stream.Stream(CancellationToken.None))
					using (var memory = new MemoryStream())
					{
						await s.CopyToAsync(memory);
						return (Decode(memory.ToArray(), null), LoadingResult.Stream);
					}
				default:
					return (new ImageInformation(), LoadingResult.CompiledResource);
			}
		}

		static ImageInformation Decode(byte[] data, string path)
		{
			using (var codec = SKCodec.Create(new MemoryStream(data)))
			{
				if (codec == null)
					throw new InvalidDataException("Not an image: " + path);
				// The current size equals the original here because nothing is downsampled, while
				// the library reports the size after downsampling and transformations.
				return new ImageInformation
				{
					Path = path,
					OriginalWidth = codec.Info.Width,
					OriginalHeight = codec.Info.Height,
					CurrentWidth = codec.Info.Width,
					CurrentHeight = codec.Info.Height
				};
			}
		}
	}
}

namespace FFImageLoading.Forms.Args
{
	/// <summary>The files import this namespace but use nothing from it: the arguments of a request for the image as JPG.</summary>
	public class GetImageAsJpgArgs : EventArgs
	{
	}
}

namespace FFImageLoading.Svg.Forms
{
	public class SvgImageSource : ImageSource
	{
		public SvgImageSource(ImageSource imageSource, int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
		{
			ImageSource = imageSource;
			VectorWidth = vectorWidth;
			VectorHeight = vectorHeight;
			UseDipUnits = useDipUnits;
			ReplaceStringMap = replaceStringMap;
		}

		public ImageSource ImageSource { get; }
		public int VectorWidth { get; }
		public int VectorHeight { get; }
		public bool UseDipUnits { get; }
		public Dictionary<string, string> ReplaceStringMap { get; }
		public override bool IsEmpty => ImageSource == null || ImageSource.IsEmpty;
	}

	public class SvgCachedImage : FFImageLoading.Forms.CachedImage
	{
		// An SVG file given as Source is kept as an SvgImageSource around it (the app reads Source back as one).
		protected override ImageSource CoerceImageSource(object newValue)
		{
			var source = base.CoerceImageSource(newValue);
			return source is FileImageSource file && file.File != null && file.File.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) ? new SvgImageSource(source) : source;
		}

		// SVG is not decoded here: an SVG file counts as loaded when it can be read.
		protected override async Task<(ImageInformation, LoadingResult)> Read(ImageSource source)
		{
			var inner = (source as SvgImageSource)?.ImageSource ?? source;
			if (inner is FileImageSource file && Path.IsPathRooted(file.File) && !File.Exists(file.File))
				throw new FileNotFoundException("SVG not found", file.File);
			return (new ImageInformation { Path = (inner as FileImageSource)?.File }, LoadingResult.CompiledResource);
		}
	}
}
