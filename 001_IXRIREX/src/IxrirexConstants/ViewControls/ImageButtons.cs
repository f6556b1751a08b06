/*
 * Makes several image views tappable through ButtonTap, each raising Clicked and then running
 * ClickedCommand. SvgCachedImageButton also keeps an on/off state: a tap flips IsOn first, and the
 * IsOn property-changed callback swaps Source to OnSvg or OffSvg. This happens before Clicked
 * handlers and the command run, so they see the new state. The other image classes differ only in
 * the base image type they extend.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TwinTechs.Controls;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A tappable SVG image with an on and an off image: each tap switches IsOn (and the image shown) before Clicked is raised.
    /// </summary>
    public class SvgCachedImageButton : SvgCachedImage
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(SvgCachedImageButton));
        public static readonly BindableProperty OnSvgProperty = BindableProperty.Create(nameof(OnSvg), typeof(ImageSource), typeof(SvgCachedImageButton));
        public static readonly BindableProperty OffSvgProperty = BindableProperty.Create(nameof(OffSvg), typeof(ImageSource), typeof(SvgCachedImageButton));
        /// <summary>
        /// The callback runs only when IsOn actually changes, so the default false at start never
        /// applies OffSvg. The first image comes from Source, or from the first toggle.
        /// </summary>
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool), typeof(SvgCachedImageButton), false,
            propertyChanged: (bindable, oldValue, newValue) => ((SvgCachedImageButton)bindable).ShowState());

        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public ImageSource OnSvg { get { return (ImageSource)GetValue(OnSvgProperty); } set { SetValue(OnSvgProperty, value); } }
        public ImageSource OffSvg { get { return (ImageSource)GetValue(OffSvgProperty); } set { SetValue(OffSvgProperty, value); } }
        public bool IsOn { get { return (bool)GetValue(IsOnProperty); } set { SetValue(IsOnProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public SvgCachedImageButton()
        {
            tap = ButtonTap.Attach(this, () =>
            {
                // Flipping IsOn here is what swaps the image. Setting IsOn from code or a binding
                // swaps it the same way without raising Clicked.
                IsOn = !IsOn;
                Clicked?.Invoke(this, EventArgs.Empty);
                ButtonTap.Run(ClickedCommand);
            });
        }

        void ShowState()
        {
            // If the image for the new state is null, Source is left as it is. For example, with
            // only OnSvg set, toggling off keeps showing the on image.
            var source = IsOn ? OnSvg : OffSvg;
            if (source != null)
            {
                Source = source;
            }
        }
    }

    /// <summary>
    /// This uses the same tap wiring as ContentViewButton, on a CachedImage, and has no on/off
    /// state.
    /// </summary>
    public class CachedImageButton : CachedImage
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(CachedImageButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public CachedImageButton()
        {
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    /// <summary>A tappable round image (play buttons, avatars).</summary>
    public class IxrirexCircleImage : CachedImage
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(IxrirexCircleImage));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        public IxrirexCircleImage()
        {
            // Clicked fires first, then the command runs if CanExecute allows it.
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }

    /// <summary>A tappable FastImage.</summary>
    public class FastImageButton : FastImage
    {
        public static readonly BindableProperty ClickedCommandProperty = ButtonTap.CreateClickedCommandProperty(typeof(FastImageButton));
        public ICommand ClickedCommand { get { return (ICommand)GetValue(ClickedCommandProperty); } set { SetValue(ClickedCommandProperty, value); } }
        public TapGestureRecognizer tap { get; }
        public event EventHandler Clicked;

        /// <summary>
        /// FastImage gets the same tap wiring here, so a tap raises Clicked and then runs
        /// ClickedCommand.
        /// </summary>
        public FastImageButton()
        {
            tap = ButtonTap.Attach(this, () => { Clicked?.Invoke(this, EventArgs.Empty); ButtonTap.Run(ClickedCommand); });
        }
    }
}
