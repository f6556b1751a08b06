/*
 * Gives Xamarin.Forms code, through the dependency service, the Android asset folder as base URL.
 */
using Android.Content;
using Android.App;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(IXRIREX.Droid.BaseUrl_Android))]

namespace IXRIREX.Droid
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
