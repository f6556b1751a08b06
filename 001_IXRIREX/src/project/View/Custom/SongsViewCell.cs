/*
 * Shows one Song as a feed card inside a recycled list cell, with an artist header, a cover banner
 * with a privacy badge and a play overlay, a title row with a View Beat button, and a bar for
 * plays, likes, comments and more options. InitializeCell builds the view tree and wires the
 * handlers once, and SetupCell points the cell at the current BindingContext each time it is
 * reused. Playback goes through the media manager held by the NowPlayingViewModel instance, and
 * IxrirexConstants.NOW_PLAYING_SONG records which song is playing. MessagingCenter keeps cells in
 * step: like and comment-count messages are applied to whichever cell shows the same song, and
 * pause messages stop the shared player.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.Implementations;
using Device = Xamarin.Forms.Device;
using System.Collections.Generic;
using TwinTechs.Controls;

namespace IXRIREX
{
    public class SongsViewCell : FastCell
    {
        /// <summary>
        /// Player used by Play and Pause; the constructor sets it to the view model's player, so
        /// this cell drives the same player the view model holds.
        /// </summary>
        IMediaManager MediaPlayer;
        IPlaybackController PlaybackController;
        /// <summary>
        /// Resolved through DependencyService when the cell is constructed; used to read, save and
        /// delete likes and to resolve streaming URLs in Play.
        /// </summary>
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        /// <summary>
        /// View model taken from NowPlayingViewModel.GetInstance; it supplies the player and the
        /// IsPlaying flag that SetupCell checks.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        #region Properties
        public SvgCachedImageButton PlayImage { get; set; }
        public SvgCachedImageButton SongImage { get; set; }
        public GridButton BannerLayout { get; set; }

        public Label TitleLabel { get; set; }

        public IxrirexCircleImage ArtistImage { get; set; }
        public Label ArtistNameLabel { get; set; }
        public StackLayoutButton ArtistLayout { get; set; }

        public Label PrivacyLabel { get; set; }
        public StackLayout PrivacyLayout { get; set; }

        public StackLayout PlaysLayout { get; set; }
        public Label PlaysLabel { get; set; }

        public CustomButton ViewBeatButton { get; set; }

        public CustomButton LikeButton { get; set; }
        public CustomButton CommentsButton { get; set; }

        public SvgCachedImageButton LikeImageButton { get; set; }
        public SvgCachedImageButton CommentsImageButton { get; set; }
        public SvgCachedImageButton MoreImageButton { get; set; }

        public CustomFrame LikeButtonLayout { get; set; }
        public CustomFrame CommentsButtonLayout { get; set; }
        public CustomFrame MoreButtonLayout { get; set; }

        /// <summary>
        /// Song currently shown. SetupCell sets it from BindingContext, and it stays null until
        /// then or when the context is not a Song, which is why the message handlers and Play test
        /// it for null.
        /// </summary>
        public Song Item { get; set; }
        #endregion

        #region ctors
        public SongsViewCell()
        {


            MediaPlayer = CrossMediaManager.Current;
            // Replaces the CrossMediaManager value assigned just above, so the view model's player
            // is the one this cell uses.
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            // The subscriber is this cell, so each cell gets every comment-count message. A
            // message matches when its FeedItemId equals the song's Media id, not the song id, and
            // then the count CommentsButton is bound to is updated.
            MessagingCenter.Subscribe<MessagingPage, FeedItem>(this, IxrirexConstants.SONG_COMMENT_ADDED, (sender, feedItem) =>
            {
                if (Item != null)
                    if (feedItem.FeedItemId == Item.Media?.Id)
                    {
                        Item.Comments = feedItem.CommentsCount;
                    }
            });
            // Applies a like change made in any cell to the cell showing the song with the same
            // Id, recoloring the heart and border. The cell that sent the message receives it too
            // and sets the same state again. Any exception in here is caught and ignored.
            MessagingCenter.Subscribe<MessagingPage, Song>(this, IxrirexConstants.SONG_LIKED, (sender, song) =>
            {
                try
                {
                    if (Item != null)
                    {
                        if (song.Id == Item?.Id)
                        {
                            Item.Liked = song.Liked;
                            Item.Likes = song.Likes;
                            if (Item.Liked)
                            {
                                LikeImageButton.Source = new SvgImageSource(IxrirexConstants.HeartIcon,0,0,true,new Dictionary<string, string>
                                    {
                                        {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_HEART_RED)}
                                    });
                                LikeButtonLayout.BorderColor = IxrirexConstants.IXRIREX_HEART_RED;
                            }
                            else
                            {
                                LikeImageButton.Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>
                                    {
                                        {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}
                                    });
                                LikeButtonLayout.BorderColor = IxrirexConstants.IXRIREX_MID_GREY;
                            }
                            // ClassId holds the liked flag as text ("True" or "False");
                            // LikeClicked parses it with Convert.ToBoolean to choose the next
                            // state, so it must be set whenever the heart color changes.
                            LikeImageButton.ClassId = Item.Liked.ToString();
                        }
                    }
                }
                catch (Exception)
                {

                }
            });
        }



        #endregion

        #region overrides
        /// <summary>
        /// Builds the cell's controls and wires their handlers. The bindings set here resolve
        /// against the Song that later becomes BindingContext.
        /// </summary>
        protected override void InitializeCell()
        {
            ArtistImage = new IxrirexCircleImage
            {
                HeightRequest = IxrirexConstants.ToPixelsFloat(70),
                WidthRequest = IxrirexConstants.ToPixelsFloat(70),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // Binding paths go through the nested Artist object, so an artist without a picture or
            // nickname leaves these empty.
            ArtistImage.SetBinding(Image.SourceProperty, "Artist.Picture");
            ArtistNameLabel = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                FontSize = 17,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            ArtistNameLabel.SetBinding(Label.TextProperty, "Artist.NickName");
            ArtistLayout = new StackLayoutButton
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ArtistLayout.Children.Add(ArtistImage);
            ArtistLayout.Children.Add(ArtistNameLabel);

            SongImage = new SvgCachedImageButton
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
                HeightRequest = 175
            };
            // Cover image is bound to the project image file name through a converter; SetupCell
            // also assigns Source directly on each setup.
            SongImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ProjectImage.Filename", BindingMode.OneWay,
                new Converter.IxrirexFileToImageUrlConverter());

            // Play overlay. Its Source also acts as play state: PlayPaueTGR_Tapped compares it
            // with the play image constant to decide between starting and pausing.
            PlayImage = new SvgCachedImageButton
            {
                Aspect = Aspect.Fill,
                Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HeightRequest = 40,
                WidthRequest = 40
            };

            #region PrivacyLayout
            PrivacyLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            PrivacyLayout.VerticalOptions = LayoutOptions.Start;
            PrivacyLayout.HorizontalOptions = LayoutOptions.EndAndExpand;
            PrivacyLayout.Spacing = 2;
            PrivacyLayout.Padding = 5;
            PrivacyLayout.Children.Add(new SvgCachedImage()
            {
                Source = IxrirexConstants.LockWhiteIcon,
                HeightRequest = 15,
                WidthRequest = 15,
                VerticalOptions = LayoutOptions.Center,
            });

            PrivacyLayout.Children.Add
            (
                    new Label()
                    {
                        FontSize = 12,
                        FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                        TextColor = Color.White,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = "Private"
                    }
                );
            // The negation converter shows the Private badge only when Published is false.
            PrivacyLayout.SetBinding(VisualElement.IsVisibleProperty, "Published", BindingMode.OneWay,
new Converter.BooleanNegationConverter());
            #endregion

            // A single star row; the three children below all go into cell 0,0 and overlap.
            BannerLayout = new GridButton
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            BannerLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            // Order of addition sets the stacking: the cover at the bottom, the privacy badge over
            // it, and the play button on top.
            BannerLayout.Children.Add(SongImage, 0, 0);
            BannerLayout.Children.Add(PrivacyLayout, 0, 0);
            BannerLayout.Children.Add(PlayImage, 0, 0);
            TitleLabel = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Start
            };
            TitleLabel.SetBinding(Label.TextProperty, "Title");

            ViewBeatButton = new CustomButton
            {
                Text = "View Beat",
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                HeightRequest = 20,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                BorderRadius = 4,
                WidthRequest = 68
            };
            var TitleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,

                Children = {
                    TitleLabel,
                    ViewBeatButton
                }
            };
            PlaysLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            PlaysLabel.SetBinding(Label.TextProperty, "Plays");
            LikeButton = new CustomButton
            {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontSize = 14,
                HeightRequest = 20,
            };
            // Like count text goes through ToSimpleKConverter; SetupCell binds it again on every
            // setup.
            LikeButton.SetBinding(Button.TextProperty, "Likes", BindingMode.OneWay,
         new Converter.ToSimpleKConverter());

            CommentsButton = new CustomButton
            {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontSize = 14,
                HeightRequest = 20,
            };
            CommentsButton.SetBinding(Button.TextProperty, "Comments", BindingMode.OneWay,
         new Converter.ToSimpleKConverter());

            // Starts grey with ClassId "false", the unliked state that SetupCell and the like
            // handlers keep in step with the color.
            LikeImageButton = new SvgCachedImageButton()
            {
                Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>
                {
                    {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}
                }),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                WidthRequest = 20,
                ClassId = "false",
            };
            LikeButtonLayout = new CustomFrame
            {
                Margin = new Thickness(5, 0, 0, 0),
                Radius = 4,
                HasShadow = false,
                HasBorder = true,
                BorderColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                BackgroundColor = Color.White,
                BorderWidth = 1,
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(15, 5, 15, 5),
                    Spacing = 0,
                    Children = {
                     LikeImageButton,
                        LikeButton
                    }
                }
            };
            CommentsImageButton = new SvgCachedImageButton()
            {
                Source = new SvgImageSource(IxrirexConstants.CommentFilledIcon, 0, 0, true, new Dictionary<string, string>
                {
                    {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}
                }),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                WidthRequest = 20,
            };
            CommentsButtonLayout = new CustomFrame
            {
                Margin = new Thickness(5, 0, 0, 0),
                Radius = 4,
                HasShadow = false,
                HasBorder = true,
                BorderColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                BackgroundColor = Color.White,
                BorderWidth = 1,
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(15, 5, 15, 5),
                    Spacing = 0,
                    Children = {
            CommentsImageButton,
               CommentsButton
                           }
                }
            };
            MoreImageButton = new SvgCachedImageButton()
            {
                Source = new SvgImageSource(IxrirexConstants.MOREFILLEDBLACKIMG, 0, 0, true, new Dictionary<string, string>
                {
                    {"#fff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}
                }),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                WidthRequest = 20,
            };
            MoreButtonLayout = new CustomFrame
            {
                Margin = new Thickness(5, 0, 0, 0),
                Radius = 4,
                HasShadow = false,
                HasBorder = true,
                BorderColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                BackgroundColor = Color.White,
                BorderWidth = 1,
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(15, 5, 15, 5),
                    Spacing = 0,
                    Children = {MoreImageButton
                            }
                }
            };

            // Bottom action bar: play icon, plays count, then the like, comment and more frames in
            // that order.
            var FeedBannerBar = new StackLayout
            {
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal,
                Spacing = 2,
                Children = {
            new SvgCachedImage()
            {
                    Source=IxrirexConstants.PLAY_FILLED,
                HeightRequest=12,
                WidthRequest=12
            },
                PlaysLabel,

            LikeButtonLayout,
            CommentsButtonLayout,
                    MoreButtonLayout
                }
            };

            ArtistLayout.Clicked += (sender, e) =>
            {
                // Asks the app to open the artist profile; the id is sent as null when there is no
                // Item or Artist.
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item?.Artist?.Id);
            };
            // The cover image and the overlay share one handler, so tapping either toggles
            // playback.
            PlayImage.Clicked += PlayPaueTGR_Tapped;
            SongImage.Clicked += PlayPaueTGR_Tapped;

            // The label, the frame and the heart icon each call LikeClicked, so the whole like
            // area responds to taps.
            LikeButton.Clicked += (sender, e) => { LikeClicked(); };
            LikeButtonLayout.Clicked += (sender, e) => { LikeClicked(); };
            LikeImageButton.Clicked += (sender, e) => { LikeClicked(); };

            CommentsButton.Clicked += (sender, e) => { CommentsClicked(); };
            CommentsButtonLayout.Clicked += (sender, e) => { CommentsClicked(); };
            CommentsImageButton.Clicked += (sender, e) => { CommentsClicked(); };

            MoreImageButton.Clicked += (sender, e) => { MoreClicked(); };
            MoreButtonLayout.Clicked += (sender, e) => { MoreClicked(); };

            ViewBeatButton.Clicked += (sender, e) => { ViewBeatClicked(); };
            // Root layout: a light grey container whose bottom padding of 13 separates cards,
            // holding a white card with the banner and title, a 1-unit divider and the action bar.
            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
                Padding = new Thickness(0, 0, 0, 13),
                Children = {
                    new StackLayout
                    {
                        Spacing=0,
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        BackgroundColor=Color.White,
                        Children =
                        {
                            new StackLayout
                            {
                                VerticalOptions=LayoutOptions.FillAndExpand,
                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                BackgroundColor=Color.White,
                                Padding=new Thickness (10,10,10,0),
                                Children=
                                {
                                    BannerLayout,
                                    TitleLayout
                                }
                            },
                            new BoxView
                            {
                                HorizontalOptions=LayoutOptions.FillAndExpand,
                                BackgroundColor=IxrirexConstants.IXRIREX_LIGHT_GREY,
                                HeightRequest=1
                            },
                            FeedBannerBar
                        }
                    }
                }
            };

            // Every initialized cell subscribes, so one banner message makes each cell call Pause,
            // which clears NOW_PLAYING_SONG and pauses the shared player. PlayImage is not changed
            // here.
            MessagingCenter.Subscribe<MessagingPage>(this, "pause-from-banner", async (sender) =>
            {
                await Pause();
                IxrirexConstants.NOW_PLAYING_SONG = null;
            });
        }

        /// <summary>
        /// Runs when the cell is bound or reused, and resets the per-song visuals that a recycled
        /// cell would otherwise keep from its previous song.
        /// </summary>
        protected override void SetupCell(bool isRecycled)
        {
            Item = BindingContext as Song;
            // With no Song context the method returns early and the controls keep whatever they
            // showed before.
            if (Item == null)
            {
                return;
            }
            // Cover URL is built from the file name with ToImageUrl(320); a missing ProjectImage
            // or Filename gives a null Source.
            SongImage.Source = Item.ProjectImage?.Filename?.ToImageUrl(320);

            // Bindings are applied again on each setup so the counts follow the new context.
            LikeButton.SetBinding(Button.TextProperty, "Likes", BindingMode.OneWay, new Converter.ToSimpleKConverter());
            CommentsButton.SetBinding(Button.TextProperty, "Comments", BindingMode.OneWay, new Converter.ToSimpleKConverter());
            // The heart color and border are set from Item.Liked each time, because a recycled
            // cell may still show another song's state.
            if (Item.Liked)
            {
                LikeImageButton.Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>
                {
                     {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_HEART_RED)}
                });
                LikeButtonLayout.BorderColor = IxrirexConstants.IXRIREX_HEART_RED;
            }
            else
            {
                LikeImageButton.Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>
                {
                     {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}
                });
                LikeButtonLayout.BorderColor = IxrirexConstants.IXRIREX_MID_GREY;
            }
            // Stores the liked flag in the form LikeClicked reads back.
            LikeImageButton.ClassId = Item.Liked.ToString();
            // The play icon is only reset while some song is marked as playing; when
            // NOW_PLAYING_SONG is null the icon is left as it was.
            if (IxrirexConstants.NOW_PLAYING_SONG != null)
            {
                // Shows pause only when this Item equals the marked song and the view model
                // reports IsPlaying; otherwise it shows play.
                if ((IxrirexConstants.NOW_PLAYING_SONG).Equals(Item) && _vm.IsPlaying)
                {
                    PlayImage.Source = IxrirexConstants.PAUSEWITHTRANSPERENTCIRCLEIMG;
                }
                else
                {
                    PlayImage.Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG;
                }
            }

        }
        #endregion

        #region private helper methods

        /// <summary>
        /// Switches the overlay to pause, then registers a handler that pauses this cell the next
        /// time another cell starts playing, and finally starts the stream.
        /// </summary>
        async void activatePlay()
        {
            PlayImage.Source = IxrirexConstants.PAUSEWITHTRANSPERENTCIRCLEIMG;

            // The subscriber is the shared MESSAGE_PAGE object, not the cell. PlayPaueTGR_Tapped
            // sends this message before calling activatePlay, so the previously playing cell is
            // paused and the new cell subscribes after the message has already gone out.
            MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-song-cell", (sender) =>
            {
                activatePause();
                // Unsubscribes after the first message, so the handler runs once for each play.
                MessagingCenter.Unsubscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-song-cell");
            });


            // Builds the streaming URL by converting the song to a feed item; a null Item passes a
            // null URL to Play.
            await Play(Item == null ? null : Converter.ToFeedItemFromSong(Item)?.TrackStreamingUrl);
        }

        /// <summary>
        /// Puts the play icon back and pauses the shared player, which also clears
        /// NOW_PLAYING_SONG.
        /// </summary>
        async void activatePause()
        {
            PlayImage.Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG;
            await Pause();
        }

        /// <summary>
        /// Tap handler for the cover and overlay; any exception, including one from the cast below,
        /// is caught and ignored.
        /// </summary>
        private async void PlayPaueTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Shows an alert and stops when the song has no audio file or file name.
                if (Item?.Song == null || Item.Song.Filename == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "song is not available.", "OK");
                    return;
                }

                // The icon decides the action: the play image means start, anything else means
                // pause. If Source is not an SvgImageSource the cast yields null and the exception
                // is swallowed.
                if ((PlayImage.Source as SvgImageSource).ImageSource == IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG)
                {
                    // Pauses the cell that played last (through its one-shot subscription) and
                    // sends pause-beat before this cell starts.
                    MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-from-song-cell");
                    MessagingCenter.Send<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause-beat");
                    activatePlay();
                }
                else
                {
                    activatePause();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Toggles the like on the server and in the view. It first fetches any existing like
        /// record, takes the new state as the opposite of ClassId, then saves or deletes the
        /// record, adjusts the counts locally and broadcasts the updated song.
        /// </summary>
        async void LikeClicked()
        {

            Song song = (BindingContext as Song);
            // Like record keyed by project id, media id, media owner and current user, used for
            // both the lookup and the save.
            Like like = new Like
            {
                ProjectId = song.Id,
                MediaId = song.Media?.Id,
                MediaByUserId = song.Media?.CreatedBy,
                UserId = IxrirexConstants.USER_ID
            };

            song.SongLiked = await RestClient.GetLike(like);
            // Example: ClassId "False" gives false, so IsLiked is true and the like branch runs.
            bool IsLiked = !Convert.ToBoolean(LikeImageButton.ClassId);

            if (IsLiked)
            {
                LikeImageButton.Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>
                {
                    {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_HEART_RED)}
                });

                // A new like is saved only when the lookup returned no record with an id, so an
                // existing server like is not created twice.
                if (string.IsNullOrWhiteSpace(song.SongLiked?.Id))
                {
                    song.SongLiked = await RestClient.SaveLike(like);
                }


                LikeButtonLayout.BorderColor = IxrirexConstants.IXRIREX_HEART_RED;
                // The count is changed locally instead of being fetched again; for example 9 likes
                // become 10 here, and unliking 10 gives 9.
                Item.Likes += 1;
                Item.Liked = true;

            }
            else
            {

                LikeImageButton.Source = new SvgImageSource(IxrirexConstants.HeartIcon, 0, 0, true, new Dictionary<string, string>
                {
                    {"#ffffff",IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY)}
                });


                // Delete is called only when the lookup found a record with an id.
                if (!string.IsNullOrWhiteSpace(song.SongLiked?.Id))
                {
                    await RestClient.DeleteLike(song.SongLiked);
                }

                LikeButtonLayout.BorderColor = IxrirexConstants.IXRIREX_MID_GREY;
                Item.Likes -= 1;
                Item.Liked = false;
            }
            // Records the new state so the next tap flips it back.
            LikeImageButton.ClassId = IsLiked.ToString();

            // Broadcasts the updated Item so every cell showing the same song Id, this one
            // included, shows the same state.
            MessagingCenter.Send<MessagingPage, Song>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.SONG_LIKED, Item);
        }

        async void CommentsClicked()
        {
            // Opens the comments page for this song converted to a feed item, pushed on the app's
            // navigation page.
            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(new CommentPage(Converter.ToFeedItemFromSong(Item)));
        }

        void MoreClicked()
        {
            // Reaches the owning view model by going three levels up the visual tree, so it
            // depends on how deeply the cell is nested.
            var parentVM = Parent.Parent.Parent.BindingContext;

            // Owner options are shown only inside the profile songs view model and for a song
            // created by the current user; otherwise the static SongsPageViewModel.ShowOptions is
            // used.
            if (parentVM.GetType() == typeof(ProfilePageSongsPageViewModel) && (BindingContext as Song).CreatedBy == IxrirexConstants.USER_ID)
            {
                (parentVM as ProfilePageSongsPageViewModel).ShowOptions(BindingContext as Song);
            }
            else
            {
                SongsPageViewModel.ShowOptions(BindingContext as Song);
            }


        }

        async void ViewBeatClicked()
        {
            // Does nothing when a BeatsDetailPage is already the current page, so the same detail
            // page is not pushed on top of itself.
            if (IxrirexConstants.IXRIREX_NAV_PAGE.CurrentPage.GetType() == typeof(BeatsDetailPage))
            {
                return;
            }
            // Called with the BeatsDetailPage type before the new page is pushed.
            IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
            // Creates the page through ViewFactory and sets the view model's Item to this song as
            // a feed item, or null when there is no Item.
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<BeatsDetailViewModel, Page>
                                        ((vm, page) => vm.Item = Item == null ? null : Converter.ToFeedItemFromSong(Item)) as Page);
        }

        /// <summary>
        /// Marks this Item as the playing song before awaiting anything, so cells set up during the
        /// await already treat it as playing. The URL is then made absolute through RestClient and
        /// played as audio.
        /// </summary>
        public async Task Play(string url)
        {
            IxrirexConstants.NOW_PLAYING_SONG = Item;
            // Metadata is given up front and marked as already extracted, so the file is described
            // as a song.
            var mediaFile = new MediaFile(await url.ToAbsoluteStreamingUrl(RestClient), MediaFileType.Audio)
            {
                Metadata = new MediaFileMetadata { IsSong = true },
                MetadataExtracted = true
            };

            await MediaPlayer.Play(mediaFile);
        }

        /// <summary>
        /// Clears the playing marker first, then pauses the shared player; any cell that calls this
        /// pauses the same player.
        /// </summary>
        public async Task Pause()
        {
            IxrirexConstants.NOW_PLAYING_SONG = null;
            await MediaPlayer.Pause();
        }
        #endregion
    }
}
