/*
 * Shows like and playlist options for one FeedItem over a blurred poster and keeps them in step
 * with the backend through IIxrirexRestClient. Item must be set before the page appears, because
 * OnAppearing runs Load. Load fetches the like record if it is not already known, loads the user's
 * playlists and marks each one whose MediaIds holds the item. Liking saves a like, broadcasts
 * FEED_ITEM_LIKED and puts the item in "My Likes", creating that playlist when missing; unliking
 * deletes the like and broadcasts FEED_ITEM_UNLIKED. Tapping a playlist flips its membership and
 * saves it, and "Create New Playlist" saves a new playlist holding the item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using TwinTechs.Example;
using TwinTechs.Controls;

namespace IXRIREX
{
    /// <summary>
    /// The player's like option: like or unlike the track (a liked track goes into "My Likes"),
    /// and put it in or take it out of the user's playlists, or a new one.
    /// </summary>
    public class NowPlayingLikeOptionView : ContentPage, IAnimationPage
    {
        #region Common For All Platforms...
        /// <summary>
        /// The page only sizes and layers this image and never gives it a source, so a poster shows
        /// only if one is given through this property.
        /// </summary>
        public FastImage TrackPosterBlurImage { get; set; }
        /// <summary>
        /// Everything here acts on this item. Load, ToggleLike and SavePlaylist return early while
        /// it is null, and the playlist list is only filled when it is set.
        /// </summary>
        public FeedItem Item { get; set; }

        /// <summary>
        /// Matched by exact name in ToggleLike, so any of the user's playlists with this name is
        /// treated as the likes playlist.
        /// </summary>
        const string MY_LIKES = "My Likes";
        SvgCachedImage LikeImage { get; set; }
        Label LikeLabel { get; set; }
        /// <summary>
        /// The list's ItemsSource. Load clears and refills it, and SavePlaylist appends each newly
        /// saved playlist, so new rows appear without a reload.
        /// </summary>
        ObservableCollection<Playlist> Playlists { get; } = new ObservableCollection<Playlist>();

        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        #region Animation for Entry || NavigateToPage ||
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromBottom };
        #endregion Animation for Entry || NavigateToPage ||
        #endregion


        #region Entry Point for Class
        public NowPlayingLikeOptionView()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            TrackPosterBlurImage = new FastImage() { Aspect = Aspect.AspectFill, HeightRequest = AppHelper.ScreenSize.Height, WidthRequest = AppHelper.ScreenSize.Width };
            var relativeLayout = new RelativeLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Children are drawn in the order they are added: the poster first, then the blur over
            // it, then the options stack and the Done button on top.
            relativeLayout.Children.Add(view: TrackPosterBlurImage, Constraint.Constant(0), Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

            relativeLayout.Children.Add(view: new BlurBox(), Constraint.Constant(0), Constraint.Constant(0),
            Constraint.RelativeToParent(parent => parent.Width),
            Constraint.RelativeToParent(parent => parent.Height));

            LikeImage = new SvgCachedImage { Source = IxrirexConstants.HeartOutlineIcon, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.CenterAndExpand, HeightRequest = 24, WidthRequest = 24 };
            LikeLabel = new Label { Text = "Like", TextColor = Color.White, FontSize = 16, FontAttributes = FontAttributes.Bold, FontFamily = IxrirexConstants.HELVETICA_NEUI, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            var ItemLike = new StackLayoutButton
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { LikeImage, LikeLabel }
            };
            ItemLike.Clicked += async (sender, e) =>
            {
                await ToggleLike();
            };

            var ItemNewPlaylist = new StackLayoutButton
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
            new SvgCachedImage
            {
                Source = "add_to_playlist.svg" , HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.CenterAndExpand , HeightRequest=24, WidthRequest=24
            },
            new Label
            {
                Text = "Create New Playlist", TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 16, FontAttributes = FontAttributes.Bold, FontFamily=IxrirexConstants.HELVETICA_NEUI, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions= LayoutOptions.CenterAndExpand
            }
            }
            };
            ItemNewPlaylist.Clicked += async (sender, e) =>
            {
                await CreatePlaylist();
            };

            // Each row shows the playlist's Name and a check mark bound to HasItem, the flag that
            // Load, SetInPlaylist and SavePlaylist set.
            var PlaylistListView = new ListView
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.FromRgba(250, 250, 250, 30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 44,
                ItemsSource = Playlists,
                ItemTemplate = new DataTemplate(() =>
                {
                    var name = new Label { TextColor = Color.White, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                    name.SetBinding(Label.TextProperty, "Name");
                    var check = new SvgCachedImage { Source = IxrirexConstants.CHECKEDIMG, HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.CenterAndExpand };
                    check.SetBinding(IsVisibleProperty, "HasItem");
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(39, 0, 15, 0), Children = { name, check } } };
                })
            };
            // Clears the selection so no row stays highlighted, then asks for the opposite of the
            // row's current membership.
            PlaylistListView.ItemTapped += async (sender, e) =>
            {
                var playlist = e.Item as Playlist;
                ((ListView)sender).SelectedItem = null;
                if (playlist != null)
                {
                    await SetInPlaylist(playlist, !playlist.HasItem);
                }
            };

            var CancelButton = new Button { Text = "Done", TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = 20, BackgroundColor = Color.FromRgba(250, 250, 250, 30), HeightRequest = 40 };
            CancelButton.Clicked += async (sender, e) =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
            };

            // Example for a 667-high parent: the stack starts at y 80 with height 517, ending at
            // 597, and the Done button starts at 612. In general the stack ends at Height - 70 and
            // the button starts at Height - 55, leaving a 15 gap at any height. The button spans
            // the width minus 15 on each side.
            relativeLayout.Children.Add(view: new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Spacing = 30,
                Children = {
                    ItemLike,
                    new BoxView { HeightRequest = 1, BackgroundColor = Color.FromRgba(250, 250, 250, 30), HorizontalOptions = LayoutOptions.FillAndExpand },
                    ItemNewPlaylist,
                    PlaylistListView
                }
            },
                Constraint.Constant(0),
                Constraint.Constant(80),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - 150));

            relativeLayout.Children.Add(view: CancelButton,
                 Constraint.Constant(15),
                 Constraint.RelativeToParent(parent => parent.Height - 55),
                 Constraint.RelativeToParent(parent => parent.Width - 30));

            Content = relativeLayout;
        }
        #endregion Entry Point for Class


        #region Event Method
        /// <summary>
        /// True when the item's like record has an Id. A null Item, a null TrackLiked or a record
        /// without an Id all count as not liked.
        /// </summary>
        bool Liked
        {
            get { return Item?.TrackLiked?.Id != null; }
        }

        void ShowLike()
        {
            LikeImage.Source = Liked ? IxrirexConstants.HeartIcon : IxrirexConstants.HeartOutlineIcon;
            LikeLabel.Text = Liked ? "Liked" : "Like";
        }

        /// <summary>
        /// Clearing first keeps rows from being duplicated when the page reappears. The like is
        /// only fetched when it is not already known, so a record set by ToggleLike is reused. A
        /// playlist with null MediaIds is left unmarked.
        /// </summary>
        async Task Load()
        {
            Playlists.Clear();
            if (Item == null)
            {
                return;
            }
            if (!Liked)
            {
                Item.TrackLiked = await RestClient.GetLike(new Like { MediaId = Item.FeedItemId, UserId = IxrirexConstants.USER_ID });
            }
            ShowLike();
            foreach (var playlist in await RestClient.GetPlaylists(IxrirexConstants.USER_ID))
            {
                playlist.HasItem = playlist.MediaIds != null && playlist.MediaIds.Contains(Item.FeedItemId);
                Playlists.Add(playlist);
            }
        }

        /// <summary>
        /// When liking, the returned record replaces TrackLiked and its MediaLikes becomes the
        /// item's LikesCount. "My Likes" then gets the item: it is created through SavePlaylist,
        /// which sets its MediaIds to just this item, when absent, or updated when present but
        /// without the item. When unliking, TrackLiked becomes whatever DeleteLike returns, so
        /// Liked afterwards follows that record's Id.
        /// </summary>
        async Task ToggleLike()
        {
            if (Item == null)
            {
                return;
            }
            if (!Liked)
            {
                Item.TrackLiked = await RestClient.SaveLike(new Like { UserId = IxrirexConstants.USER_ID, MediaId = Item.FeedItemId, MediaByUserId = Item.ProfileId });
                Item.LikesCount = Item.TrackLiked.MediaLikes;
                MessagingCenter.Send<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_LIKED, Item.TrackLiked);
                var myLikes = Playlists.FirstOrDefault(p => p.Name == MY_LIKES);
                if (myLikes == null)
                {
                    await SavePlaylist(new Playlist { Name = MY_LIKES });
                }
                else if (!myLikes.HasItem)
                {
                    await SetInPlaylist(myLikes, true);
                }
            }
            else
            {
                Item.TrackLiked = await RestClient.DeleteLike(Item.TrackLiked);
                Item.LikesCount = Item.TrackLiked.MediaLikes;
                MessagingCenter.Send<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_UNLIKED, Item.TrackLiked);
            }
            ShowLike();
        }

        /// <summary>
        /// Removing the id before a possible add keeps it in the list at most once. With MediaIds
        /// [a, b] and item b, true gives [a, b] and false gives [a]. A null MediaIds starts an
        /// empty collection. HasItem changes locally before the save.
        /// </summary>
        async Task SetInPlaylist(Playlist playlist, bool hasItem)
        {
            var ids = playlist.MediaIds ?? new ObservableCollection<string>();
            ids.Remove(Item.FeedItemId);
            if (hasItem)
            {
                ids.Add(Item.FeedItemId);
            }
            playlist.MediaIds = ids;
            playlist.HasItem = hasItem;
            await RestClient.SavePlaylist(playlist);
        }

        /// <summary>
        /// Cancel or a blank name does nothing. The duplicate check is an exact, case-sensitive
        /// match against the listed names, so "my likes" is accepted beside "My Likes"; the text is
        /// not trimmed.
        /// </summary>
        async Task CreatePlaylist()
        {
            var prompt = await UserDialogs.Instance.PromptAsync("Create Playlist", "", "SAVE", "CANCEL", "", Acr.UserDialogs.InputType.Default, null);
            if (!prompt.Ok || string.IsNullOrWhiteSpace(prompt.Text))
            {
                return;
            }
            if (Playlists.Any(p => prompt.Text.Equals(p.Name)))
            {
                UserDialogs.Instance.Alert("Playlist already exists!");
                return;
            }
            await SavePlaylist(new Playlist { Name = prompt.Text });
        }

        /// <summary>
        /// Overwrites UserId and MediaIds, so the new playlist holds only this item. Only the
        /// playlist the backend returns is listed, marked as holding the item; a null result adds
        /// no row.
        /// </summary>
        async Task SavePlaylist(Playlist playlist)
        {
            if (Item == null)
            {
                return;
            }
            playlist.UserId = IxrirexConstants.USER_ID;
            playlist.MediaIds = new ObservableCollection<string> { Item.FeedItemId };
            var saved = await RestClient.SavePlaylist(playlist);
            if (saved != null)
            {
                saved.HasItem = true;
                Playlists.Add(saved);
            }
        }

        /// <summary>
        /// The bar text turns white while this page shows and black again in OnDisappearing. Load
        /// runs on every appearing, so returning to the page fetches the playlists again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (IxrirexConstants.IXRIREX_NAV_PAGE != null)
                IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = Color.White;
            await Load();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
            if (IxrirexConstants.IXRIREX_NAV_PAGE != null)
                IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = IxrirexConstants.IXRIREX_BLACK;
        }
        #endregion Event Method


        #region Implement Interface (IAnimationPage) for Navigation Animation
        /// <summary>
        /// Empty; present to implement IAnimationPage, so nothing runs as the slide from the bottom
        /// starts or ends.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
        #endregion Implement Interface (IAnimationPage) for Navigation Animation
    }
}
