/*
 * Declares a Button that carries bindable icon settings (glyph, colour, font name and size) plus
 * plain properties for icon placement, a separator and text alignment. The class only holds these
 * values and no code in it uses them.
 */
using XLabs.Enums;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A button showing a glyph of an icon font (Ionicons) beside or instead of its text.
    /// </summary>
    public class IxrirexIconButton : Button
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IxrirexIconButton));
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IxrirexIconButton), default(Color));
        public static readonly BindableProperty IconFontNameProperty = BindableProperty.Create(nameof(IconFontName), typeof(string), typeof(IxrirexIconButton));
        /// <summary>
        /// The default is written as 0f because BindableProperty.Create rejects a default value
        /// whose type differs from the declared float type.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(float), typeof(IxrirexIconButton), 0f);

        /// <summary>
        /// Each wrapper reads and writes only through its BindableProperty, so bindings, styles and
        /// code all see the same value.
        /// </summary>
        public string Icon { get { return (string)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public Color IconColor { get { return (Color)GetValue(IconColorProperty); } set { SetValue(IconColorProperty, value); } }
        public string IconFontName { get { return (string)GetValue(IconFontNameProperty); } set { SetValue(IconFontNameProperty, value); } }
        public float IconSize { get { return (float)GetValue(IconSizeProperty); } set { SetValue(IconSizeProperty, value); } }
        /// <summary>Where the icon stands against the text.</summary>
        public ImageOrientation Orientation { get; set; }
        /// <summary>
        /// Unlike the icon settings, this and TextAlignement are plain properties, not bindable.
        /// They can't be targets of a binding, and a change raises no notification.
        /// </summary>
        public bool ShowIconSeparator { get; set; }
        public TextAlignment TextAlignement { get; set; }
    }
}
