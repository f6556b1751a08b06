/*
 * Plain data holder that pairs a playlist's numeric id with an image string and a title.
 */
using XLabs.Forms.Mvvm;
using XLabs.Forms;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace IXRIREX
{
	public class DummyUserPlaylistsModel
    {
        public int PlaylistId { get; set; }
        public string PlaylistImage { get; set; }
        public string PlaylistTitle { get; set; }
    }
}
