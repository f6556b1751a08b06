// Stand-in for TwinTechs: the sample app's helpers the app uses (TwinTechs.Example.AppHelper, TwinTechsFormsExample.BindableObjectExtensions).
using TwinTechs.Controls;
using Xamarin.Forms;

namespace TwinTechs.Example
{
	/// <summary>Set by the platform at start: the screen size in dp and the fast cell cache.</summary>
	public static class AppHelper
	{
		public static Size ScreenSize { get; set; }

		public static FastCellCache FastCellCache { get; set; }
	}
}

namespace TwinTechsFormsExample
{
	public static class BindableObjectExtensions
	{
		/// <summary>Binds property to path on the bindable and returns it, for building views in initializers.</summary>
		public static T WithBinding<T>(this T bindable, BindableProperty property, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null) where T : BindableObject
		{
			bindable.SetBinding(property, path, mode, converter, stringFormat);
			return bindable;
		}
	}
}
