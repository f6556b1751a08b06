/*
 * Tints the native Android progress bar with the BarColor of a ColorProgressBar element. The tint
 * is applied when an element attaches and again whenever BarColor changes, so the native bar keeps
 * matching the shared element.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace IXRIREX.Droid
{
    public class ColorProgressBarRenderer : ProgressBarRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ProgressBar> e)
        {
            base.OnElementChanged(e);

            // On detach there is no new element, so tinting is skipped.
            if (e.NewElement == null) return;

            if (Control != null)
            {
                UpdateBarColor();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ColorProgressBar.BarColorProperty.PropertyName)
            {
                UpdateBarColor();
            }
        }

        private void UpdateBarColor()
        {
            var element = Element as ColorProgressBar;
            // SrcIn keeps each drawable's shape but paints it in BarColor; both the indeterminate
            // and the progress drawable are tinted so either mode shows the colour.
            Control.IndeterminateDrawable.SetColorFilter(element.BarColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcIn);
            Control.ProgressDrawable.SetColorFilter(element.BarColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcIn);
        }
    }
}
