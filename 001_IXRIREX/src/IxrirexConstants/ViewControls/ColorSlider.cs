using System;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A slider whose bar colours are set by the page (drawn by ColorSliderRenderer on Android), with events for
    /// the thumb touched and let go, so a page can seek only once the user lets go.
    /// </summary>
    public class ColorSlider : Slider
    {
        public static readonly BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(ColorSlider), default(Color));
        public static readonly BindableProperty BarBackColorProperty = BindableProperty.Create(nameof(BarBackColor), typeof(Color), typeof(ColorSlider), default(Color));

        public event EventHandler OnTouchDown;
        public event EventHandler OnTouchUpInside;
        public event EventHandler OnTouchUpOutside;

        public Color BarColor { get { return (Color)GetValue(BarColorProperty); } set { SetValue(BarColorProperty, value); } }
        public Color BarBackColor { get { return (Color)GetValue(BarBackColorProperty); } set { SetValue(BarBackColorProperty, value); } }
    }
}
