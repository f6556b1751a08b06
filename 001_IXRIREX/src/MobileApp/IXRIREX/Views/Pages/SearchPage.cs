/*
 * Builds a search screen with two layouts and swaps the page's Content between them. The default
 * layout shows a featured "what's hot" item above horizontal grids of popular tags and popular
 * producers. The extended layout wraps a SearchPageExtendedVine and the bottom bar. The
 * constructor builds both layouts and wires the handlers: Appearing reloads the featured item,
 * focusing the search bar or switching to the search tab from home or with a search term shows the
 * extended layout, and each switch to the search tab refills the tag and user grids. A private
 * play method toggles playback for a URL and counts a play against the matching feed item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.MediaManager.Abstractions;
using TwinTechs.Example;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
	/// <summary>
	/// Page shown under the search tab. It shares the player with the rest of the app through the
	/// NowPlayingViewModel singleton.
	/// </summary>
	public class SearchPage : BaseView
    {

		/// <summary>
		/// Taken from the shared view model in the constructor, so it is the same player used by
		/// other pages.
		/// </summary>
		IMediaManager MediaPlayer;
		IPlaybackController PlaybackController;

		/// <summary>
		/// Cleared each time the Appearing handler reloads the featured item.
		/// </summary>
		ObservableCollection<Media> SearchResults { get; set; }
		ObservableCollection<Media> SuggestionList { get; set; }

		/// <summary>
		/// Hidden by the Appearing handler whenever it reloads the featured item.
		/// </summary>
		Label SearchLabel { get; set; }
		/// <summary>
		/// Swapped in as Content on search bar focus and on some bottom bar page changes. It holds
		/// the extended search page with the bottom bar below it.
		/// </summary>
		public StackLayout ExtendedSearchLayout { get; set; }

        /// <summary>
        /// Searched by play to find the feed item whose streaming URL was just started.
        /// </summary>
        ObservableCollection<FeedItem> TopListSource { get; set; }

        /// <summary>
        /// Default Content set at the end of the constructor: the featured item plus the tag and
        /// producer grids.
        /// </summary>
        public StackLayout SearchLayout { get; set; }

		/// <summary>
		/// Resolved once per page instance when the field initializer runs, before the constructor
		/// body.
		/// </summary>
		readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		/// <summary>
		/// Singleton view model; its IsPlaying flag decides whether Appearing refreshes the
		/// featured item.
		/// </summary>
		NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        /// <summary>
        /// Extended search view reused across tab switches, so search text set on it persists.
        /// </summary>
        SearchPageExtendedVine ExtSearchPage { get; set; }

        public SearchPage(TopToolbar topToolbar, BottomBar bottomBar)
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;

			// Must run before the next line, which reads the playback controller from this player.
			MediaPlayer = _vm.MediaPlayer;
			PlaybackController = MediaPlayer.PlaybackController;

			SearchResults = new ObservableCollection<Media>();

			SuggestionList = new ObservableCollection<Media>();

			SearchLabel = new Label
			{
				FontSize = 9,
				TextColor = IxrirexConstants.IXRIREX_GREEN
			};
            // Featured-item cells. Their BindingContext stays unset until Appearing receives a
            // non-empty "what's hot" result.
            var SearchLayer1 = new FeedTopViewCell();

            var SearchLayer2 = new FeedMiddleViewCell(RestClient, MediaPlayer, Pages.HOME);

            ExtendedButton TitleLabel;
			TitleLabel = new ExtendedButton
			{
				FontAttributes = FontAttributes.Bold,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontSize = 16,
				BackgroundColor = Color.Transparent,
				HeightRequest = 16,
				HorizontalContentAlignment = TextAlignment.Start,
				BorderColor = Color.Transparent,
				BorderRadius = 0,
				BorderWidth = 0
			};
			// Shows the TrackTitle of whatever FeedItem becomes this button's BindingContext in
			// the Appearing handler.
			TitleLabel.SetBinding (XLabs.Forms.Controls.ExtendedButton.TextProperty, "TrackTitle");

            // Shared left and right inset for every section, so headers, grids and dividers line
            // up.
            var leftRightMargin = IxrirexConstants.ToPixels(24);


            #region popular stations 
			//Popular Tags
			var popularStationsHeaderLabel = new Label {
				Text = "POPULAR TAGS",
				FontAttributes = FontAttributes.Bold,
				FontSize = 11,
				TextColor = IxrirexConstants.IXRIREX_MID_GREY.AddLuminosity(-.2)
			};

			var seeMoreButton = new IxrirexIconButton {
				Text = "See All",
				TextColor = IxrirexConstants.IXRIREX_GREEN.AddLuminosity(-.2),
				FontSize = 11, 
				Icon = "\uF3D3",
				IconFontName = IxrirexConstants.FONT_IONICONS,
				IconSize = 17f,
				IconColor = IxrirexConstants.IXRIREX_GREY,
				Orientation = XLabs.Enums.ImageOrientation.ImageToRight,
				HeightRequest = 15,
				BackgroundColor = Color.Transparent
			};

			var popularStationsHeader = new StackLayout {
				Padding = new Thickness(leftRightMargin, 10, leftRightMargin, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new StackLayout {
						HorizontalOptions = LayoutOptions.StartAndExpand, 
						Children = {
							popularStationsHeaderLabel	
						}
					},
					new StackLayout {
						HorizontalOptions = LayoutOptions.EndAndExpand,
						Children = {
							seeMoreButton
						}
					},
				}
			};

	            // Starts empty and is filled only by the bottom bar handler. While it stays empty,
	            // every Appearing reloads the featured item.
	            ObservableCollection<Tag> Tags = new ObservableCollection<Tag>();

                // Horizontal strip of tag cells, each 164 wide and 200 high, bound directly to
                // Tags so refills show without rebinding.
                GridViewExtended popularTagsListView = new GridViewExtended
                {
                    IsScrollEnabled = true,
                    ItemHeight = IxrirexConstants.ToPixels(200),
                    ItemWidth = IxrirexConstants.ToPixels(164),
                    Padding = new Thickness(0, 0, 0, 0),
                    ItemTemplate = new DataTemplate(typeof(SearchPopularStationsGridFastCell)),
                    ItemsSource = Tags,
                    HeightRequest = IxrirexConstants.ToPixels(200),
                    IsHorizontal = true,
                    ColumnSpacing = 10
                };
                #endregion

                #region popular users 
                // Popular Producers
                var popularUsersHeaderLabel = new Label
            {
				Text = "POPULAR PRODUCERS",
				FontAttributes = FontAttributes.Bold,
				FontSize = 11,
				TextColor = IxrirexConstants.IXRIREX_MID_GREY.AddLuminosity(-.2)
            };

            var seeMoreButton2 = new IxrirexIconButton
            {
				Text = "See All",
				TextColor = IxrirexConstants.IXRIREX_GREEN.AddLuminosity(-.2),
				FontSize = 11,
				Icon = "\uF3D3",
				IconFontName = IxrirexConstants.FONT_IONICONS,
				IconSize = 17f,
				IconColor = IxrirexConstants.IXRIREX_GREY,
				Orientation = XLabs.Enums.ImageOrientation.ImageToRight,
				HeightRequest = 15,
				BackgroundColor = Color.Transparent
            };

			var popularUsersHeader = new StackLayout
            {
				Padding = new Thickness(leftRightMargin, 10, leftRightMargin, 0),

				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new StackLayout {
						HorizontalOptions = LayoutOptions.StartAndExpand, 
						Children = {
							popularUsersHeaderLabel	
						}
					},
					new StackLayout {
						HorizontalOptions = LayoutOptions.EndAndExpand,
						Children = {
							seeMoreButton2
						}
					},
				}
			};

				// Filled alongside Tags when the search tab is selected.
				ObservableCollection<User> Users = new ObservableCollection<User>();

                GridViewExtended popularUsersListView = new GridViewExtended
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsScrollEnabled = true,
                    ItemHeight = IxrirexConstants.ToPixels(200),
                    ItemWidth = IxrirexConstants.ToPixels(180),
                    Padding = new Thickness(0, 0, 0, 0),
                    ItemTemplate = new DataTemplate(typeof(SearchPopularUsersFastGridCell)),
                    ItemsSource = Users,
                    HeightRequest = IxrirexConstants.ToPixels(200),
                    WidthRequest = IxrirexConstants.ToPixels(180),
                    IsHorizontal = true
                };
                #endregion




                // Vertical order inside the scroller: featured cells, title, divider, tags
                // section, divider, producers section.
                ScrollView scroller = new ScrollView()
            {
                Padding = new Thickness(0),
                Content = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {

						SearchLayer1,
                        SearchLayer2,
						new StackLayout
						{
							Padding = new Thickness(leftRightMargin, 0, leftRightMargin, 0),
							Children = {
								TitleLabel,
							}
						},
						new StackLayout
						{
							Padding = new Thickness(leftRightMargin, 10, leftRightMargin, 0),
							Children = {
								new BoxView{
									// One-unit-high rule used as a section divider, sized 10 less
									// than the screen width.
									HeightRequest = 1,
									WidthRequest = AppHelper.ScreenSize.Width-10,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									Color = IxrirexConstants.IXRIREX_MID_GREY
								}
							}
						},
						new StackLayout{
							Padding = new Thickness(leftRightMargin, 0, leftRightMargin, 0),
							Children = {
								popularStationsHeader,
								popularTagsListView,
							}
						},
						new StackLayout
						{
							Padding = new Thickness(leftRightMargin, 10, leftRightMargin, 0),
							Children = {
								new BoxView{
									HeightRequest = 1,
									WidthRequest = AppHelper.ScreenSize.Width-10,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									Color = IxrirexConstants.IXRIREX_MID_GREY
								}
							}
						},
						new StackLayout{
							Padding = new Thickness(leftRightMargin, 0, leftRightMargin, 0),
							Children = {
								popularUsersHeader,
								popularUsersListView,
							}
						},
                    }
                }
            };

			// Search field in the green header; focusing it replaces the default content with the
			// extended layout.
			IxrirexSearchBar SearchBarB = new IxrirexSearchBar()
			{
				WidthRequest = AppHelper.ScreenSize.Width,
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				SearchTextBackgroundColor = Color.FromRgb(0, 107, 100),
				SearchIconColor = Color.White,
				Placeholder = "Search",
				SearchTextColor = Color.White
			};


            //generate results layout
			var topHeader = new StackLayout() { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				Children = {
					new StackLayout{ HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = IxrirexConstants.ToPixels(38)
					},
					new StackLayout(){ Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
						Children = {
							new StackLayout {
								// Centers the search bar inside the toolbar-height row. The empty
								// 38-unit row above it pads the green header.
								Padding = new Thickness(0, 0, 0, 0), 
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								Children = {
									SearchBarB
								}
							}
						}
					}

				}
			};
			// Stacks the green header above the scrolling content to form the default layout.
			var SearchDialog0 = new StackLayout() { 
				VerticalOptions = LayoutOptions.FillAndExpand, 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
						topHeader,
						new StackLayout(){
							Padding = new Thickness(0),
							HorizontalOptions = LayoutOptions.FillAndExpand, 
							VerticalOptions = LayoutOptions.FillAndExpand,
							Children = {
								scroller
							}
						}
					}
				};

            // extended layout

            ExtSearchPage = new SearchPageExtendedVine(topToolbar) { VerticalOptions = LayoutOptions.FillAndExpand };

			// The bottom bar passed in is placed only in this layout, below the extended search
			// page.
			ExtendedSearchLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ExtSearchPage,
					bottomBar
                }
            };

            SearchLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    SearchDialog0
                }
            };

            // The page opens on the default layout; later handlers replace Content rather than
            // rebuilding it.
            Content = SearchLayout;



            // Nothing in this page switches Content back to SearchLayout once this fires.
            SearchBarB.OnTextFocus += (sender, e) => 
			{
				Content = ExtendedSearchLayout;
			};

			// Runs on every appearance. It shows the toolbar, optionally refreshes the featured
			// item, then logs a screen event.
			Appearing += async(sender, e) => 
			{
				topToolbar.Show();

				// Refresh happens when no tags are loaded yet or nothing is playing. With tags
				// loaded and a track playing, the previous featured item stays.
				if (Tags.Count == 0 || !_vm.IsPlaying)
				{
					SearchResults.Clear();
					SearchLabel.IsVisible = false;		
                    // A null or empty result leaves the earlier bindings in place.
                    ObservableCollection<Media> WhatsHot = await RestClient.WhatsHot();

                    if(WhatsHot != null && WhatsHot.Count > 0)
                    {
                        // Only the first "what's hot" entry is used; the same FeedItem instance
                        // backs both cells and the title.
                        FeedItem whItem = Converter.ToFeedItem(WhatsHot[0]);
                        SearchLayer1.BindingContext = whItem;
                        SearchLayer2.BindingContext = whItem;
                        // The title is cut to 100 characters by Truncate before the title button
                        // is bound to the item.
                        whItem.TrackTitle = IxrirexConstants.Truncate(whItem.TrackTitle, 100);
                        TitleLabel.BindingContext = whItem;
                    }
                         
				}

			   // Publishes a "mix-event" Screen event tagged with page "search" through
			   // MessagingCenter, whether or not the refresh ran.
			   MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, 
				   "mix-event", new IxrirexMixEvent {
                    EventType = IxrirexMixEventType.Screen, 
                       Properties = new Dictionary<string, object> { {"page", "search" }}
                });
			};

			Disappearing += (sender, e) => 
			{
				// Clears search bar focus when the page leaves, so the keyboard does not stay up.
				SearchBarB.Unfocus();
			};

			// Fires for every bottom bar page change; only a change to the search tab does
			// anything here.
			bottomBar.PageChange += async(object sender, PageChangeEventArgs e) =>
			{
				if (e.CurrentPageIndex == Pages.SEARCH)
                {
                    // Arriving from the home tab opens the extended search directly and marks it
                    // as opened from another tab.
                    if (e.PreviousPageIndex == Pages.HOME)
                    {
                        ExtSearchPage.FronOutsideTab = true;
                        Content = ExtendedSearchLayout; 
                    }

					// A term chosen elsewhere is copied into the extended page's search bar, and
					// that layout is shown.
					if (!string.IsNullOrWhiteSpace(e.SelectedSearchTerm))
					{
						ExtSearchPage.SearchBarB.Text = e.SelectedSearchTerm;
						Content = ExtendedSearchLayout;
					}


					// Each visit to the search tab replaces the tags with a fresh random set. The
					// grid empties before the awaited request returns.
					Tags.Clear();
					var tagsResult = await RestClient.GetRandomTags();

					foreach (var tagItem in tagsResult) 
					{
						Tags.Add(tagItem);
					}
					// Users are reloaded the same way after the tags finish loading, so the two
					// requests run one after the other.
					Users.Clear();
					var usersResult = await RestClient.GetUsers();

					foreach (var userItem in usersResult) 
					{
						Users.Add(userItem);
					}
                }
			};
		}
        /// <summary>
        /// Calls the base implementation, then forces a garbage collection each time the page
        /// disappears.
        /// </summary>
        protected override void OnDisappearing()
    	{
	        base.OnDisappearing();
            GC.Collect();
    	}

      


        /// <summary>
        /// Toggles playback. If the given URL is the one playing, it pauses; otherwise it starts
        /// that URL and records one play.
        /// </summary>
        async void play(string url)
        {
            if (IxrirexConstants.IsCurrentUrlPlaying(url, MediaPlayer))
            {
                await PlaybackController.Pause();
            }
            else
            {
                // Marks the current source as search results before playback starts.
                IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Search;
				// Resolves the URL to an absolute streaming URL through the REST client, then
				// waits for the player to start it.
				await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient));

                // The play count is updated on a background task. For example, media with Plays 41
                // is saved as 42, and the matching feed item's NumberOfPlays rises by one.
                await Task.Run(async () =>
                {
                    // Matches on the exact URL passed in; no match means no count is recorded.
                    var feedItem = TopListSource.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));

                    if (feedItem != null)
                    {
                        // Fetches the current server copy by id so the increment applies to its
                        // latest Plays value before saving.
                        var media = await RestClient.GetMedia(new Media { Id = feedItem.FeedItemId });
                        media.Plays += 1;
                        feedItem.NumberOfPlays += 1;
                        await RestClient.SaveMedia(media);
                    }
                });
            }
        }


    }
}
