/*
 * Registers an Android slider renderer for ColorSlider. Each time a new element is attached and
 * the native control exists, the renderer runs UpdateBarColor.
 */
using IXRIREX;
using IXRIREX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ColorSlider), typeof(ColorSliderRenderer))]
namespace IXRIREX.Droid
{
    public class ColorSliderRenderer : SliderRenderer
    {
        #region Overrides

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so there is nothing to
            // update.
            if (e.NewElement == null)
            {
                return;
            }

            if (Control != null)
            {
                UpdateBarColor();
            }
        }

        #endregion

        #region Methods

        void UpdateBarColor()
        {
            ColorSlider slider = Element as ColorSlider;
        }

        #endregion
    }
}
