/*
 * Adds an on/off state to an icon button: setting IsOn copies the matching icon and color into the
 * button's bindable properties. Set the icons and colors before IsOn, because changing them later
 * is not re-applied.
 */
using XLabs.Forms.Controls;
using Xamarin.Forms;

namespace IXRIREX
{
	public class IconButtonExtended : IxrirexIconButton
	{
		public string OnIcon {get;set;}
		public string OffIcon { get; set;}
		public Color OnIconColor {get;set;}
		public Color OffIconColor { get; set;}


		bool _isOn = false;
		public bool IsOn 
		{ 
			get { return _isOn; }
			set
			{
				_isOn = value;

				if (_isOn) {
					SetValue (IconColorProperty, OnIconColor);
					SetValue (IconProperty, OnIcon);
				} else {
					SetValue (IconColorProperty, OffIconColor);
					SetValue (IconProperty, OffIcon);
				}
			} 
		}
	}
}
