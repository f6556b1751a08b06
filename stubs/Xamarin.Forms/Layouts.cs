// Stand-in for Xamarin.Forms: layouts holding their children (StackLayout, Grid, AbsoluteLayout, RelativeLayout with stored constraints, ScrollView, ContentView, Frame). No layout engine: nothing measures or places children, except a layout's own LayoutChildren when its size is set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public abstract class Layout : View
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness));
		public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);

		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

		public void ForceLayout() => UpdateChildrenLayout();

		protected abstract void LayoutChildren(double x, double y, double width, double height);

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			UpdateChildrenLayout();
		}

		protected void UpdateChildrenLayout()
		{
			// Only a negative width or height skips the pass, so a zero-size, hidden or childless
			// layout still calls LayoutChildren. Xamarin.Forms skips all of those cases, and it
			// also raises LayoutChanged when child bounds change, which this stub never does.
			if (Width < 0 || Height < 0)
				return;
			var p = Padding;
			LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
		}
	}

	public abstract class Layout<T> : Layout where T : View
	{
		readonly ChildList<T> _children;

		protected Layout()
		{
			_children = new ChildList<T>(this);
		}

		public IList<T> Children => _children;

		internal override IEnumerable<Element> LogicalChildrenInternal => _children;

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			if (child is T view)
				OnAdded(view);
		}

		protected override void OnChildRemoved(Element child)
		{
			base.OnChildRemoved(child);
			if (child is T view)
				OnRemoved(view);
		}

		protected virtual void OnAdded(T view) { }

		protected virtual void OnRemoved(T view) { }

		/// <summary>
		/// This body is empty, so StackLayout, Grid, AbsoluteLayout and RelativeLayout never set
		/// their children's bounds. Their stored Row, Column, LayoutBounds and constraints are only
		/// data. In Xamarin.Forms each of these classes places its children by its own rules.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height) { }
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d);

		public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
	}

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star);

		public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

		public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
	}

	/// <summary>
	/// These are plain Collections here, so adding, removing or resizing a definition notifies
	/// nothing. The Xamarin.Forms definition collections raise ItemSizeChanged, and that makes the
	/// grid lay out again.
	/// </summary>
	public sealed class RowDefinitionCollection : Collection<RowDefinition> { }

	public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid), null,
			defaultValueCreator: b => new ColumnDefinitionCollection());
		public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid), null,
			defaultValueCreator: b => new RowDefinitionCollection());

		public Grid()
		{
			Children = new GridList(this);
		}

		public new IGridList<View> Children { get; }
		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
		public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
		public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
		public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
		public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
		public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

		public interface IGridList<T> : IList<T> where T : View
		{
			void Add(View view, int left, int top);
			void Add(View view, int left, int right, int top, int bottom);
		}

		sealed class GridList : IGridList<View>
		{
			readonly Grid _grid;

			public GridList(Grid grid)
			{
				_grid = grid;
			}

			IList<View> Inner => ((Layout<View>)_grid).Children;

			public void Add(View view, int left, int top)
			{
				if (left < 0) throw new ArgumentOutOfRangeException(nameof(left));
				if (top < 0) throw new ArgumentOutOfRangeException(nameof(top));
				Add(view, left, left + 1, top, top + 1);
			}

			/// <summary>
			/// A null view is not checked first, so it fails inside SetRow with a
			/// NullReferenceException. Xamarin.Forms tests for null after the range checks and
			/// throws ArgumentNullException instead.
			/// </summary>
			public void Add(View view, int left, int right, int top, int bottom)
			{
				if (left < 0) throw new ArgumentOutOfRangeException(nameof(left));
				if (top < 0) throw new ArgumentOutOfRangeException(nameof(top));
				if (left >= right) throw new ArgumentOutOfRangeException(nameof(right));
				if (top >= bottom) throw new ArgumentOutOfRangeException(nameof(bottom));
				SetRow(view, top);
				SetRowSpan(view, bottom - top);
				SetColumn(view, left);
				SetColumnSpan(view, right - left);
				Inner.Add(view);
			}

			public View this[int index] { get => Inner[index]; set => Inner[index] = value; }
			public int Count => Inner.Count;
			public bool IsReadOnly => false;
			public void Add(View item) => Inner.Add(item);
			public void Clear() => Inner.Clear();
			public bool Contains(View item) => Inner.Contains(item);
			public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);
			public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Inner.GetEnumerator();
			public int IndexOf(View item) => Inner.IndexOf(item);
			public void Insert(int index, View item) => Inner.Insert(index, item);
			public bool Remove(View item) => Inner.Remove(item);
			public void RemoveAt(int index) => Inner.RemoveAt(index);
		}
	}

	public class AbsoluteLayout : Layout<View>
	{
		public const double AutoSize = -1;

		public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
		public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));

		public AbsoluteLayout()
		{
			Children = new AbsoluteList(this);
		}

		public new IAbsoluteList<View> Children { get; }

		public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
		public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
		public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
		public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

		public interface IAbsoluteList<T> : IList<T> where T : View
		{
			void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
		}

		sealed class AbsoluteList : IAbsoluteList<View>
		{
			readonly AbsoluteLayout _layout;

			public AbsoluteList(AbsoluteLayout layout)
			{
				_layout = layout;
			}

			IList<View> Inner => ((Layout<View>)_layout).Children;

			public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
			{
				SetLayoutBounds(view, bounds);
				SetLayoutFlags(view, flags);
				Inner.Add(view);
			}

			public View this[int index] { get => Inner[index]; set => Inner[index] = value; }
			public int Count => Inner.Count;
			public bool IsReadOnly => false;
			public void Add(View item) => Inner.Add(item);
			public void Clear() => Inner.Clear();
			public bool Contains(View item) => Inner.Contains(item);
			public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);
			public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Inner.GetEnumerator();
			public int IndexOf(View item) => Inner.IndexOf(item);
			public void Insert(int index, View item) => Inner.Insert(index, item);
			public bool Remove(View item) => Inner.Remove(item);
			public void RemoveAt(int index) => Inner.RemoveAt(index);
		}
	}

	// A stored rule for one coordinate of a RelativeLayout child (nothing evaluates it: there is no layout engine).
	public sealed class Constraint
	{
		Func<RelativeLayout, double> _measure;

		internal IEnumerable<View> RelativeTo { get; private set; } = Enumerable.Empty<View>();

		public static Constraint Constant(double size) => new Constraint { _measure = p => size };

		public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { _measure = measure };

		public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) =>
			new Constraint { _measure = p => measure(p, view), RelativeTo = new[] { view } };
	}

	public class RelativeLayout : Layout<View>
	{
		public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
		public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
		public static readonly BindableProperty WidthConstraintProperty = BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
		public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

		public RelativeLayout()
		{
			Children = new RelativeList(this);
		}

		public new IRelativeList<View> Children { get; }

		public static Constraint GetXConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(XConstraintProperty);
		public static Constraint GetYConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(YConstraintProperty);
		public static Constraint GetWidthConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(WidthConstraintProperty);
		public static Constraint GetHeightConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(HeightConstraintProperty);
		public static void SetXConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(XConstraintProperty, value);
		public static void SetYConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(YConstraintProperty, value);
		public static void SetWidthConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(WidthConstraintProperty, value);
		public static void SetHeightConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(HeightConstraintProperty, value);

		public interface IRelativeList<T> : IList<T> where T : View
		{
			void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
		}

		sealed class RelativeList : IRelativeList<View>
		{
			readonly RelativeLayout _layout;

			public RelativeList(RelativeLayout layout)
			{
				_layout = layout;
			}

			IList<View> Inner => ((Layout<View>)_layout).Children;

			public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
			{
				SetXConstraint(view, xConstraint);
				SetYConstraint(view, yConstraint);
				SetWidthConstraint(view, widthConstraint);
				SetHeightConstraint(view, heightConstraint);
				Inner.Add(view);
			}

			public View this[int index] { get => Inner[index]; set => Inner[index] = value; }
			public int Count => Inner.Count;
			public bool IsReadOnly => false;
			public void Add(View item) => Inner.Add(item);
			public void Clear() => Inner.Clear();
			public bool Contains(View item) => Inner.Contains(item);
			public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);
			public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Inner.GetEnumerator();
			public int IndexOf(View item) => Inner.IndexOf(item);
			public void Insert(int index, View item) => Inner.Insert(index, item);
			public bool Remove(View item) => Inner.Remove(item);
			public void RemoveAt(int index) => Inner.RemoveAt(index);
		}
	}

	public class ContentView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
			propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		internal override IEnumerable<Element> LogicalChildrenInternal => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

		/// <summary>
		/// This body is empty, so Content, and a Frame's content, is never fitted to the padded
		/// area. In Xamarin.Forms a ContentView lays its content out within that area.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height) { }
	}

	public class Frame : ContentView
	{
		public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create("OutlineColor", typeof(Color), typeof(Frame), Color.Default);
		public static readonly BindableProperty BorderColorProperty = OutlineColorProperty;
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(float), typeof(Frame), -1.0f);

		public Frame()
		{
			Padding = new Thickness(20);
		}

		public Color OutlineColor { get => (Color)GetValue(OutlineColorProperty); set => SetValue(OutlineColorProperty, value); }
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
		public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	}

	public class ScrolledEventArgs : EventArgs
	{
		public ScrolledEventArgs(double x, double y)
		{
			ScrollX = x;
			ScrollY = y;
		}

		public double ScrollX { get; }
		public double ScrollY { get; }
	}

	public class ScrollView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ScrollView), null,
			propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
		static readonly BindablePropertyKey ScrollXPropertyKey = BindableProperty.CreateReadOnly("ScrollX", typeof(double), typeof(ScrollView), 0d);
		static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly("ScrollY", typeof(double), typeof(ScrollView), 0d);
		public static readonly BindableProperty ScrollXProperty = ScrollXPropertyKey.BindableProperty;
		public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public double ScrollX => (double)GetValue(ScrollXProperty);
		public double ScrollY => (double)GetValue(ScrollYProperty);

		public event EventHandler<ScrolledEventArgs> Scrolled;

		internal override IEnumerable<Element> LogicalChildrenInternal => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

		// Scrolling completes at once; the host scrolls the same way (the user's scroll).
		public Task ScrollToAsync(double x, double y, bool animated)
		{
			SetScrolledPosition(x, y);
			return Task.FromResult(true);
		}

		public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
		{
			// Any element is accepted here. A null or non-visual element leaves the offsets as
			// they are, but Scrolled still fires. For a visual element, its own X and Y are used
			// whatever its nesting or `position`. Xamarin.Forms throws for a null element or one
			// outside this ScrollView, and it uses `position` to place the element.
			var v = element as VisualElement;
			return ScrollToAsync(v?.X ?? ScrollX, v?.Y ?? ScrollY, animated);
		}

		public void SetScrolledPosition(double x, double y)
		{
			// Scrolled fires even when x and y equal the current offsets. Xamarin.Forms returns
			// early in that case.
			SetValue(ScrollXPropertyKey, x);
			SetValue(ScrollYPropertyKey, y);
			Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
		}

		/// <summary>
		/// This body is empty, so Content is never placed, and no content size is worked out for
		/// it. In Xamarin.Forms a ScrollView lays out its content and tracks its ContentSize.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height) { }
	}
}
