using System;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A label whose #hashtags and @names are links, in their own colour; OnLinkClick is the event for a tapped link, with its text.
    /// </summary>
    public class IxrirexLabel : Label
    {
        public event EventHandler<TextChangedEventArgs> OnLinkClick;

        /// <summary>Colour of the links.</summary>
        public Color SecondaryTextColor { get; set; }
        public bool IsLinkTextBold { get; set; }
    }
}
