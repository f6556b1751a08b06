/*
 * A video cell variant that shows its privacy view only while the bound song is unpublished.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public class ProfileVideoViewCell : VideosViewCell
    {
        public ProfileVideoViewCell()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var song = this.BindingContext as Song;

            // Non-Song contexts leave the privacy view's visibility as it was.
            if (song == null)
            {
                return;
            }

            this.PrivacyView.IsVisible = !song.Published;
        }
    }
}
