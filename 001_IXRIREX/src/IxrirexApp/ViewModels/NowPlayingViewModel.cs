using System;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.Implementations;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    /// <summary>
    /// The app's player: the device's media player (MediaPlayer), which every page plays through, and its state.
    /// One for the whole app (GetInstance); ViewFactory makes another as NowPlayingPage's BindingContext, which shows the same player.
    /// The player's events are told to the pages once, as "player-event" + PlayerState messages carrying the track's streaming URL.
    /// </summary>
    public class NowPlayingViewModel : ViewModel
    {
        private static NowPlayingViewModel _instance;

        public static NowPlayingViewModel GetInstance()
        {
            return _instance ?? (_instance = new NowPlayingViewModel());
        }

        static NowPlayingViewModel()
        {
            var player = CrossMediaManager.Current;
            player.StatusChanged += (sender, e) =>
            {
                switch (e.Status)
                {
                    case MediaPlayerStatus.Playing:
                        Tell(PlayerState.Play, player.MediaQueue.Current);
                        break;
                    case MediaPlayerStatus.Paused:
                        Tell(PlayerState.Pause, player.MediaQueue.Current);
                        break;
                    case MediaPlayerStatus.Stopped:
                        Tell(PlayerState.Stop, player.MediaQueue.Current);
                        break;
                }
            };
            // Another track started while playing: the status stays Playing.
            player.MediaFileChanged += (sender, e) =>
            {
                if (player.Status == MediaPlayerStatus.Playing)
                {
                    Tell(PlayerState.Play, e.File);
                }
            };
            player.MediaFinished += (sender, e) => Tell(PlayerState.Finished, e.File);
        }

        private static void Tell(PlayerState state, IMediaFile file)
        {
            if (file?.Url != null)
            {
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "player-event" + state, IxrirexConstants.ToOriginalStreamingUrl(file.Url));
            }
        }

        public NowPlayingViewModel()
        {
            MediaPlayer = CrossMediaManager.Current;
            CurrentTrack = ToTrack(MediaPlayer.MediaQueue.Current);
            MediaPlayer.StatusChanged += (sender, e) => NotifyPropertyChanged(nameof(IsPlaying));
            MediaPlayer.MediaFileChanged += (sender, e) => CurrentTrack = ToTrack(e.File);
            MediaPlayer.PlayingChanged += (sender, e) =>
            {
                if (!IsSeeking)
                {
                    Position = (int)e.Position.TotalSeconds;
                }
            };
        }

        public IMediaManager MediaPlayer { get; }

        public bool IsPlaying
        {
            get { return MediaPlayer.Status == MediaPlayerStatus.Playing; }
        }

        IMediaFile _currentTrack;
        /// <summary>The track in the player, under the streaming URL the app's lists know it by.</summary>
        public IMediaFile CurrentTrack
        {
            get { return _currentTrack; }
            private set { SetProperty(ref _currentTrack, value); }
        }

        bool _isSeeking;
        /// <summary>While the user drags the progress bar, the player's ticks leave Position alone.</summary>
        public bool IsSeeking
        {
            get { return _isSeeking; }
            set { SetProperty(ref _isSeeking, value); }
        }

        int _position;
        /// <summary>Where the track is, in seconds.</summary>
        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }

        private static IMediaFile ToTrack(IMediaFile file)
        {
            if (file == null)
            {
                return null;
            }
            return new MediaFile(IxrirexConstants.ToOriginalStreamingUrl(file.Url), file.Type, file.Availability)
            {
                Id = file.Id,
                Metadata = file.Metadata ?? new MediaFileMetadata(),
                MetadataExtracted = file.MetadataExtracted
            };
        }
    }
}
