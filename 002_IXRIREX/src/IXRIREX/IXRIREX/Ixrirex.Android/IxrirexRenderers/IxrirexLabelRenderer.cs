/*
 * Renders IxrirexLabel on Android as a TextView whose hashtags become bold, non-underlined
 * clickable spans. OnElementChanged builds and installs the TextView, and OnElementPropertyChanged
 * keeps its text and colours in step. getHashTags finds each hashtag with a regex and attaches a
 * SpanClickable. Its handler sends the tag, with '#' removed, through MessagingCenter: a video-tag
 * message when the top page of the app's navigation page is the main page or the video details
 * page, otherwise an open-tag message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using IXRIREX;
using IXRIREX.Droid;
using Java.Util.Regex;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using Object = Java.Lang.Object;
using Label = Xamarin.Forms.Label;

[assembly: ExportRenderer(typeof(IxrirexLabel), typeof(IxrirexLabelRenderer))]
namespace IXRIREX.Droid
{
    /// <summary>
    /// Ixrirex lable renderer to add hastag functionality
    /// </summary>
    public class IxrirexLabelRenderer: ViewRenderer<IxrirexLabel, Android.Views.View>
    {
        /// <summary>
        /// Set in OnElementChanged; while it is null, property changes are ignored.
        /// </summary>
        TextView textView;
        protected override void OnElementChanged(ElementChangedEventArgs<IxrirexLabel> e)
        {
            base.OnElementChanged(e);
            var label = Element;
           if (label == null)
                return;

            // A new TextView is built every time this runs with a non-null Element.
            textView = new TextView(Xamarin.Forms.Forms.Context);
            textView.LayoutParameters = (new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
            ViewGroup.LayoutParams.WrapContent));
            textView.SetTextColor(label.TextColor.ToAndroid());
            textView.AutoLinkMask = MatchOptions.All;
            textView.Text = label.Text;
            textView.SetTextSize(ComplexUnitType.Sp, (float)label.FontSize);
            // Replaces the plain text set above with the spannable carrying the hashtag spans.
            textView.TextFormatted = getHashTags(label.Text);
            // Without LinkMovementMethod, taps would not reach ClickableSpan.OnClick.
            textView.MovementMethod = LinkMovementMethod.Instance;
            // Links use the label's text colour, so hashtags stand out only by being bold.
            textView.SetLinkTextColor(label.TextColor.ToAndroid());
          
            SetNativeControl(textView);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (textView == null || Element == null)
                return;
            // Only Text and TextColor changes are copied to the TextView here.
            if (e.PropertyName == "Text")
            {
                textView.TextFormatted = getHashTags(Element.Text);
            }
            else if (e.PropertyName == "TextColor")
            {
                textView.SetTextColor(Element.TextColor.ToAndroid());
                textView.SetLinkTextColor(Element.TextColor.ToAndroid());
            }
        }

        private SpannableString getHashTags(string str)
        {
            
            // Null becomes empty, so SpannableString and the matcher always get a string.
            str = String.IsNullOrEmpty(str) ? String.Empty : str;
            var s = new SpannableString(str);
            try
            {
                List<string> HashtagsInString = new List<string>();
                // Matches one or more '#' followed by word-like characters up to a word boundary;
                // in "Watch #cats_2 now" it finds "#cats_2" from index 6 to 13.
                Matcher matcher = Pattern.Compile(("[#]+[A-Za-z0-9-_]+\\b")).Matcher(str);
                while (matcher.Find())
                {
                    int mStart = matcher.Start();
                    int mEnd = matcher.End();
                    // Declared inside the loop, so each click handler captures its own tag.
                    String mText = matcher.Group(0);
                    var clickable = new SpanClickable();
                    clickable.Click += delegate(Android.Views.View obj)
                    {
                        Console.WriteLine("click", "click " + mText);
                        // The top page is the last entry of the navigation stack.
                        if(IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.LastOrDefault() != null)
                        {   if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.LastOrDefault().GetType() == typeof(IxrirexMainPage)
                            || IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.LastOrDefault().GetType() == typeof(VideoDetailsPage))
                            {
                                if (mText.StartsWith("#", StringComparison.Ordinal))
                                {
                                    // Replace removes every '#', so "##tag" is sent as "tag".
                                    MessagingCenter.Send<ApplicationMessagingPage, string>(ApplicationMessagingPage.Page, IxrirexConstants.IXRIREX_VIDEO_TAG, mText.Replace("#", ""));
                                }
                                // Returning here keeps the open-tag message below from also being
                                // sent.
                                return;
                            }
                        }
                        if (mText.StartsWith("#", StringComparison.Ordinal))
                        {
                            MessagingCenter.Send<ApplicationMessagingPage, string>(ApplicationMessagingPage.Page, IxrirexConstants.IXRIREX_OPEN_TAG, mText.Replace("#", ""));
                        }
                    };
                    // ExclusiveExclusive keeps text inserted at either edge of the tag outside the
                    // span.
                    s.SetSpan(clickable, matcher.Start(), matcher.End(), SpanTypes.ExclusiveExclusive);
                }
            }
            catch(Exception e)
            {
                // Any exception is only logged, and the spannable is returned with the spans set
                // so far.
                Console.WriteLine(e.Message);
        }
            return s;
        }
    }
    /// <summary>
    /// Span clickable to apply hashtag functionality
    /// </summary>
    public class SpanClickable : ClickableSpan
    {
        /// <summary>
        /// Assigned by getHashTags; when it is null, a click does nothing.
        /// </summary>
        public Action<Android.Views.View> Click;

        public override void OnClick(Android.Views.View widget)
        {
           
            if (Click != null)
               Click(widget);
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            base.UpdateDrawState(ds);
            // Drops the default link underline and draws the tag in fake bold.
            ds.UnderlineText = false;
            ds.FakeBoldText = true;
        }
    }

}
