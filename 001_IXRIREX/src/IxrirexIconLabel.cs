/*
 * Declares an IconLabel subclass that adds nothing beyond its base.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class IxrirexIconLabel : IconLabel
    {
        public IxrirexIconLabel() { }
    }
}
