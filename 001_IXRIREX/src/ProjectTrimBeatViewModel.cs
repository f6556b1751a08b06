/*
 * Drives a screen for choosing a start and end point in an audio track, then playing or saving the
 * cut. Init downloads the track when there is no local copy, reports progress through
 * MessagingCenter and, when the download completes, lays out the two cutter marks through
 * InitWave. Drag gestures go to UpdateMarks, which moves the marks, the highlighted trimmed span
 * and the play cursor, then turns mark positions into percentages and trim times. PlayCommand and
 * SaveCommand call Crop to get a trimmed file before playing it or handing it on. Mark and cursor
 * rectangles live in static fields, so all instances share them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using TwinTechs.Example;
using TwinTechs.Gestures;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using static IXRIREX.IxrirexConstants;
using Rectangle = Xamarin.Forms.Rectangle;
using Acr.UserDialogs;

namespace IXRIREX
{
    public class ProjectTrimBeatViewModel : ViewModel
    {

        /// <summary>
        /// Layout constants for the cutters. CutterWidth 40 minus the two 10-pixel alignments
        /// leaves 20 pixels that the end mark may not enter at the right edge of its layout.
        /// </summary>
        public static double CutterWidth = 40;
        public static int LeftAlignCutter = 10;
        public static int RightAlignCutter = 10;
        public static double Height = 25;
        public static double Width = 25;
        protected static readonly Size autoSize = new Size(Width, Height);
        protected static readonly Rectangle offScreen = new Rectangle(0, 0.1, Width, Height);
        /// <summary>
        /// The backing fields for Finger1, Finger2 and the bar rectangles are static, so every
        /// instance of this view model reads and writes the same positions. Both marks start at X
        /// 0.
        /// </summary>
        public static Rectangle finger1 = offScreen;

        protected static readonly Rectangle trimendScreen = new Rectangle(0, 0.1, Width, Height);
        public static Rectangle finger2 = trimendScreen;
        public static double BoxViewHeight = 200;
        public static double BoxViewWidth = 3;
        /// <summary>
        /// The cursor, start and end bars are vertical lines BoxViewWidth by BoxViewHeight, and
        /// their X follows a mark or the playback progress.
        /// </summary>
        public static Rectangle playCursorBounds = new Rectangle(offScreen.X, 0, BoxViewWidth, BoxViewHeight);
        #region start rect trimbounds
        public static Rectangle starttrimebounds = new Rectangle(offScreen.X, 0, BoxViewWidth, BoxViewHeight);
        #endregion
        #region endtrimbounds
        public static Rectangle endtrimebounds = new Rectangle(trimendScreen.X, 0, BoxViewWidth, BoxViewHeight);
        #endregion

        public static AbsoluteLayoutFlags PositionProportional = AbsoluteLayoutFlags.PositionProportional;

        public FeedItem Item
        {
            get { return _item; }
            set { SetProperty(ref _item, value); }
        }

        private IIxrirexRestClient RestClient;
        private IAudioTrimService AudioTrimService;
        private IAudioInfoService AudioInfoService;
        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;
        /// <summary>
        /// The shared player view model. Its MediaPlayer is only copied in Init, so MediaPlayer and
        /// PlaybackController are null until Init has run.
        /// </summary>
        private NowPlayingViewModel _vm;

        private FeedItem _item;
        private double _waveWidth;
        private float _trimStartTime;
        private string _trimStartTimeLabel;
        private float _trimEndTime;
        private string _trimEndTimeLabel;
        private SvgImageSource _playSource;
        private SvgImageSource _playOnSvg;
        private SvgImageSource _playOffSvg;
        /// <summary>
        /// NewTrim means a mark has moved since the last Crop, so the next Crop must cut again.
        /// Loaded means InitWave has just reset the marks to the whole track, so Crop may use the
        /// uncut local file.
        /// </summary>
        private bool NewTrim { get; set; } = false;
        private bool Loaded { get; set; } = false;

        public ProjectTrimBeatViewModel()
        {
            RestClient = DependencyService.Get<IIxrirexRestClient>();
            AudioTrimService = DependencyService.Get<IAudioTrimService>();
            AudioInfoService = DependencyService.Get<IAudioInfoService>();
            _vm = NowPlayingViewModel.GetInstance();
            PlayOnSvg = new SvgImageSource(PAUSEWITHOUTCIRCLEGREENIMG);
            PlayOffSvg = new SvgImageSource(PLAY_BLACK);
            PlaySource = PlayOffSvg;
        }

        public double WaveWidth
        {
            get { return _waveWidth; }
            set { SetProperty(ref _waveWidth, value); }
        }

        public float TrimStartTime
        {
            get { return _trimStartTime; }
            set { SetProperty(ref _trimStartTime, value); }
        }

        public string TrimStartTimeLabel
        {
            get { return _trimStartTimeLabel; }
            set { SetProperty(ref _trimStartTimeLabel, value); }
        }

        public float TrimEndTime
        {
            get { return _trimEndTime; }
            set { SetProperty(ref _trimEndTime, value); }
        }

        public string TrimEndTimeLabel
        {
            get { return _trimEndTimeLabel; }
            set { SetProperty(ref _trimEndTimeLabel, value); }
        }



        public SvgImageSource PlaySource
        {
            get { return _playSource; }
            set { SetProperty(ref _playSource, value); }
        }

        public SvgImageSource PlayOnSvg
        {
            get { return _playOnSvg; }
            set { SetProperty(ref _playOnSvg, value); }
        }

        public SvgImageSource PlayOffSvg
        {
            get { return _playOffSvg; }
            set { SetProperty(ref _playOffSvg, value); }
        }

        /// <summary>
        /// Mark positions as a percentage of the usable trim width. UpdateMarks and InitWave
        /// recompute them.
        /// </summary>
        public double StartPercentage { get; set; }
        public double EndPercentage { get; set; }

        public Rectangle Finger1
        {
            get { return finger1; }
            set
            {
                SetProperty(ref finger1, value);
            }
        }
        public Rectangle Finger2
        {
            get { return finger2; }
            set
            {
                SetProperty(ref finger2, value);
            }
        }

        /// <summary>
        /// The highlighted region between the start and end bars. Its width is EndTrimBounds.X
        /// minus StartTrimBounds.X.
        /// </summary>
        protected Rectangle trimmedbounds;
        protected Rectangle center;

        public Rectangle Center
        {
            get
            {
                return center;
            }

            set
            {
                SetProperty(ref center, value);
            }
        }

        public Rectangle PlayCursorBounds
        {
            get { return playCursorBounds; }
            set
            {
                SetProperty(ref playCursorBounds, value);
            }
        }

        public Rectangle StartTrimBounds
        {
            get { return starttrimebounds; }
            set
            {
                SetProperty(ref starttrimebounds, value);
            }
        }

        public Rectangle EndTrimBounds
        {
            get { return endtrimebounds; }
            set
            {
                SetProperty(ref endtrimebounds, value);
            }
        }

        public Rectangle TrimmedBounds
        {
            get { return trimmedbounds; }
            set
            {
                SetProperty(ref trimmedbounds, value);
            }
        }

        private double trimViewWidth;

        /// <summary>
        /// Width of the trim area. The percentage math divides by this value minus 40, so it must
        /// be set above 40 before any mark moves.
        /// </summary>
        public double TrimViewWidth
        {
            get { return trimViewWidth; }
            set
            {
                SetProperty(ref trimViewWidth, value);
            }
        }

        private double trimViewX;

        public double TrimViewX
        {
            get { return trimViewX; }
            set
            {
                SetProperty(ref trimViewX, value);
            }
        }

        /// <summary>
        /// Must run before playback or any handler that uses MediaPlayer, because the shared player
        /// is bound at the end of this method.
        /// </summary>
        public void Init(FeedItem item)
        {
            Item = item;
            // Five units per second of track, so a 60-second track gives a 300-wide waveform.
            WaveWidth = Item.TrackDuration * 5;
            // The dialog is built hidden, and the first progress message shows it.
            var progress = UserDialogs.Instance.Progress(new ProgressDialogConfig()
            {
                Title = "Preparing Audio...",
                MaskType = MaskType.Black,
                IsDeterministic = true,
                AutoShow = false,
            });
            // Removing the handlers first keeps repeated Init calls from stacking duplicate
            // handlers, each holding a different dialog.
            MessagingCenter.Unsubscribe<MessagingPage, int>(MESSAGE_PAGE, DOWNLOAD_PROGRESS);
            MessagingCenter.Unsubscribe<MessagingPage>(MESSAGE_PAGE, DOWLOAD_COMPLETE);
            MessagingCenter.Subscribe<MessagingPage, int>(MESSAGE_PAGE, DOWNLOAD_PROGRESS, (sender, p) =>
           {
               if (!progress.IsShowing)
               {
                   progress.Show();
               }
               progress.PercentComplete = p;
           });
            // On completion the dialog closes and InitWave runs without fromAppearing, so the
            // marks are reset only when no trim file exists yet.
            MessagingCenter.Subscribe<MessagingPage>(MESSAGE_PAGE, DOWLOAD_COMPLETE, (sender) =>
            {
                progress.Hide();
                WaveWidth = Item.TrackDuration * 5;
                InitWave();
            });
            // The download runs off the UI thread. A failure only hides the dialog, back on the
            // main thread, and leaves LocalFile unchanged.
            Task.Run(async () =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(item.LocalFile))
                        Item.LocalFile = await RestClient.GetSoundFile(item);
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() => progress.Hide());
                }
            });
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;
        }

        /// <summary>
        /// Moves one of the two marks, telling them apart by the layout's ClassId "Start". A mark
        /// moves only inside its layout and only while it stays on its own side of the other mark,
        /// so the start X stays below the end X. Moving the start mark also moves the play cursor
        /// to it. Percentages update on every event. Trim times, labels and TrimFileDuration update
        /// only when the gesture ends, which also flags a new trim and stops playback. Any
        /// exception is swallowed.
        /// </summary>
        public void UpdateMarks(BaseGestureRecognizer e)
        {

            try
            {
                var boxView = (AbsoluteLayout)e.View;
                var isStart = boxView.ClassId == "Start";
                //Record the position of e(position has been moved)  
                var point = e.LocationInView(boxView);

                // On platforms other than iOS the touch X is halved before use. On iOS it is used
                // as reported.
                var x = Device.RuntimePlatform == Device.iOS ? point.X : point.X / 2;

                // Single-touch and multi-touch gestures take the same steps.
                if (e.NumberOfTouches == 1)
                {
                    if (isStart)
                    {
                        if (x >= 0 && x < boxView.Width)
                        {
                            if (x < Finger2.X)
                            {
                                point.Y = 0;
                                boxView.TranslationY = point.Y;
                                Finger1 = new Rectangle(x, point.Y, Width, Height);

                                StartTrimBounds = new Rectangle(Finger1.X, 0, BoxViewWidth, BoxViewHeight);

                                PlayCursorBounds = StartTrimBounds;

                                TrimmedBounds = new Rectangle(StartTrimBounds.X, 0, EndTrimBounds.X - StartTrimBounds.X, BoxViewHeight);

                            }
                        }
                    }
                    else
                    {
                        // The end mark must stay 20 short of the layout's right edge, since 40 -
                        // 10 - 10 = 20. A 400-wide layout therefore accepts X from 0 up to, but
                        // not including, 380.
                        if (x >= 0 && x < boxView.Width - (CutterWidth - LeftAlignCutter - RightAlignCutter))
                        {
                            if (Finger1.X < x)
                            {

                                point.Y = 0;
                                boxView.TranslationY = point.Y;
                                Finger2 = new Rectangle(x, point.Y, Width, Height);

                                EndTrimBounds = new Rectangle(Finger2.X, 0, BoxViewWidth, BoxViewHeight);

                                TrimmedBounds = new Rectangle(StartTrimBounds.X, 0, EndTrimBounds.X - StartTrimBounds.X, BoxViewHeight);

                            }
                        }
                    }
                }
                else
                {
                    if (isStart)
                    {
                        if (x >= 0 && x < boxView.Width)
                        {
                            if (x < Finger2.X)
                            {
                                point.Y = 0;
                                boxView.TranslationY = point.Y;
                                Finger1 = new Rectangle(x, point.Y, Width, Height);

                                StartTrimBounds = new Rectangle(Finger1.X, 0, BoxViewWidth, BoxViewHeight);

                                PlayCursorBounds = StartTrimBounds;

                                TrimmedBounds = new Rectangle(StartTrimBounds.X, 0, EndTrimBounds.X - StartTrimBounds.X, BoxViewHeight);

                            }
                        }
                    }
                    else
                    {
                        if (x >= 0 && x < boxView.Width - (CutterWidth - LeftAlignCutter - RightAlignCutter))
                        {
                            if (Finger1.X < x)
                            {

                                point.Y = 0;
                                boxView.TranslationY = point.Y;
                                Finger2 = new Rectangle(x, point.Y, Width, Height);

                                EndTrimBounds = new Rectangle(Finger2.X, 0, BoxViewWidth, BoxViewHeight);

                                TrimmedBounds = new Rectangle(StartTrimBounds.X, 0, EndTrimBounds.X - StartTrimBounds.X, BoxViewHeight);

                            }
                        }
                    }
                }


                // Example: with TrimViewWidth 440 and a start X of 100, the result is 100*100/400
                // = 25 percent.
                StartPercentage = (StartTrimBounds.X * 100) / (trimViewWidth - 40);
                EndPercentage = (EndTrimBounds.X * 100) / (trimViewWidth - 40);

                if (e.State == GestureRecognizerState.Ended)
                {
                    // With a 120-second track, 25 percent gives a start time of 30 seconds and the
                    // label 0:30. The m\:ss format shows only minutes and seconds, so any hours
                    // are left out.
                    TrimStartTime = (float)(Item.TrackDuration * StartPercentage / 100);
                    TrimEndTime = (float)(Item.TrackDuration * EndPercentage / 100);
                    TrimStartTimeLabel = TimeSpan.FromSeconds(TrimStartTime).ToString(@"m\:ss");
                    TrimEndTimeLabel = TimeSpan.FromSeconds(TrimEndTime).ToString(@"m\:ss");
                    Item.TrimFileDuration = TrimEndTime - TrimStartTime;
                    // Flags that Crop must cut again and that the marks no longer cover the whole
                    // file, then stops playback and resets the play icon.
                    NewTrim = true;
                    Loaded = false;
                    HandleMediaFinishedEventHandler(null, null);
                }
            }
            catch { }
        }

        public Command BackCommand => new Command(async () =>
        {
            await IXRIREX_NAV_PAGE.PopAsync();
        });

        /// <summary>
        /// Toggles playback, building a new Command on each read. A pending mark change is cropped
        /// first. The icon currently shown decides the branch. With the play icon showing, the icon
        /// switches to pause, the handlers are removed and re-added so each fires once, and the
        /// trimmed file plays. Otherwise playback stops through the finished handler.
        /// </summary>
        public Command PlayCommand => new Command(async () =>
        {
            if (NewTrim)
            {
                await Crop();
            }
            if (PlaySource == PlayOffSvg)
            {
                PlaySource = PlayOnSvg;
                MediaPlayer.MediaFinished -= HandleMediaFinishedEventHandler;
                MediaPlayer.MediaFinished += HandleMediaFinishedEventHandler;
                MediaPlayer.PlayingChanged -= HandleMediaPlayingChangedEventHandler;
                MediaPlayer.PlayingChanged += HandleMediaPlayingChangedEventHandler;
                await MediaPlayer.Play(Item.TrimFile);
            }
            else
            {
                HandleMediaFinishedEventHandler(null, null);
            }
        });

        /// <summary>
        /// Places the cursor inside the trimmed span by progress. With a start X of 50, a span 200
        /// wide and Progress 0.5, the cursor goes to X 150.
        /// </summary>
        private void HandleMediaPlayingChangedEventHandler(object sender, PlayingChangedEventArgs e)
        {
            PlayCursorBounds = new Rectangle(StartTrimBounds.X + (TrimmedBounds.Width * e.Progress),
                                                StartTrimBounds.Y,
                                                PlayCursorBounds.Width,
                                                StartTrimBounds.Height);
        }

        /// <summary>
        /// Makes sure a cropped file exists, stores the chosen part with its start and end times in
        /// SELECTED_FOR_RECORDING, pauses the player and leaves the page.
        /// </summary>
        public Command SaveCommand => new Command(async () =>
        {
            await Crop();
            var item = Converter.ToProjectPart(Item, 1);
            item.StartTime = TrimStartTime;
            item.EndTime = TrimEndTime;
            SELECTED_FOR_RECORDING = item;
            await MediaPlayer.Pause();
            await IXRIREX_NAV_PAGE.PopAsync();
        });

        /// <summary>
        /// Decides which file plays. Right after InitWave has reset the marks (Loaded), the whole
        /// local file is used as the trim file with no cutting. Otherwise the audio is cut only
        /// when no trim file exists yet or a mark has moved. In any other case the last trim file
        /// is reused.
        /// </summary>
        private async Task Crop()
        {
            if (Loaded)
            {
                Item.TrimFile = Item.LocalFile;
                Loaded = false;
                NewTrim = false;
            }
            else if (string.IsNullOrWhiteSpace(Item.TrimFile) || NewTrim)
            {
                UserDialogs.Instance.ShowLoading("Cropping...", MaskType.Black);
                Item.TrimFile = await AudioTrimService.Trim(Item, TrimStartTime, TrimEndTime);
                UserDialogs.Instance.HideLoading();
                NewTrim = false;
            }
        }

        /// <summary>
        /// Also called directly with null arguments to stop playback and reset the icon. It is
        /// async void, so callers do not wait for Stop to finish.
        /// </summary>
        private async void HandleMediaFinishedEventHandler(object sender, MediaFinishedEventArgs e)
        {
            await MediaPlayer.Stop();
            PlaySource = PlayOffSvg;
        }

        /// <summary>
        /// Every appearance forces a full mark reset, whatever trim file already exists.
        /// </summary>
        public override void OnViewAppearing()
        {
            InitWave(true);
        }

        /// <summary>
        /// Always stops playback first. When there is no trim file, or the call comes from
        /// appearing, it puts the start mark at X 0 and the end mark CutterWidth short of the
        /// screen width, so a 400-wide screen puts it at 360. It then derives percentages, times
        /// and labels the same way UpdateMarks does.
        /// </summary>
        private void InitWave(bool fromAppearing = false)
        {
            HandleMediaFinishedEventHandler(null, null);
            // When fromAppearing is true this block runs even if Item is null, yet it reads
            // Item.TrackDuration, so Init must come before the view appears.
            if (string.IsNullOrWhiteSpace(Item?.TrimFile) || fromAppearing)
            {
                Finger1 = new Rectangle(0, .1, Width, Height);
                Finger2 = new Rectangle(AppHelper.ScreenSize.Width - CutterWidth, .1, Width, Height);
                StartTrimBounds = new Rectangle(Finger1.X, 0, BoxViewWidth, BoxViewHeight);
                EndTrimBounds = new Rectangle(Finger2.X, 0, BoxViewWidth, BoxViewHeight);
                TrimmedBounds = new Rectangle(StartTrimBounds.X, 0, EndTrimBounds.X - StartTrimBounds.X, BoxViewHeight);
                StartPercentage = (StartTrimBounds.X * 100) / (trimViewWidth - 40);
                EndPercentage = (EndTrimBounds.X * 100) / (trimViewWidth - 40);
                TrimStartTime = (float)(Item.TrackDuration * StartPercentage / 100);
                TrimEndTime = (float)(Item.TrackDuration * EndPercentage / 100);
                TrimStartTimeLabel = TimeSpan.FromSeconds(TrimStartTime).ToString(@"m\:ss");
                TrimEndTimeLabel = TimeSpan.FromSeconds(TrimEndTime).ToString(@"m\:ss");
                Item.TrimFileDuration = TrimEndTime - TrimStartTime;
                // Lets the next Crop use the local file uncut.
                Loaded = true;
            }
        }

        /// <summary>
        /// Detaches the player handlers and moves both marks to X 0, so the trimmed span has zero
        /// width until the next InitWave. Loaded is cleared, so Crop no longer falls back to the
        /// local file.
        /// </summary>
        public override void OnViewDisappearing()
        {
            MediaPlayer.MediaFinished -= HandleMediaFinishedEventHandler; //Deregister from the event
            MediaPlayer.PlayingChanged -= HandleMediaPlayingChangedEventHandler;
            Finger1 = new Rectangle(0, .1, Width, Height);
            Finger2 = new Rectangle(0, .1, Width, Height);
            StartTrimBounds = new Rectangle(Finger1.X, 0, BoxViewWidth, BoxViewHeight);
            EndTrimBounds = new Rectangle(Finger2.X, 0, BoxViewWidth, BoxViewHeight);
            TrimmedBounds = new Rectangle(StartTrimBounds.X, 0, EndTrimBounds.X - StartTrimBounds.X, BoxViewHeight);
            Loaded = false;
        }
    }
}
