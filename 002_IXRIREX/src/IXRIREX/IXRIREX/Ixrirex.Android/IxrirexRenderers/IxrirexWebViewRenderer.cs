/*
 * Registers a WebViewRenderer subclass for every Xamarin.Forms WebView; its only override calls
 * the base, so rendering matches the default.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using IXRIREX.Droid;

[assembly: ExportRenderer(typeof(WebView), typeof(IxrirexWebViewRenderer))]
namespace IXRIREX.Droid
{
    public class IxrirexWebViewRenderer : WebViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            
        }
    }
}
