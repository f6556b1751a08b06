/*
 * Registered as the Android renderer for every Xamarin.Forms SearchBar. When the element is an
 * IxrirexSearchBar being attached for the first time, it walks the native view's nested
 * LinearLayouts to clear the border background. It also forwards the element's Focused event to
 * FireTextFocusEvent.
 */
using Android.Content;
using Android.Widget;
using IXRIREX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SearchBar), typeof(IxrirexSearchBarRenderer))]
namespace IXRIREX.Droid
{
	public class IxrirexSearchBarRenderer : SearchBarRenderer
	{
		public IxrirexSearchBarRenderer() : base()
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
		{
			base.OnElementChanged(e);
			var searchBarRender = this.Element as IxrirexSearchBar;

			if (Control != null && searchBarRender != null && e.OldElement == null)
			{
				// The child indexes 0, 2 and 1 depend on the native search view's nesting; if a
				// child is missing or not a LinearLayout, the variable is null and the next access
				// throws.
				var linearLayout1 = Control.GetChildAt(0) as LinearLayout;
				var linearLayout2 = linearLayout1.GetChildAt(2) as LinearLayout;
				var linearLayout3 = linearLayout2.GetChildAt(1) as LinearLayout;

				//Done to hide the border
				linearLayout3.Background = null;

				var view = linearLayout3.GetChildAt(0);
				// The OldElement check means this handler is added only on first attachment, not
				// again when the element is replaced.
				searchBarRender.Focused += (sender, args) => searchBarRender.FireTextFocusEvent(args);
			} 
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
		}
	}
}
