// Stand-in for SkiaSharp.Views.Forms: SKCanvasView raises PaintSurface with a real SkiaSharp surface of its size
// (its Width/Height, else its WidthRequest/HeightRequest) each time InvalidateSurface is called; a view with no size is not painted.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
	public class SKPaintSurfaceEventArgs : EventArgs
	{
		public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
		{
			Surface = surface;
			Info = info;
		}

		public SKSurface Surface { get; }
		public SKImageInfo Info { get; }
	}

	public static class Extensions
	{
		public static SKColor ToSKColor(this Color color)
			=> new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
	}

	public class SKCanvasView : View
	{
		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		public SKSize CanvasSize { get; private set; }

		public void InvalidateSurface()
		{
			var width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
			var height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
			if (width <= 0 || height <= 0)
				return;
			var info = new SKImageInfo(width, height);
			CanvasSize = new SKSize(width, height);
			using (var surface = SKSurface.Create(info))
				PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
		}
	}
}
