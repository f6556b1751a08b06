/*
 * Registers a renderer for BaseUrlWebView that adds nothing, so it behaves exactly like the stock
 * Android WebView renderer.
 */
using Android.Webkit;
using IXRIREX;
using IXRIREX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BaseUrlWebView), typeof(BaseUrlWebViewRenderer))]
namespace IXRIREX.Droid
{
    public class BaseUrlWebViewRenderer : WebViewRenderer
    {
    }
}
