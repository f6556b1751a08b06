/*
 * Subclasses NavigationRenderer without overrides and without an ExportRenderer registration, so
 * it behaves exactly as its base.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Content.Res;
using Android.Support.V7.Widget;

namespace IXRIREX.Droid
{
	public class IxrirexNavigationPageRenderer : NavigationRenderer 
	{
		
	}
}
