/*
 * Lays out the Hot Beats screen and links it to its view model through bindings. A 150-unit header
 * stacks a dimmed background image, a back button and a centred two-line title in an
 * AbsoluteLayout. Below the header come a list bound to "Beats" and a now-playing banner. The back
 * button runs the bound BackCommand. Row taps go to HotBeatViewModel.BeatTappedCommand, and
 * selection is cleared at once. While the page is shown, the parent navigation page's bar text is
 * white; it turns black again when the page leaves.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using TwinTechs.Example;
using TwinTechs.Extensions;
using FFImageLoading.Forms;
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using System.Reactive.Subjects;

namespace IXRIREX
{
    public class HotBeatPage : BaseView, IAnimationPage
    {
        /// <summary>
        /// Pages that implement IAnimationPage supply this animation: a short slide that enters
        /// from the right.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight,
        };

        IxrirexListView BeatsListView { get; set; }

        List<int> LoadedIdxs = new List<int>();

        Subject<string> subject = new Subject<string>();

        IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50) { IsVisible=false};

        public HotBeatPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);

            LoadingIndicator.SetBinding(IsVisibleProperty, "IsBusy");

            var HeaderBckgroundImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                Source = IxrirexConstants.HOTBEATBGIMAGE,
                Opacity=0.8,
            };

            var BackGoButton = new SvgCachedImage()
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFit,
                Source = IxrirexConstants.WHITEBACK
            };
            var ImageContentView = new ContentViewButton()
            {
                Padding = new Thickness(0, 10, 10, 10),
                Content = BackGoButton,
            };
            // The back button's tap gesture runs BackCommand, which the binding resolves from the
            // page's binding context.
            ImageContentView.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            // The background and its black backing are 150 tall, and the title block gets half of
            // that (75).
            int height = 150;

            AbsoluteLayout.SetLayoutBounds(HeaderBckgroundImage, new Rectangle(0, 0, AppHelper.ScreenSize.Width, height));
            // With PositionProportional, x and y are proportions, so (0, 0) is the top-left
            // corner. Width and height stay absolute: the full screen width by 150.
            AbsoluteLayout.SetLayoutFlags(HeaderBckgroundImage, AbsoluteLayoutFlags.PositionProportional);

            // The black backing shows through the image's 0.8 opacity and darkens the header.
            var ContentViewHeaderBckgroundImage = new ContentView() { BackgroundColor = Color.Black, Content = HeaderBckgroundImage };

            AbsoluteLayout.SetLayoutBounds(ContentViewHeaderBckgroundImage, new Rectangle(0, 0, AppHelper.ScreenSize.Width, height));
            AbsoluteLayout.SetLayoutFlags(ContentViewHeaderBckgroundImage, AbsoluteLayoutFlags.PositionProportional);

            // The button is a fixed 40 by 40. It sits at 0.5% of the free width from the left and
            // 20% of the free height from the top.
            AbsoluteLayout.SetLayoutBounds(ImageContentView, new Rectangle(0.005, 0.2, 40, 40));
            AbsoluteLayout.SetLayoutFlags(ImageContentView, AbsoluteLayoutFlags.PositionProportional);

            var HeadingLabel = new Label
            {
                Text = "HOT BEATS",
                FontSize = 26,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var SubHeading = new Label()
            {
                Text = "this week",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var TitleContent = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = { HeadingLabel, SubHeading }
            };

            // The title is centred horizontally (0.5) at 30% down. It is half the screen width
            // wide and 75 tall.
            AbsoluteLayout.SetLayoutBounds(TitleContent, new Rectangle(0.5, 0.3, AppHelper.ScreenSize.Width / 2, height / 2));
            AbsoluteLayout.SetLayoutFlags(TitleContent, AbsoluteLayoutFlags.PositionProportional);

            // Children are drawn in order, so the background goes first and the button and title
            // appear on top of it.
            var HotBeatLabel = new AbsoluteLayout
            {
                Children = { ContentViewHeaderBckgroundImage, ImageContentView, TitleContent }
            };

            // Rows are a fifth of the screen width plus 20. For example, a 400-wide screen gives
            // 400 / 5 + 20 = 100.
            BeatsListView = new IxrirexListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                HandleScroll = true,
                IsPullToRefreshEnabled = false,
                RowHeight = (int)(AppHelper.ScreenSize.Width / 5) + 20,
                ItemTemplate = new DataTemplate(typeof(HotBeatListViewCell)),
                AllowsSelection = true
            };

            BeatsListView.SetBinding(IxrirexListView.ItemsSourceProperty, "Beats");
            // Selection is cleared right away, so no row stays highlighted and the same row can be
            // tapped again. The tap itself is handled by ItemTapped.
            BeatsListView.ItemSelected += (sender, e) => ((IxrirexListView)sender).SelectedItem = null;

            // The tapped FeedItem goes to the view model's command. If the binding context is not
            // a HotBeatViewModel, the null reference throws and the exception is caught, so the
            // tap has no effect.
            BeatsListView.ItemTapped += (sender, e) =>
            {
                try
                {
                    (this.BindingContext as HotBeatViewModel).BeatTappedCommand.Execute(e.Item);
                }
                catch (System.Exception)
                {
                }
            };

            // The header sits at the top, the list takes the remaining space, and the banner stays
            // at the bottom.
            var contentLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Children = { HotBeatLabel, BeatsListView, new NowPlayingBanner() }
            };
            Content = contentLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The bar text colour is set on the parent page returned by GetNavigationParentPage.
            // OnDisappearing sets it back to black.
            var parentPage = this.GetNavigationParentPage();
            if (parentPage != null)
            {
                parentPage.BarTextColor = Color.White;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            System.GC.Collect();
            var parentPage = this.GetNavigationParentPage();
            if (parentPage != null)
            {
                parentPage.BarTextColor = Color.Black;
            }
        }

        /// <summary>
        /// IAnimationPage requires these callbacks. The page takes no action at the start or end of
        /// an animation.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
