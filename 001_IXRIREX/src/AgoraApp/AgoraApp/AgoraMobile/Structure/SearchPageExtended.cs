/*
 * Builds a search view: a search bar with extra bindable colours, a Cancel button, three tab
 * buttons above a carousel of three placeholder result pages, and a thin animated underline that
 * marks the active tab. A tab click sets the carousel's current page, and a change of carousel
 * page maps the page back to its tab, so both paths end in the same highlight routine. Cancel
 * climbs two parent levels to a SearchPage and puts that page's SearchLayout back as its content.
 * The tags page takes a reference to this view so it can focus the search bar when it appears.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using TwinTechs.Example;
using TwinTechs.Controls;
using ContentPage = Xamarin.Forms.ContentPage;
using Label = Xamarin.Forms.Label;

namespace IXRIREX
{
    /// <summary>
    /// Search bar with three extra colour properties for the search text background, the search
    /// text and the icon; the shown code only stores these values, so they take effect only where
    /// something reads them.
    /// </summary>
    public class IxrirexSearchBar : SearchBar
    {
        /// <summary>
        /// Bindable backing store for SearchTextBackgroundColor: it defaults to Color.Default and
        /// binds two-way unless a binding says otherwise.
        /// </summary>
        public static BindableProperty SearchTextBackgroundColorProperty = BindableProperty.Create(
        nameof(SearchTextBackgroundColor), typeof(Color),
        typeof(IxrirexSearchBar), Color.Default, BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the search text background color.
        /// </summary>
        /// <value>
        /// The background color of the search text.
        /// </value>
        public Color SearchTextBackgroundColor
        {
            // Setting the value through SetValue lets bindings and change notification see it;
            // bindings write to the bindable property directly, so logic added to this setter
            // would not run for bound values.
            set { SetValue(SearchTextBackgroundColorProperty, value); }
            get { return (Color)GetValue(SearchTextBackgroundColorProperty); }
        }

        /// <summary>
        /// Same pattern as above for the text colour: defaults to Color.Default and binds two-way.
        /// </summary>
        public static BindableProperty SearchTextColorProperty = BindableProperty.Create(
            nameof(SearchTextColor), typeof(Color),
            typeof(IxrirexSearchBar), Color.Default, BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the color of the search text.
        /// </summary>
        /// <value>
        /// The color of the search text.
        /// </value>
        public Color SearchTextColor
        {
            set { SetValue(SearchTextColorProperty, value); }
            get { return (Color)GetValue(SearchTextColorProperty); }
        }

        /// <summary>
        /// Same pattern for the icon colour.
        /// </summary>
        public static BindableProperty SearchIconColorProperty = BindableProperty.Create(
        nameof(SearchIconColor), typeof(Color),
        typeof(IxrirexSearchBar), Color.Default, BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the color of the search icon.
        /// </summary>
        /// <value>
        /// The color of the search icon.
        /// </value>
        public Color SearchIconColor
        {
            set { SetValue(SearchIconColorProperty, value); }
            get { return (Color)GetValue(SearchIconColorProperty); }
        }

        public delegate void TextFocusEvent(object sender, EventArgs args);
        public event TextFocusEvent OnTextFocus;
        /// <summary>
        /// Raises OnTextFocus with this bar as the sender; when no handler is attached, the null
        /// check makes the call do nothing.
        /// </summary>
        public void FireTextFocusEvent(EventArgs args)
        {
            if (OnTextFocus != null)
            {
                OnTextFocus(this, args);
            }
        }
    }

	/// <summary>
	/// Search view that owns the search bar, tabs, underline and carousel, and wires them together
	/// in its constructor.
	/// </summary>
	public class SearchPageExtended : ContentView
	{


        /// <summary>
        /// Exposed so that SearchTagsPage can focus the bar from its Appearing handler.
        /// </summary>
        public IxrirexSearchBar SearchBarB { get; set; }

        public SearchPageExtended ()
		{
            // The width is the screen width minus 100, which leaves room for the Cancel button in
            // the same row; a 375-wide screen gives a 275-wide bar.
            SearchBarB = new IxrirexSearchBar
            {
                WidthRequest = (AppHelper.ScreenSize.Width)-100,
                BackgroundColor = Color.Transparent,
                SearchTextBackgroundColor = Color.Gray.AddLuminosity(0.4),
                SearchIconColor = IxrirexConstants.IXRIREX_GREY,
                Placeholder = "Search stations, users or posts...",
                SearchTextColor = IxrirexConstants.IXRIREX_GREY,
                TextColor = IxrirexConstants.IXRIREX_GREY
            };
            SearchBarB.SearchButtonPressed += OnSearchButtonSearchButtonPressed;
            SearchBarB.TextChanged += HandleTextChanged;

            var cancelButton = new Button {
                Text = "Cancel",
                TextColor = IxrirexConstants.IXRIREX_GREY,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            // Cancel swaps the host page's content back; see Close for what the host must be.
            cancelButton.Clicked += Close;

            var TAGS = new ExtendedButton { 
                Text = " TAGS ", 
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent,
                FontFamily = "Arial",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Transparent,
                HorizontalContentAlignment = TextAlignment.Center };
            var USERS = new ExtendedButton {
                Text = "PRODUCERS", 
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                FontFamily = "Arial",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalContentAlignment = TextAlignment.Center };
            var TRACKS = new ExtendedButton { 
                Text = "TRACKS", 
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                FontFamily = "Arial",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalContentAlignment = TextAlignment.Center };

            // The underline under the tabs. The RelativeLayout constraints further down place it
            // at x 0 with a width of a third of the screen and a height of 1.5, so it starts under
            // TAGS; highlightTab later moves it and resizes it to fit the selected button.
            var Ticker = new BoxView { BackgroundColor = IxrirexConstants.IXRIREX_GREEN, HeightRequest = 1, WidthRequest = (AppHelper.ScreenSize.Width/4) };

            // The tags page gets this view so it can reach SearchBarB.
            var TagsPage = new SearchTagsPage ( this );
            var UsersPage = new SearchUsersPage ( );
            var TracksPage = new SearchTracksPage ( );
            // The carousel's children are in the same order as the tab buttons: tags, users, then
            // tracks.
            var InnerPages = new CarouselPage {
                Children = {
                    TagsPage,
                    UsersPage,
                    TracksPage
                } };

            // Colours the selected button green and the other two mid grey, then animates the
            // underline to the selected button's left edge and width over the given number of
            // milliseconds. For example, a button with bounds left 125 and width 125 gives the
            // target rectangle (125, 0, 125, 1.5). The rectangle comes from the button's current
            // Bounds, so it is only correct once the tab row has been laid out.
            Action<Button, uint> highlightTab = (selected, length) => {
                TAGS.TextColor = selected == TAGS ? IxrirexConstants.IXRIREX_GREEN : IxrirexConstants.IXRIREX_MID_GREY;
                USERS.TextColor = selected == USERS ? IxrirexConstants.IXRIREX_GREEN : IxrirexConstants.IXRIREX_MID_GREY;
                TRACKS.TextColor = selected == TRACKS ? IxrirexConstants.IXRIREX_GREEN : IxrirexConstants.IXRIREX_MID_GREY;
                Ticker.LayoutTo(new Rectangle(selected.Bounds.Left, 0, selected.Bounds.Width, 1.5), length, Easing.SinIn);
            };

            // Each tab click first switches the carousel, then animates the underline over 100 ms.
            TAGS.Clicked += (sender, e) => {
                InnerPages.CurrentPage = TagsPage;
                highlightTab(TAGS, 100);
            };
            USERS.Clicked += (sender, e) => {
                InnerPages.CurrentPage = UsersPage;
                highlightTab(USERS, 100);
            };
            TRACKS.Clicked += (sender, e) => {
                InnerPages.CurrentPage = TracksPage;
                highlightTab(TRACKS, 100);
            };

            // Handles page changes from any source, such as swiping. It matches the exact runtime
            // type of the current page, and each type appears once in the carousel, so this picks
            // the same tab as a reference match would. A page of any other type leaves the
            // highlight as it is. The animation here takes 50 ms.
            InnerPages.CurrentPageChanged += (sender, e) => {
                var pageType = InnerPages.CurrentPage.GetType();
                if (pageType.Equals(typeof(SearchTagsPage)))
                    highlightTab(TAGS, 50);
                else if (pageType.Equals(typeof(SearchUsersPage)))
                    highlightTab(USERS, 50);
                else if (pageType.Equals(typeof(SearchTracksPage)))
                    highlightTab(TRACKS, 50);
            };

            // Rows from top to bottom: the top bar holding the search bar and Cancel, the tab row,
            // the 1.5-high light grey track that carries the underline, and the container that
            // fills the rest with the carousel.
            var MainLayout = new StackLayout
            {
                Spacing = 0,
                Children =
                        {
                            new StackLayout
			                {
		                    Orientation = StackOrientation.Horizontal,
		                    HorizontalOptions = LayoutOptions.FillAndExpand,
		                    VerticalOptions = LayoutOptions.Start,
		                    HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
		                    Children = {
                                        new StackLayout {
                                                         // Device.OnPlatform takes values for iOS, Android
                                                         // and Windows Phone in that order, so the top
                                                         // padding is 25 on iOS and 0 on the other two.
                                                         Padding = new Thickness(0, Device.OnPlatform(25, 0, 0), 0, 0), 
                                                         HorizontalOptions = LayoutOptions.CenterAndExpand, 
                                                         VerticalOptions = LayoutOptions.Start, 
                                                         Orientation = StackOrientation.Horizontal,  
                                                         Children =
                                                        {
                                                        SearchBarB,
                                                        cancelButton
                                                        } }
                                        },
                                    },

                                        new StackLayout {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Children = {
                                                TAGS,
                                                USERS,
                                                TRACKS
                                            }
                                        },
                                        new RelativeLayout { 
                                                VerticalOptions = LayoutOptions.Start,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                HeightRequest = 1.5,
                                                BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                                Children = {
                                                        {
                                                            Ticker,
                                                            Constraint.Constant(0), Constraint.Constant(0), 
                                                            Constraint.Constant(AppHelper.ScreenSize.Width / 3),   Constraint.Constant(1.5)
                                                            } } },
                                        new PageViewContainer {
                                           
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand, 
                                            Content = InnerPages
                                        }
                        }
            };

            Content = MainLayout;
		}

        void OnSearchButtonSearchButtonPressed (object sender, EventArgs e)
        {
        }

        void HandleTextChanged (object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The view must sit exactly two parent levels below a SearchPage. Otherwise the as-cast
        /// yields null and the next line throws a NullReferenceException.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            var searchPage = Parent.Parent as SearchPage;
            searchPage.Content = searchPage.SearchLayout;
        }
	}

    /// <summary>
    /// Placeholder tags results page; it only shows a label.
    /// </summary>
    public class SearchTagsPage : XLabs.Forms.Mvvm.BaseView {

        /// <summary>
        /// Initializes a new instance of the SearchTagsPage
        /// </summary> 
        public SearchTagsPage( SearchPageExtended parent ) {
            // The bar is focused on every Appearing event of this page, not only the first one.
            Appearing += (sender, e) => parent.SearchBarB.Focus();
            Content = new StackLayout {
                Children = {
                    new Label {
                        Text = "Tags"
                    }
                }
            };
        }

        /// <summary>
        /// Each time the page disappears, the base handling runs first, then a full garbage
        /// collection is forced.
        /// </summary>
        protected override void OnDisappearing() { 
            base.OnDisappearing();
            GC.Collect();
        }
    }

    /// <summary>
    /// Placeholder users results page, shown under the PRODUCERS tab; it only shows a label.
    /// </summary>
    public class SearchUsersPage : XLabs.Forms.Mvvm.BaseView {

        /// <summary>
        /// Initializes a new instance of the SearchUsersPage
        /// </summary>
        public SearchUsersPage() {
            Content = new StackLayout {
                Children = {
                    new Label {
                        Text = "Users"
                    }
                }
            };
        }

        /// <summary>
        /// Runs the base handling, then forces a garbage collection, just as the tags page does.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();
            GC.Collect();
        }
    }

    /// <summary>
    /// Placeholder tracks results page; it only shows a label.
    /// </summary>
    public class SearchTracksPage : XLabs.Forms.Mvvm.BaseView {
        
        /// <summary>
        /// Initializes a new instance of the SearchTracksPage
        /// </summary>
        public SearchTracksPage() {
            Content = new StackLayout {
                Children = {
                    new Label {
                        Text = "Tracks"
                    }
                }
            };
        }

        /// <summary>
        /// Runs the base handling, then forces a garbage collection, just as the other two pages
        /// do.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();
            GC.Collect();
        }
    }
}
