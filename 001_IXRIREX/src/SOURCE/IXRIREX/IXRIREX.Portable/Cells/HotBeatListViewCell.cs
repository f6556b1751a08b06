/*
 * A list cell that shows one feed track: its position number, a poster with a play/pause overlay,
 * the title, the profile name, play and like counts, and a record button. InitializeCell builds
 * the view tree and subscribes to banner messages. SetupCell runs on each binding, takes the
 * FeedItem from BindingContext and restores the play or pause look from the shared
 * IxrirexConstants.NOW_PLAYING and the view model's IsPlaying. A tap checks which overlay icon is
 * showing, then updates NOW_PLAYING and broadcasts player events through MessagingCenter. Cells
 * that were switched to play subscribe to "pause-from-banner", so a play started elsewhere sends
 * that message first and they revert to the play icon.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using TwinTechs.Controls;
using static IXRIREX.Converter;
using TwinTechs.Example;
using Plugin.Media.Abstractions;
using FFImageLoading.Forms;

using System.Collections.Generic;
using FFImageLoading;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using XLabs.Forms.Controls;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.Connectivity;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Net.Http;

namespace IXRIREX
{
	public class HotBeatListViewCell : FastCell
	{
        /// <summary>
        /// Shared view model from GetInstance; SetupCell reads its IsPlaying so a cell shows the
        /// pause icon only when its track matches NOW_PLAYING and the player reports playing.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        public CachedImageButton SongImage { get; set; }
        public SvgCachedImageButton PlayImage { get; set; }
        public Label NameLabel { get; set; }
        public Label SubNameLabel { get; set; }

        public IxrirexCircleImage RemoveImage { get; set; }
        public Button RecordButton { get; set; }

        /// <summary>
        /// Assigned in SetupCell from BindingContext and null before the first setup; the tap
        /// handler, the record popup and the banner message handlers all work from it, comparing
        /// its TrackStreamingUrl.
        /// </summary>
        public FeedItem Item { get; set; } 

        public Label CellNoLabel { get; set; }
        public Label PlaysLabel { get; set; }
        public StackLayout PlaysLayout { get; set; }
        public Label LikesLabel { get; set; }
        public StackLayout LikesLayout { get; set; }
        /// <summary>
        /// Shows the pause icon and the record button, and subscribes to "pause-from-banner" so
        /// that a later play from this or another cell can switch this one back.
        /// </summary>
        void activatePlay()
        {
            PlayImage.Source = IxrirexConstants.PAUSEWITHTRANSPERENTCIRCLEIMG;
            RecordButton.IsVisible = true;
            MessagingCenter.Subscribe<MessagingPage>(this, "pause-from-banner", (sender) => {
                activatePause();
            });
        }
        /// <summary>
        /// Restores the play icon and hides the record button; the "pause-from-banner" subscription
        /// made in activatePlay is left as it is.
        /// </summary>
        void activatePause()
        {
            PlayImage.Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG;
            RecordButton.IsVisible = false;
        }
        /// <summary>
        /// Shared Clicked handler for the poster and the overlay; the icon currently showing
        /// decides whether this tap plays or pauses.
        /// </summary>
        void PlayPaueTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The cast requires Source to be an SvgImageSource; any exception here, including
                // a failed cast, is swallowed by the empty catch, so the tap then does nothing.
                if (((SvgImageSource)PlayImage.Source).ImageSource == IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG)
                {
                    // Sent before activatePlay so every subscribed cell, this one included, resets
                    // to the play icon first; activatePlay then leaves only this cell showing
                    // pause.
                    MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "pause-from-banner");
                    activatePlay();
                    // NOW_PLAYING is assigned before the "play" event is sent, so it already names
                    // this item when the message goes out.
                    IxrirexConstants.NOW_PLAYING = Item;
                    MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "player-event", "play");
                }
                else
                {
                    activatePause();
                    MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "player-event", "pause");
                }
            }
            catch (Exception)
            {
            }
        }
		/// <summary>
		/// Builds the cell's controls once, wires their handlers and message subscriptions;
		/// per-item values are filled later in SetupCell.
		/// </summary>
		protected override void InitializeCell()
		{
            // Four columns in one row: auto-width index, auto-width poster, a star column that
            // gives the title and stats all remaining width, and an auto-width record button.
            var done_layout = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 5,
                Padding = new Thickness(5, 10, 10, 5),
                RowSpacing = 0
            };

            CellNoLabel = new Label()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                WidthRequest = AppHelper.ScreenSize.Width/9
            };
            // Binds to the whole binding context "." through IndexConverter, passing the Parent
            // value read at this moment as the converter parameter.
            CellNoLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.TwoWay,
                new IndexConverter(), Parent));


            // Poster edge is a fifth of the screen width, e.g. 360 gives 72.
            var size = AppHelper.ScreenSize.Width/5;
            SongImage = new CachedImageButton()
            {
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg"
            };
            SongImage.SetBinding(CachedImage.SourceProperty, "TrackPosterUrl");
            // PositionProportional makes only x and y proportional, so the poster sits at the
            // top-left and keeps an absolute size by size square.
            AbsoluteLayout.SetLayoutBounds(SongImage, new Rectangle(0, 0, size, size));
            AbsoluteLayout.SetLayoutFlags(SongImage, AbsoluteLayoutFlags.PositionProportional);


            // The overlay is half the poster edge, e.g. 72 gives 36.
            var edgeSize = size/2;

            PlayImage = new SvgCachedImageButton()
            {
                Aspect = Aspect.AspectFit,
                Source = IxrirexConstants.PLAYWITHTRANSPERENTCIRCLEIMG,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HeightRequest = edgeSize,
                WidthRequest = edgeSize
            };

            // With proportional positioning, 0.5 and 0.5 centre the overlay over the poster.
            AbsoluteLayout.SetLayoutBounds(PlayImage ,
                                   new Rectangle(0.5, 0.5, edgeSize, edgeSize));
            AbsoluteLayout.SetLayoutFlags(PlayImage, AbsoluteLayoutFlags.PositionProportional);

            // Both controls share one handler, so tapping either the poster or the icon toggles
            // playback.
            SongImage.Clicked += PlayPaueTGR_Tapped ;
            PlayImage.Clicked += PlayPaueTGR_Tapped;
            var songImageContainer = new AbsoluteLayout()
            {
                Children = { SongImage, PlayImage }
            };
            

            NameLabel = new Label()
            {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Start
            };
            NameLabel.SetBinding(Label.TextProperty, "TrackTitle");


            SubNameLabel = new Label()
            {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            SubNameLabel.SetBinding(Label.TextProperty, "ProfileName");

            PlaysLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PlaysLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        new SvgCachedImage() {
                            // The replace map swaps the icon's white fill for the mid-grey hex,
                            // matching the label colour beside it.
                            Source = new SvgImageSource((ImageSource)IxrirexConstants.PlayLargeOutlineIcon, 0, 0, true,
                                new Dictionary<string, string> { { "#ffffff", IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY) } }),
                            HeightRequest = 12,
                            WidthRequest = 12,
                            VerticalOptions =LayoutOptions.Center
                        },PlaysLabel
                    }
            };

            LikesLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center ,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Starts hidden and this cell never changes its visibility, although SetupCell still
            // writes the like count into LikesLabel.
            LikesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false,
                MinimumWidthRequest = 80,
                Children =
                    {
                        new SvgCachedImage() {
                            Source = new SvgImageSource((ImageSource)IxrirexConstants.HeartOutlineIcon, 0, 0, true,
                                new Dictionary<string, string> { { "#ffffff", IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_MID_GREY) } }),
                            HeightRequest = 12,
                            WidthRequest = 12,
                            VerticalOptions =LayoutOptions.Center
                        },LikesLabel
                    }
            };
            var bMetaInfo_Layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5, 0, 0, 0),
                Children =
                {
                    NameLabel ,
                    SubNameLabel,
                    new StackLayout{ Spacing = 5,Orientation = StackOrientation.Horizontal, Children = {
                        PlaysLayout
                        ,LikesLayout
                    }}
                }
            };

            // Hidden until activatePlay shows it, so only a cell showing the pause icon offers
            // recording.
            RecordButton = new Button
            {
                Text = "RECORD",
                FontSize = 14,
                TextColor = IxrirexConstants.IXRIREX_RED,
                BackgroundColor = Color.Transparent,
                BorderColor = IxrirexConstants.IXRIREX_RED,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BorderWidth = 1.5,
                WidthRequest = 100,
                MinimumWidthRequest = 100,
                HeightRequest = 30,
                BorderRadius = 5,
                IsVisible = false
            };
            RecordButton.Clicked += async (object sender, EventArgs e) =>
            {
                // The popup's view model receives Item as it is at click time, i.e. the item most
                // recently bound by SetupCell.
                await PopupNavigation.PushAsync(new RecordOptionsPopup { BindingContext = new RecordOptionsPopupViewModel(Item) }, true );
            };
            // Index, poster, metadata and record button fill columns 0 to 3 of the single row.
            done_layout.Children.Add(CellNoLabel, 0, 0);
            done_layout.Children.Add(songImageContainer, 1, 0);
            done_layout.Children.Add(bMetaInfo_Layout, 2, 0);
            done_layout.Children.Add(RecordButton, 3, 0);
            // Stacks the row above a 1-unit light-grey BoxView that separates cells.
            View = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5,
                Children =
                    {
                        done_layout,
                        new BoxView
                        {
                            HeightRequest = 1,
                            BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY
                        }
                    }
            };
            // Reacts only when the shared now-playing item has this cell's TrackStreamingUrl and
            // NOW_PLAYING_SONG is null; otherwise the message leaves this cell unchanged.
            MessagingCenter.Subscribe<MessagingPage>(this, "play-from-banner", (sender) =>
            {
                if (IxrirexConstants.NOW_PLAYING.TrackStreamingUrl.Equals(Item.TrackStreamingUrl) && IxrirexConstants.NOW_PLAYING_SONG == null)
                {
                    activatePlay();
                }
            });
            // Same match as for "play-from-banner", but switches the cell to the play icon.
            MessagingCenter.Subscribe<MessagingPage>(this, "pause-beat", (sender) =>
            {
                if (IxrirexConstants.NOW_PLAYING.TrackStreamingUrl.Equals(Item.TrackStreamingUrl) && IxrirexConstants.NOW_PLAYING_SONG == null)
                {
                    activatePause();
                }
            });
		}

		/// <summary>
		/// Called on every binding, including recycled cells, so the display state has to be
		/// recomputed here from the new BindingContext.
		/// </summary>
		protected override void SetupCell(bool isRecycled)
		{
			Item = (FeedItem)BindingContext;
            if (Item != null)
            {
                // Both counts are formatted with ToSimpleK; the play count gets the fixed suffix "
                // Plays Yesterday".
                LikesLabel.Text = IxrirexConstants.ToSimpleK(Item.LikesCount);
                PlaysLabel.Text = IxrirexConstants.ToSimpleK(Item.NumberOfPlays) + " Plays Yesterday";
                // When nothing is playing the icon and button are not touched, so a recycled cell
                // keeps the state it had before.
                if (IxrirexConstants.NOW_PLAYING != null)
                {
                    // Requires both a URL match and an active player; a match while paused, or a
                    // different track, falls through to activatePause.
                    if (IxrirexConstants.NOW_PLAYING.TrackStreamingUrl.Equals(Item.TrackStreamingUrl) && _vm.IsPlaying)
                    {
                        activatePlay();
                    }
                    else
                    {
                        activatePause();
                    }
                }
            }

		}
        /// <summary>
        /// Calls the base handler first, then forces a full garbage collection every time the cell
        /// disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
	}
}
