/*
 * Shows the "see more" list for one section of search results (tracks, tags or users) under a gray
 * header with a back button, and routes a tapped row to the matching screen. The constructor
 * builds the layout and the tap handler. OnAppearing then picks the cell template and the bound
 * collection by comparing TitleLabel.Text with the Section of the three shared search result
 * objects, so the caller must set the title and fill the matching collection before the page
 * appears. Navigation goes through the shared navigation page in IxrirexConstants, and static
 * fields there decide where a tapped track leads and whether this page closes itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DLToolkit.Forms.Controls;
using FFImageLoading.Svg.Forms;
using TwinTechsFormsExample;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// PageAnimation gives a short slide-in from the right, and the two animation callbacks at the
    /// end do no work.
    /// </summary>
    public class SearchPageSeeMoreView : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Resolved once per page instance and used only by play, to build the absolute streaming
        /// URL and to update play counts.
        /// </summary>
        private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        /// <summary>
        /// Shared player view model. The constructor reads its MediaPlayer and then that player's
        /// PlaybackController, so MediaPlayer must already be set when this page is constructed, or
        /// the constructor throws a NullReferenceException.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;
        /// <summary>
        /// Read only by the track branch of the tap handler: GLOBAL opens a detail page, and any
        /// other value leads into the recording or trimming flow.
        /// </summary>
        private SearchPageType PageType;

        /// <summary>
        /// The title text is also the key OnAppearing uses to decide which collection to show.
        /// </summary>
        public Label TitleLabel { get; set; }
        public IxrirexListView SearchResultList { get; set; }
        /// <summary>
        /// None of the three collections is filled here, and only the one whose section matches the
        /// title is bound to the list.
        /// </summary>
        public ObservableCollection<Media> TracksResults { get; set; }
        public ObservableCollection<Tag> TagsResults { get; set; }
        public ObservableCollection<User> UsersResults { get; set; }

        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };


        public SearchPageSeeMoreView(SearchPageType _PageType)
        {
            // The system navigation bar is hidden because the custom navbar built below takes its
            // place.
            NavigationPage.SetHasNavigationBar(this, false);

            PageType = _PageType;
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            StackLayout header = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.ToPixels(38),
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
            };


            TitleLabel = new Label
            {
                FontSize = 20,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
            };

            StackLayout textPanel = new StackLayout
            {
                Padding = new Thickness(20, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    TitleLabel
                }
            };

            // Has no content, so it only takes up 40 by 40 opposite the back button at the right
            // end of the navbar.
            ContentView leftView = new ContentView
            {
                HeightRequest = 40,
                WidthRequest = 40
            };

            SvgCachedImage backImage = new SvgCachedImage
            {
                Source = new SvgImageSource(IxrirexConstants.WHITEBACK, 0, 0, true,
                    new System.Collections.Generic.Dictionary<string, string> { { "#fff", "#fffff" } }),
                HeightRequest = 20,
                WidthRequest = 20
            };

            // The back button pops the shared application navigation page rather than this page's
            // own Navigation property.
            ContentViewButton _backBTN = new ContentViewButton()
            {
                Padding = new Thickness(0, 10, 10, 10),
                Content = backImage,
            };
            _backBTN.Clicked += async (object sender, EventArgs e) =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
            };

            StackLayout barStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    textPanel
                }
            };

            // top bar
            StackLayout navbar = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
                Children =
                {
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Start,
                        Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
                        Children =
                        {
                            _backBTN
                        }
                    },
                    barStackLayout,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.End,
                        Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
                        Children =
                        {
                          leftView
                        }
                    }
                }
            };

            // HasUnevenRows is true, so each cell can size its own row, and RowHeight is the
            // height used when a cell does not.
            SearchResultList = new IxrirexListView()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.White,
                HasUnevenRows = true,
                RowHeight = (int)IxrirexConstants.ToPixels(145),
                HandleScroll = true,
                AllowsSelection = true
            };

            // The switch matches the tapped item by runtime type. Any item that is not a Tag, User
            // or Media skips every case and is only deselected.
            SearchResultList.ItemTapped += async (sender, e) =>
            {
                if (e == null) return; // has been set to null, do not 'process' tapped event

                switch (e.Item)
                {
                    case Tag tag:
                        var beatPage = ViewFactory.CreatePage<HashTagBeatViewModel, Page>(
                            (vm, v) => vm.Init(tag as Tag)) as Page;

                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(beatPage);
                        break;
                    // A user tap does not push a page here. It marks the playing type as Profile
                    // and sends a "goto-profile" message carrying the user's Id to whoever
                    // subscribes on MESSAGE_PAGE.
                    case User user:
                        var u = e.Item as User;
                        IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Profile;
                        MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", u.Id);
                        break;
                    case Media m:

                        // Before the new detail page is pushed, any existing BeatsDetailPage is
                        // passed to CheckAndRemovePageIfExists.
                        if (PageType == SearchPageType.GLOBAL)
                        {
                            IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));

                            Page mB = ViewFactory.CreatePage<BeatsDetailViewModel, Page>(
                                                            (vm, v) => vm.Init(Converter.ToFeedItem(m))) as Page;

                            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(mB);
                        }
                        else
                        {
                            // FROM_PAGE must be non-null here, or GetType throws. When the search
                            // was opened from the recorder, the converted track is stored in
                            // SELECTED_FOR_RECORDING and this page pops back to the recorder
                            // instead of pushing a new page.
                            if (IxrirexConstants.FROM_PAGE.GetType() == typeof(RecordVideoPage))
                            {
                                IxrirexConstants.SELECTED_FOR_RECORDING = Converter.ToProjectPart(Converter.ToFeedItem(m), 1);

                                await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                            }
                            else
                            {
                                // For any other source page, the track opens in the trim page.
                                Page mP = ViewFactory.CreatePage<ProjectTrimBeatViewModel, Page>((vm, v) =>
                                        vm.Init(Converter.ToFeedItem(m))) as Page;

                                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(mP);
                            }
                        }
                        break;
                }

                //deselect
                ((ListView)sender).SelectedItem = null;
            };

            // Stacked top to bottom: header strip, navbar, a 2-unit divider, then the result list
            // filling the remaining height.
            StackLayout theView = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Children =
                {
                    header,
                    navbar,
                    new BoxView{HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY},
                    SearchResultList
                }
            };

            Content = theView;
        }




        /// <summary>
        /// Does nothing unless PLAY_LIST has at least one item. Otherwise it marks the playing type
        /// as Search, starts the absolute streaming URL as remote audio, and only after Play
        /// completes updates the play counts.
        /// </summary>
        async void play(string url)
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {
                IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Search;

                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient),
                                                                MediaFileType.Audio
                                                                , ResourceAvailability.Remote);

                // The count update runs on a background thread. It finds the playlist entry by the
                // raw url passed in, not the absolute one, so the entries must store that same
                // form.
                await Task.Run(async () => {
                    FeedItem oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));
                    // NOW_PLAYING is set even when no entry matches, in which case it becomes null
                    // and the counts are left alone.
                    IxrirexConstants.NOW_PLAYING = oldItem;

                    if (oldItem != null)
                    {
                        // The media is fetched fresh by the playlist item's FeedItemId. Its Plays
                        // and the local NumberOfPlays are each raised by one, and the fetched copy
                        // is saved back.
                        Media selectedMedia = await RestClient.GetMedia(new Media() { Id = oldItem.FeedItemId });

                        selectedMedia.Plays += 1;
                        oldItem.NumberOfPlays += 1;

                        await RestClient.SaveMedia(selectedMedia);
                    }
                });
            }
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Sections are checked in the order tags, users, tracks, so the first match wins. If
            // the title matches none of them, the template and items stay as they were. When a
            // shared results object is null, its Section reads as null and equals an unset title,
            // so for example a null tag results object and an empty title bind TagsResults.
            if (TitleLabel.Text == IxrirexConstants.SEARCH_TAG_RESULTS?.Section)
            {
                SearchResultList.ItemTemplate = new DataTemplate(typeof(TagFastViewCell));
                SearchResultList.ItemsSource = TagsResults;
            }
            else if (TitleLabel.Text == IxrirexConstants.SEARCH_USERS_RESULTS?.Section)
            {
                SearchResultList.ItemTemplate = new DataTemplate(typeof(UsersFastViewCell));
                SearchResultList.ItemsSource = UsersResults;
            }
            else if (TitleLabel.Text == IxrirexConstants.SEARCH_TRACKS_RESULTS?.Section)
            {
                SearchResultList.ItemTemplate = new DataTemplate(typeof(TracksFastViewCell));
                SearchResultList.ItemsSource = TracksResults;
            }

            // This runs on every appearance, so returning to this page can close it right away.
            CheckIfSelectedForRecording();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection every time the page leaves the screen.
            GC.Collect();
        }


        /// <summary>
        /// The pops are queued on the main thread, so they run after OnAppearing returns. When the
        /// previous page is a ProjectTrimBeatPage and a track is already chosen for recording, two
        /// pages are popped from the shared stack, which removes this page and the page beneath it.
        /// </summary>
        private void CheckIfSelectedForRecording()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage))
                {
                    if (IxrirexConstants.SELECTED_FOR_RECORDING != null)
                    {
                        if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage))
                        {
                            await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                            await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Both IAnimationPage callbacks are empty, so nothing happens when the slide animation
        /// starts or finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
            
        }
    }
}
