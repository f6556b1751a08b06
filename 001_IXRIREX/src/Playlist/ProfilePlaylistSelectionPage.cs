/*
 * Builds a full-screen page that shows the songs of one playlist and opens a detail page for a
 * tapped song. The whole layout is built in the constructor: a gray strip, a top bar with back
 * button, title and right-hand icon, a divider, the song list and a now-playing banner. The title,
 * the song list and the back button's tap command are bound by name ("PlaylistTitle", "Songs",
 * "BackCommand"), so they resolve against whatever object is set as the page's binding context.
 * The page also supplies a slide-in animation for the navigation stack.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using TwinTechs.Example;
using TwinTechsFormsExample;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using static IXRIREX.IxrirexConstants;
using Button = Xamarin.Forms.Button;
using Command = Xamarin.Forms.Command;

namespace IXRIREX
{
    /// <summary>
    /// Page that hides the platform navigation bar and draws its own, and implements IAnimationPage
    /// so it can be pushed with a custom transition.
    /// </summary>
    public class ProfilePlaylistSelectionPage : BaseView, IAnimationPage
    {
        Label pageTitleLabel { get; set; }
        SvgCachedImage rightButton { get; set; }
        /// <summary>
        /// Slides in from the right using the short duration; the same instance is returned on
        /// every read.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
        IxrirexListView SongsListView { get; set; }

        public ProfilePlaylistSelectionPage()
        {
            this.BackgroundColor = appBackgroundColor;
            // The platform bar is hidden because the top bar built below provides the back button
            // and title.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // Back, Title, More
            var appBar = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = ToPixels(38), BackgroundColor = IXRIREX_THEME_GRAY };
            pageTitleLabel = new Label
            {
                FontFamily = IXRIREX_FONT,
                Text = "Playlist Title",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = IXRIREX_BLACK,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The literal text above shows until the binding context supplies PlaylistTitle, which
            // then replaces it.
            pageTitleLabel.SetBinding(Label.TextProperty, "PlaylistTitle");

            var titleStackLayout = new StackLayout() { Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            titleStackLayout.Children.Add(pageTitleLabel);

            // No Source is assigned here, so this 20×20 slot renders empty unless one is set
            // later.
            rightButton = new SvgCachedImage() { Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, HeightRequest = 20, WidthRequest = 20, Margin = new Thickness(10, 0, 10, 0) };

            var _backButton = new SvgCachedImage()
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Source = new SvgImageSource(WHITEBACK, 0, 0, true, new Dictionary<string, string>() {
                    {"#fff", "#fffff" }
                })
            };
            var backButton = new ContentViewButton() { Padding = new Thickness(0, 10, 10, 10) };
            backButton.Content = _backButton;
            // The command is bound on the button's tap recognizer, not the button itself, so a tap
            // on any part of the padded area triggers it.
            backButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            var topBar = new StackLayout() { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = TOP_BAR_HEIGHT, BackgroundColor = IXRIREX_THEME_GRAY };
            // Left
            topBar.Children.Add(new StackLayout() { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(ToPixels(10), 0, 0, 0), Children = { backButton } });
            // Center
            topBar.Children.Add(new StackLayout() { Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { titleStackLayout } });
            // Right
            topBar.Children.Add(new StackLayout() { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End, Padding = new Thickness(ToPixels(10), 0, 0, 0), Children = { rightButton } });

            SongsListView = new IxrirexListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                RowHeight = (int)((AppHelper.ScreenSize.Width / 5) + 20), // Adding Title Height
                ItemTemplate = new DataTemplate(typeof(BeatsPageViewCell)),
                AllowsSelection = true,
            };

            // Clearing SelectedItem at once removes the highlight, so a second tap on the same row
            // is still reported as a tap.
            SongsListView.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null; // de-select the row
            };

            SongsListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Songs");
            SongsListView.ItemTapped += async (sender, e) =>
            {
                try
                {
                    // Any BeatsDetailPage already on the stack is removed before a new one is
                    // pushed, so at most one detail page is held at a time.
                    IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
                    // The view model is initialised with the tapped item through the factory
                    // callback, so e.Item must be a FeedItem or the cast throws.
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, v) => vm.Init((FeedItem)e.Item)) as Page);
                }
                catch (Exception ex)
                {
                }
            };

            this.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { SongsListView }
            };

            var pageStackLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Children =
                {
                    appBar,
                    topBar,
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 2,
                        BackgroundColor = IXRIREX_LIGHT_GREY
                    },
                    SongsListView,
                    new NowPlayingBanner()
                }
            };

            // This assignment replaces the content set above, so the page shows this stack and the
            // list sits between the divider and the banner.
            this.Content = pageStackLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection each time the page leaves the screen.
            GC.Collect();
        }

        #region IAnimation
        /// <summary>
        /// Both animation callbacks are empty, so the page takes no action when its transition
        /// starts or ends.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        { }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        #endregion
    }
}
