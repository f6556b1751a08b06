/*
 * Loads the playlists of the remote user, or of the current user when no remote user is set, into
 * a bindable collection, makes sure a playlist named "My Likes" exists, and opens a tapped
 * playlist's tracks. OnViewAppearing awaits RefreshPlaylist, which clears Playlists, fetches from
 * the REST client, adds or deletes "My Likes" entries as needed and then refills the collection;
 * the two visibility flags are set from the result. PlaylistTappedCommand fetches the tapped
 * playlist's full contents, stores them in the shared IxrirexConstants fields CURRENT_PLAYLIST and
 * PLAY_LIST, and pushes the selection page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;

using Splat;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class PlaylistViewModel : ViewModel
    {
        public ICommand PlaylistTappedCommand { protected set; get; }
        /// <summary>
        /// Resolved once, when the instance is created, so an IIxrirexRestClient must be registered
        /// with DependencyService before this view model is constructed.
        /// </summary>
        private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        ObservableCollection<Playlist> _Playlists = new ObservableCollection<Playlist>();

        public PlaylistViewModel()
        {
			PlaylistTappedCommand = new Command<Playlist>(PlaylistTapped);
		}

		/// <summary>
		/// Only a playlist whose HasItems flag is set is fetched; any other playlist shows the "No
		/// Items" alert without a server call. The pushed page's title comes from the tapped item's
		/// Name, not from the fetched playlist.
		/// </summary>
		private async void PlaylistTapped(Playlist item)
        {
            try
            {
                Playlist playlist = item;
                if (playlist.HasItems)
                {
                    playlist = await RestClient.GetPlaylist(playlist);
                    IxrirexConstants.CURRENT_PLAYLIST = playlist;
                    // PLAY_LIST is replaced with a new empty collection before Medias is checked,
                    // so a fetched playlist with null Medias leaves the shared play list empty and
                    // then shows the alert.
                    IxrirexConstants.PLAY_LIST = new ObservableCollection<FeedItem>();
                    if (playlist.Medias != null)
                    {
                        foreach (var m in playlist.Medias)
                        {
                            // Medias are converted one by one in their order, so the shared play
                            // list keeps the order the server returned.
                            IxrirexConstants.PLAY_LIST.Add(Converter.ToFeedItem(m));
                        }
                        await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProfilePlaylistSelectionViewModel, Page>((viewModel, page) =>
                        {
                            viewModel.PlaylistTitle = item.Name;
                        }) as Page);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("No Items", "", "OK");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("No Items", "", "OK");
                }

            }
            catch (Exception ex)
            {
            }
        }

        public ObservableCollection<Playlist> Playlists
        {
            get
            {
                return _Playlists;
            }
            set
            {
                SetProperty<ObservableCollection<Playlist>>(ref _Playlists, value, "Playlists");
            }
        }

        ObservableCollection<Xamarin.Forms.TriggerBase> _triggers = new ObservableCollection<Xamarin.Forms.TriggerBase>();
        public ObservableCollection<Xamarin.Forms.TriggerBase> Triggers
        {
            get
            {
                return _triggers;
            }
            set
            {
                SetProperty<ObservableCollection<Xamarin.Forms.TriggerBase>>(ref _triggers, value, "Triggers");
            }
        }

        /// <summary>
        /// Starts as true, so the no-data view shows until the first refresh finishes and sets the
        /// flags.
        /// </summary>
        bool _IsNoDataFoundViewVisible = true;
        public bool IsNoDataFoundViewVisible
        {
            get { return _IsNoDataFoundViewVisible; }
            set { SetProperty<bool>(ref _IsNoDataFoundViewVisible, value, "IsNoDataFoundViewVisible"); }
        }

        bool _IsListViewVisible;
        public bool IsListViewVisible
        {
            get { return _IsListViewVisible; }
            set { SetProperty<bool>(ref _IsListViewVisible, value, "IsListViewVisible"); }
        }

        /// <summary>
        /// As an async void override, the view does not wait for this method. The flags change only
        /// after the fetch completes, and they are always set to opposite values.
        /// </summary>
        public override async void OnViewAppearing()
        {
            await RefreshPlaylist();
            if (Playlists.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
            var trigger = new EventTrigger();
            trigger.Event = "ItemAppearing";
            trigger.Actions.Add(new ItemAppearingTrigger());
            Triggers.Add(trigger);
        }

        private async Task RefreshPlaylist()
        {
            // Cleared before the await, so the bound list shows empty while the request is
            // running.
            Playlists.Clear();
            // Prefers the remote id. For example, if REMOTE_USER_ID is null, "" or "  ", the
            // playlists of USER_ID are loaded instead.
            string userId = string.IsNullOrWhiteSpace(IxrirexConstants.REMOTE_USER_ID) ? IxrirexConstants.USER_ID : IxrirexConstants.REMOTE_USER_ID;
            ObservableCollection<Playlist> items = await RestClient.GetPlaylists(userId);
            // When the user has no playlists, "My Likes" is created on the server and the playlist
            // it returns is added, so the local copy carries whatever the server filled in.
            if (items.Count == 0)
            {
                var likesPlaylist = new Playlist() { Name = "My Likes", UserId = userId };
                var savedPlaylist = await RestClient.SavePlaylist(likesPlaylist);
                items.Add(savedPlaylist);
            }else
            {

                // Names are matched with exact, case-sensitive string equality, so "my likes" does
                // not count as the likes playlist.
                var likeList = items.Where(item => item.Name == "My Likes")?.ToList<Playlist>();
                if(likeList?.Count <= 0)
                {
                    var likesPlaylist = new Playlist() { Name = "My Likes", UserId = userId };
                    var savedPlaylist = await RestClient.SavePlaylist(likesPlaylist);
                    items.Add(savedPlaylist);
                }else if (likeList?.Count > 1)
                {
                    items.Remove(likeList.LastOrDefault<Playlist>());
                    await RestClient.DeletePlaylist(likeList.LastOrDefault<Playlist>());
                }
            }
            // Filling the existing collection instead of assigning a new one keeps the same
            // instance bound to the view, so the Playlists setter never runs here.
            foreach (var p in items)
            {
                Playlists.Add(p);
            }
        }

        public override void OnViewDisappearing()
        {
        }

        private class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
                
            }
        }
    }
}
