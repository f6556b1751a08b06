/*
 * Builds a screen that lists the current user's playlists from the REST client and lets the user
 * create, rename and delete them. When the user taps a playlist that has items, the screen swaps
 * in a details page. The constructor assembles the layout and wires every handler. PlaylistItems
 * is the shared state: it is bound to the list view and rewritten by SavePlaylist and
 * RefreshPlaylist. Each time the page appears it inserts the shared top toolbar, reloads the list
 * and sends a screen event, and disappearing removes the toolbar again. Any change of the inner
 * container's content also triggers a reload.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TwinTechs.Controls;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs;
using XLabs.Enums;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class PlaylistPage : BaseView
    {
        //SUBVIEWS
        private StackLayout PlaylistLayout { get; set; }
        private ListView PlaylistListView { get; set; }
        private ImageButton CreatePlaylist { get; set; }
        private Entry PlaylistNameEntry { get; set; }

        //ITEM SOURCE
        private ObservableCollection<Playlist> PlaylistItems { get; set; }
        private Playlist CurrentPlaylistItem { get; set; }

        public ObservableCollection<ContentView> Models { get; set; }
        /// <summary>
        /// Resolved once from DependencyService when the page is built. Every server call on this
        /// page goes through this client.
        /// </summary>
        private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();


        /// <summary>
        /// Holds the list screen. It is shown inside InnerPage and also handed to the details page
        /// along with InnerPage.
        /// </summary>
        public ContentPage Middle { get; set; }
        public PlaylistPage(TopToolbar topToolbar, BottomBar bottomBar) : base()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);
            CurrentPlaylistItem = new Playlist();
            // The height is the screen height minus the bottom bar and the full top bar, so the
            // container fills the space between the two bars.
            PageViewContainer InnerPage = new PageViewContainer()
            {
                HeightRequest = AppHelper.ScreenSize.Height
                - IxrirexConstants.BOTTOM_BAR_HEIGHT
                - IxrirexConstants.TOP_BAR_HEIGHT_TOTAL
            };

            PlaylistItems = new ObservableCollection<Playlist>();

            this.PlaylistListView = new IxrirexListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemsSource = PlaylistItems,
                IsPullToRefreshEnabled = false,
                AllowsSelection = true
            };

            // Only playlists flagged HasItems react to a tap. The full playlist is fetched into
            // the global CURRENT_PLAYLIST, and PLAY_LIST is rebuilt by converting each media into
            // a feed item.
            PlaylistListView.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                Playlist playlist = e.Item as Playlist;
                if (playlist.HasItems)
                {
                    IxrirexConstants.CURRENT_PLAYLIST = await RestClient.GetPlaylist(playlist);
                    IxrirexConstants.PLAY_LIST = new ObservableCollection<FeedItem>();

                    if (IxrirexConstants.CURRENT_PLAYLIST.Medias != null)
                    {
                        foreach (var media in IxrirexConstants.CURRENT_PLAYLIST.Medias)
                        {
                            IxrirexConstants.PLAY_LIST.Add(Converter.ToFeedItem(media));
                        }

                        // Setting InnerPage.Content here raises the Content property change
                        // handled further down, which reloads the playlists.
                        InnerPage.Content = ViewFactory.CreatePage<PlaylistDetailsViewModel, Page>(null, new object[]
                        {
                    IxrirexConstants.CURRENT_PLAYLIST,
                    InnerPage,
                    Middle
                        }) as Page;
                    }
                    else
                    {
                        // Reached when the fetched playlist comes back with a null Medias
                        // collection, even though the row claimed it had items.
                        await this.DisplayAlert("No Items", "", "OK");
                    }
                }
            };

            // Resetting the selection keeps no row highlighted and lets the same row be tapped
            // again.
            PlaylistListView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            PlaylistListView.ItemTemplate = new DataTemplate(() =>
            {
                ExtendedTextCell cell = new ExtendedTextCell();
                cell.SetBinding(TextCell.TextProperty, "Name");
                // The disclosure indicator is shown only for playlists that have items, matching
                // the rows that respond to a tap.
                cell.SetBinding(ExtendedTextCell.ShowDisclousureProperty, "HasItems");

                cell.BindingContextChanged += (sender, e) =>
                {
                    // Once the cell receives its playlist, the bound name is replaced by the name
                    // plus the media count. For example, Name "Road" with MediaCount 3 shows "Road
                    // (3)".
                    Playlist playlist = (Playlist)cell.BindingContext;
                    if (playlist != null)
                    {
                        cell.Text = playlist.Name + "   (" + playlist.MediaCount + ")";
                    }
                };

                cell.PropertyChanged += (sender, e) =>
                {
                    // The whole Text is compared, so this matches only while the cell shows the
                    // bare name "My Likes" without the count. Then the row turns green and loses
                    // its Edit and Delete actions.
                    if (e != null && e.PropertyName != null && e.PropertyName.Equals("Text")
                            && cell.Text != null && cell.Text.Equals("My Likes"))
                    {
                        cell.TextColor = IxrirexConstants.IXRIREX_GREEN;
                        cell.ContextActions.Clear();
                    }

                };

                MenuItem editMenu = new MenuItem() { Text = "Edit" };
                // Binding to "." makes the row's own Playlist the command parameter, which the
                // Clicked handlers read back.
                editMenu.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                editMenu.Clicked += async (sender, e) =>
                {
                    MenuItem menu = (MenuItem)sender;
                    Playlist playlist = (Playlist)menu.CommandParameter;
                    // The old name is kept so SavePlaylist can restore it if the new name collides
                    // with another playlist.
                    playlist.PreviousName = playlist.Name;

                    var result = await UserDialogs.Instance.PromptAsync(
                        "Create Playlist", "", "SAVE", "CANCEL", playlist.Name);
                    // Cancelling or entering only whitespace leaves the playlist untouched.
                    // Otherwise the name is changed on the listed object before saving.
                    if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                    {
                        playlist.Name = result.Text;
                        await this.SavePlaylist(playlist);
                    }
                };

                MenuItem deleteMenu = new MenuItem() { Text = "Delete", IsDestructive = true };
                deleteMenu.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                deleteMenu.Clicked += async (sender, e) =>
                {
                    MenuItem menu = (MenuItem)sender;
                    Playlist playlist = (Playlist)menu.CommandParameter;

                    // The server delete is awaited before the row is removed from the bound
                    // collection.
                    await RestClient.DeletePlaylist(playlist);
                    PlaylistItems.Remove(playlist);
                };

                cell.ContextActions.Add(editMenu);
                cell.ContextActions.Add(deleteMenu);

                return cell;
            });

            this.CreatePlaylist = new ImageButton()
            {
                Source = ImageSource.FromFile("create_playlist_icon.png"),
                Text = "Create Playlist",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 18,
                ImageHeightRequest = 25,
                ImageWidthRequest = 25,
                Orientation = ImageOrientation.ImageToLeft,
            };

            StackLayout mainLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout{
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            CreatePlaylist
                        }
                    },
                    PlaylistListView
                }
            };

            Middle = new ContentPage()
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 10, 10, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        mainLayout
                    }
                }
            };
            // The inner container starts out showing the list screen.
            InnerPage.Content = Middle;

            PlaylistLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    InnerPage
                }
            };

            // A new playlist has no Id yet, which SavePlaylist uses to tell a creation from a
            // rename.
            this.CreatePlaylist.Clicked += async (object sender, EventArgs e) =>
            {
                var result = await UserDialogs.Instance.PromptAsync("Create Playlist", "", "SAVE", "CANCEL", "");
                if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                {
                    await this.SavePlaylist(new Playlist { Name = result.Text });
                }

            };
            Content = PlaylistLayout;

            // Fires whenever InnerPage's content is replaced, for example when a details page is
            // shown, and reloads the list from the server.
            InnerPage.PropertyChanged += async (sender, e) =>
            {
                if ("Content".Equals(e.PropertyName))
                {
                    await this.RefreshPlaylist();
                }
            };

            this.Appearing += async (sender, e) =>
            {
                topToolbar.RestoreTitleFontSize();
                topToolbar.ResetIcons();
                topToolbar.TitleLabel.Text = "PLAYLIST";
                topToolbar.Show();
                // Index 0 puts the toolbar above the inner container. The Disappearing handler
                // removes it so it can be inserted again on the next appearance.
                this.PlaylistLayout.Children.Insert(0, topToolbar);
                await RefreshPlaylist();
                // Reports a screen event tagged with page "playlist" through MessagingCenter.
                MessagingCenter.Send(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent
                {
                    EventType = IxrirexMixEventType.Screen,
                    Properties = new Dictionary<string, object>()
                    {
                        { "page", "playlist" }
                    }
                });
            };

            this.Disappearing += (sender, e) =>
            {
                this.PlaylistLayout.Children.Remove(topToolbar);
            };
        }

        private async Task SavePlaylist(Playlist playlist)
        {
            // A rename has already put the new name on a listed object, so that object counts
            // itself. Example: renaming "Rock" to "Jazz" while another "Jazz" exists gives a count
            // of 2, so the rename is rejected and the name reverted. Creating "Jazz" with a blank
            // Id while one "Jazz" is listed gives a count of 1, which is also rejected.
            int count = PlaylistItems.Where(P => P.Name.Equals(playlist.Name)).Count();

            if (count > 1 || (count == 1 && string.IsNullOrWhiteSpace(playlist.Id)))
            {
                playlist.Name = playlist.PreviousName;
                UserDialogs.Instance.Alert("Playlist already exists!", null, null);
                return;
            }

            playlist.UserId = IxrirexConstants.USER_ID;
            Playlist playlistResult = await RestClient.SavePlaylist(playlist);
            // The server result's count is derived from its media ids and is 0 when MediaIds is
            // null.
            playlistResult.MediaCount = playlistResult.MediaIds?.Count ?? 0;

            // Removing before adding keeps a result equal to an existing entry from being listed
            // twice.
            PlaylistItems.Remove(playlistResult);
            PlaylistItems.Add(playlistResult);

            // ObservableCollection has no in-place sort, so the list is rebuilt in Name order by
            // clearing and re-adding each item.
            List<Playlist> playlitItemsSorted = PlaylistItems.OrderBy(x => x.Name).ToList();
            PlaylistItems.Clear();
            foreach (var item in playlitItemsSorted)
            {
                PlaylistItems.Add(item);
            }

            CurrentPlaylistItem = new Playlist();
        }

        private async Task RefreshPlaylist()
        {
            // The bound list is emptied before the await, so the view shows no rows until the
            // server answers.
            PlaylistItems.Clear();
            ObservableCollection<Playlist> items = await RestClient.GetPlaylists(IxrirexConstants.USER_ID);
            // A user with no playlists gets a "My Likes" playlist created on the server and added
            // to the list.
            if (items.Count == 0)
            {
                Playlist playlist = await RestClient.SavePlaylist(new Playlist()
                {
                    Name = "My Likes",
                    UserId = IxrirexConstants.USER_ID
                });

                items.Add(playlist);
            }
            else
            {
                var likeList = items.Where(item => item.Name == "My Likes").ToList();

                // If playlists exist but none is named "My Likes", one is created the same way.
                if (likeList?.Count <= 0)
                {
                    Playlist playlist = await RestClient.SavePlaylist(new Playlist()
                    {
                        Name = "My Likes",
                        UserId = IxrirexConstants.USER_ID
                    });
                    items.Add(playlist);
                }
                else if (likeList?.Count > 1)
                {
                    // Only the last "My Likes" copy is dropped locally and deleted on the server.
                    // With three copies, two remain.
                    items.Remove(likeList.LastOrDefault());
                    await RestClient.DeletePlaylist(likeList.LastOrDefault());
                }
            }

            // The server results, including any "My Likes" fix, are copied into the bound
            // collection in the order returned, without sorting.
            foreach (var item in items)
            {
                PlaylistItems.Add(item);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a garbage collection each time the page is hidden.
            GC.Collect();
        }
    }
}
