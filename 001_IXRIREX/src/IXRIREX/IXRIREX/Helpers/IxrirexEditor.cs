/*
 * Editor subclass whose public InvalidateLayout calls InvalidateMeasure, letting callers force a
 * re-measure.
 */
using Xamarin.Forms;

namespace IXRIREX
{
	public class IxrirexEditor : Editor
	{
		public IxrirexEditor ()
		{
		}

		public void InvalidateLayout ()
		{
			InvalidateMeasure ();
		}
	}
}
