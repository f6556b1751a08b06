/*
 * Builds a search screen with two layouts and switches between them. The default layout shows a
 * search bar, a featured track title, four category tabs and a horizontal channel grid, all bound
 * to properties of the page's binding context. Focusing the search bar replaces the content with
 * the extended search layout. So does the bottom bar switching to the search page with a term.
 * Tapping a category tab pushes the matching list page.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using IXRIREX;
using static IXRIREX.IxrirexConstants;
using Plugin.Connectivity;

namespace IXRIREX
{
    public class SearchSongPage : BaseView
    {
        internal double ChannelsListViewSize { get; set; }
        public IxrirexSearchBar SearchBar { get; set; }
        public GridViewExtended ChannelsListLayout { get; set; }
        public StackLayout SearchLayout { get; set; }
        private SearchPageExtendedVine ExtSearchPage { get; set; }
        public StackLayout ExtendedSearchLayout { get; set; }

        public SearchSongPage(TopToolbar topToolbar, BottomBar bottomBar)
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            var leftRightMargin = ToPixels(24);

            SearchBar = new IxrirexSearchBar
            {
                WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                SearchTextBackgroundColor = Color.FromRgb(0, 107, 100),
                SearchIconColor = Color.White,
                Placeholder = "Search",
                SearchTextColor = Color.White
            };

            var featuredTitle = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16, TextColor = IXRIREX_GREEN };
            featuredTitle.SetBinding(Label.TextProperty, "Featured.TrackTitle");
            var featuredLayout = new StackLayout { Padding = new Thickness(leftRightMargin, 10, leftRightMargin, 0), Children = { featuredTitle } };
            // The command read here is null unless a SearchSongViewModel is already the context,
            // so the handler below assigns it again whenever the context changes.
            featuredLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = (BindingContext as SearchSongViewModel)?.HeaderTappedCommand });
            featuredLayout.BindingContextChanged += (sender, e) =>
                ((TapGestureRecognizer)featuredLayout.GestureRecognizers[0]).Command = (featuredLayout.BindingContext as SearchSongViewModel)?.HeaderTappedCommand;

            var typesLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(leftRightMargin, 10, leftRightMargin, 0) };
            // Each pair is a ClassId and its label. TypeTGR_Tapped matches on the ClassId, so the
            // two must stay in step.
            foreach (var type in new[] { new[] { "hotbeats", "HOT BEATS" }, new[] { "topsongs", "TOP SONGS" }, new[] { "producers", "PRODUCERS" }, new[] { "artists", "ARTISTS" } })
            {
                var typeLayout = new StackLayout
                {
                    ClassId = type[0],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { new Label { Text = type[1], FontAttributes = FontAttributes.Bold, FontSize = 11, TextColor = IXRIREX_GREEN } }
                };
                var typeTGR = new TapGestureRecognizer();
                typeTGR.Tapped += TypeTGR_Tapped;
                typeLayout.GestureRecognizers.Add(typeTGR);
                typesLayout.Children.Add(typeLayout);
            }

            // Each item is a quarter of the screen wide and 30 taller than that, so a 400-wide
            // screen gives 100 by 130. The grid is one item high and scrolls horizontally.
            ChannelsListViewSize = (TwinTechs.Example.AppHelper.ScreenSize.Width / 4) + 30;
            ChannelsListLayout = new GridViewExtended
            {
                IsScrollEnabled = true,
                ItemHeight = ChannelsListViewSize,
                ItemWidth = TwinTechs.Example.AppHelper.ScreenSize.Width / 4,
                ItemTemplate = new DataTemplate(typeof(ChannelListViewCell)),
                HeightRequest = ChannelsListViewSize,
                IsHorizontal = true,
                ColumnSpacing = 10
            };
            ChannelsListLayout.SetBinding(GridViewExtended.ItemsSourceProperty, "Channels");

            SearchLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout { BackgroundColor = IXRIREX_GREEN, HeightRequest = TOP_BAR_HEIGHT, Children = { SearchBar } },
                    new ScrollView { Content = new StackLayout { Children = { featuredLayout, typesLayout, ChannelsListLayout } } }
                }
            };

            // The extended layout also holds the bottom bar passed into the constructor.
            ExtSearchPage = new SearchPageExtendedVine(topToolbar) { VerticalOptions = LayoutOptions.FillAndExpand };
            ExtendedSearchLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ExtSearchPage, bottomBar }
            };

            Content = SearchLayout;

            SearchBar.OnTextFocus += (sender, e) =>
            {
                Content = ExtendedSearchLayout;
            };

            // The term is copied into the extended page's search bar before the content switches,
            // so the switched view shows it.
            bottomBar.PageChange += (sender, e) =>
            {
                if (e.CurrentPageIndex == Pages.SEARCH && !string.IsNullOrWhiteSpace(e.SelectedSearchTerm))
                {
                    ExtSearchPage.SearchBarB.Text = e.SelectedSearchTerm;
                    Content = ExtendedSearchLayout;
                }
            };
        }

        #region Page Events
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a garbage collection every time the page leaves the screen.
            GC.Collect();
        }
        #endregion

        #region Search Button
        /// <summary>
        /// Pushes the page for the tapped tab, created through ViewFactory from its view model
        /// type. An unknown ClassId does nothing. Any exception is swallowed, including the null
        /// reference raised when the sender is not a StackLayout.
        /// </summary>
        async void TypeTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                StackLayout type = sender as StackLayout;
                if (type.ClassId == "hotbeats")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<HotBeatViewModel, Page>() as Page);
                }
                else if (type.ClassId == "topsongs")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<TopSongViewModel, Page>() as Page);
                }
                else if (type.ClassId == "producers")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProducerViewModel, Page>() as Page);
                }
                else if (type.ClassId == "artists")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ArtistViewModel, Page>() as Page);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region bind
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion
    }
}
