/*
 * Extends the standard progress bar with two bindable colours, one for the filled bar and one for
 * its background, kept in the bindable-property store so they can be set from bindings, styles or
 * code.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public class ColorProgressBar : ProgressBar
    {
        /// <summary>
        /// Both properties default to default(Color) and bind one way, from the source to this
        /// control.
        /// </summary>
        public static BindableProperty BarColorProperty = BindableProperty.Create<ColorProgressBar, Color>(p => p.BarColor, default(Color), BindingMode.OneWay);
        public static BindableProperty BarBackColorProperty = BindableProperty.Create<ColorProgressBar, Color>(p => p.BarBackColor, default(Color), BindingMode.OneWay);
        public ColorProgressBar ()
        {
        }

        public Color BarColor
        {
            get { return (Color)GetValue(BarColorProperty); }
            set
            {
                SetValue(BarColorProperty, value);
            }
        }

        public Color BarBackColor
        {
            get { return (Color)GetValue(BarBackColorProperty); }
            set
            {
                SetValue(BarBackColorProperty, value);
            }
        }
    }
}
