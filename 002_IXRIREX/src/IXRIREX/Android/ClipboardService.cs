/*
 * Copies text to the Android clipboard for shared code that resolves this service through the
 * Xamarin.Forms dependency attribute; the Android context comes from the XLabs Forms app
 * registered in the IoC resolver.
 */
using System;
using Android.Content;

using IXRIREX.Droid;
using XLabs.Forms;
using XLabs.Ioc;
using XLabs.Platform.Mvvm;
using XLabs.Ioc;
using IXRIREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(IXRIREX.Droid.ClipboardService))]
namespace IXRIREX.Droid
{
    public class ClipboardService : IClipboardService
    {
		public void CopyToClipboard(string text)
        {
            var app = Resolver.Resolve<IXFormsApp>() as IXFormsApp<XFormsApplicationDroid>;
            var clipboardManager = Android.Text.ClipboardManager.FromContext(app.AppContext); 
            clipboardManager.Text = text;        
    
        }
    }
}
