// Stand-in for Mono.Android: views and widgets (Android.Views, Android.Widget, Android.Webkit) as plain objects that keep what is set
// on them and the children added to them. No measuring and no drawing: bounds stay where they are set.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;

namespace Android.Views
{
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			X = x;
			Y = y;
		}

		public MotionEventActions Action { get; }
		public float X { get; }
		public float Y { get; }

		/// <summary>
		/// The down and event times are dropped. Android keeps both on the event as DownTime and
		/// EventTime.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y) => new MotionEvent(action, x, y);
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Drawable Background { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;

		public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

		public virtual void Draw(Canvas canvas)
		{
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		/// <summary>
		/// A child that already has a parent is added anyway. Android throws an
		/// IllegalStateException in that case.
		/// </summary>
		public void AddView(View child) => children.Add(child);

		public void RemoveAllViews() => children.Clear();

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		public class LayoutParams : Java.Lang.Object
		{
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		Java.Lang.ICharSequence text;

		public TextView(Context context) : base(context)
		{
		}

		public string Text
		{
			get => text?.ToString();
			set => text = value == null ? null : new Android.Text.SpannableString(value);
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get => text;
			set => text = value;
		}

		public int CurrentTextColor { get; private set; }
		public int LinkTextColor { get; private set; }
		public float TextSize { get; private set; }
		public MatchOptions AutoLinkMask { get; set; }
		public IMovementMethod MovementMethod { get; set; }

		public void SetTextColor(Color color) => CurrentTextColor = color;

		public void SetLinkTextColor(Color color) => LinkTextColor = color;

		/// <summary>Kept in pixels, as Android keeps it.</summary>
		public void SetTextSize(ComplexUnitType unit, float size)
		{
			var metrics = Context?.Resources.DisplayMetrics ?? Android.Content.Res.Resources.System.DisplayMetrics;
			// Any unit other than Sp and Dip is taken as pixels. Android also converts Pt, In and
			// Mm.
			TextSize = unit == ComplexUnitType.Sp ? size * metrics.ScaledDensity : unit == ComplexUnitType.Dip ? size * metrics.Density : size;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}
	}

	/// <summary>Built with the children of Android's search view layout: search_bar { search_badge, search_button, search_edit_frame { search_mag_icon,
	/// search_plate { search_src_text, search_close_btn }, submit_area { search_go_btn, search_voice_btn } } }.</summary>
	public class SearchView : LinearLayout
	{
		public SearchView(Context context) : base(context)
		{
			var plate = new LinearLayout(context);
			plate.AddView(new EditText(context));
			plate.AddView(new ImageView(context));
			var submit = new LinearLayout(context);
			submit.AddView(new ImageView(context));
			submit.AddView(new ImageView(context));
			var editFrame = new LinearLayout(context);
			editFrame.AddView(new ImageView(context));
			editFrame.AddView(plate);
			editFrame.AddView(submit);
			var bar = new LinearLayout(context);
			bar.AddView(new TextView(context));
			bar.AddView(new ImageView(context));
			bar.AddView(editFrame);
			AddView(bar);
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		public Drawable IndeterminateDrawable { get; set; } = new Drawable();
		public Drawable ProgressDrawable { get; set; } = new Drawable();
	}

	public class SeekBar : ProgressBar
	{
		public SeekBar(Context context) : base(context)
		{
		}
	}

	/// <summary>What a list shows: the number of rows, and the view of each row, built as the row comes into view.</summary>
	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public class AbsListView : ViewGroup
	{
		public AbsListView(Context context) : base(context)
		{
		}

		public event EventHandler<ScrollEventArgs> Scroll;

		public int FirstVisiblePosition { get; private set; }

		public IListAdapter Adapter { get; set; }

		/// <summary>Scrolls at once: the rows from the first visible one to the item come into view (the adapter builds each one's view),
		/// the item becomes the first visible one and Scroll is raised.</summary>
		public void SmoothScrollToPosition(int position)
		{
			for (int row = Math.Min(FirstVisiblePosition, position); row <= Math.Max(FirstVisiblePosition, position) && row < (Adapter?.Count ?? 0); row++)
				Adapter.GetView(row, null, this);
			FirstVisiblePosition = position;
			// The visible and total counts are both given as the child count. Android gives the
			// number of visible rows and the adapter's item count.
			Scroll?.Invoke(this, new ScrollEventArgs(this, position, ChildCount, ChildCount));
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
			{
				View = view;
				FirstVisibleItem = firstVisibleItem;
				VisibleItemCount = visibleItemCount;
				TotalItemCount = totalItemCount;
			}

			public AbsListView View { get; }
			public int FirstVisibleItem { get; }
			public int VisibleItemCount { get; }
			public int TotalItemCount { get; }
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}
	}
}

namespace Android.Webkit
{
	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	/// <summary>Keeps the URL it is told to load; nothing is fetched, so the page title stays unset.</summary>
	public class WebView : ViewGroup
	{
		public WebView(Context context) : base(context)
		{
		}

		public string Url { get; private set; }
		public string Title { get; private set; }
		public WebViewClient WebViewClient { get; private set; }

		public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

		/// <summary>
		/// The WebViewClient set on the view is never called, neither OnPageFinished nor
		/// ShouldOverrideUrlLoading, unlike on Android.
		/// </summary>
		public void LoadUrl(string url) => Url = url;
	}

	/// <summary>The cookie store: cookies set for a URL or domain are kept.</summary>
	public class CookieManager : Java.Lang.Object
	{
		readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		public static CookieManager Instance { get; } = new CookieManager();

		public bool AcceptCookie { get; private set; } = true;

		public void SetAcceptCookie(bool accept) => AcceptCookie = accept;

		public void RemoveAllCookie()
		{
			lock (cookies)
				cookies.Clear();
		}

		public void SetCookie(string url, string value)
		{
			if (!AcceptCookie || string.IsNullOrEmpty(value))
				return;
			// Only the first name=value pair is kept, filed under the URL's host. Attributes such
			// as Path, Domain or Expires are dropped, though Android honours them.
			var pair = value.Split(';')[0];
			var eq = pair.IndexOf('=');
			var name = (eq < 0 ? pair : pair.Substring(0, eq)).Trim();
			lock (cookies)
			{
				var domain = Host(url);
				if (!cookies.TryGetValue(domain, out var jar))
					cookies[domain] = jar = new Dictionary<string, string>();
				jar[name] = eq < 0 ? "" : pair.Substring(eq + 1).Trim();
			}
		}

		static string Host(string url)
		{
			var host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
			return host.TrimStart('.');
		}
	}
}
