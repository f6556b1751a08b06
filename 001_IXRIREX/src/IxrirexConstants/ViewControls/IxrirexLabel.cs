using System;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A label whose #hashtags and @names the platform renderer makes tappable; a tap raises OnLinkClick with the link's text.
    /// </summary>
    public class IxrirexLabel : Label
    {
        public event EventHandler<TextChangedEventArgs> OnLinkClick;

        /// <summary>Colour of the links.</summary>
        public Color SecondaryTextColor { get; set; }
        public bool IsLinkTextBold { get; set; }

        public void FireLinkClick(string link)
        {
            OnLinkClick?.Invoke(this, new TextChangedEventArgs(null, link));
        }
    }
}
