/*
 * Builds one feed row for a song: a header with the artist's picture, name and play count, a
 * square video area with a "tap to play" overlay and song caption bar, a row of like, comment and
 * more-actions buttons, and a description. Bindings read from the cell's Song binding context, and
 * taps on the image, name, caption or buttons send messages, push pages or call the REST client.
 * Playback is driven by PlayPauseVideo, which uses the overlay's visibility as its play state. The
 * cell also subscribes to the media manager's MediaFinished event, so it can reset itself when its
 * own stream ends.
 */
using System;
using System.Collections.Generic;
using static IXRIREX.Converter;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Forms;
using Rg.Plugins.Popup.Services;
using TwinTechs.Example;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A list cell whose whole view tree is built once in the constructor; only bindings, Item and
    /// the like icon change when the cell is reused for another Song.
    /// </summary>
    public class UserVideoViewCell : ViewCell
    {
        /// <summary>
        /// Shown and hidden together with the tap-to-play overlay and the cover image in
        /// PlayPauseVideo.
        /// </summary>
        public StackLayout blurView { get; set; }
        public BlurBox blurBox { get; set; }
        
        /// <summary>
        /// Its IsVisible value is the cell's play state: visible means stopped, hidden means
        /// playing or starting.
        /// </summary>
        public StackLayout tapToPlayView { get; set; }

        public CachedImage SongImage { get; set; }
        public StackLayout ImageStackView { get; set; }

        /// <summary>
        /// An empty Source means no stream is loaded; OnDisappearing relies on this to decide
        /// whether to stop.
        /// </summary>
        VideoView videoView { get; set; }
        SvgCachedImageButton likeImage { get; set; }
        /// <summary>
        /// Set from BindingContext on the main thread in OnBindingContextChanged, so it can lag
        /// just behind a context change.
        /// </summary>
        public Song Item { get; set; }

        GridButton gotoSongsView { get; set; }

        /// <summary>
        /// Resolved once per cell instance when the field is initialised, before the constructor
        /// body runs.
        /// </summary>
        public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        
        public UserVideoViewCell()
        {
            var headerImage = new IxrirexCircleImage {HeightRequest = IxrirexConstants.ToPixelsFloat(70), WidthRequest = IxrirexConstants.ToPixelsFloat(70),VerticalOptions = LayoutOptions.Center,HorizontalOptions = LayoutOptions.Center};
            headerImage.SetBinding(Image.SourceProperty, "Artist.Picture");
            headerImage.Clicked += (sender, e) =>
            {
                // With no item or artist, the null-conditional chain sends a null id.
                MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item?.Artist?.Id);
            };


            var playerNameLabel = new LabelButton {FontAttributes = FontAttributes.Bold,FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions=LayoutOptions.FillAndExpand,FontSize = 16};
            playerNameLabel.SetBinding(Label.TextProperty, "Artist.NickName");
            playerNameLabel.Clicked += (sender, e) =>
            {
                MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item?.Artist?.Id);
            };

            var numberOfPlays = new Label {FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,VerticalOptions = LayoutOptions.Center,VerticalTextAlignment = TextAlignment.Center,HorizontalOptions=LayoutOptions.End,HorizontalTextAlignment=TextAlignment.End,FontSize = 11};
            // The string format turns a Plays value of 42 into "42 Plays".
            numberOfPlays.SetBinding(Label.TextProperty, "Plays", BindingMode.Default, null, "{0} Plays");
            var playCountStack = new StackLayout
            {
                Spacing = 0,
                Children = {
                    numberOfPlays
                },
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            var headerStackView = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    headerImage,
                    playerNameLabel,
                    playCountStack
                }
            };


            // Width and height both equal the screen width, giving a square video area.
            videoView = new VideoView {HeightRequest = AppHelper.ScreenSize.Width, WidthRequest = AppHelper.ScreenSize.Width,AutoPlay = false};
            AbsoluteLayout.SetLayoutBounds(videoView, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            // PositionProportional makes only X and Y proportional (0 to 1); width and height stay
            // absolute or auto-sized.
            AbsoluteLayout.SetLayoutFlags(videoView, AbsoluteLayoutFlags.PositionProportional);

            tapToPlayView = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = AppHelper.ScreenSize.Width,
                WidthRequest = AppHelper.ScreenSize.Width,
                BackgroundColor = Color.Black.MultiplyAlpha(.50),
                Spacing = 0,
                Children = {
                    new StackLayout {
                        VerticalOptions = LayoutOptions.CenterAndExpand,HorizontalOptions = LayoutOptions.CenterAndExpand,Children = { new Label {TextColor = Color.White,FontAttributes = FontAttributes.Bold,FontSize = 17,VerticalOptions = LayoutOptions.CenterAndExpand,HorizontalOptions = LayoutOptions.Center, Text = "tap to play"},
                    new FFImageLoading.Svg.Forms.SvgCachedImage{Source = IxrirexConstants.FINGER, HeightRequest = IxrirexConstants.ToPixelsFloat(50), WidthRequest = IxrirexConstants.ToPixelsFloat(50),VerticalOptions = LayoutOptions.Center,HorizontalOptions = LayoutOptions.Center}}}
            }};
            // With proportional position (0.5, 0.5) and a screen-width square, the overlay is
            // centred in the equally sized parent, so it covers it exactly.
            AbsoluteLayout.SetLayoutBounds(tapToPlayView, new Rectangle(.5, 0.5, AppHelper.ScreenSize.Width, AppHelper.ScreenSize.Width));
            AbsoluteLayout.SetLayoutFlags(tapToPlayView, AbsoluteLayoutFlags.PositionProportional);

            blurBox = new BlurBox{HeightRequest = AppHelper.ScreenSize.Width,WidthRequest = AppHelper.ScreenSize.Width};
            blurView = new StackLayout {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = AppHelper.ScreenSize.Width,
                WidthRequest = AppHelper.ScreenSize.Width,
                Children = {
                    new StackLayout{
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        Children = {
                            blurBox
                        }
                    }
                }
            };
            AbsoluteLayout.SetLayoutBounds(blurView, new Rectangle(0, 0, AppHelper.ScreenSize.Width, AppHelper.ScreenSize.Width));
            AbsoluteLayout.SetLayoutFlags(blurView, AbsoluteLayoutFlags.PositionProportional);

            SongImage = new CachedImage {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // ProjectImage goes through the converter before it becomes the image source.
            SongImage.SetBinding(CachedImage.SourceProperty, "ProjectImage", BindingMode.Default, new IxrirexFileToImageUrlConverter());

            ImageStackView = new StackLayout()
            {
                Margin = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = AppHelper.ScreenSize.Width,
                WidthRequest = AppHelper.ScreenSize.Width,
                BackgroundColor = Color.Transparent,
                Children = { SongImage }
            };

            var songNameLabel = new Label {FontSize = 16, TextColor = Color.White,FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,HorizontalOptions = LayoutOptions.FillAndExpand,BackgroundColor = Color.Transparent};
            songNameLabel.SetBinding(Label.TextProperty, "Title");
            var producerNameLabel = new Label {TextColor = Color.White,FontFamily = IxrirexConstants.HELVETICA_NEUI,FontSize = 14, VerticalOptions = LayoutOptions.Center,HorizontalOptions = LayoutOptions.FillAndExpand};
            // A producer nickname of "dj" shows as "@dj".
            producerNameLabel.SetBinding(Label.TextProperty, "Producer.NickName", stringFormat: "@{0}");


            var lockUnlockButton = new IxrirexIconButton
            {
                IconFontName = IxrirexConstants.FONT_IONICONS,Icon = "\uf3d3",IconSize = 30,IconColor = Color.White ,BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start,VerticalOptions = LayoutOptions.Center, HeightRequest = IxrirexConstants.ToPixels(50)
            };
            // Reads BindingContext directly instead of Item, so it sees the current context even
            // before the main-thread Item update runs.
            lockUnlockButton.Clicked += async (sender, e) =>
            {

                var songFeedItem= Converter.ToFeedItemFromSong(BindingContext as Song);
                await VideoDetailsPage.GoToSongsPage(songFeedItem);

            };

            // Column 0 takes the remaining width for the two text rows; column 1 sizes to the lock
            // button.
            gotoSongsView = new GridButton
            {
                Padding = 10,
                BackgroundColor = Color.Black.MultiplyAlpha(.50),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)}
                },
                RowDefinitions = {
                    new RowDefinition { Height=new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height=new GridLength(1, GridUnitType.Auto)}
                }
            };

            gotoSongsView.Children.Add(songNameLabel, 0, 0);
            gotoSongsView.Children.Add(producerNameLabel, 0, 1);
            gotoSongsView.Children.Add(lockUnlockButton, 1, 0);

            // The button spans both rows so it sits beside the title and the producer name
            // together.
            Grid.SetRowSpan(lockUnlockButton, 2);

            gotoSongsView.Clicked += async (sender, e) =>
            {

                var songFeedItem = Converter.ToFeedItemFromSong(BindingContext as Song);
                await VideoDetailsPage.GoToSongsPage(songFeedItem);

            };

            // Proportional position (0, 1) places the caption bar at the bottom-left of the video
            // area, its width being the full screen width.
            AbsoluteLayout.SetLayoutBounds(gotoSongsView, new Rectangle(0, 1, AppHelper.ScreenSize.Width, gotoSongsView.Height));
            AbsoluteLayout.SetLayoutFlags(gotoSongsView, AbsoluteLayoutFlags.PositionProportional);

            // Children are drawn in order, so the caption bar sits above the overlay, the overlay
            // above the cover image, and the image above the video.
            var absoluteView = new AbsoluteLayoutButton
            {
                HeightRequest = AppHelper.ScreenSize.Width,
                WidthRequest = AppHelper.ScreenSize.Width,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Children = {
                    videoView,
                    ImageStackView,
                    tapToPlayView,
                    gotoSongsView,
                },
                BackgroundColor = Color.Blue
            };

            // Both this tap and the video view's own tap action toggle playback, so a tap reaches
            // PlayPauseVideo whichever view receives it.
            absoluteView.Clicked += (sender, e) =>
            {
                PlayPauseVideo();
            };

            videoView.TapAction = () =>
            {
                PlayPauseVideo();
            };

            // ClassId holds the liked flag as text; after a tap it becomes "True" or "False" from
            // bool.ToString.
            likeImage = new SvgCachedImageButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = IxrirexConstants.ToPixels(50),
                WidthRequest = IxrirexConstants.ToPixels(50),
                Source = new SvgImageSource(IxrirexConstants.HeartOutlineIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", IxrirexConstants.GetHexString(Color.Black) } }),
                ClassId = "false"
            };
            // Toggles the like according to the server, not the local flag: it first fetches any
            // existing like for this song, media and user. If that like has an id, the icon
            // becomes the outline and the like is deleted; otherwise the filled heart is shown and
            // a new like is saved.
            likeImage.Clicked += async (sender, e) =>
            {
                var song = BindingContext as Song;
                // BindingContext must be a Song here, since song.Id is read without a null check.
                var like = new Like { ProjectId = song.Id, MediaId = song.Media?.Id, MediaByUserId = song.Media?.CreatedBy, UserId = IxrirexConstants.USER_ID };
                song.SongLiked = await RestClient.GetLike(like);

                // isLiked records the state before the toggle; the two final lines store its
                // inverse.
                var isLiked = !string.IsNullOrWhiteSpace(song.SongLiked?.Id);
                if (isLiked)
                {
                    likeImage.Source = new SvgImageSource(IxrirexConstants.HeartOutlineIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", IxrirexConstants.GetHexString(Color.Black) } });
                    if (!string.IsNullOrWhiteSpace(song.SongLiked?.Id))
                    {
                        await RestClient.DeleteLike(song.SongLiked);
                    }
                }
                else
                {
                    likeImage.Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", IxrirexConstants.GetHexString(Color.Black) } });
                    if (string.IsNullOrWhiteSpace(song.SongLiked?.Id))
                    {
                        song.SongLiked = await RestClient.SaveLike(like);
                    }
                }
                // For example, an existing like gives isLiked true, so ClassId becomes "False" and
                // Liked false.
                likeImage.ClassId = (!isLiked).ToString();
                song.Liked = !isLiked;
            };

            var likesLabel = new Label
            {
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment=TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment=TextAlignment.Start,
                FontSize = 14,
                TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY
            };
            // The raw Likes value is shown with no format string.
            likesLabel.SetBinding(Label.TextProperty, "Likes");

            var commentImage = new SvgCachedImageButton
            {
                Margin = new Thickness(10,0,0,0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = IxrirexConstants.ToPixels(50),
                WidthRequest = IxrirexConstants.ToPixels(50),
                Source = IxrirexConstants.CommentOutlineIcon
            };
            commentImage.Clicked += async (sender, e) =>
            {
                // Uses Item, so it depends on OnBindingContextChanged having run.
                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(new CommentPage(Converter.ToFeedItemFromSong(Item)));
            };
            var numberOfComments = new Label
            {
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment=TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment=TextAlignment.Start,
                FontSize = 14,
                TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY
            };
            numberOfComments.SetBinding(Label.TextProperty, "Comments");

            var sendPostImage = new SvgCachedImageButton
            {
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = IxrirexConstants.ToPixels(50),
                WidthRequest = IxrirexConstants.ToPixels(50),
                Source = IxrirexConstants.PaperPlaneWhiteOutlineIcon
            };
            sendPostImage.Clicked += async (sender, e) =>
            {
                try
                {
                    // The popup gets a new view model each time, and any exception raised while
                    // pushing it is caught and dropped.
                    await PopupNavigation.PushAsync(new SendMediaPopup()
                    {
                        BindingContext = new SendMediaPopupViewModel()
                    }, true);
                }
                catch (Exception ex)
                {

                }    
            };

            var moreActionsButton = new IxrirexIconButton
            {
                Margin = new Thickness(10, 0, 0, 0),
                IconFontName = IxrirexConstants.FONT_IONICONS,Icon = "\uf46a",IconSize = 30,IconColor = IxrirexConstants.IXRIREX_MID_GREY,
                BackgroundColor = Color.Transparent, 
                HorizontalOptions = LayoutOptions.EndAndExpand, 
                VerticalOptions = LayoutOptions.Center, 
                HeightRequest = IxrirexConstants.ToPixels(50),
                WidthRequest = IxrirexConstants.ToPixels(50),
            };
            moreActionsButton.Clicked += async (sender, e) =>
            {
                // Null title, "Cancel" as the cancel button, "Report Upload" as the destructive
                // button, and "Block User" as the only other button; the chosen button text is
                // returned.
                var option = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(null, "Cancel", "Report Upload", null, "Block User");
                if (option.Equals("Report Upload"))
                {
                    // The result is awaited before the toast, so the toast appears only if the
                    // call did not throw.
                    await RestClient.ReportMedia(Item?.Id);

                    // Item.Title is read without a null check, so Item must be set by this point.
                    IxrirexConstants.Toast(ToastType.WARN, $"{Item.Title} Reported!",2.0);
                }
                else if (option.Equals("Block User"))
                {
                    await RestClient.BlockUser(Item?.Producer?.Id);

                    // Only Producer is null-checked here; Item itself is dereferenced.
                    IxrirexConstants.Toast(ToastType.WARN, $"{Item.Producer?.NickName} Blocked!", 2.0);
                }


            };

            var socialStackView = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Spacing = 2,
                Children = {
                    likeImage,
                    likesLabel,
                    commentImage,
                    numberOfComments,
                    moreActionsButton
                }
            };

            var descriptionLabel = new IxrirexLabel
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            descriptionLabel.SetBinding(IxrirexLabel.TextProperty, "Description");

            var descriptionStackView = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = Device.OnPlatform(new Thickness(10, 0, 10, 0), 10, 10),
                Children = {
                    descriptionLabel
                }
            };

            // Header, video area, social row and description are stacked vertically with no gap.
            View = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    headerStackView,
                    absoluteView,
                    socialStackView,
                    descriptionStackView
                }
            };
        }
        

        /// <summary>
        /// Runs when the cell is bound or rebound to a Song; the work is posted to the main thread
        /// because it touches UI elements.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            Device.BeginInvokeOnMainThread(() =>
            {
                Item = BindingContext as Song;
                // The heart reflects the song's stored Liked flag; a null Item or a Liked value
                // that is not true shows the outline.
                likeImage.Source = new SvgImageSource(Item?.Liked == true ? IxrirexConstants.HeartIcon : IxrirexConstants.HeartOutlineIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", IxrirexConstants.GetHexString(Color.Black) } });
                // Removing before adding keeps exactly one subscription for this cell, however
                // many times the context changes.
                CrossMediaManager.Current.MediaFinished -= OnMediaFinished;
                CrossMediaManager.Current.MediaFinished += OnMediaFinished;
            });
            
        }

        /// <summary>
        /// Each subscribed cell receives every MediaFinished event, so only the cell whose Source
        /// equals the finished file's URL reacts.
        /// </summary>
        void OnMediaFinished(object sender, MediaFinishedEventArgs e)
        {
            if (e.File.Url == videoView.Source)
            {
                // The queue is cleared before PlayPauseVideo runs; since the overlay is hidden
                // while playing, that call takes the stop branch and restores the overlay.
                CrossMediaManager.Current.MediaQueue.Clear();
                PlayPauseVideo();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Same remove-then-add pattern as in OnBindingContextChanged, so appearing again does
            // not double the handler.
            CrossMediaManager.Current.MediaFinished -= OnMediaFinished;
            CrossMediaManager.Current.MediaFinished += OnMediaFinished;
        }

        protected override void OnDisappearing()
        {
            CrossMediaManager.Current.MediaFinished -= OnMediaFinished;
            // A non-empty Source means a stream was loaded, and PlayPauseVideo is called to stop
            // it while the overlay is hidden.
            if (!string.IsNullOrWhiteSpace(videoView.Source))
            {
                PlayPauseVideo();
            }
            base.OnDisappearing();
            // Forces a full garbage collection each time a cell disappears.
            GC.Collect();
        }

        /// <summary>
        /// Toggles between stopped and playing based on tapToPlayView.IsVisible. Starting hides the
        /// overlay, blur view and cover image at once, then resolves the stream URL and reports the
        /// play asynchronously; stopping shows them again, clears Source and fades the caption bar
        /// back in.
        /// </summary>
        public void PlayPauseVideo()
        {
            try
            {
                // A local copy of the caption bar, used by both branches for the fade.
                GridButton gotoSongs = gotoSongsView;
                if (tapToPlayView.IsVisible)
                {
                    // The overlay is hidden before the async URL lookup, so a second tap during
                    // the lookup already sees the playing state.
                    tapToPlayView.IsVisible = false;
                    blurView.IsVisible = false;
                    ImageStackView.IsVisible = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Converts the song filename to a streaming URL, then awaits its
                            // absolute form from the REST client before setting it as Source.
                            videoView.Source = await IxrirexConstants.ToAbsoluteStreamingUrl(IxrirexConstants.ToStreamingUrl(Item.Song.Filename),RestClient);

                            videoView.AspectMode = VideoAspectMode.AspectFill;

                            // The play is reported only after Source is set; if the URL lookup
                            // throws, this call is skipped and the exception is dropped.
                            await RestClient.Played(new PlayEvent { ProjectId = Item.Id, UserId = IxrirexConstants.USER_ID, MediaId = Item.MediaId});
                        }
                        catch (Exception ex)
                        {

                        }
                    });

                    // The fade is not awaited, so it runs alongside the URL lookup posted above.
                    gotoSongs.FadeTo(0, 300, Easing.SinOut);
                }
                else
                {
                    tapToPlayView.IsVisible = true;
                    blurView.IsVisible = true;
                    ImageStackView.IsVisible = true;
                    // Clearing Source unloads the stream and marks the cell as stopped for
                    // OnDisappearing and OnMediaFinished.
                    videoView.Source = string.Empty;
                    // Reverses the fade-out, bringing the caption bar back to full opacity over
                    // 300 ms.
                    gotoSongs.FadeTo(1, 300, Easing.SinIn);
                }
            }
            catch (Exception ex)
            {

            }
        }


    }
}
