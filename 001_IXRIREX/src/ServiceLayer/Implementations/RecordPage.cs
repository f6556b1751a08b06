/*
 * Shows a camera preview over a blurred poster of the now-playing track and records a clip of up
 * to about 90 seconds while that track plays. All wiring is in the constructor, and its event
 * handlers share closure locals. A record click starts a 3-second countdown, and when it ends the
 * track starts through play() and the camera begins recording. A one-second tick timer, started on
 * each Appearing, counts the record label down and stops recording at zero. Disappearing sets
 * recordClosed to end that tick timer and bumps countdownToken to cancel any pending countdown
 * timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using TwinTechs.Controls;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs.Platform.Services.Media;

namespace IXRIREX
{
    /// <summary>
    /// The page implements IAnimationPage so its PageAnimation is used when it is pushed or popped,
    /// and its two animation callbacks do nothing.
    /// </summary>
    public class RecordPage : XLabs.Forms.Mvvm.BaseView, IAnimationPage
    {
        /// <summary>
        /// Fills the whole layout as the backdrop, and its Source is set to the now-playing poster
        /// on each Appearing.
        /// </summary>
        public FastImage TrackPosterBlurImage { get; set; }
        private IxrirexCameraView Camera;

        /// <summary>
        /// Holds false when the device has no camera or cannot take video, and then the record and
        /// flip buttons are created disabled.
        /// </summary>
        public bool HasCamera { get; set; }

        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50) { IsVisible = false };

        /// <summary>
        /// Uses the shared view-model instance, so this page drives the same media player as the
        /// rest of the app.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        public IPageAnimation PageAnimation { get; } = new FadePageAnimation()
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };

        public RecordPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;

            // The page plays audio through the view model's player rather than one of its own, so
            // pausing here also pauses playback that started elsewhere.
            MediaPlayer = _vm.MediaPlayer;

            NavigationPage.SetHasNavigationBar(this, false);
            HasCamera = CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported;
            IxrirexIconButton FlipCameraButton = new IxrirexIconButton()
            {
                IconFontName = "Ionicons",
                Icon = "\uf49e",
                IconColor = Color.White,
                IconSize = 35,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                IsEnabled = HasCamera,
            };

            // Opens on the front camera, and the flip button toggles between Front and Rear.
            Camera = new IxrirexCameraView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Camera = CameraDevice.Front
            };

            FlipCameraButton.Clicked += (sender, e) =>
            {
                if (Camera.Camera == CameraDevice.Front)
                {
                    Camera.Camera = CameraDevice.Rear;
                }
                else
                {
                    Camera.Camera = CameraDevice.Front;
                }
            };

            TrackPosterBlurImage = new FastImage()
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = AppHelper.ScreenSize.Height,
                WidthRequest = AppHelper.ScreenSize.Width,
            };


            RelativeLayout recordLayout = new RelativeLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Children added later draw on top, so the order here is poster, then blur, then
            // camera, then controls.
            recordLayout.Children.Add(TrackPosterBlurImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Height;
                }));

            recordLayout.Children.Add(new BlurBox(),
                   Constraint.Constant(0),
                   Constraint.Constant(0),
                   Constraint.RelativeToParent(parent =>
                   {
                       return parent.Width;
                   }),
                   Constraint.RelativeToParent(parent =>
                   {
                       return parent.Height;
                   }));

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the preview is pushed down 20 units only on iOS.
            recordLayout.Children.Add(Camera,
                Constraint.Constant(0),
                Constraint.Constant(Device.OnPlatform<int>(20, 0, 0)),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    // Leaves a 150-unit strip below the preview, where the record button sits 30
                    // units under the camera's bottom edge.
                    return parent.Height - 150;
                }));

            // Puts the 35x35 flip button near the preview's bottom-right corner; on a 375-wide,
            // 500-high preview it lands at x 330, y 465.
            recordLayout.Children.Add(FlipCameraButton,
                Constraint.RelativeToView(Camera, (parent, sibling) =>
                {
                    return sibling.Width - 45;
                }),
                Constraint.RelativeToView(Camera, (parent, sibling) =>
                {
                    return sibling.Height - 35;
                }),
                Constraint.Constant(35),
                Constraint.Constant(35)
            );

            Label CountDownLabel = new Label()
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 120,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Subtracting 65, half of the 130 box, centres the countdown horizontally; the
            // vertical offset of 55 places the box 10 units below true centre.
            recordLayout.Children.Add(CountDownLabel,
                Constraint.RelativeToView(Camera, (parent, sibling) =>
                {
                    return (sibling.Width / 2) - 65;
                }),
                Constraint.RelativeToView(Camera, (parent, sibling) =>
                {
                    return (sibling.Height / 2) - 55;
                }),
                Constraint.Constant(130),
                Constraint.Constant(130)
            );

            // The text must stay ":" followed by an integer, because the tick timer strips the
            // first character and parses the rest.
            XLabs.Forms.Controls.ExtendedLabel RecordTimeLabel = new XLabs.Forms.Controls.ExtendedLabel()
            {
                Text = ":90",
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };



            recordLayout.Children.Add(RecordTimeLabel,
                Constraint.RelativeToView(Camera, (parent, sibling) =>
                {
                    return sibling.Width - 30;
                }),
                 Constraint.RelativeToView(Camera, (parent, sibling) =>
                 {
                     return sibling.Bounds.Top + 10;
                 }),
                 Constraint.Constant(30),
                 Constraint.Constant(20)
            );

            // Set only by the countdown's final timer and cleared by save, back or timeout, this
            // flag tells the tick timer whether to count down.
            bool startRecordTimer = false;
            // Each new countdown takes the next value, and timers holding an older value stop
            // themselves; Disappearing also bumps it to cancel a countdown in flight.
            int countdownToken = 0;
            XLabs.Forms.Controls.ExtendedButton RecordButton = new XLabs.Forms.Controls.ExtendedButton()
            {
                Text = "Record",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent,
                BorderColor = IxrirexConstants.IXRIREX_GREEN,
                BorderWidth = 2,
                IsEnabled = HasCamera,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 100,
                BorderRadius = 5,
            };

            // Camera.Recording picks the action: false starts a countdown and true saves. A second
            // click during a countdown is still treated as a start, so it begins a new countdown
            // and the older one is dropped through the token.
            RecordButton.Clicked += (async (sender, e) =>
            {
                if (Camera.Recording == false)
                {
                    var token = ++countdownToken;
                    // Fires once after 3.2 seconds, a little before the third 1.2-second tick
                    // clears the label, to start the track and recording together.
                    Device.StartTimer(TimeSpan.FromSeconds(3.2), () =>
                    {
                        // A mismatch means another click or a Disappearing came after this
                        // countdown started, so the track does not start.
                        if (token != countdownToken)
                        {
                            return false;
                        }
                        play(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl);
                        Camera.Recording = true;

                        startRecordTimer = true;
                        RecordButton.BorderColor = IxrirexConstants.IXRIREX_RED;
                        RecordButton.TextColor = IxrirexConstants.IXRIREX_RED;
                        RecordButton.Text = "Save";

                        return false;
                    });

                    CountDownLabel.Text = "3";

                    // Repeats every 1.2 seconds while it returns true. Trace: at 1.2 s "3" fades
                    // to "2", at 2.4 s "2" to "1", and at 3.6 s "1" is cleared and the timer ends.
                    Device.StartTimer(TimeSpan.FromSeconds(1.2), () =>
                    {
                        // This check must come before int.Parse, because Disappearing sets the
                        // label to "" and parsing that would throw.
                        if (token != countdownToken)
                        {
                            return false;
                        }
                        var seconds = int.Parse(CountDownLabel.Text);
                        if (seconds > 1)
                        {
                            // The animation runs on the main thread and awaits each fade, so the
                            // new digit appears about 500 ms after the tick that parsed the old
                            // one.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CountDownLabel.ScaleTo(10, 250, Easing.CubicIn);
                                await CountDownLabel.FadeTo(0, 500, Easing.CubicOut);

                                // Decrements the captured local and writes it back, so the next
                                // tick parses the new digit from the label.
                                CountDownLabel.Text = $"{--seconds}";

                                CountDownLabel.ScaleTo(1, 250, Easing.CubicIn);
                                await CountDownLabel.FadeTo(1, 500, Easing.CubicIn);

                            });

                            return true;
                        }
                        else
                        {
                            CountDownLabel.Text = "";
                            return false;
                        }
                    });
                }
                else
                {
                    // Saving resets the button and the label to ":90" and pauses the track; the
                    // tick timer keeps running and takes the idle branch from here on.
                    Camera.Recording = false;
                    startRecordTimer = false;
                    RecordButton.Text = "Record";
                    RecordButton.BorderColor = IxrirexConstants.IXRIREX_GREEN;
                    RecordButton.TextColor = IxrirexConstants.IXRIREX_GREEN;
                    RecordTimeLabel.Text = ":90";

                    await this.MediaPlayer.Pause();
                }
            });

            IxrirexIconButton BackButton = new IxrirexIconButton()
            {
                IconFontName = IxrirexConstants.FONT_IONICONS,
                Icon = "\uf129",
                IconColor = Color.White,
                IconSize = 25,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
            };

            // Resets the same state as save before popping the app-wide navigation page; the
            // Disappearing that follows the pop cancels any countdown still pending.
            BackButton.Clicked += async (sender, e) =>
            {
                RecordButton.Text = "Record";
                RecordButton.BorderColor = IxrirexConstants.IXRIREX_GREEN;
                RecordButton.TextColor = IxrirexConstants.IXRIREX_GREEN;
                RecordTimeLabel.Text = ":90";
                await this.MediaPlayer.Pause();
                startRecordTimer = false;
                Camera.Recording = false;
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
            };

            recordLayout.Children.Add(BackButton,
                    Constraint.Constant(5),
                    Constraint.RelativeToView(Camera, (parent, sibling) =>
                        {
                            return sibling.Bounds.Top;
                        })
                );


            var RecordButtonLayout = new StackLayout()
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { RecordButton, },
            };

            // The width is the full screen width, and the null height constraint lets the stack
            // size itself to the button.
            recordLayout.Children.Add(RecordButtonLayout,
                Constraint.Constant(0),
                Constraint.RelativeToView(Camera, (parent, view) =>
                    {
                        return view.Height + 30;
                    }),
                Constraint.Constant(AppHelper.ScreenSize.Width),
                null);

            this.Content = recordLayout;

            // Shared by the Appearing and Disappearing handlers; while true, the tick timer
            // returns false and is no longer scheduled.
            bool recordClosed = false;
            this.Disappearing += (object sender, EventArgs e) =>
            {
                recordClosed = true;
                countdownToken++;
                CountDownLabel.Text = "";
            };


            // Does nothing when no track is playing now, so no tick timer starts and the record
            // button only runs its countdown.
            this.Appearing += async (object sender, EventArgs e) =>
            {
                if (IxrirexConstants.NOW_PLAYING != null)
                {
                    recordClosed = false;

                    // Pauses the current playback on entry, so the track is heard again only when
                    // recording starts through play().
                    if (_vm.IsPlaying)
                    {
                        await MediaPlayer.Pause();
                    }

                    TrackPosterBlurImage.Source = IxrirexConstants.NOW_PLAYING.TrackPosterUrl;

                    // Ticks once a second and keeps going by returning true, whether recording or
                    // idle, until recordClosed ends it.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (recordClosed == false)
                        {
                            // The red "Save" styling is applied again on every recording tick,
                            // matching what the countdown timer set when recording began.
                            if (startRecordTimer)
                            {
                                RecordButton.Text = "Save";
                                RecordButton.BorderColor = IxrirexConstants.IXRIREX_RED;
                                RecordButton.TextColor = IxrirexConstants.IXRIREX_RED;
                                // For ":90" Substring(1) gives "90", so the value parsed is 90.
                                var remainingTime = int.Parse(RecordTimeLabel.Text.Substring(1)); // Strip ':'
                                if (remainingTime > 0)
                                {
                                    // The check runs before the decrement, so the tick that reads
                                    // 9 turns the text red and shows ":8"; from ":90" it takes 90
                                    // ticks to reach ":0".
                                    if (remainingTime < 10)
                                    {
                                        RecordTimeLabel.TextColor = IxrirexConstants.IXRIREX_RED;
                                    }
                                    remainingTime--;
                                    RecordTimeLabel.Text = $":{remainingTime}";
                                    return true;
                                }
                                else
                                {
                                    // On the tick after ":0", about 91 seconds in, recording
                                    // stops, the track pauses and the label returns to ":90".
                                    RecordTimeLabel.TextColor = Color.White;
                                    RecordButton.Text = "Record";
                                    RecordButton.BorderColor = IxrirexConstants.IXRIREX_GREEN;
                                    RecordButton.TextColor = IxrirexConstants.IXRIREX_GREEN;
                                    RecordTimeLabel.Text = ":90";
                                    Camera.Recording = false;
                                    startRecordTimer = false;
                                    MediaPlayer.Pause();
                                    return true;
                                }

                            }
                            else
                            {
                                // Only the text colour and button label are reset while idle, and
                                // the border colour is left as it is.
                                RecordTimeLabel.TextColor = Color.White;
                                RecordButton.Text = "Record";

                                return true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    });

                    // Mix panel ....
                    MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent()
                    {
                        EventType = IxrirexMixEventType.Screen,
                        Properties = new Dictionary<string, object>()
                        {
                            { "page", "record" }
                        }
                    });
                }
            };
        }

        /// <summary>
        /// base.OnDisappearing raises the Disappearing event, so the handler in the constructor
        /// runs before the collection.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            System.GC.Collect();
        }


        /// <summary>
        /// Runs only when the playlist has items: it resolves the URL to an absolute streaming URL,
        /// plays it as remote audio, then counts the play. The method is async void, so the
        /// countdown timer that calls it does not wait for any of this.
        /// </summary>
        async void play(string url)
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {
                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), MediaFileType.Audio, ResourceAvailability.Remote);

                try
                {
                await Task.Run(async () =>
                {


                    // Matches the playlist entry by its streaming URL, so only the first match has
                    // its count raised, and nothing happens when none match.
                    var oldItem = IxrirexConstants.PLAY_LIST.Where(F => F.TrackStreamingUrl.Equals(url)).FirstOrDefault();
                    if (oldItem != null)
                    {
                        // Fetches the stored media by the entry's FeedItemId, raises its Plays
                        // count and saves it back. It also raises the local NumberOfPlays so the
                        // list shows the new count without reloading.
                        var media = await RestClient.GetMedia(new Media
                        {
                            Id = oldItem.FeedItemId
                        });

                        media.Plays++;
                        oldItem.NumberOfPlays++;

                        await RestClient.SaveMedia(media); // Save to database ...


                    }
                });
                }
                catch (Exception ex)
                {
                    // Only failures inside the counting task are caught and written to debug
                    // output; the Play call sits before the try.
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            }
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Assigned in the constructor from the view model's player and used by play(), save, back,
        /// timeout and Appearing.
        /// </summary>
        private Plugin.MediaManager.Abstractions.IMediaManager MediaPlayer;
    }
}
