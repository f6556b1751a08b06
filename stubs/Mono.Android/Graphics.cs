// Stand-in for Mono.Android: Android.Graphics (Color, Paint, Rect, the canvas and filters the renderers touch) and Android.Graphics.Drawables.
// Nothing is drawn: paints and drawables keep what they were given.

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b, int a)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }
		public byte A { get; set; }

		public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

		public static implicit operator int(Color color) => color.ToArgb();

		public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			SrcIn
		}
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
		{
			Color = color;
			Mode = mode;
		}

		public Color Color { get; }
		public PorterDuff.Mode Mode { get; }
	}

	public class MaskFilter : Java.Lang.Object
	{
	}

	public class BlurMaskFilter : MaskFilter
	{
		public enum Blur
		{
			Normal
		}

		public BlurMaskFilter(float radius, Blur style)
		{
			Radius = radius;
			Style = style;
		}

		public float Radius { get; }
		public Blur Style { get; }
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public bool UnderlineText { get; set; }
		public bool FakeBoldText { get; set; }
		public MaskFilter MaskFilter { get; private set; }

		public MaskFilter SetMaskFilter(MaskFilter maskfilter)
		{
			MaskFilter = maskfilter;
			return maskfilter;
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(Rect r)
		{
			Left = r.Left;
			Top = r.Top;
			Right = r.Right;
			Bottom = r.Bottom;
		}

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }
	}

	/// <summary>Nothing is drawn.</summary>
	public class Canvas : Java.Lang.Object
	{
		/// <summary>
		/// This stub ignores every argument, whereas Android paints the rounded rectangle onto the
		/// canvas with the paint, using rx and ry as the corner radii.
		/// </summary>
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
		{
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public ColorFilter ColorFilter { get; set; }

		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
	}
}
