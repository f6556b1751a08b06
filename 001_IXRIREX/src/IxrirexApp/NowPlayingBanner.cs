/*
 * A mini player bar that shows the poster, title and producer of the chosen item and a play/pause
 * icon. It redraws whenever the app-wide NowPlayingViewModel reports a change to IsPlaying or
 * CurrentTrack. Its button pauses or resumes the player, or, when the player has no track, starts
 * NOW_PLAYING from its absolute link and then records the play on the backend. Tapping elsewhere
 * on the bar pushes NowPlayingPage unless a song is playing, and pages call reload after choosing
 * another item.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.MediaManager.Abstractions.Implementations;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using menum = Plugin.MediaManager.Abstractions.Enums;

namespace IXRIREX
{
    /// <summary>
    /// The mini player the pages show at their bottom: the track in the player (or the one chosen to play), play/pause,
    /// and a tap opens NowPlayingPage. Its play/pause tells the pages with "play-from-banner" / "pause-from-banner".
    /// </summary>
    public class NowPlayingBanner : ContentView
    {
        /// <summary>
        /// Static, so only the first banner ever constructed creates the full player page; every
        /// later banner finds it already set.
        /// </summary>
        private static object player;
        /// <summary>
        /// The single app-wide instance, so every banner reads the same player state that the pages
        /// drive.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        private CachedImage TrackPoster { get; set; }
        private Label TrackTitle { get; set; }
        private Label TrackProducer { get; set; }
        private SvgCachedImageButton PlayPauseButton { get; set; }

        public NowPlayingBanner()
        {
            TrackPoster = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "not_found.jpg",
            };
            TrackTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
            };
            TrackProducer = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = IxrirexConstants.HELVETICA_NEUI
            };
            PlayPauseButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.PLAY_FILL_CIRCLE,
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            PlayPauseButton.Clicked += async (sender, e) =>
            {
                await PlayPause();
            };
            var banner = new StackLayoutButton
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Spacing = 10,
                HeightRequest = IxrirexConstants.BOTTOM_BAR_HEIGHT,
                BackgroundColor = IxrirexConstants.IXRIREX_BLACK,
                Children = {
                    TrackPoster,
                    new StackLayout
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Children = { TrackTitle, TrackProducer }
                    },
                    PlayPauseButton
                }
            };
            banner.Clicked += async (sender, e) =>
            {
                await OpenNowPlaying();
            };
            Content = banner;
            var vm = _vm;
            // The app-wide view model outlives any banner, so the handler captures only a weak
            // reference to it. Once the banner has been collected, the next event unsubscribes the
            // handler.
            var weakSelf = new WeakReference<NowPlayingBanner>(this);
            // Assigned null first so the lambda can name itself when it unsubscribes.
            PropertyChangedEventHandler handler = null;
            handler = (sender, e) =>
            {
                NowPlayingBanner self;
                if (!weakSelf.TryGetTarget(out self))
                {
                    vm.PropertyChanged -= handler;
                    return;
                }
                if (e.PropertyName == nameof(NowPlayingViewModel.IsPlaying) || e.PropertyName == nameof(NowPlayingViewModel.CurrentTrack))
                {
                    // Refresh sets view properties, so it is posted to the main thread whichever
                    // thread raised the event.
                    Device.BeginInvokeOnMainThread(self.Refresh);
                }
            };
            vm.PropertyChanged += handler;
            // No event has fired yet, so the bar is filled once here from the current state.
            Refresh();
            // the full player, which answers the lists' "player-event" play/pause, is there from the start (the same page the banner opens)
            player = player ?? ViewFactory.CreatePage<NowPlayingViewModel, NowPlayingPage>();
        }

        /// <summary>Shows the track again, after a page chose another one.</summary>
        public Task reload()
        {
            Refresh();
            // Refresh has already run synchronously, so an already completed task is returned.
            return Task.FromResult(true);
        }

        /// <summary>A song (played by the song cells) or the beat in NOW_PLAYING.</summary>
        private FeedItem ShownItem
        {
            get
            {
                // A song is shown only when the player's track metadata marks it as a song and
                // NOW_PLAYING_SONG is set. Otherwise NOW_PLAYING is used, which can be null, hence
                // the null checks in Refresh.
                if (_vm.CurrentTrack?.Metadata?.IsSong == true && IxrirexConstants.NOW_PLAYING_SONG != null)
                {
                    return IxrirexConstants.NOW_PLAYING_SONG.ToFeedItemFromSong();
                }
                return IxrirexConstants.NOW_PLAYING;
            }
        }

        private void Refresh()
        {
            var item = ShownItem;
            TrackTitle.Text = item?.TrackTitle;
            TrackProducer.Text = item?.ProfileName;
            TrackPoster.Source = item?.TrackPosterUrl;
            // The icon follows the player's status, not the shown item, so it stays correct even
            // when the item and the player differ.
            PlayPauseButton.Source = _vm.IsPlaying ? IxrirexConstants.PAUSE_FILL_CIRCLE : IxrirexConstants.PLAY_FILL_CIRCLE;
        }

        private async Task PlayPause()
        {
            if (_vm.IsPlaying)
            {
                // The message goes out before the pause, while the player's current track is still
                // the one the pages compare against.
                MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "pause-from-banner");
                await _vm.MediaPlayer.PlaybackController.Pause();
            }
            else if (_vm.CurrentTrack != null)
            {
                // A track is already loaded, so it is resumed instead of being fetched again.
                await _vm.MediaPlayer.PlaybackController.Play();
                MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "play-from-banner");
            }
            else if (IxrirexConstants.NOW_PLAYING != null)
            {
                var item = IxrirexConstants.NOW_PLAYING;
                // ToAbsoluteStreamingUrl records the absolute link against the item's streaming
                // URL. This lets later player events and CurrentTrack be matched back to the feed
                // item.
                await _vm.MediaPlayer.Play(new MediaFile(await IxrirexConstants.ToAbsoluteStreamingUrl(item.TrackStreamingUrl, RestClient), menum.MediaFileType.Audio)
                {
                    Metadata = new MediaFileMetadata { Artist = item.ProfileName, Title = item.TrackTitle, AlbumArtUri = item.TrackPosterUrl },
                    MetadataExtracted = true
                });
                MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "play-from-banner");
                // The play count is raised only after playback has started: the stored media is
                // fetched, incremented and saved, and the local NumberOfPlays goes up by one so
                // the cells show the new count without a reload.
                var media = await RestClient.GetMedia(new Media { Id = item.FeedItemId });
                media.Plays++;
                item.NumberOfPlays++;
                await RestClient.SaveMedia(media);
                await RestClient.Played(new PlayEvent { MediaId = item.FeedItemId, UserId = IxrirexConstants.USER_ID });
            }
            // Redraws at once rather than waiting for the view model's change notifications.
            Refresh();
        }

        private async Task OpenNowPlaying()
        {
            // Nothing opens when no item is chosen, when the player holds a song (songs are not
            // shown on NowPlayingPage), or when there is no navigation page yet.
            if (IxrirexConstants.NOW_PLAYING == null || _vm.CurrentTrack?.Metadata?.IsSong == true || IxrirexConstants.IXRIREX_NAV_PAGE == null)
            {
                return;
            }
            // Any NowPlayingPage already in the stack is removed, so the stack holds only the
            // freshly pushed one.
            IxrirexConstants.CheckAndRemovePageIfExists(typeof(NowPlayingPage));
            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<NowPlayingViewModel, NowPlayingPage>() as Page);
        }
    }
}
