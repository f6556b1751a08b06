// Stand-in for XFShapeView: the files import it but use none of its members; only the view itself is here.
using Xamarin.Forms;

namespace XFShapeView
{
	public class ShapeView : ContentView
	{
	}
}
