using Xamarin.Forms;
using XLabs.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class CustomButton : ExtendedButton
    {
        /// <summary>
        /// Allow the Text wrap in Android.
        /// </summary>
        public static readonly BindableProperty AndroidWrapTextProperty =
            BindableProperty.Create<CustomButton, bool>(p => p.AndroidWrapText, false);
        public bool AndroidWrapText
        {
            get { return (bool)GetValue(AndroidWrapTextProperty) ; }
            set { SetValue(AndroidWrapTextProperty, value); }
        }

        #region Toggle Support

        /// <summary>
        /// This allows the use of Allo Toggling functions.
        /// When enabled you can use the rest of the properties in this section.
        /// </summary>
        public static readonly BindableProperty AlloToggleProperty =
        BindableProperty.Create<CustomButton, bool>(p => p.AlloToggle, false);
        public bool AlloToggle
        {
            get { return (bool)GetValue(AlloToggleProperty); }
            set { SetValue(AlloToggleProperty, value); }
        }

        /// <summary>
        /// These are plain properties, not bindable, so changing them shows nothing until Toggle,
        /// TurnOn or TurnOff runs again.
        /// </summary>
        public string OnText { get; set; }
        public Color OnTextColor { get; set; }
        public Color OnBackgroundColor { get; set; }

        public string OffText { get; set; }
        public Color OffTextColor { get; set; }
        public Color OffBackgroundColor { get; set; }

        /// <summary>
        /// Not bindable, and not updated when Text or colors are set directly, so it can differ
        /// from what is shown.
        /// </summary>
        public bool IsOn { get; set; }

        /// <summary>
        /// This flips the properties of the button on and off and overrides
        /// Text, TextColor, and BackgroundColor to the respective
        /// On and Off types as configured in control settings.
        /// Use the control on the .Clicked event to toggle the switch.
        /// </summary>
        public bool Toggle()
        {
            // False is returned both here and when the new state is Off, so the result alone
            // cannot tell them apart.
            if(!AlloToggle)
                return false;

            // The look is chosen from IsOn before the flip: IsOn true applies the On settings,
            // then IsOn becomes false and false is returned.
            if (IsOn)
            {
                Text = OnText;
                TextColor = OnTextColor;
                BackgroundColor = OnBackgroundColor;
            }
            else
            {
                Text = OffText;
                TextColor = OffTextColor;
                BackgroundColor = OffBackgroundColor;
            }
            IsOn = !IsOn;
            return IsOn;
        }
        /// <summary>
        /// Forcefully sets the button to the "On" state:
        /// Text is OnText, TextColor, BackgroundColor to the On settings of that type.
        /// </summary>
        public bool TurnOn()
        {
            if (!AlloToggle)
                return false;

            Text = OnText;
            TextColor = OnTextColor;
            BackgroundColor = OnBackgroundColor;
            IsOn = true;
            return IsOn;
        }
        /// <summary>
        /// Forcefully sets the button to the "Off" state:
        /// Text is OffText, TextColor, BackgroundColor to the Off settings of that type.
        /// </summary>
        public bool TurnOff()
        {
            if (!AlloToggle)
                return false;

            Text = OffText;
            TextColor = OffTextColor;
            BackgroundColor = OffBackgroundColor;
            IsOn = false;
            return IsOn;
        }
        #endregion
    }
}
