/*
 * Video-list view models for the hashtag, beat-detail, song-detail and profile screens, all built
 * on VideosViewModel. Each override of OnViewAppearing fills the shared Videos collection from the
 * REST client, keeping IsBusy true while the request runs. It then sets exactly one of
 * IsNoDataFoundViewVisible and IsListViewVisible, depending on whether anything came back. The
 * hashtag and beat-detail models clear and reload on every appearance. The profile model keeps its
 * list until the user id changes, and keeps only songs flagged as video.
 */
using System;
using System.Collections.ObjectModel;
using XLabs.Forms.Mvvm;
using System.Linq;
using Xamarin.Forms;
using TwinTechs.Example;

namespace IXRIREX
{
	public class HashTagBeatsPageVideosPageViewModel : VideosViewModel
	{
        private string HashTag { get; set; }

        public void Init(string currentHashTag)
		{
            // Only stored here; the request in OnViewAppearing reads it, so Init must run before
            // the view appears.
            HashTag = currentHashTag;
        }

        public override async void OnViewAppearing()
		{
			// Clearing first makes the count check below true every time, so each appearance
			// reloads the list for the current tag.
			Videos.Clear();

			if (Videos.Count == 0)
			{
                IsBusy = true;
                // If the request throws, the line that resets IsBusy is skipped and the busy state
                // stays on.
                Videos.AddAll(await RestClient.GetSongsByTag(HashTag, IxrirexConstants.VideoSongsFeedLimit));
                IsBusy = false;
            }
            
            // The two flags are always set opposite to each other, so either the empty-state view
            // or the list is shown, never both.
            if (Videos.Count == 0)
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

    public class BeatDetailPageVideosPageViewModel : VideosViewModel
    {
        /// <summary>
        /// Resolved from DependencyService once, when the view model is constructed.
        /// </summary>
        protected IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        private string MediaId { get; set; }

        public void Init(string currentMediaId)
        {
            MediaId = currentMediaId;
        }

        public override async void OnViewAppearing()
        {
            // Reads the media id from a global value on each appearance, so any id passed to Init
            // earlier is overwritten here.
            Init(IxrirexConstants.SELECTED_MEDIA_ID_FOR_DETAIL);

            Videos.Clear();

            if (Videos.Count == 0)
            {
                IsBusy = true;
                Videos.AddAll(await RestClient.GetSongsByMedia(MediaId, IxrirexConstants.VideoSongsFeedLimit));
                IsBusy = false;
            }

            if (Videos.Count == 0)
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

	public class SongDetailPageVideosPageViewModel : VideosViewModel
	{
		public SongDetailPageVideosPageViewModel()
		{
		}
    }

    public class ProfilePageVideosPageViewModel : VideosViewModel
    {
        private string UserId { get; set; }
        /// <summary>
        /// Set when Init sees a different user id; it forces the cached list to be cleared and
        /// reloaded, and is reset after that.
        /// </summary>
        private bool changed { get; set; }

        public ProfilePageVideosPageViewModel() { }

        public void Init(string currentUserId)
        {
            // Specific to the Video vs. Song View. Reset if the userId has changed (i.e. coming from different places)
            if (UserId != currentUserId)
            {
                changed = true;
            }
            UserId = currentUserId;
        }

        public override async void OnViewAppearing()
        {
            // Unlike the other models in this group, this one runs the base appearing logic first.
            base.OnViewAppearing();

            // A non-empty remote user id wins; for example, when REMOTE_USER_ID is empty the list
            // is loaded for the signed-in USER_ID.
            Init(!string.IsNullOrEmpty(IxrirexConstants.REMOTE_USER_ID) ? IxrirexConstants.REMOTE_USER_ID : IxrirexConstants.USER_ID);

            // Reloads only when the list is empty or the user changed; otherwise the list from the
            // last visit is shown again without a request.
            if (Videos.Count == 0 || changed)
            {
                if (changed)
                {
                    Videos.Clear();
                    changed = false;
                }
                IsBusy = true;
                // The last argument is true only when the profile belongs to the signed-in user.
                ObservableCollection<Song> songs = await RestClient.GetSongsByUser(UserId, IxrirexConstants.VideoSongsFeedLimit, 0L, true, false, UserId == IxrirexConstants.USER_ID);
                ObservableCollection<Song> videos = new ObservableCollection<Song>();
                // All is used as a loop: the lambda always returns true, so every item with
                // IsVideo set is copied into videos.
                songs.Where(p => p.IsVideo).All(v => { videos.Add(v); return true; });
                Videos.AddAll(videos);
                IsBusy = false;
            }

            if (Videos.Count == 0)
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
