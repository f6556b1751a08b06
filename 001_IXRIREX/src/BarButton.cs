/*
 * A RelativeLayout that hosts one SVG icon button stretched over its whole area, with its
 * visibility and width request fixed at construction.
 */
using Xamarin.Forms;

namespace IXRIREX
{
	public class BarButton : RelativeLayout
	{
		public Pages Order { get; set; }

		const int PADDING = 0;

		private int _indicatorHeight = 5;

		public bool IsProminent { get; set; }

		private SvgCachedImageButton _barIxrirexIconButton;
		public SvgCachedImageButton BarIxrirexIconButton
		{
			get
			{
				return _barIxrirexIconButton;
			}
			set
			{
				_barIxrirexIconButton = value;
				// Clearing first keeps only one child; with PADDING at 0, the button fills the
				// parent's full width and height.
				if (Children.Count > 0)
				{
					Children.Clear();
				}

				Children.Add(value,
					      Constraint.Constant(PADDING),
						  Constraint.Constant(0),
					      Constraint.RelativeToParent((parent) => parent.Width - PADDING),
					      Constraint.RelativeToParent((parent) => parent.Height - 0));
			}
		}

		public BarButton(bool visible, double width)
		{
			IsVisible = visible;
			WidthRequest = width;
		}
	}
}
