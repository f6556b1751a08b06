/*
 * Shows a paged feed of online beats that can be previewed or picked. Items load on first
 * appearance, and MusicAppearing loads one more page at a time as the list nears its end.
 * AlbumTapped either hands the beat back to a recording page or opens the trim page. AlbumPlay
 * toggles preview playback on the player taken from NowPlayingViewModel. OnViewAppearing must run
 * before AlbumPlay, because it is what assigns MediaPlayer.
 */
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using XLabs.Forms.Mvvm;
using TwinTechsFormsExample;

namespace IXRIREX
{
    public class ProjectOnlineMusicViewModel : ViewModel
    {
        public ICommand AlbumTappedCommand { get; set; }
        public ICommand AlbumPlayCommand { get; set; }
        /// <summary>
        /// Taken from the NowPlayingViewModel singleton; MediaPlayer and PlaybackController are
        /// read from it on each appearance.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        int FeedLimit = 10;

        IMediaManager MediaPlayer;
        IPlaybackController PlaybackController;

        private ObservableCollection<FeedItem> _Music = new ObservableCollection<FeedItem>();
        public ObservableCollection<FeedItem> Music
        {
            get { return _Music; }
            set { SetProperty(ref _Music, value); }
        }

        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set
            {
                SetProperty(ref _triggers, value);
            }
        }

        private bool _MusicInfinite;
        public bool MusicInfinite
        {
            get { return _MusicInfinite; }
            set
            {
                SetProperty(ref _MusicInfinite, value);
            }
        }

        private bool _MusicInfiniteEnabled = true;
        public bool MusicInfiniteEnabled
        {
            get { return _MusicInfiniteEnabled; }
            set
            {
                SetProperty(ref _MusicInfiniteEnabled, value);
            }
        }
        /// <summary>
        /// Each read returns a new Command. It loads the next page when the second-to-last item
        /// appears: with 10 items, index 8 appearing requests 10 more starting at offset 10.
        /// </summary>
        public Command MusicAppearing
        {
            get
            {
                return new Command(async (object item) =>
                {
                    if (Music.IndexOf((FeedItem)item) == Music.Count - 2)
                    {
                        IxrirexConstants.AddAll(Music, await RestClient.GetFeedItems(FeedLimit, Music.Count, null));
                    }
                });
            }
        }


        public ProjectOnlineMusicViewModel()
        {
            AlbumTappedCommand = new Command<FeedItem>(AlbumTapped);
            AlbumPlayCommand = new Command<FeedItem>(AlbumPlay);



        }

        async void AlbumTapped(FeedItem item)
        {
            try
            {


                // When FROM_PAGE is a RecordVideoPage, the chosen beat is stored in
                // SELECTED_FOR_RECORDING and the picker pops back. Otherwise the trim page is
                // pushed and initialised with the item.
                if (IxrirexConstants.FROM_PAGE.GetType() == typeof(RecordVideoPage))
                {

                    IxrirexConstants.SELECTED_FOR_RECORDING = Converter.ToProjectPart(item, 1);
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                }
                else
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProjectTrimBeatViewModel, Page>((vm, v) =>
                    {
                        vm.Init(item);
                    }) as Page);
                }
            }
            catch (Exception e)
            {

            }

        }
        void AlbumPlay(FeedItem item)
        {
            try
            {
                // All is used only to visit every item, since the lambda always returns true.
                Music.All(music =>
                {
                    if (music.FeedItemId == item.FeedItemId)
                    {
                        // IsPlaying still holds the old state here, so a playing item is stopped
                        // and an idle one is started before the flag is flipped below.
                        if (music.IsPlaying)
                        {
                            MediaPlayer.Stop();
                        }
                        else
                        {
                            // Resolving the streaming URL and starting playback run on a
                            // background task that is not awaited, so the icon switches to stop
                            // right away.
                            Task.Run(async () =>
                            {
                                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(item.TrackStreamingUrl, RestClient));
                            });
                        }
                        music.IsPlaying = !music.IsPlaying;
                    }
                    else
                    {
                        // Every other item is marked stopped, so at most one row shows the stop
                        // icon.
                        music.IsPlaying = false;
                    }
                    if (music.IsPlaying)
                    {
                        music.PlayButtonSource = IxrirexConstants.StopGreenBorderIcon;
                    }
                    else
                    {
                        music.PlayButtonSource = IxrirexConstants.PlayGreyBorderIcon;
                    }

                    return true;
                });



            }
            catch (Exception e)
            {

            }
        }



        public override async void OnViewAppearing()
        {

            await Task.Delay(150);
            // The feed is fetched only when empty, so returning to the page keeps the pages
            // already loaded.
            if (Music.Count == 0)
            {
                IxrirexConstants.AddAll(Music, await RestClient.GetFeedItems(FeedLimit, Music.Count, null));
            }
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            var trigger = new EventTrigger();
            trigger.Event = "ItemAppearing";
            trigger.Actions.Add(new ItemAppearingTrigger());
            Triggers.Add(trigger);
        }

        public override void OnViewDisappearing()
        {
        }

        class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                });
            }
        }
    }
}
