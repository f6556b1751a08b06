/*
 * Builds a music search panel that shows track search results in one grouped list and acts on taps
 * on them. Typing in the search bar asks the view model in BindingContext for matches, then
 * refills two shared result collections in IxrirexConstants: a short one that the list displays
 * and a full one that the See More page reads. Tapping a result opens a hashtag page, opens a
 * profile, opens a trim page, or hands the track back to the recording page. Cancel restores the
 * parent ProjectSelectMusicPage's own content, so this view must sit two levels below such a page.
 */
using Xamarin.Forms;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Implementations;
using System.Threading.Tasks;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using System.Linq;
using System;
using Plugin.Connectivity;
using TwinTechsFormsExample;
using FF = FFImageLoading.Forms;
using Acr.UserDialogs;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.CrossPlatformTintedImage.Abstractions;
using System.Collections.ObjectModel;
using static IXRIREX.Converter;
using TwinTechs.Controls;
using TwinTechs.Example;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Button = Xamarin.Forms.Button;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace IXRIREX
{
    public class ProjectSelectMusicPageExtendedVine : ContentView
    {
        /// <summary>
        /// Resolved once per instance from the DependencyService; play uses it both to build
        /// streaming URLs and to update play counts on the server.
        /// </summary>
        private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        /// <summary>
        /// Shared now-playing view model; the constructor takes its media player, so this view
        /// drives the same player instance the view model exposes.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        private IMediaManager MediaPlayer;

        private IPlaybackController PlaybackController;

        /// <summary>
        /// Item source for SearchResultList; it holds the shared select-music results group, so
        /// changes to that group made in TextChanged appear in the list without reassigning
        /// ItemsSource.
        /// </summary>
        public ObservableCollection<SearchGroup> SearchMusic;

        IxrirexListView SearchResultList { get; set; }
        
        public IxrirexSearchBar SearchBarB { get; set; }

		public ProjectSelectMusicPageExtendedVine()
		{
            SearchMusic = new ObservableCollection<SearchGroup>();
            SearchMusic.Add(IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS);
            
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;
            
            // The width is the screen width minus 70, leaving that much of the row for the Cancel
            // button beside the bar.
            SearchBarB = new IxrirexSearchBar
            {
                WidthRequest = AppHelper.ScreenSize.Width - 70,
                BackgroundColor = Color.Transparent,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                SearchTextBackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                Placeholder = "Search Music...",
                SearchTextColor = IxrirexConstants.IXRIREX_MID_GREY,
                SearchIconColor = IxrirexConstants.IXRIREX_MID_GREY,
                PlaceholderColor = IxrirexConstants.IXRIREX_MID_GREY
            };
            SearchBarB.SearchButtonPressed += (sender, e) =>
            {
                    //do nothing
            };

            // Runs a new search on every text change and rebuilds both shared result collections
            // from the returned items.
            SearchBarB.TextChanged += (sender, e) =>
            {
                // The work is marshalled to the main thread because it clears and refills a
                // collection that a visible list is bound to.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // BindingContext must be a ProjectSelectMusicViewModel at this point, or the
                    // cast throws.
                    var results = await ((ProjectSelectMusicViewModel)this.BindingContext).SearchTextChanged(SearchBarB.Text);
                    // Both collections are cleared before filling, so a null result leaves the
                    // list empty rather than showing the previous search.
                    IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS.Clear();
                    IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_MAIN_RESULTS.Clear();
                    if (results != null)
                    {
                        int FirstCount = 0;
                        foreach (var t in results)
                        {
                            // Duplicate Ids are looked up only in the displayed group, which holds
                            // at most four items.
                            if (IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS.FirstOrDefault(X => ((Media)X).Id == t.Id) == null)
                            {
                                FirstCount++;

                                IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_MAIN_RESULTS.Add(t);
                                // FirstCount is 1 for the first new item, so only the first four
                                // reach the displayed group while every new item goes to the main
                                // one; with six distinct results the list shows 4 and See More
                                // receives 6.
                                if (FirstCount < 5)
                                {
                                    IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS.Add(t);
                                };
                            }
                        }
                    }
                });
            };

            var FontSize = 14;
            Button CancelSearchText = new Button()
            {
                Text = "Cancel",
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontAttributes = FontAttributes.Bold,
                FontSize = FontSize

            };
            // When the panel was opened from outside its tab, Cancel also sends the app home and
            // selects the first menu entry.
            CancelSearchText.Clicked += async (sender, e) =>
            {
                if (FronOutsideTab)
                {
                    MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "goto-home");
                    IxrirexMainPage.menuPage.Menu.SelectedItem = IxrirexMainPage.menus.ElementAt(0);
                }
                // Restores the parent page's regular layout and ticker, then clears the flag so
                // the next Cancel only closes the panel.
                var Page = this.Parent.Parent as ProjectSelectMusicPage;
                Page.Content = Page.ContentLayout;
                await Page.setTicker(Page.InnerPages);
                FronOutsideTab = false;
            };

            var StackParent = new StackLayout()
            {
                Spacing = 0
            };
            StackParent.Padding = new Thickness(0, 0, 0, 0);
            StackParent.BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY;
            // A fixed 25-unit spacer sits above the search row, followed by the row itself and a
            // 2-unit divider line.
            StackParent.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 25
            });
            StackParent.Children.Add(new StackLayout {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children ={
                new StackLayout()
                {
                        Padding = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                        Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        SearchBarB,
                       CancelSearchText,
                    }
                }
                
                }
            });
            StackParent.Children.Add(new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            });
            var MainStackLayout = StackParent;

            // Grouped list over SearchMusic; each group header shows the group's Section text and
            // a See More button.
            SearchResultList = new IxrirexListView()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.White,
                HasUnevenRows = true,
                RowHeight = (int)IxrirexConstants.ToPixels(145),
                IsPullToRefreshEnabled = false,
                ItemsSource = SearchMusic,
                ItemTemplate = new SearchResultFastCellTemplate(),
                HandleScroll = true,
                AllowsSelection = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    //Populate Data
                    var GroupKey = new Label
                    {
                        FontSize = 16,
                        TextColor = IxrirexConstants.IXRIREX_BLACK,
                        FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // Binding the label to Section lets the See More handler pass the header's
                    // displayed text as the group title.
                    GroupKey.SetBinding(Label.TextProperty, new Binding("Section"));

                    //-------------See More--------
                    var SeeMore = new ExtendedButton
                    {
                        HorizontalOptions = LayoutOptions.End,
                        TextColor = IxrirexConstants.IXRIREX_GREEN,
                        Text = "See More",
                        FontSize = FontSize,
                        FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // Visibility depends on the group's Count through the converter, which also
                    // receives the button itself as its parameter.
                    SeeMore.SetBinding(Label.IsVisibleProperty, new Binding("Count", converter: new SelectMusicSearchListShowMoreVisibilityHelper(), converterParameter: SeeMore));
                    SeeMore.Clicked += async (sender, e) =>
                    {
                        await ShowSearchPageSeeMoreView(GroupKey.Text);
                    };

                    var LayoutFormat = new ViewCell();
                    LayoutFormat.Height = 50;
                    var StackHeader = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 20,
                        BackgroundColor = Color.White,
                        Padding = new Thickness(15, 15, 15, 7),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            GroupKey,
                            SeeMore
                        }
                    };
                    LayoutFormat.View = StackHeader;
                    return LayoutFormat;
                })
            };
			// Handles a tap by item type, then clears SelectedItem so tapping the same row again
			// raises the event again.
			SearchResultList.ItemTapped += async (sender, e) =>
			{
                if (e != null)
				{
                    SearchBarB.Unfocus();
                    // Tags open a hashtag page, users switch to their profile via MessagingCenter,
                    // and tracks either return to the recording page or open the trim page.
                    if (e.Item is Tag)
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<HashTagBeatViewModel, Page>((HashTagBeatViewModel vm, Page v) =>
                        {
                            vm.Init((Tag)e.Item);
                        }) as Page);
                        
                    }
                    else if (e.Item is User)
                    {
                        User ID = e.Item as User;
                        // The playback context is marked as Profile before the profile message is
                        // sent.
                        IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Profile;
                        MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "goto-profile", ID.Id);
                    }
                    else if (e.Item is Media)
                    {                     
                        Media ID = (Media)e.Item;
                        // This is an exact type comparison, so a page derived from RecordVideoPage
                        // takes the trim-page branch. When recording, the track is stored as
                        // project part 1 and this page is popped back to the previous page.
                        if (IxrirexConstants.FROM_PAGE.GetType() == typeof (RecordVideoPage))
                        {
                            IxrirexConstants.SELECTED_FOR_RECORDING = ID.ToFeedItem().ToProjectPart(1);
                            await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                            
                        }
                        else
                        {
                            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProjectTrimBeatViewModel, Page>((ProjectTrimBeatViewModel vm, Page v) =>
                            {
                                vm.Init(ID.ToFeedItem()); 
                            }) as Page);
                        }
                    }
                    (sender as ListView).SelectedItem = null;
                };    
			};
            var MainStack = new StackLayout() { Spacing = 0 };
            MainStack.Children.Add(MainStackLayout);
            MainStack.Children.Add(SearchResultList);
            MainStack.Children.Add(new BoxView
            {
                HeightRequest = 3,
            });

            var MainStackLayout1 = MainStack;

            // The stack is wrapped in a ContentPage hosted by a PageViewContainer so that the
            // page's Appearing event can focus the search bar when the panel is shown.
            var TestStepLayout = new PageViewContainer()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var TestStepPage = new ContentPage();
            TestStepPage.Content = MainStackLayout1;

            TestStepPage.Appearing += (sender, e) =>
            {
                SearchBarB.Focus();
            };

            TestStepLayout.Content = TestStepPage;
            Content = TestStepLayout;
          
        }

        /// <summary>
        /// When true, Cancel also navigates home; Cancel always resets it to false afterwards.
        /// </summary>
        public bool FronOutsideTab { get; set; }

        SearchPageSeeMoreView searchPageSeeMoreView { get; set; }

        /// <summary>
        /// Builds a fresh See More page for the tapped group and pushes it on the app's navigation
        /// page. All three result collections start empty; tracks are copied from the full main
        /// results only when the title equals the Section of SEARCH_TRACKS_RESULTS, otherwise the
        /// page opens with no items.
        /// </summary>
        public async Task ShowSearchPageSeeMoreView(string TitleLabel)
        {
            searchPageSeeMoreView = new SearchPageSeeMoreView(SearchPageType.PROJECTBEATSELECTION);
            searchPageSeeMoreView.TitleLabel.Text = TitleLabel;

            searchPageSeeMoreView.TracksResults = new ObservableCollection<Media>();
            searchPageSeeMoreView.TagsResults = new ObservableCollection<Tag>();
            searchPageSeeMoreView.UsersResults = new ObservableCollection<User>();

            if (TitleLabel == IxrirexConstants.SEARCH_TRACKS_RESULTS?.Section)
            {
                // All serves as a loop here: the lambda always returns true, so every item is
                // visited and added as a Media.
                IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_MAIN_RESULTS?.All(t =>
                {
                searchPageSeeMoreView.TracksResults.Add((Media)t);
                    return true;
                });
            }

            
            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(searchPageSeeMoreView);

        }

        /// <summary>
        /// Plays a track only when the shared playlist has items, then updates play counts on a
        /// background task.
        /// </summary>
        private async void play(string url)
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {

                IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Search;

                // The stored URL is turned into an absolute streaming URL through the rest client
                // before playback starts.
                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), Plugin.MediaManager.Abstractions.Enums.MediaFileType.Other);
                await Task.Run(async () =>
                {
                    // Matching uses the original url, not the resolved one; NOW_PLAYING is
                    // assigned even when nothing matches, in which case it becomes null.
                    var oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));
                    IxrirexConstants.NOW_PLAYING = oldItem;

                    if (oldItem != null)
                    {
                        // Fetches the server copy by FeedItemId, increments its Plays and the
                        // local NumberOfPlays, and saves the server copy back.
                        var incremented = await RestClient.GetMedia(new Media { Id = oldItem.FeedItemId });
                        incremented.Plays++;
                        oldItem.NumberOfPlays++;
                        await RestClient.SaveMedia(incremented);
                    }

                });

            }
        }
	}
}
