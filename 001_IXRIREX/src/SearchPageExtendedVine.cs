/*
 * Builds a search panel with a search bar, a Cancel button and a grouped results list of tracks,
 * users and tags, then answers each text change with three remote searches. The three groups shown
 * are shared static SearchGroup instances on IxrirexConstants. Each search refills them with a
 * short preview and fills matching MAIN lists with every unique hit; See More copies a MAIN list
 * into a pushed page. A version counter, checked after every await, drops replies that belong to
 * text the user has since replaced. Tapping a row dispatches on the item's runtime type to a
 * hashtag page, a profile message or a track detail page.
 */
using System;
using TwinTechsFormsExample;
using Xamarin.Forms;
using Acr.UserDialogs;
using TwinTechs.Controls;
using Plugin.MediaManager.Abstractions;
using TwinTechs;
using Plugin.MediaManager.Abstractions.Enums;
using System.Linq;
using Xamarin.Forms.Internals;
using Plugin.DownloadManager;
using System.Collections.ObjectModel;
using Plugin.DownloadManager.Abstractions;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using XLabs;
using XLabs.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using System.Threading.Tasks;
using TwinTechs.Example;
using static TwinTechs.Example.AppHelper;

namespace IXRIREX
{
    public class SearchPageExtendedVine : ContentView
    {
        readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public ObservableCollection<SearchGroup> Results { get; set; }

        IxrirexListView SearchResultList { get; set; }
        public IxrirexSearchBar SearchBarB { get; set; }

        /// <summary>
        /// Shared now-playing view model; the constructor takes the media player and its playback
        /// controller from it.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        /// <summary>
        /// Raised once per text change; each search keeps its own copy and stops when the shared
        /// value has moved past it.
        /// </summary>
        int searchVersion;
        IMediaManager MediaPlayer;
        IPlaybackController PlaybackController;

