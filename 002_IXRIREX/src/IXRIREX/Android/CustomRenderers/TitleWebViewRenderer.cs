/*
 * Renders a TitleWebView on Android so that each finished page load writes the native page title
 * back into the element's PageTitle property. On first attachment the renderer installs a nested
 * WebViewClient holding a reference back to itself. When the element's source is a URL, the
 * renderer clears Android's cookie store and copies in the cookies that UserInfo's CookieContainer
 * holds for that URL.
 */
using System;
using Android.Webkit;
using IXRIREX;
using IXRIREX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TitleWebView), typeof(TitleWebViewRenderer))]
namespace IXRIREX.Droid
{
    public class TitleWebViewRenderer : WebViewRenderer
    {
        internal class TitleWebViewClient : WebViewClient
        {
          

            /// <summary>
            /// Kept so the client can reach the renderer's current Element, which can change or
            /// become null after the client is installed.
            /// </summary>
            readonly TitleWebViewRenderer titleWebViewRenderer;

            internal TitleWebViewClient(TitleWebViewRenderer titleWebViewRenderer)
            {
                this.titleWebViewRenderer = titleWebViewRenderer;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                if (titleWebViewRenderer.Element != null)
                {
                    titleWebViewRenderer.Element.SetValueFromRenderer(TitleWebView.PageTitleProperty, view.Title);
                }
            }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                // Returning false lets the WebView load every navigated URL itself.
                return false;
            }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // OldElement is null only on the first attachment, so one client is installed per
            // native control.
            if (e.OldElement == null)
            {
                var nativeWebView = Control;
                nativeWebView.SetWebViewClient(new TitleWebViewClient(this));
            }
            var nativeWebView1 = e.NewElement;
            var urlSource = nativeWebView1?.Source as UrlWebViewSource;
            if (urlSource == null)
            {
                return;
            }
            var cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);

            // Clearing first leaves only the container's cookies for this URL in the native store.
            cookieManager.RemoveAllCookie();


            var webCookies = UserInfo.CookieContainer.GetCookies(new Uri(urlSource.Url));
            for (int i = 0; i < webCookies.Count; i++)
            {
                var cookieValue = webCookies[i].Value;
                var cookieDomain = webCookies[i].Domain;
                var cookieName = webCookies[i].Name;
                // Each cookie is written as "name=value" under its domain; path, expiry and other
                // attributes are not carried over.
                cookieManager.SetCookie(cookieDomain, cookieName + "=" + cookieValue);
            }
        }

    }
}
