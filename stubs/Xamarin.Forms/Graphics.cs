// Stand-in for Xamarin.Forms: value types (Color, Thickness, LayoutOptions, Rectangle, Point, Size, GridLength, Font) and the plain enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public struct Color
	{
		readonly bool _isDefault;

		public Color(double r, double g, double b, double a)
		{
			R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
			_isDefault = false;
		}

		public Color(double r, double g, double b) : this(r, g, b, 1) { }

		Color(bool isDefault)
		{
			R = G = B = A = -1;
			_isDefault = isDefault;
		}

		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }

		public static Color Default => new Color(true);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		public static readonly Color White = new Color(1, 1, 1);
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color Gray = FromRgb(0x80, 0x80, 0x80);
		public static readonly Color Red = FromRgb(0xFF, 0, 0);
		public static readonly Color Blue = FromRgb(0, 0, 0xFF);
		public static readonly Color Teal = FromRgb(0, 0x80, 0x80);

		public double Hue { get { ToHsl(out var h, out _, out _); return h; } }
		public double Saturation { get { ToHsl(out _, out var s, out _); return s; } }
		public double Luminosity { get { ToHsl(out _, out _, out var l); return l; } }

		/// <summary>
		/// On Color.Default this stub returns the default color unchanged, while Xamarin.Forms
		/// throws InvalidOperationException.
		/// </summary>
		public Color MultiplyAlpha(double alpha) => _isDefault ? this : new Color(R, G, B, A * alpha);

		/// <summary>
		/// As with MultiplyAlpha, this stub returns Color.Default unchanged, where Xamarin.Forms
		/// throws InvalidOperationException.
		/// </summary>
		public Color AddLuminosity(double delta) => _isDefault ? this : FromHsla(Hue, Saturation, Luminosity + delta, A);

		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

		public static Color FromHex(string hex)
		{
			if (hex == null)
				return Default;
			hex = hex.Trim().TrimStart('#');
			if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
				return Default;
			switch (hex.Length)
			{
				case 3: return FromRgb((int)(((v >> 8) & 0xF) * 17), (int)(((v >> 4) & 0xF) * 17), (int)((v & 0xF) * 17));
				case 4: return FromRgba((int)(((v >> 8) & 0xF) * 17), (int)(((v >> 4) & 0xF) * 17), (int)((v & 0xF) * 17), (int)(((v >> 12) & 0xF) * 17));
				case 6: return FromRgb((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF));
				case 8: return FromRgba((int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF), (int)(v & 0xFF), (int)((v >> 24) & 0xFF));
				default: return Default;
			}
		}

		public static Color FromHsla(double h, double s, double l, double a = 1)
		{
			h = Clamp(h); s = Clamp(s); l = Clamp(l);
			if (s == 0)
				return new Color(l, l, l, a);
			double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
			double p = 2 * l - q;
			return new Color(HueToRgb(p, q, h + 1.0 / 3), HueToRgb(p, q, h), HueToRgb(p, q, h - 1.0 / 3), a);
		}

		static double HueToRgb(double p, double q, double t)
		{
			if (t < 0) t += 1;
			if (t > 1) t -= 1;
			if (t < 1.0 / 6) return p + (q - p) * 6 * t;
			if (t < 0.5) return q;
			if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
			return p;
		}

		void ToHsl(out double h, out double s, out double l)
		{
			double max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
			l = (max + min) / 2;
			h = s = 0;
			if (max == min)
				return;
			double d = max - min;
			s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
			if (max == R) h = (G - B) / d + (G < B ? 6 : 0);
			else if (max == G) h = (B - R) / d + 2;
			else h = (R - G) / d + 4;
			h /= 6;
		}

		static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

		public static bool operator ==(Color a, Color b) => a.Equals(b);
		public static bool operator !=(Color a, Color b) => !a.Equals(b);

		public override bool Equals(object obj) =>
			obj is Color c && c._isDefault == _isDefault && c.R == R && c.G == G && c.B == B && c.A == A;

		public override int GetHashCode() => HashCode.Combine(_isDefault, R, G, B, A);

		public override string ToString() =>
			string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hue={4}, Saturation={5}, Luminosity={6}]", A, R, G, B, Hue, Saturation, Luminosity);
	}

	public struct Thickness
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public double HorizontalThickness => Left + Right;
		public double VerticalThickness => Top + Bottom;

		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

		public override bool Equals(object obj) => obj is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom;
		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
	}

	public enum LayoutAlignment { Start, Center, End, Fill }

	public struct LayoutOptions
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment; Expands = expands;
		}

		public LayoutAlignment Alignment { get; set; }
		public bool Expands { get; set; }

		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
	}

	public struct Point
	{
		public Point(double x, double y)
		{
			X = x; Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }

		public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point a, Point b) => !(a == b);
		public override bool Equals(object obj) => obj is Point p && p == this;
		public override int GetHashCode() => HashCode.Combine(X, Y);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
	}

	public struct Size
	{
		public Size(double width, double height)
		{
			Width = width; Height = height;
		}

		public double Width { get; set; }
		public double Height { get; set; }

		public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Size a, Size b) => !(a == b);
		public override bool Equals(object obj) => obj is Size s && s == this;
		public override int GetHashCode() => HashCode.Combine(Width, Height);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", Width, Height);
	}

	public struct Rectangle
	{
		public Rectangle(double x, double y, double width, double height)
		{
			X = x; Y = y; Width = width; Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;

		public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
		public override bool Equals(object obj) => obj is Rectangle r && r == this;
		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
	}

	public enum GridUnitType { Absolute, Star, Auto }

	public struct GridLength
	{
		public GridLength(double value) : this(value, GridUnitType.Absolute) { }

		public GridLength(double value, GridUnitType type)
		{
			if (value < 0 || double.IsNaN(value))
				throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
			Value = value; GridUnitType = type;
		}

		public double Value { get; }
		public GridUnitType GridUnitType { get; }

		public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
		public static GridLength Star => new GridLength(1, GridUnitType.Star);

		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

		public override bool Equals(object obj) => obj is GridLength g && g.Value == Value && g.GridUnitType == GridUnitType;
		public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
	}

	[Flags]
	public enum FontAttributes { None = 0, Bold = 1 << 0, Italic = 1 << 1 }

	public struct Font
	{
		public string FontFamily { get; private set; }

		public static Font Default => default(Font);
	}

	public enum TextAlignment { Start, Center, End }

	public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

	public enum Aspect { AspectFit, AspectFill, Fill }

	public enum StackOrientation { Vertical, Horizontal }

	public enum ScrollOrientation { Vertical, Horizontal, Both }

	public enum ScrollToPosition { MakeVisible, Start, Center, End }

	public enum SeparatorVisibility { Default, None }

	public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1 << 0, RecycleElementAndDataTemplate = 3 }

	[Flags]
	public enum AbsoluteLayoutFlags
	{
		None = 0, XProportional = 1 << 0, YProportional = 1 << 1, WidthProportional = 1 << 2, HeightProportional = 1 << 3,
		PositionProportional = XProportional | YProportional, SizeProportional = WidthProportional | HeightProportional, All = ~0
	}
}