        public SearchPageExtendedVine(TopToolbar topToolbar)
        {

            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            // Holds the shared group objects themselves, so filling those objects later is how
            // results reach the list bound to this collection.
            Results = new ObservableCollection<SearchGroup>();
            Results.Add(IxrirexConstants.SEARCH_TRACKS_RESULTS);
            Results.Add(IxrirexConstants.SEARCH_USERS_RESULTS);
            Results.Add(IxrirexConstants.SEARCH_TAG_RESULTS);

            SearchBarB = new IxrirexSearchBar
            {

                WidthRequest = AppHelper.ScreenSize.Width - 70,

                BackgroundColor = Color.Transparent,

                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                SearchTextBackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,

                SearchIconColor = IxrirexConstants.IXRIREX_MID_GREY,

                Placeholder = "Search",

                SearchTextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                PlaceholderColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontAttributes = FontAttributes.Bold,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                FontSize = 14,
                HeightRequest = 40,
            };

            SearchBarB.SearchButtonPressed += (sender, e) =>
            {

            };
            // Every keystroke starts a new search; nothing cancels an earlier request, and
            // staleness is handled by the version check instead.
            SearchBarB.TextChanged += (sender, e) =>
            {
                // Runs on the main thread so the bound collections change on the UI thread, with
                // awaits resuming there too.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Example: typing "a" then "ab" gives versions 1 and 2; when the reply for "a"
                    // arrives searchVersion is 2, so that search returns without touching the
                    // groups.
                    var version = ++searchVersion;

                    // Empty or whitespace text clears nothing and fetches nothing, so the groups
                    // keep showing their previous contents.
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // Cleared in place rather than replaced, keeping the instances that
                        // Results and the list hold.
                        IxrirexConstants.SEARCH_TAG_RESULTS.Clear();
                        IxrirexConstants.SEARCH_TRACKS_RESULTS.Clear();
                        IxrirexConstants.SEARCH_USERS_RESULTS.Clear();

                        // The MAIN lists keep every unique hit for the See More page; the plain
                        // groups keep only the preview.
                        IxrirexConstants.SEARCH_TAG_MAIN_RESULTS.Clear();
                        IxrirexConstants.SEARCH_TRACKS_MAIN_RESULTS.Clear();
                        IxrirexConstants.SEARCH_USERS_MAIN_RESULTS.Clear();

                        var searchedResult = await RestClient.GetSearchResults(e.NewTextValue, 5);
                        // Checked after every await, since a newer keystroke may have cleared and
                        // started refilling the groups while this request was pending.
                        if (version != searchVersion) return;
                        if (searchedResult != null)
                        {
                            var Count = 0;
                            foreach (var t in searchedResult)
                            {
                                // Duplicates are tested by Id against the preview group only, so
                                // an Id seen after the preview is full is not caught by this
                                // check.
                                if (IxrirexConstants.SEARCH_TRACKS_RESULTS.FirstOrDefault(X => ((Media)X).Id == t.Id) == null)
                                {
                                    Count++;

                                    IxrirexConstants.SEARCH_TRACKS_MAIN_RESULTS.Add(t);

                                    // Count is incremented before this test, so only the first
                                    // four unique tracks reach the preview, e.g. six unique hits
                                    // give four preview rows and six MAIN entries.
                                    if (Count < 5)
                                    {
                                        IxrirexConstants.SEARCH_TRACKS_RESULTS.Add(t);
                                    }
                                }
                            }
                        }

                        // Same pattern as tracks: tags are fetched only after the track reply, and
                        // a stale version stops the whole chain here.
                        var tagresults = await RestClient.GetTagSearchResults(e.NewTextValue, 5);
                        if (version != searchVersion) return;
                        if (tagresults != null)
                        {
                            var Count = 0;
                            foreach (var t in tagresults)
                            {
                                if (IxrirexConstants.SEARCH_TAG_RESULTS.FirstOrDefault(X => ((Tag)X).Id == t.Id) == null)
                                {
                                    Count++;

                                    IxrirexConstants.SEARCH_TAG_MAIN_RESULTS.Add(t);

                                    if (Count < 5)
                                    {
                                        IxrirexConstants.SEARCH_TAG_RESULTS.Add(t);
                                    }
                                }
                            }
                        }

                        // Users are the last request; a stale reply returns before adding, and
                        // otherwise the first four unique users form the preview.
                        var userresults = await RestClient.GetUsersSearchResults(e.NewTextValue, 5);
                        if (version != searchVersion) return;
                        if (userresults != null)
                        {
                            var Count = 0;
                            foreach (var u in userresults)
                            {
                                if (IxrirexConstants.SEARCH_USERS_RESULTS.FirstOrDefault(X => ((User)X).Id == u.Id) == null)
                                {
                                    Count++;

                                    IxrirexConstants.SEARCH_USERS_MAIN_RESULTS.Add(u);

                                    if (Count < 5)
                                    {
                                        IxrirexConstants.SEARCH_USERS_RESULTS.Add(u);
                                    }
                                }
                            }
                        }
                    }
                });
            };

            var cancel_button = new Button
            {
                Text = "Cancel",
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
            };


            cancel_button.Clicked += (sender, e) =>
            {
                // When the search was opened from outside its tab, Cancel also messages the app to
                // go home and selects the first menu entry.
                if (FronOutsideTab)
                {
                    MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "goto-home");
                    IxrirexMainPage.menuPage.Menu.SelectedItem = IxrirexMainPage.menus.ElementAt(0);
                }
                // Assumes this view sits two levels below a SearchSongPage and swaps that page
                // back to its SearchLayout.
                var parent = Parent.Parent as SearchSongPage;
                parent.Content = parent.SearchLayout;
                // Reset so a later Cancel from within the tab only swaps the layout.
                FronOutsideTab = false;
            };

            StackLayout searchview = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(00, 00, 00, 00),
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
                Children = {
                        new StackLayout {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new StackLayout {
                                    Padding = new Thickness(5,25,5,5),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    Orientation = StackOrientation.Horizontal,
                                    Children = {
                                        SearchBarB, cancel_button
                                    }
                                }
                            }
                        },
                        new BoxView{ HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY, HeightRequest = 2 }
                    }
            };


            SearchResultList = new IxrirexListView
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.White,
                HasUnevenRows = true,
                RowHeight = (int)IxrirexConstants.ToPixels(145),

                ItemsSource = Results,
                IsPullToRefreshEnabled = false,

                ItemTemplate = new SearchResultFastCellTemplate(),
                HandleScroll = true,
                AllowsSelection = true,

                IsGroupingEnabled = true,
            };


            // Builds one header per group: its Section title and a See More button.
            SearchResultList.GroupHeaderTemplate = new DataTemplate(() =>
            {
                var groupKey = new Label
                {
                    FontSize = 16,
                    TextColor = IxrirexConstants.IXRIREX_BLACK,
                    FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                groupKey.SetBinding(Label.TextProperty, new Binding("Section"));

                var seemore = new ExtendedButton
                {
                    HorizontalOptions = LayoutOptions.End,

                    TextColor = IxrirexConstants.IXRIREX_GREEN,
                    Text = "See More",

                    FontSize = 14,
                    FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The converter gets the group's Count and the button itself as parameter to
                // decide whether See More is shown.
                seemore.SetBinding(IsVisibleProperty, new Binding("Count", converter: new Converter.SearchListShowMoreVisibilityHelper(), converterParameter: seemore));
                seemore.Clicked += async (sender, e) =>
                {
                    // Passes the header's displayed Section text, which ShowSearchPageSeeMoreView
                    // compares with each group's Section to pick the matching MAIN list.
                    await ShowSearchPageSeeMoreView(groupKey.Text);
                };

                var cell = new ViewCell { Height = 50 };
                var wrapper = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 20,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(15, 15, 15, 7),
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                            groupKey, seemore
                        }
                };
                cell.View = wrapper;
                return cell;

            });

            SearchResultList.ItemTapped += async (sender, e) =>
            {
                // Unfocusing first hides the keyboard before navigating away.
                if (e == null) return;

                SearchBarB.Unfocus();
                if (e.Item is Tag)
                {
                    var tag = (Tag)(e.Item);
                    // The hashtag page is initialised with a tag whose Name has been overwritten
                    // with its Id.
                    tag.Name = tag.Id;

                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<HashTagBeatViewModel, Page>((vm, v) =>
                    {
                        vm.Init(tag);
                    }) as Page);
                }
                else if (e.Item is User)
                {
                    var user = e.Item as User;

                    // Profiles are not pushed here; the page listening for "goto-profile" gets the
                    // user Id and handles navigation.
                    IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Profile;
                    MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, "goto-profile", user.Id);
                }
                else if (e.Item is Media)
                {
                    var m = (Media)(e.Item);

                    // Any BeatsDetailPage already in the stack is removed first, so the detail
                    // page is pushed for the new track only.
                    IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, v) =>
                   {
                       vm.Init(Converter.ToFeedItem(m));
                   }) as Page);
                }
                // Clearing the selection removes the row highlight after each tap.
                var lv = (IxrirexListView)sender;
                lv.SelectedItem = null;
            };

            StackLayout tb = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                        searchview, SearchResultList,
                        new BoxView{ HeightRequest = 3}
                    },
            };

            ContentPage sp = new ContentPage
            {
                Content = tb
            };
            // Focuses the search bar each time the wrapped page appears, so the keyboard opens
            // without a tap.
            sp.Appearing += (s, e) =>
            {
                SearchBarB.Focus();
            };
            // The content page is hosted in a PageViewContainer so it can live inside this
            // ContentView and still raise Appearing.
            Content = new PageViewContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = sp
            };

        }

        /// <summary>
        /// Set from outside before showing the panel; read and cleared by the Cancel handler.
        /// </summary>
        public bool FronOutsideTab { get; set; }
        SearchPageSeeMoreView searchPageSeeMoreView { get; set; }
        /// <summary>
        /// Creates a new See More page per call with empty track, tag and user collections, fills
        /// only the one whose group Section equals the given title, then pushes it. A title
        /// matching no group pushes the page with all three collections empty.
        /// </summary>
        public async Task ShowSearchPageSeeMoreView(string TitleLabel)
        {
            searchPageSeeMoreView = new SearchPageSeeMoreView(SearchPageType.GLOBAL);

            searchPageSeeMoreView.TitleLabel.Text = TitleLabel;

            searchPageSeeMoreView.TracksResults = new ObservableCollection<Media>();
            searchPageSeeMoreView.TagsResults = new ObservableCollection<Tag>();
            searchPageSeeMoreView.UsersResults = new ObservableCollection<User>();

            if (TitleLabel == IxrirexConstants.SEARCH_TAG_RESULTS?.Section)
            {
                // All is used as a loop: the lambda always returns true, so every MAIN entry is
                // visited and cast to the group's element type.
                IxrirexConstants.SEARCH_TAG_MAIN_RESULTS?.All(t =>
                {
                    searchPageSeeMoreView.TagsResults.Add((Tag)t);
                    return true;
                });
            }
            else if (TitleLabel == IxrirexConstants.SEARCH_USERS_RESULTS?.Section)
            {
                IxrirexConstants.SEARCH_USERS_MAIN_RESULTS?.All(t =>
                {
                    searchPageSeeMoreView.UsersResults.Add((User)t);
                    return true;
                });
            }
            else if (TitleLabel == IxrirexConstants.SEARCH_TRACKS_RESULTS?.Section)
            {
                IxrirexConstants.SEARCH_TRACKS_MAIN_RESULTS?.All(t =>
                {
                    searchPageSeeMoreView.TracksResults.Add((Media)t);
                    return true;
                });
            }

            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(searchPageSeeMoreView);

        }

        /// <summary>
        /// Plays a streaming URL only when the shared PLAY_LIST has at least one entry, then counts
        /// the play.
        /// </summary>
        private async void play(string url)
        {
            if (IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0)
            {


                IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Search;
                // The stored url is resolved to an absolute streaming address through the REST
                // client before playback starts.
                await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), default(MediaFileType), default(ResourceAvailability));
                // Counting runs on a worker thread after Play returns, so the fetch and save do
                // not hold the UI thread.
                await Task.Run(async () =>
                {
                    // NOW_PLAYING is set to the playlist entry whose streaming URL equals the
                    // original url, or to null when none matches.
                    var oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));
                    IxrirexConstants.NOW_PLAYING = oldItem;
                    if (oldItem != null)
                    {
                        // Fetches the server copy, adds one to its Plays and saves it back, and
                        // separately adds one to the local entry's NumberOfPlays.
                        var track = await RestClient.GetMedia(new Media { Id = oldItem.FeedItemId });
                        track.Plays = track.Plays + 1;
                        oldItem.NumberOfPlays += 1;

                        await RestClient.SaveMedia(track);
                    }
                });
            }
        }
    }
}
