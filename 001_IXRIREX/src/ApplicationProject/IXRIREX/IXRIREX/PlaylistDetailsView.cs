/*
 * Lists the media of the globally selected playlist (IxrirexConstants.CURRENT_PLAYLIST) and plays
 * a tapped track through the shared media manager. A tap rebuilds the global PLAY_LIST from the
 * playlist's media, sets NOW_PLAYING, starts playback and sends "play-list-play". Play counts are
 * then raised in the background. The back button swaps the hosting container's content back to the
 * previous page. Each row has a Delete context action that removes the media from the playlist and
 * saves it when the playlist has an id.
 */
using System;
using Xamarin.Forms;
using TwinTechs;
using Plugin.MediaManager;
using System.Collections.ObjectModel;
using Plugin.MediaManager.Abstractions;
using System.Threading.Tasks;
using XLabs.Forms.Controls;
using Acr.UserDialogs;
using XLabs.Forms.Mvvm;
using System.Linq;
using XLabs.Ioc;
using Plugin.MediaManager.Forms;

namespace IXRIREX
{
	public class PlaylistDetailsPage : BaseView
	{
        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;
        private ImageButton BackButton { get; set; }
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        public PlaylistDetailsPage(Playlist playlist, TwinTechs.Controls.PageViewContainer parentView, ContentPage middle)
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;

            // Uses the singleton NowPlayingViewModel's player, so playback is shared with the rest
            // of the app.
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            BackButton = new ImageButton
            {
                Source = ImageSource.FromFile("Back_100.png"), ImageHeightRequest = 25, ImageWidthRequest = 25, 
                Orientation = XLabs.Enums.ImageOrientation.ImageLeft, 
                Text = "Playlists",
                TextColor = Color.White, 
                FontAttributes = FontAttributes.Bold, FontSize = 18
            };
            BackButton.Clicked += (sender, e) =>
            {
                // Navigation back is done by swapping the container's Content, not by popping a
                // navigation stack.
                parentView.Content = middle;
            };
            var menuStack = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0, Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start, 
                BackgroundColor = IxrirexConstants.IXRIREX_GREY, 
                Children = { BackButton}
            };

            ListView playlistListView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None, 
                VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = false, RowHeight = 55,
                IsPullToRefreshEnabled = false, 
            };
            playlistListView.ItemTemplate = new DataTemplate(typeof(PlaylistDetailViewCell));

            playlistListView.ItemTapped += (sender, e) =>
                        {
                            if (e == null) return;

                            var media = (Media)e.Item;

                            IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Playlist;
                            // PLAY_LIST is rebuilt from every media of the current playlist on
                            // each tap, converted to FeedItem, so the queue matches the playlist
                            // as shown.
                            IxrirexConstants.PLAY_LIST = new ObservableCollection<FeedItem>();
                            foreach (var item in IxrirexConstants.CURRENT_PLAYLIST.Medias)
                            {
                                IxrirexConstants.PLAY_LIST.Add(Converter.ToFeedItem(item));
                            }

                            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
                            {
                                IxrirexConstants.NOW_PLAYING = Converter.ToFeedItem(media);
                                play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
                                MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "play-list-play");
                            }
                            ((ListView)sender).SelectedItem = null;
                        };
            playlistListView.ItemSelected += (sender, e) =>
                        {
                            ((ListView)sender).SelectedItem = null;
                        };

            var listWrapper = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0, 
                Children = {
                    new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 10),
                        Spacing = 0,
                        Children = {
                            menuStack
                        }
                    },
                    playlistListView
                }
            };
            this.Content = listWrapper;

            // CURRENT_PLAYLIST must be set before the page appears; its name becomes the back
            // button's text and its media become the rows.
            Appearing += (sender, e) =>
            {
                BackButton.Text = IxrirexConstants.CURRENT_PLAYLIST.Name;
                playlistListView.ItemsSource = IxrirexConstants.CURRENT_PLAYLIST.Medias;
            };
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Forces a garbage collection each time the page is left.
			System.GC.Collect();
		}

        /// <summary>
        /// Records the playlist name as CURRENT_RADIO, resolves the stored URL to an absolute
        /// streaming URL and plays it. Afterwards, off the UI thread, it finds the item by its
        /// unresolved URL, re-reads the media from the server, adds one to Plays there and to
        /// NumberOfPlays locally.
        /// </summary>
        private async void play(string url)
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {
                IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Playlist;
                IxrirexConstants.CURRENT_RADIO = BackButton.Text;
                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient));

                await Task.Run(async () =>
                {
                    var oldItem = IxrirexConstants.PLAY_LIST.Where(F => F.TrackStreamingUrl.Equals(url)).FirstOrDefault();
                    if (oldItem != null)
                    {
                        Media media = await RestClient.GetMedia(new Media { Id = oldItem.FeedItemId });
                        media.Plays += 1;
                        oldItem.NumberOfPlays += 1;
                        await RestClient.SaveMedia(media);
                    }
                });
            }
        }
			
	}

    public class PlaylistDetailViewCell : SearchViewCell
    {
        public PlaylistDetailViewCell()
        {
            var deleteMenu = new MenuItem { Text = "Delete", IsDestructive = true };
            // The whole bound Media becomes the command parameter, so the handler knows which row
            // was chosen.
            deleteMenu.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteMenu.Clicked += async (sender, e) =>
            {
                if (IxrirexConstants.CURRENT_PLAYLIST != null)
                {
                    Media media = (Media)((MenuItem)sender).CommandParameter;
                    if (IxrirexConstants.CURRENT_PLAYLIST.MediaIds != null)
                    {
                        IxrirexConstants.CURRENT_PLAYLIST.MediaIds.Remove(media.Id);
                    }
                    if (IxrirexConstants.CURRENT_PLAYLIST.Medias != null)
                    {
                        IxrirexConstants.CURRENT_PLAYLIST.Medias.Remove(media);
                    }
                    // An emptied playlist has both flags cleared.
                    if ((IxrirexConstants.CURRENT_PLAYLIST.Medias == null) || (IxrirexConstants.CURRENT_PLAYLIST.Medias.Count == 0))
                    {
                        IxrirexConstants.CURRENT_PLAYLIST.HasItem = false;
                        IxrirexConstants.CURRENT_PLAYLIST.HasItems = false;
                    }
                    // A playlist without an id is changed only locally.
                    if (!(string.IsNullOrWhiteSpace(IxrirexConstants.CURRENT_PLAYLIST?.Id)))
                    {
                        await RestClient.SavePlaylist(IxrirexConstants.CURRENT_PLAYLIST);
                    }
                }
            };
            ContextActions.Add(deleteMenu);
        }
        protected override void OnDisappearing()
		{
			base.OnDisappearing();
			System.GC.Collect();
		}
    }

}
