// Stand-in for TwinTechs: the sample app's helpers the app uses (TwinTechs.Example.AppHelper).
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
