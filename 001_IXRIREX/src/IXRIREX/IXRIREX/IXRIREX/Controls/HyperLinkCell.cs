using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using FTextCell = Xamarin.Forms.TextCell;

namespace IXRIREX
{
    public class HyperLinkCell : ViewCell
    {

        /// <summary>
        /// nameof(FTextCell.Text) only yields the string "Text", so the binding context needs a
        /// Text property of its own.
        /// </summary>
        public HyperLinkCell()
        {

            var label = new HyperLinkLabel();

            label.SetBinding(Label.TextProperty, nameof(FTextCell.Text));

            this.View = label;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GC.Collect(); //We need to clean up the bitmap Objects not the Drawable
        }

    }
}
