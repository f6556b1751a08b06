/*
 * Shows songs tagged with one hashtag, fetched page by page into the inherited Songs list. Init
 * must be called first to set the tag, because neither OnViewAppearing nor LoadMore sets it.
 * OnViewAppearing reloads the first page each time the view shows, and LoadMore restarts or
 * appends. Both switch between the empty-state and list views from the final count.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Messaging;
using Xamarin.Forms;

namespace IXRIREX
{
    public class HashTagBeatsPageSongsPageViewModel : SongsPageViewModel
    {
        private string HashTag { get; set; }

        public void Init(string currentHashTag)
        {
            HashTag = currentHashTag;
        }


        public override async void OnViewAppearing()
        {
            Songs.Clear();

            if (Songs.Count == 0)
            {
                IsBusy = true;
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByTag(HashTag, FeedLimit,0));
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
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByTag(HashTag, FeedLimit, 0));
            }
            else
            {
                // Songs.Count is the offset, so paging continues after the songs already shown:
                // with 10 loaded, the next page starts at 10.
                IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByTag(HashTag, FeedLimit, Songs.Count));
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
