/*
 * Builds the top-songs screen in code. A 150-high banner holds a back button and a title, and
 * below it sit a "no songs" placeholder, the song list and a now-playing banner. Items, visibility
 * and back navigation all come from bindings, so the binding context must expose "Songs",
 * "IsListViewVisible", "IsNoDataFoundViewVisible" and "BackCommand". Row taps go to
 * TopSongViewModel.SongTappedCommand. While the page is shown, the navigation parent's bar text is
 * white, and it goes back to black when the page disappears.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using TwinTechs;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

using static IXRIREX.IxrirexConstants;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using Message.Plugin.Abstractions;
using TwinTechs.Extensions;

namespace IXRIREX
{
    public class TopSongPage : BaseView, IAnimationPage
    {
        IxrirexListView SongsListView { get; set; }

        /// <summary>
        /// Supplies the short slide-in-from-right transition that the page exposes through
        /// IAnimationPage.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };

        public TopSongPage()
        {
            BackgroundColor = appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);

            var backButton = new SvgCachedImage
            {
                Source = WHITEBACK,
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFit,
            };

            var backButtonContainer = new ContentViewButton
            {
                Padding = new Thickness(0, 10, 10, 10),
                Content = backButton
            };

            // The tap gesture runs whatever BackCommand the binding context provides; with
            // TopSongViewModel that pops the navigation page.
            backButtonContainer.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            var bannerHeight = 150;

            var bannerImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Black,
                Opacity = 0.8,
                Source = TOPSONGSBGIMAGE
            };

            AbsoluteLayout.SetLayoutBounds(bannerImage, new Rectangle(0, 0, AppHelper.ScreenSize.Width, bannerHeight));
            AbsoluteLayout.SetLayoutFlags(bannerImage, AbsoluteLayoutFlags.PositionProportional);

            var bannerContainer = new ContentView
            {
                BackgroundColor = Color.Black,
                Content = bannerImage
            };
            // PositionProportional makes x and y proportional, so (0,0) is the top-left corner,
            // while width and height stay absolute: full screen width by 150.
            AbsoluteLayout.SetLayoutBounds(bannerContainer, new Rectangle(0, 0, AppHelper.ScreenSize.Width, bannerHeight));
            AbsoluteLayout.SetLayoutFlags(bannerContainer, AbsoluteLayoutFlags.PositionProportional);

            // A proportional position is a fraction of the space left after the child's own size.
            // In a 400 by 150 layout, x = 0.005 × (400 − 40) = 1.8 and y = 0.2 × (150 − 40) = 22,
            // which keeps the 40 by 40 button near the left edge.
            AbsoluteLayout.SetLayoutBounds(backButtonContainer, new Rectangle(0.005, 0.2, 40, 40));
            AbsoluteLayout.SetLayoutFlags(backButtonContainer, AbsoluteLayoutFlags.PositionProportional);

            var topSongTitle = new Label
            {
                Text = "TOP SONGS",
                FontSize = 26,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var topSongSubtitle = new Label
            {
                Text = "created on beatlab.example",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var titleContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children =
                {
                    topSongTitle, topSongSubtitle
                }
            };

            // The height uses integer division, so 150 / 2 gives 75. Because the width equals the
            // screen width, x = 0.5 lands at 0, and y = 0.3 × (150 − 75) = 22.5.
            AbsoluteLayout.SetLayoutBounds(titleContainer, new Rectangle(0.5, 0.3, AppHelper.ScreenSize.Width, bannerHeight / 2));
            AbsoluteLayout.SetLayoutFlags(titleContainer, AbsoluteLayoutFlags.PositionProportional);

            var bannerLayout = new AbsoluteLayout
            {
                Children =
                {
                    bannerContainer, backButtonContainer, titleContainer
                }
            };

            // The placeholder appears only while IsNoDataFoundViewVisible is true. Its TwoWay
            // binding also writes visibility changes back to the source.
            var NoDataFoundIndicator = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children =
                {
                    new Label
                    {
                        Text = "no songs created",
                        TextColor = IXRIREX_GREY,
                        FontSize = 15,
                        FontFamily=HELVETICA_NEUI,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            };

            SongsListView = new IxrirexListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                RowHeight = (int)(AppHelper.ScreenSize.Width / 5) + 20,
                ItemTemplate = new DataTemplate(typeof(TopSongListViewCell)),
                AllowsSelection = true,
            };

            // These bindings resolve against the page's BindingContext, which the constructor
            // never sets.
            SongsListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Songs");
            NoDataFoundIndicator.SetBinding(IsVisibleProperty, "IsNoDataFoundViewVisible", BindingMode.TwoWay);
            SongsListView.SetBinding(IsVisibleProperty, "IsListViewVisible");

            // Clearing the selection stops a tapped row from staying highlighted. Setting null
            // raises ItemSelected once more, but the handler then only writes null again.
            SongsListView.ItemSelected += (sender, e) =>
            {
                ((IxrirexListView)sender).SelectedItem = null; //de-select item
            };

            SongsListView.ItemTapped += (sender, e) =>
            {
                // If the context is not a TopSongViewModel, the "as" cast yields null. The
                // resulting exception, like any thrown by the command, is swallowed, so the tap
                // does nothing.
                try
                {
                    var viewModel = (BindingContext as TopSongViewModel);
                    viewModel.SongTappedCommand.Execute(e.Item);
                }
                catch (Exception)
                {

                }
            };
            // The children's order is the vertical order on screen: banner, placeholder, list,
            // then the now-playing banner at the bottom.
            var listContainer = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Children =
                {
                    bannerLayout, NoDataFoundIndicator, SongsListView, new NowPlayingBanner()
                }
            };

            Content = listContainer;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var parent = this.GetNavigationParentPage();
            if (parent != null)
            {
                parent.BarTextColor = Color.White;
            }
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            // A full garbage collection is forced each time the page leaves the screen.
            GC.Collect();
            var parent = this.GetNavigationParentPage();

            if (parent != null)
            {
                parent.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// The animation callbacks are empty; they exist only to satisfy IAnimationPage.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
