/*
 * Declares an empty playlist-details view model and PageWidget, a title holder whose two
 * subclasses fix the title.
 */
using XLabs;
using XLabs.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class PlaylistDetailsViewModel : ViewModel
    {

        public PlaylistDetailsViewModel()
        {
           

        }

    }

    public class PageWidget
    {
        public PageWidget(string title)
        {
            Title = title;
        }

        /// <summary>
        /// The title can be set only through the constructor.
        /// </summary>
        public string Title { private set; get; }
    }

    public class PageWidgetPlaylist : PageWidget
    {
        public PageWidgetPlaylist() : base("Playlists")
        { }
    }

    public class PageWidgetPlaylistDetails : PageWidget
    {
        public PageWidgetPlaylistDetails() : base("Playlists Details")
        { }
    }
}
