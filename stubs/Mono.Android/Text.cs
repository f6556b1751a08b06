// Stand-in for Mono.Android: text (Android.Text: SpannableString keeping its spans, TextPaint, the clipboard; Android.Text.Style.ClickableSpan;
// Android.Text.Method.LinkMovementMethod; Android.Text.Util.MatchOptions). A link is clicked by calling its span's OnClick.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Text
{
	[Flags]
	public enum SpanTypes
	{
		ExclusiveExclusive = 33
	}

	public class TextPaint : Android.Graphics.Paint
	{
	}

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string text;
		readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

		public SpannableString(string source)
		{
			text = source ?? throw new ArgumentNullException(nameof(source));
		}

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > text.Length || start > end)
				throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
			spans.RemoveAll(s => s.What == what);
			spans.Add((what, start, end));
		}

		/// <summary>The spans of the given type (null: all) that overlap start..end, in the order they were set.</summary>
		public Java.Lang.Object[] GetSpans(int start, int end, Type type)
			=> spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();

		public override string ToString() => text;
	}

	/// <summary>The one clipboard of the device.</summary>
	public class ClipboardManager : Java.Lang.Object
	{
		static readonly ClipboardManager clipboard = new ClipboardManager();

		public static ClipboardManager FromContext(Context context) => clipboard;

		public string Text { get; set; }
	}
}

namespace Android.Text.Style
{
	public abstract class CharacterStyle : Java.Lang.Object
	{
		public abstract void UpdateDrawState(TextPaint tp);
	}

	public abstract class ClickableSpan : CharacterStyle
	{
		public abstract void OnClick(Android.Views.View widget);

		public override void UpdateDrawState(TextPaint ds)
		{
			ds.UnderlineText = true;
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	/// <summary>Lets a text view's links (clickable spans) take clicks.</summary>
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions
	{
		All = 15
	}
}
