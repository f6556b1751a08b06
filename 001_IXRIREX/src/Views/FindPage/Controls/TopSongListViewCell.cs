/*
 * Renders one row of a ranked song list and lets the user start or pause that song from the row.
 * InitializeCell builds the view tree once: a position number, square artwork with a play/pause
 * overlay, title, artist, play and like counts, a privacy label and an options button. SetupCell
 * fills the row from the bound Song and picks the overlay icon from the static NOW_PLAYING_SONG
 * and the shared view model's IsPlaying flag. Playback goes through the view model's media player,
 * and rows coordinate through MessagingCenter so that starting one row pauses the row that was
 * playing before.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager.Abstractions;
using TwinTechs.Controls;
using TwinTechs.Example;
using Xamarin.Forms;


using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Implementations;



using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Messages;

namespace IXRIREX {
    public class TopSongListViewCell : FastCell {
        /// <summary>
        /// Resolved when the cell is constructed; Play uses it to turn a song's streaming path into
        /// an absolute URL.
        /// </summary>
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;

        /// <summary>
        /// View model returned by GetInstance; it supplies the media player and the IsPlaying flag
        /// that SetupCell reads.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        public CachedImageButton SongImage { get; set; }
        public SvgCachedImageButton PlayImage { get; set; }
        public Label NameLabel { get; set; }
        public Label SubNameLabel { get; set; }
        public Label PrivacyLabel { get; set; }
        public Label CellNoLabel { get; set; }
        public StackLayout PlaysLayout { get; set; }
        public StackLayout LikesLayout { get; set; }
        public StackLayout PlaysLikesLayout { get; set; }
        public Label PlaysLabel { get; set; }
        public Label LikesLabel { get; set; }
        public ContentViewButton OptionsButtonView { get; set; }

        /// <summary>
        /// Set by SetupCell from BindingContext, and null whenever the context is not a Song.
        /// </summary>
        public Song Item { get; set; }

        public TopSongListViewCell() {

            MediaPlayer = CrossMediaManager.Current;
            // Replaces the first assignment, so the cell plays through the view model's player
            // rather than CrossMediaManager.Current.
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

        }

        /// <summary>
        /// Shows the pause icon, then registers a handler that runs once: the next
        /// "pause-from-song-cell" message resets this row and removes the handler. The url comes
        /// from the song's feed-item form; a null Item gives Play a null url.
        /// </summary>
        private async void activatePlay() {
            PlayImage.Source = IxrirexConstants.PAUSEWITHTRANSPERENTCIRCLEIMG;
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-song-cell", (sender) => {
                activatePause();
                MessagingCenter.Unsubscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-song-cell");
            });
            await Play(Item?.ToFeedItemFromSong()?.TrackStreamingUrl);
        }

        /// <summary>
        /// Restores the play icon, then pauses the player through Pause, which also clears
        /// NOW_PLAYING_SONG.
        /// </summary>
        private async void activatePause() {
            PlayImage.Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG;
            await Pause();
        }

        /// <summary>
        /// Shared by the artwork and the overlay. The current icon stands for the state: the play
        /// icon means this row is idle and should start, and any other icon means it should pause.
        /// </summary>
        private async void PlayPaueTGR_Tapped(object sender, EventArgs e) {
            try {
                // A song with no stream file name shows an alert and changes nothing.
                if (Item?.Media?.Stream?.Filename == null) {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "song is not available.", "OK");
                    return;
                }
                // The overlay's Source is read as an SvgImageSource and its ImageSource compared
                // with the play-icon constant.
                if (((SvgImageSource)((CachedImage)PlayImage).Source).ImageSource == IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG) {
                    // Sent before activatePlay subscribes, so only the row that was playing
                    // earlier receives it and this row does not pause itself. "pause-beat" is also
                    // sent so its subscribers pause.
                    MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-song-cell");
                    MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-beat");

                    activatePlay();
                } else {
                    activatePause();
                }
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Runs once per cell instance; values that change with each bound Song are set in
        /// SetupCell.
        /// </summary>
        protected override void InitializeCell() {
            // Four columns: position, artwork, text (the star column takes the remaining width)
            // and options.
            Grid GridDataBars = new Grid {
                ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    },
                RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 5,
                Padding = new Thickness(5, 10, 10, 5),
            };

            CellNoLabel = new Label {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                WidthRequest = AppHelper.ScreenSize.Width / 9,
            };
            // Binds to the whole context through IndexConverter, with Parent passed as the
            // converter parameter, to show the row's position.
            CellNoLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.TwoWay, new Converter.IndexConverter(), Parent));

            // Artwork is square at one fifth of the screen width, so a 360-unit screen gives 72×72
            // and a 36×36 overlay.
            var imageWidth = AppHelper.ScreenSize.Width / 5;
            var imageHeight = imageWidth;
            SongImage = new CachedImageButton {
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
            };
            SongImage.SetBinding(CachedImage.SourceProperty, "ProjectImage.Filename", BindingMode.TwoWay, new Converter.IxrirexFileToImageUrlConverter());
            AbsoluteLayout.SetLayoutBounds(SongImage, new Rectangle(0, 0, imageWidth, imageHeight));
            // With PositionProportional only x and y are proportions; width and height stay
            // absolute units.
            AbsoluteLayout.SetLayoutFlags(SongImage, AbsoluteLayoutFlags.PositionProportional);

            var playWidth = imageHeight / 2;
            var playHeight = imageWidth / 2;
            PlayImage = new SvgCachedImageButton {
                Aspect = Aspect.AspectFit,
                Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HeightRequest = playHeight,
                WidthRequest = playWidth,
            };
            // A proportional position of 0.5,0.5 centres the overlay on the artwork.
            AbsoluteLayout.SetLayoutBounds(PlayImage, new Rectangle(0.5, 0.5, playWidth, playHeight));
            AbsoluteLayout.SetLayoutFlags(PlayImage, AbsoluteLayoutFlags.PositionProportional);
            PlayImage.Clicked += PlayPaueTGR_Tapped;
            SongImage.Clicked += PlayPaueTGR_Tapped;

            var imageLayout = new AbsoluteLayout {
                Children = {
                        SongImage,
                        PlayImage,
                    },
            };

            NameLabel = new Label {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Start,
            };
            // SetupCell also assigns Text directly from Item.Title.
            NameLabel.SetBinding(Label.TextProperty, "Title", BindingMode.TwoWay);

            SubNameLabel = new Label {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
            };


            // Hidden by default; its text and colour come from bindings rather than from
            // SetupCell.
            PrivacyLabel = new Label {
                TextColor = IxrirexConstants.IXRIREX_MID_RED,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = false,
            };
            PrivacyLabel.SetBinding(Label.TextProperty, "PrivacyText", BindingMode.TwoWay);
            PrivacyLabel.SetBinding(Label.TextColorProperty, "PrivacyTextColor", BindingMode.TwoWay);

            PlaysLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            PlaysLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                        new SvgCachedImage {
                            // The replace map recolours the icon's white fill to mid grey.
                            Source = new SvgImageSource(IxrirexConstants.PlayLargeOutlineIcon, 0, 0, true, new Dictionary<string, string> { { "#ffffff", IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY) } }),
                            HeightRequest = 12, WidthRequest = 12,
                            VerticalOptions = LayoutOptions.Center,
                        },
                        PlaysLabel,
                    },
            };

            LikesLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // Hidden by default, although SetupCell still fills LikesLabel.
            LikesLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false,
                Children = {
                        new SvgCachedImage { Source = IxrirexConstants.HeartOutlineIcon, HeightRequest = 12, WidthRequest = 12, VerticalOptions = LayoutOptions.Center, },
                        LikesLabel,
                    },
            };

            PlaysLikesLayout = new StackLayout {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                Children = {
                        PlaysLayout,
                        LikesLayout,
                    }
            };

            var contentLayout = new StackLayout {
                Spacing = 10,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                Children = {
                        NameLabel,
                        SubNameLabel,
                        PlaysLikesLayout,
                        PrivacyLabel,
                    },
            };

            // Hidden by default; the icon's "#fff" fill is replaced with a light grey.
            OptionsButtonView = new ContentViewButton {
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Content = new SvgCachedImage { HeightRequest = 25, WidthRequest = 25, Source = new SvgImageSource(IxrirexConstants.MOREFILLEDBLACKIMG, 0, 0, true, new Dictionary<string, string> { { "#fff", "#C0C0C0" } }), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, },
                IsVisible = false,
            };
            // Expects the binding context three parents up to be a ProfilePageSongsPageViewModel,
            // and passes it this row's Song.
            OptionsButtonView.Clicked += (sender, e) => {
                (((Parent.Parent.Parent).BindingContext as ProfilePageSongsPageViewModel)).ShowOptions((Song)BindingContext);
            };

            // Arguments are column then row; everything sits in row 0.
            GridDataBars.Children.Add(CellNoLabel, 0, 0);
            GridDataBars.Children.Add(imageLayout, 1, 0);
            GridDataBars.Children.Add(contentLayout, 2, 0);
            GridDataBars.Children.Add(OptionsButtonView, 3, 0);

            var viewLayout = new StackLayout {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5,
                Children = {
                        GridDataBars,
                        new BoxView { HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY},
                    }
            };

            this.View = viewLayout;

            // Each cell subscribes with itself as subscriber. A banner pause pauses the shared
            // player and clears NOW_PLAYING_SONG, but this handler does not reset the overlay
            // icon.
            MessagingCenter.Subscribe<MessagingPage>(this, "pause-from-banner", async (sender) => {
                await Pause();
                IxrirexConstants.NOW_PLAYING_SONG = null;
            });
        }

        /// <summary>
        /// Called on each bind and on recycling. A non-Song context returns early and leaves the
        /// previous contents in place.
        /// </summary>
        protected override void SetupCell(bool isRecycled) {

            Item = BindingContext as Song;
            if (Item == null)
                return;

            // Requests the image at size 320 through ToImageUrl; a missing image or file name sets
            // Source to null.
            SongImage.Source = Item.ProjectImage?.Filename?.ToImageUrl(320);
            NameLabel.Text = Item.Title;
            SubNameLabel.Text = Item.Artist?.NickName;
            LikesLabel.Text = IxrirexConstants.ToSimpleK(Item.Likes);
            // Plays and likes are both formatted by ToSimpleK; the plays text adds a fixed suffix.
            PlaysLabel.Text = IxrirexConstants.ToSimpleK(Item.Plays) + " Plays Yesterday";

            // When no song is recorded as playing, the icon is left unchanged, even on a recycled
            // cell.
            if (IxrirexConstants.NOW_PLAYING_SONG != null) {
                // Pause is shown only when this row's Song equals the recorded song and the player
                // reports playing; otherwise the play icon is restored.
                if (IxrirexConstants.NOW_PLAYING_SONG.Equals(Item) && _vm.IsPlaying) {
                    PlayImage.Source = IxrirexConstants.PAUSEWITHTRANSPERENTCIRCLEIMG;
                } else {
                    PlayImage.Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG;
                }
            }
        }

        /// <summary>
        /// Forces a full garbage collection each time the cell disappears.
        /// </summary>
        protected override async void OnDisappearing() {
            base.OnDisappearing();
            GC.Collect();
        }

        /// <summary>
        /// Records the song as now playing before resolving the URL, so rows set up in the meantime
        /// already match against it.
        /// </summary>
        public async Task Play(string url) {
            IxrirexConstants.NOW_PLAYING_SONG = Item;
            IMediaFile file = new MediaFile(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), MediaFileType.Audio);
            // Supplies the metadata in advance and marks it as already extracted.
            file.Metadata = new MediaFileMetadata{ IsSong = true };
            file.MetadataExtracted = true;
            await MediaPlayer.Play(file);
        }

        /// <summary>
        /// Clears the now-playing record before the pause is awaited.
        /// </summary>
        public async Task Pause() {
            IxrirexConstants.NOW_PLAYING_SONG = null;
            await MediaPlayer.Pause();
        }
    }
}
