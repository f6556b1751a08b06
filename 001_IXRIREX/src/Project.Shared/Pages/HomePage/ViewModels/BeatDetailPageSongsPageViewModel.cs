/*
 * Loads the songs for one media item into the inherited Songs list and pages through them from the
 * server. OnViewAppearing calls Init with IxrirexConstants.SELECTED_MEDIA_ID_FOR_DETAIL and
 * reloads the first page. LoadMore either restarts the list or appends to it. Both end by choosing
 * between the empty-state view and the list view from Songs.Count.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Messaging;
using Xamarin.Forms;

namespace IXRIREX
{
    public class BeatDetailPageSongsPageViewModel : SongsPageViewModel
    {
        private string MediaId { get; set; }

        public void Init(string currentMediaId)
        {
            MediaId = currentMediaId;
        }


        public override async void OnViewAppearing()
        {
            // The shared selection is read again on every appearance, so the list follows
            // whichever media item was picked last.
            Init(IxrirexConstants.SELECTED_MEDIA_ID_FOR_DETAIL);

            Songs.Clear();

            if (Songs.Count == 0)
            {
                IsBusy = true;
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByMedia(MediaId, FeedLimit, 0));
                IsBusy = false;

            }
            if (Songs.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }




        public override async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            if (loadNew)
            {
                Songs.Clear();
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByMedia(MediaId, FeedLimit, 0));
            }
            else
            {
                // The offset is the number of songs already loaded, so with 20 songs shown the
                // next request starts at item 20.
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByMedia(MediaId, FeedLimit, Songs.Count));
            }
            IsBusy = false;
            if (Songs.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }



    }
}
