// Stand-in for XLabs: the extended controls (XLabs.Forms.Controls), the image orientation (XLabs.Enums) and the grid's event args (XLabs): Forms views with their extra bindable properties, no drawing.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Enums;

namespace XLabs
{
	public class GridEventArgs<T> : EventArgs
	{
		public GridEventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}
}

namespace XLabs.Enums
{
	/// <summary>
	/// Only left and right placements exist in this stub; the XLabs enum also places the image on
	/// top, at the bottom or centered.
	/// </summary>
	public enum ImageOrientation
	{
		ImageToLeft,
		ImageToRight,
		ImageLeft = ImageToLeft,
		ImageRight = ImageToRight
	}
}

namespace XLabs.Forms.Controls
{
	public class ExtendedLabel : Label
	{
		public static readonly BindableProperty FontNameProperty = BindableProperty.Create(nameof(FontName), typeof(string), typeof(ExtendedLabel), null);
		public static readonly BindableProperty FriendlyFontNameProperty = BindableProperty.Create(nameof(FriendlyFontName), typeof(string), typeof(ExtendedLabel), null);
		public static readonly BindableProperty IsUnderlineProperty = BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(ExtendedLabel), false);

		public string FontName
		{
			get { return (string)GetValue(FontNameProperty); }
			set { SetValue(FontNameProperty, value); }
		}

		public string FriendlyFontName
		{
			get { return (string)GetValue(FriendlyFontNameProperty); }
			set { SetValue(FriendlyFontNameProperty, value); }
		}

