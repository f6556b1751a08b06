/*
 * Declares a box view subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class BlurBox : BoxView
    {
        public BlurBox()
        {
        }
    }

}
