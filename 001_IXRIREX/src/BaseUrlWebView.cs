/*
 * Subclasses WebView with an empty constructor and adds no behavior.
 */
using Xamarin.Forms;
namespace IXRIREX
{
    public class BaseUrlWebView : WebView
    {
        public BaseUrlWebView()
        {
        }
    }
}
