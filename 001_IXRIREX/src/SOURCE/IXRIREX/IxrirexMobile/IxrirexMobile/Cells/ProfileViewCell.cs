/*
 * Reuses the search result cell but hides its action area each time the cell is set up.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public class ProfileViewCell : SearchViewCell
    {
        protected override void SetupCell(bool isRecycled)
        {
            base.SetupCell(isRecycled);

            this.ActionLayout.IsVisible = false;
        }
    }
}
