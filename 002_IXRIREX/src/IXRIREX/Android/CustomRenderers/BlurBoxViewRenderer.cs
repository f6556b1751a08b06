/*
 * Paints a BoxView on Android as a blurred, translucent black rectangle filling the view's drawing
 * bounds. The element-change override reads the parent view but does not use it.
 */
using Android.Content;
using IXRIREX;
using IXRIREX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Provider.ContactsContract;
using static System.Net.Mime.MediaTypeNames;
using Xamarin.Forms.Internals;
using Android.Graphics;
namespace IXRIREX.Droid
{
	public class BlurBoxViewRenderer : BoxRenderer
    {
     
            protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
            {
                base.OnElementChanged(e);
                if (e.NewElement != null)
                {
                    var view = e.NewElement.Parent;
                }
            }
        /// <summary>
        /// base.Draw is not called, so the element's own Color is never painted; only the rectangle
        /// built here appears.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            var boxView = Element;

            Android.Graphics.Rect rect =new Android.Graphics.Rect();

            // Alpha 0.8 gives 80% opaque black, independent of any colour set on the BoxView.
            Xamarin.Forms.Color backgroundColor = new Xamarin.Forms.Color(0, 0, 0, .8);
            Paint paint = new Paint();
            paint.Color = backgroundColor.ToAndroid();
            // A Normal blur with radius 8 softens the shape's edges both inside and outside the
            // outline, giving a shadow-like fringe.
            paint.SetMaskFilter(new BlurMaskFilter(8, BlurMaskFilter.Blur.Normal));




            GetDrawingRect(rect);
            // Corner radii of zero make DrawRoundRect draw a plain, square-cornered rectangle.
            int def = 0;
            canvas.DrawRoundRect(new RectF (rect),def, def, paint);
        }
    }
}