		public bool IsUnderline
		{
			get { return (bool)GetValue(IsUnderlineProperty); }
			set { SetValue(IsUnderlineProperty, value); }
		}
	}

	public class ExtendedButton : Button
	{
		public static readonly BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);
		public static readonly BindableProperty VerticalContentAlignmentProperty = BindableProperty.Create(nameof(VerticalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);

		public TextAlignment HorizontalContentAlignment
		{
			get { return (TextAlignment)GetValue(HorizontalContentAlignmentProperty); }
			set { SetValue(HorizontalContentAlignmentProperty, value); }
		}

		public TextAlignment VerticalContentAlignment
		{
			get { return (TextAlignment)GetValue(VerticalContentAlignmentProperty); }
			set { SetValue(VerticalContentAlignmentProperty, value); }
		}
	}

	public class ExtendedEntry : Entry
	{
		public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExtendedEntry), true);
		public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(ExtendedEntry), Color.Default);

		public bool HasBorder
		{
			get { return (bool)GetValue(HasBorderProperty); }
			set { SetValue(HasBorderProperty, value); }
		}

		public Color PlaceholderTextColor
		{
			get { return (Color)GetValue(PlaceholderTextColorProperty); }
			set { SetValue(PlaceholderTextColorProperty, value); }
		}
	}

	public class ExtendedTextCell : TextCell
	{
		public static readonly BindableProperty ShowDisclousureProperty = BindableProperty.Create(nameof(ShowDisclousure), typeof(bool), typeof(ExtendedTextCell), false);

		public bool ShowDisclousure
		{
			get { return (bool)GetValue(ShowDisclousureProperty); }
			set { SetValue(ShowDisclousureProperty, value); }
		}
	}

	public class ExtendedViewCell : ViewCell
	{
		public static readonly BindableProperty ShowDisclousureProperty = BindableProperty.Create(nameof(ShowDisclousure), typeof(bool), typeof(ExtendedViewCell), true);
		public static readonly BindableProperty SeparatorPaddingProperty = BindableProperty.Create(nameof(SeparatorPadding), typeof(Thickness), typeof(ExtendedViewCell), default(Thickness));

		public bool ShowDisclousure
		{
			get { return (bool)GetValue(ShowDisclousureProperty); }
			set { SetValue(ShowDisclousureProperty, value); }
		}

		public Thickness SeparatorPadding
		{
			get { return (Thickness)GetValue(SeparatorPaddingProperty); }
			set { SetValue(SeparatorPaddingProperty, value); }
		}
	}

	public class HyperLinkLabel : Label
	{
		public static readonly BindableProperty NavigateUriProperty = BindableProperty.Create(nameof(NavigateUri), typeof(string), typeof(HyperLinkLabel), null);
		public static readonly BindableProperty SubjectProperty = BindableProperty.Create(nameof(Subject), typeof(string), typeof(HyperLinkLabel), null);

		public string NavigateUri
		{
			get { return (string)GetValue(NavigateUriProperty); }
			set { SetValue(NavigateUriProperty, value); }
		}

		public string Subject
		{
			get { return (string)GetValue(SubjectProperty); }
			set { SetValue(SubjectProperty, value); }
		}
	}

	public class ExtendedStackLayout : StackLayout
	{
	}

	public class ImageButton : Button
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);
		public static readonly BindableProperty ImageWidthRequestProperty = BindableProperty.Create(nameof(ImageWidthRequest), typeof(int), typeof(ImageButton), 0);
		public static readonly BindableProperty ImageHeightRequestProperty = BindableProperty.Create(nameof(ImageHeightRequest), typeof(int), typeof(ImageButton), 0);
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ImageOrientation), typeof(ImageButton), ImageOrientation.ImageToLeft);

		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public int ImageWidthRequest
		{
			get { return (int)GetValue(ImageWidthRequestProperty); }
			set { SetValue(ImageWidthRequestProperty, value); }
		}

		public int ImageHeightRequest
		{
			get { return (int)GetValue(ImageHeightRequestProperty); }
			set { SetValue(ImageHeightRequestProperty, value); }
		}

		public ImageOrientation Orientation
		{
			get { return (ImageOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}
	}

	public class IconLabel : Label
	{
		public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconLabel), string.Empty);
		public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconLabel), Color.Default);
		public static readonly BindableProperty IconFontNameProperty = BindableProperty.Create(nameof(IconFontName), typeof(string), typeof(IconLabel), null);
		public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(IconLabel), 0.0);

		public string Icon
		{
			get { return (string)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		public Color IconColor
		{
			get { return (Color)GetValue(IconColorProperty); }
			set { SetValue(IconColorProperty, value); }
		}

		public string IconFontName
		{
			get { return (string)GetValue(IconFontNameProperty); }
			set { SetValue(IconFontNameProperty, value); }
		}

		public double IconSize
		{
			get { return (double)GetValue(IconSizeProperty); }
			set { SetValue(IconSizeProperty, value); }
		}
	}

	public class CircleImage : Image
	{
	}

	/// <summary>
	/// Empty in this stub; the XLabs Separator has its own bindable properties, such as its color,
	/// thickness and orientation, for drawing the line.
	/// </summary>
	public class Separator : View
	{
	}

	/// <summary>
	/// Empty in this stub; the XLabs PopupLayout can show a popup view over its content and dismiss
	/// it again, which cannot be done here.
	/// </summary>
	public class PopupLayout : ContentView
	{
	}

	public class CarouselView : View
	{
	}

	public class DynamicListView<T> : ListView
	{
	}

	/// <summary>A web view whose page calls back into the app by name; the callbacks are kept by name.</summary>
	public class HybridWebView : WebView
	{
		readonly Dictionary<string, Action<string>> callbacks = new Dictionary<string, Action<string>>();

		/// <summary>
		/// The action is only kept, and a second registration under the same name replaces the
		/// first; no page script ever calls it in this stub, unlike XLabs, where the page's
		/// JavaScript invokes callbacks by name.
		/// </summary>
		public void RegisterCallback(string name, Action<string> action)
		{
			callbacks[name] = action;
		}
	}

	/// <summary>A cell of a grid view: InitializeCell builds its view once (at the first binding context), SetupCell runs for each binding context.</summary>
	public abstract class FastGridCell : ViewCell
	{
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(FastGridCell), Color.Default);

		public bool IsInitialized { get; private set; }

		public Color BackgroundColor
		{
			get { return (Color)GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		/// <summary>The grid's item size (set by the grid before the cell is initialized).</summary>
		public Size CellSize { get; set; }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var recycled = IsInitialized;
			if (!IsInitialized)
			{
				InitializeCell();
				IsInitialized = true;
			}
			SetupCell(recycled);
		}

		protected abstract void InitializeCell();

		protected abstract void SetupCell(bool isRecycled);

		public virtual void OnScroll(Point contentOffset, Point cellLocation)
		{
		}
	}
}
