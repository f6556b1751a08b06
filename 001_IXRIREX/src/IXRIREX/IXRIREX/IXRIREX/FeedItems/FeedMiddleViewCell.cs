/*
 * Builds the media part of a feed entry: a tappable track poster with a faded bar over its bottom
 * edge, a loading spinner, a "now playing" indicator and a progress bar directly under the poster.
 * When the binding context changes, the poster's source and size are copied from the bound
 * FeedItem. Tapping the poster or the bar calls Play, which either starts this item's stream or
 * pauses the player. Player events arrive through MessagingCenter on keys built as "player-event"
 * plus a PlayerState. Only the cell whose item's streaming URL matches the event updates its
 * progress, indicator and spinner.
 */
using System;
using Xamarin.Forms;
using XLabs.Enums;

using XLabs.Forms.Controls;
using FFImageLoading.Transformations;
using System.Threading.Tasks;
using XLabs.Ioc;
using Plugin.MediaManager.Abstractions;
using TwinTechs.Example;
using XLabs;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Services;
using Plugin.MediaManager.Forms;
using FFImageLoading.Forms;
using Plugin.MediaManager.Abstractions.Enums;
using PushNotification.Plugin.Abstractions;
using Plugin.MediaManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace IXRIREX
{
    public class FeedMiddleViewCell : ContentView {

        IIxrirexRestClient RestClient { get; set; }
        IMediaManager MediaPlayer { get; set; }

        
        CachedImageButton TrackPosterImage { get; set; }
        Button PlayPauseButton { get; set; }
        IxrirexIconButton CartButton { get; set; }
        BoxView ProgressBarProgress { get; set; }
        ProgressBar ProgressBarProgress2 { get; set; }
        ActivityIndicator LoadingIndicator { get; set; }
        IxrirexIconButton PlayingBlinker { get; set; }

        FeedItem Item { get; set; }

        /// <summary>
        /// The base call and all poster updates are queued onto the main thread. Any exception
        /// inside is caught and not rethrown, so the poster keeps whatever it showed before.
        /// </summary>
        protected override void OnBindingContextChanged() {
            Device.BeginInvokeOnMainThread( () => {
                try {
                    base.OnBindingContextChanged();

                    // The cast yields null for anything that is not a FeedItem, and then nothing
                    // changes. The message handlers and Play also read Item, so it must be set
                    // before they act on this cell.
                    Item = this.BindingContext as FeedItem;
                    if(Item != null) {
                        // A null or whitespace URL falls back to not_found.jpg. The height, width
                        // and item-specific error placeholder are only applied when a URL is
                        // present.
                        if(!string.IsNullOrWhiteSpace(Item.TrackPosterUrl)) {
                            this.TrackPosterImage.Source = Item.TrackPosterUrl;
                            this.TrackPosterImage.ErrorPlaceholder = Item.TrackPosterUrlFallback;
                            this.TrackPosterImage.HeightRequest = Item.TrackPosterImageHeight;
                            this.TrackPosterImage.WidthRequest = Item.TrackPosterImageWidth;
                        }
                        else {
                            this.TrackPosterImage.Source = "not_found.jpg";
                        }
                    }

                } catch(Exception) {
                    
                }
            });
        }

        public FeedMiddleViewCell(IIxrirexRestClient rest, IMediaManager audio, Pages previousPageIndex = Pages.HOME) {

            this.RestClient = rest;
            this.MediaPlayer = audio;

            double feedPadding = IxrirexConstants.ToPixels(24);
            RelativeLayout vertReltv = new RelativeLayout() {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            LoadingIndicator = new ActivityIndicator() {
                Scale = 3,
                Color = Color.White,
                IsRunning = false
            };

            MessagingCenter.Subscribe<MessagingPage, string>(this, "player-event" + PlayerState.Play, (sender, url) => {
            });

            // The message carries the stream URL and a progress value. The null check covers
            // events that arrive before any item is bound.
            MessagingCenter.Subscribe<MessagingPage, Tuple<string, float>>(this, "player-event" + PlayerState.Progress, (sender, p) => {
                if(Item != null && p.Item1.Equals(this.Item.TrackStreamingUrl)) {
                    Device.BeginInvokeOnMainThread( async () => {
                        ProgressBarProgress2.Progress = p.Item2;

                        PlayingBlinker.IsVisible = true;
                        // Each progress tick toggles the indicator between fully visible and
                        // hidden over 300 ms. A tick that lands mid-fade sees an opacity that is
                        // neither 0 nor 1, so no second fade starts.
                        if (PlayingBlinker.Opacity == 1) {
                            await PlayingBlinker.FadeTo(0, 300, Easing.SinInOut);
                        }
                        else if (PlayingBlinker.Opacity == 0) {
                            await PlayingBlinker.FadeTo(1, 300, Easing.SinInOut);
                        }

                        // The first progress event for this item stops the spinner that Play
                        // started.
                        if (LoadingIndicator.IsRunning) {
                            LoadingIndicator.IsRunning = false;
                        }
                    });
                }
            });

            MessagingCenter.Subscribe<MessagingPage, string>(this, "player-event" + PlayerState.Stop, (sender, url) => {
                Device.BeginInvokeOnMainThread( () => {
                    // On stop, only the matching cell resets its bar to 0 and hides the indicator.
                    if(Item != null && Item.TrackStreamingUrl.Equals(url)) {
                        this.ProgressBarProgress2.Progress = 0;
                        PlayingBlinker.IsVisible = false;
                    }
                });
            });

            // With RetryCount set to 0, the poster load is attempted once, with loading.jpg shown
            // while it loads.
            this.TrackPosterImage = new CachedImageButton() {
                Aspect = Aspect.AspectFit,

                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250,

                TransparencyEnabled = false,
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
            };
            TrackPosterImage.Clicked += async (object sender, EventArgs e) => {
                await Play();
            };
            vertReltv.Children.Add(
                TrackPosterImage,
                Constraint.Constant(0),
                Constraint.Constant(0)
            );

            var fadedbar = new FastImageButton() {
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromFile("fadedBar5.png"),

                HeightRequest = 60,
                Opacity = 0.8,
            };
            fadedbar.Clicked += async (object sender, EventArgs e) => {
                await Play();
            };
            // The bar's width is bound to the item's TrackPosterImageWidth so it spans the poster.
            // Its y is the poster height minus 60, so for a 300-high poster the 60-high bar starts
            // at 240 and ends at the poster's bottom.
            fadedbar.SetBinding(WidthRequestProperty, "TrackPosterImageWidth");
            vertReltv.Children.Add(fadedbar,
                Constraint.Constant(0),
                Constraint.RelativeToView(TrackPosterImage, (parent, sibling) => {
                    return sibling.Height - 60;
                })
            );

            /**
             * Loading Indictor on top of Full Art 
             */
            vertReltv.Children.Add(LoadingIndicator, 
                Constraint.RelativeToView(TrackPosterImage, (parent, sibling) =>
                {
                    // These constraints put the spinner's top-left corner, not its centre, at the
                    // poster's midpoint: a 320×240 poster gives (160, 120).
                    return sibling.Width / 2;
                }),
                Constraint.RelativeToView(TrackPosterImage, (parent, sibling) =>
                {
                    return sibling.Height / 2;
                })
            );

            PlayingBlinker = new IxrirexIconButton() {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderRadius = 15,
                IconSize = 25,
                Icon = "\uF028",
                IconColor = Color.White,
                IsVisible = false
            };
            vertReltv.Children.Add(PlayingBlinker,
                Constraint.RelativeToView(TrackPosterImage, (parent, sibling) => {
                    // The indicator sits in the poster's top-right corner: x is the width minus
                    // 35, so a 320-wide poster gives 285, and y is 0.
                    return sibling.Width - 35;
                }),
                Constraint.RelativeToView(TrackPosterImage, (parent, sibling) => {
                    return 0;
                })
            );

            CartButton = new IxrirexIconButton() {
                Icon = "\uF07A",
                IconColor = Color.White,
                BackgroundColor = Color.Transparent,
                IconSize = IxrirexConstants.ToPixelsFloat(48),
                Orientation = ImageOrientation.ImageToLeft
            };

            ProgressBarProgress2 = new ColorProgressBar() {
                Progress = 0,
                BarBackColor = Color.FromHex("#DDDDDD"),
                BarColor = IxrirexConstants.IXRIREX_GREEN,
                WidthRequest = AppHelper.ScreenSize.Width
            };
            vertReltv.Children.Add(ProgressBarProgress2, 
                Constraint.Constant(0),
                Constraint.RelativeToView(TrackPosterImage, (parent, sibling) =>
                {
                    // The progress bar's y equals the poster height, so it sits directly under the
                    // poster at full screen width.
                    return sibling.Height;
                })
            );

            Content = vertReltv;
        }


        /// <summary>
        /// Toggles playback for this cell's item, based on IxrirexConstants.IsCurrentUrlPlaying
        /// with the item's stream URL. If that URL is not the one playing, shared state is set and
        /// playback starts; otherwise the player is paused.
        /// </summary>
        async Task Play() {
            if (!IxrirexConstants.IsCurrentUrlPlaying(Item.TrackStreamingUrl, MediaPlayer)) {
                IxrirexConstants.CURRENT_RADIO = "Feed";

                LoadingIndicator.IsRunning = true;

                // CURRENT_RADIO and NOW_PLAYING are set before the awaited start.
                // CURRENT_PLAYING_TYPE is only set after MediaPlayer.Play completes.
                IxrirexConstants.NOW_PLAYING = this.Item;
                // The stored streaming URL is first turned into an absolute URL through the REST
                // client, and only then handed to the player.
                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(Item.TrackStreamingUrl, RestClient));

                IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Feed;

            }
            else {
                await MediaPlayer.Pause();
            }
        }

    }
}
