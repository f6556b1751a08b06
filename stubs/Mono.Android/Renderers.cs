// Stand-in for Xamarin.Forms.Platform.Android: the renderer base classes (VisualElementRenderer, ViewRenderer with Control/SetNativeControl)
// and the built-in renderers the head's renderers derive from, each making its native view (a stand-in widget) when it gets an element;
// every ListView gets the platform's list renderer, whose adapter raises the list's ItemAppearing for each row that comes into view.
using System;
using System.ComponentModel;
using Android.Content;
using AListView = Android.Widget.ListView;
using AProgressBar = Android.Widget.ProgressBar;
using ASearchView = Android.Widget.SearchView;
using ASeekBar = Android.Widget.SeekBar;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;
using IListAdapter = Android.Widget.IListAdapter;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(Xamarin.Forms.Platform.Android.ListViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
	public class FormsViewGroup : global::Android.Views.ViewGroup
	{
		public FormsViewGroup(Context context) : base(context)
		{
		}
	}

	public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer() : this(Forms.Context)
		{
		}

		protected VisualElementRenderer(Context context) : base(context)
		{
		}

		public TElement Element { get; private set; }

		public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null)
				element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null)
			{
				Element.PropertyChanged -= OnElementPropertyChanged;
				if (Platform.GetRenderer(Element) == this)
					Platform.SetRenderer(Element, null);
			}
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer()
		{
		}

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			RemoveAllViews();
			Control = control;
			if (control != null)
				AddView(control);
		}

		/// <summary>The built-in renderers make their native view the first time they get an element.</summary>
		internal void EnsureControl(Func<Context, TNativeView> create)
		{
			if (Control == null && Element != null)
				SetNativeControl(create(Context));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Control?.Dispose();
			base.Dispose(disposing);
		}
	}

	public class ListViewRenderer : ViewRenderer<ListView, AListView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			EnsureControl(c => new AListView(c) { Adapter = new ListViewAdapter(this) });
			base.OnElementChanged(e);
		}

		/// <summary>Builds the view of a row as it comes into view, and tells the list its cell is appearing.</summary>
		sealed class ListViewAdapter : IListAdapter
		{
			readonly ListViewRenderer renderer;

			public ListViewAdapter(ListViewRenderer renderer)
			{
				this.renderer = renderer;
			}

			public int Count => renderer.Element?.TemplatedItems.Count ?? 0;

			public AView GetView(int position, AView convertView, global::Android.Views.ViewGroup parent)
			{
				renderer.Element.SendCellAppearing(renderer.Element.TemplatedItems[position]);
				// The row's view is a blank view, or the one handed in for reuse. Xamarin.Forms
				// instead builds the cell's native view from its template. Only the appearing
				// event is kept, and it is raised on every call.
				return convertView ?? new AView(parent.Context);
			}
		}
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, ASearchView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
		{
			EnsureControl(c => new ASearchView(c));
			base.OnElementChanged(e);
		}
	}

	public class WebViewRenderer : ViewRenderer<WebView, AWebView>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			EnsureControl(c => new AWebView(c));
			if (e.NewElement?.Source is UrlWebViewSource source)
				Control.LoadUrl(source.Url);
			base.OnElementChanged(e);
		}
	}

	public class SliderRenderer : ViewRenderer<Slider, ASeekBar>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
		{
			EnsureControl(c => new ASeekBar(c));
			base.OnElementChanged(e);
		}
	}

	public class ProgressBarRenderer : ViewRenderer<ProgressBar, AProgressBar>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
		{
			EnsureControl(c => new AProgressBar(c));
			base.OnElementChanged(e);
		}
	}

	/// <summary>
	/// Nothing is drawn here. Xamarin.Forms' BoxRenderer draws the box with its color.
	/// </summary>
	public class BoxRenderer : VisualElementRenderer<BoxView>
	{
	}

	/// <summary>
	/// Nothing is done with the pages here. Xamarin.Forms' NavigationRenderer shows the pushed
	/// pages and swaps them as the stack changes.
	/// </summary>
	public class NavigationRenderer : VisualElementRenderer<NavigationPage>
	{
	}
}
