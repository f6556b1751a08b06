/*
 * Shows the songs for a single channel, reusing the base song list and its visibility flags. Init
 * must store the channel before the page appears, because both loading paths pass it to
 * GetSongsByChannel. Each appearance reloads the first page. LoadMore either restarts the list or
 * appends to it.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;

namespace IXRIREX
{
	public class GenrePageSongsPageViewModel : SongsPageViewModel {
		
		public void Init(string channel){

			Channel = channel;
		}

		private string Channel{ get; set; }

		/// <summary>
		/// Does not call the base method, so no ItemAppearing trigger is added here.
		/// </summary>
		public override async void OnViewAppearing()
		{
			// Clearing first makes the following Count check always true, so every appearance
			// refetches from offset 0.
			Songs.Clear ();
			if (Songs.Count == 0) {
				IsBusy = true;
				IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByChannel (Channel,FeedLimit, 0, false, true, false));
				IsBusy = false;
			}

			if (Songs.Count == 0) {
				IsNoDataFoundViewVisible = true;
				IsListViewVisible = false;
			} else {
				IsNoDataFoundViewVisible = false;
				IsListViewVisible = true;
			}
		}

		public override async System.Threading.Tasks.Task LoadMore(bool loadNew)
		{

			this.IsBusy = true;

			if (loadNew) {
				Songs.Clear();
				IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByChannel (Channel,FeedLimit, 0, false, true, false));
			} else {
				// Appends the next page using the current count as the offset. For example, with
				// 10 songs loaded and FeedLimit 10, it asks for 10 songs starting at 10.
				IxrirexConstants.AddAll(Songs, await RestClient.GetSongsByChannel (Channel, FeedLimit, Songs.Count, false, true, false));
			}

			this.IsBusy = false;

			if (Songs.Count == 0) {
				IsNoDataFoundViewVisible = true;
				IsListViewVisible = false;
			} else {
				IsNoDataFoundViewVisible = false;
				IsListViewVisible = true;
			}
		}
	}
}
