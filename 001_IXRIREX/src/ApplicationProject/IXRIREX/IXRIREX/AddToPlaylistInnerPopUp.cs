/*
 * Shows a popup overlay listing the user's playlists with checkboxes, so the bound feed item can
 * be added to or removed from each one. When a FEED_ITEM_LIKED message arrives, RefreshPlaylist
 * reloads the list from the REST client. It makes sure a "My Likes" playlist exists and holds the
 * liked media id, then marks which playlists contain that id. Tapping a row toggles
 * Item.FeedItemId in that playlist and saves it, and the create buttons prompt for a name and save
 * a new playlist holding Item. Playlists is the shared collection bound to the ListView, and Item
 * comes from BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TwinTechs.Example;
using Xamarin.Forms;
using TwinTechs;
using XLabs.Ioc;
using TwinTechs.Extensions;
using System.Collections.ObjectModel;
using TwinTechs.Controls ;
using XLabs.Forms.Controls;
using Acr.UserDialogs;

namespace IXRIREX
{
	public class AddToPlaylistInnerPopUp : ContentView
	{
        readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        private ObservableCollection<Playlist> Playlists { get; set; }
        private FeedItem Item { get; set; }
        ExtendedButton CreatePlaylist { get; set; }
        IxrirexIconButton CreatePlaylist2 { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Item becomes null when the context is not a FeedItem; SavePlaylist then does
            // nothing.
            Item = BindingContext as FeedItem;
        }

        private void RefreshPlaylist(string id = null)
        {

            // Runs on the main thread because Playlists is the ListView's ItemsSource; clearing it
            // first removes stale rows while the REST calls run.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Playlists.Clear();

                ObservableCollection<Playlist> playlistData = await RestClient.GetPlaylists(IxrirexConstants.USER_ID);
                // A user with no playlists gets a new "My Likes" seeded with the liked id, and the
                // saved copy the server returns is added.
                if (playlistData.Count == 0)
                {
                    Playlist playlist = await RestClient.SavePlaylist(new Playlist()
                    {
                        Name = "My Likes",
                        UserId = IxrirexConstants.USER_ID,
                        MediaIds = new ObservableCollection<string> { id }
                    });
                    playlistData.Add(playlist);
                }
                else
                {
                    // When several playlists are named "My Likes", the last one is removed from
                    // the local data and deleted on the server, and the first is the one kept and
                    // updated.
                    var likeList = playlistData.Where(item => item.Name == "My Likes").ToList();
                    if (likeList?.Count > 1)
                    {
                        playlistData.Remove(likeList.LastOrDefault());
                        await RestClient.DeletePlaylist(likeList.LastOrDefault());
                    }
                    var my = likeList?.FirstOrDefault();
                    if (my == null)
                    {
                        Playlist playlist = await RestClient.SavePlaylist(new Playlist()
                        {
                            Name = "My Likes",
                            UserId = IxrirexConstants.USER_ID,
                            MediaIds = new ObservableCollection<string> { id }
                        });
                        playlistData.Add(playlist);
                    }
                    else if (my.MediaIds == null)
                    {
                        my.MediaIds = new ObservableCollection<string>();
                        my.MediaIds.Add(id);
                        await RestClient.SavePlaylist(my);
                    }
                    else
                    {
                        my.MediaIds.Add(id);
                        // Rebuilds the ids without duplicates, so liking the same item twice keeps
                        // one entry: ["a","b"] plus "a" becomes ["a","b"].
                        my.MediaIds = new ObservableCollection<string>(my.MediaIds.Distinct().ToList());
                        await RestClient.SavePlaylist(my);
                    }
                }

                foreach (var item in playlistData)
                {
                    if (item != null)
                    {
                        // HasItem is only ever set to true here; playlists without the id keep
                        // whatever HasItem the server returned.
                        if (item.MediaIds != null && item.MediaIds.Contains(id))
                        {
                            item.HasItem = true;
                        }
                        Playlists.Add(item);
                    }
                }
                // Reports an analytics screen event after each refresh.
                MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent
                {
                    EventType = IxrirexMixEventType.Screen,
                    Properties = new Dictionary<string, object>
                    {
                        { "page", "add-to-playlist-popup"}
                    }
                });

            });
		}

        public AddToPlaylistInnerPopUp()
		{
			BackgroundColor = Color.Transparent;
			Playlists = new ObservableCollection<Playlist>();
			// Each like message triggers a full reload for that media id; a null Like passes a
			// null id.
			MessagingCenter.Subscribe<MessagingPage, Like>(this, IxrirexConstants.FEED_ITEM_LIKED, (sender, arg) =>
			{
                RefreshPlaylist(arg?.MediaId);
			});

			ListView playlistListView = new ListView
			{
                HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, 
				ItemsSource = Playlists,
				IsPullToRefreshEnabled = false, HasUnevenRows = true, RowHeight = (int)IxrirexConstants.ToPixels(100), WidthRequest = IxrirexConstants.ToPixels(600)
			};

			playlistListView.ItemTemplate = new DataTemplate(() =>
			{
                // The cell's Tapped handler copies the checkbox state into Playlist.HasItem, which
                // the ItemTapped handler below reads to decide whether to add or remove.
                CheckboxCell cell = new CheckboxCell(false);
                cell. Tapped += (sender, e) =>
                {
                    var checkboxCell = sender as CheckboxCell;
                    Playlist playlist = checkboxCell.BindingContext as Playlist;
                    playlist.HasItem = checkboxCell.Checked;
                };
                return cell; 
			});

			// Bindings on the template: the row text shows Name and the checkbox follows HasItem.
			playlistListView.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
            playlistListView.ItemTemplate.SetBinding(CheckboxCell.CheckedProperty, "HasItem");

			playlistListView.ItemTapped += async (sender, e) =>
			{
				Playlist selected = e.Item as Playlist;
				if (selected != null)
				{
                    // Playlists from the server may have null MediaIds, so an empty collection is
                    // created before adding or removing.
                    if (selected.MediaIds == null)
                    {
                        selected.MediaIds = new ObservableCollection<string>();
                    }
                    if (!selected.HasItem)
					{
                        selected.MediaIds.Remove(Item.FeedItemId);
					}
					else
					{
                        selected.MediaIds.Add(Item.FeedItemId);
					}

                    // Deduplicates after the change, because Add does not check whether the id is
                    // already present.
                    selected.MediaIds = new ObservableCollection<string>(selected.MediaIds.Distinct().ToList());
                    await RestClient.SavePlaylist(selected);
				}
			};

			playlistListView.ItemSelected += (sender, e) =>
			{
			};

            CreatePlaylist = new ExtendedButton { TextColor = IxrirexConstants.IXRIREX_GREEN, FontSize = 20, FontAttributes = FontAttributes.Bold, 
                Text = "Create New Playlist", HorizontalContentAlignment = TextAlignment.Start , BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand };

			CreatePlaylist2 = new IxrirexIconButton
            {
                Icon = "\uf217", IconColor = IxrirexConstants.IXRIREX_GREEN, IconFontName = IxrirexConstants.FONT_IONICONS, IconSize = 25,
                Orientation = XLabs.Enums.ImageOrientation.ImageRight,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent
            };

            CreatePlaylist.Clicked += HandleCreatePlaylist;
            CreatePlaylist2.Clicked += HandleCreatePlaylist;

            var menuStack = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { CreatePlaylist, CreatePlaylist2 }
            };

			Label titleLabel = new Label
			{
                Text = "Playlists", BackgroundColor = Color.FromRgb(237, 239, 239), TextColor = Color.FromRgb(100, 100, 100), HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold, FontFamily = "AvenirNext-Heavy", FontSize = 20, HeightRequest = IxrirexConstants.ToPixels(80),
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center
			};

            var doneButton = new Button
			{
                Text = "Done", BackgroundColor = IxrirexConstants.IXRIREX_GREEN, TextColor = Color.White, FontAttributes = FontAttributes.Bold, 
                FontFamily = "Optima-ExtraBlack", FontSize = 20, HeightRequest = IxrirexConstants.ToPixels(60), WidthRequest = IxrirexConstants.ToPixels(150),
                HorizontalOptions = LayoutOptions.End
			};
            // Closing the popup removes it from its parent, which must be a RelativeLayout or the
            // cast throws.
            doneButton.Clicked += (sender, e) =>
            {
                 ((RelativeLayout)this.Parent).Children.Remove(this);
            };


            var insideContainer = new StackLayout
			{
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = IxrirexConstants.ToPixels(800),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = AppHelper.ScreenSize.Width - 50,
				Spacing = 5,
				Children =
				{
                    titleLabel,
                    menuStack,
                    new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0,0,15,0), Children = { playlistListView} },
					new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(5),
						Children = { doneButton }
					}
				}
			};

			// A full-screen translucent backdrop; tapping it closes the popup like Done does.
			var GreyScreen = new RelativeLayoutButton
			{
				WidthRequest = AppHelper.ScreenSize.Width, HeightRequest = AppHelper.ScreenSize.Height,
				BackgroundColor = Color.FromRgba(0, 0, 0, 150)
			};
            GreyScreen.Clicked += (sender, e) =>
            {
                ((RelativeLayout)this.Parent).Children.Remove(this);
            };

            // Centers the 800-unit box: if ToPixels returned its argument and the screen were 1000
            // high, top would be 500 − 400 = 100, so the box would span 100–900, with a 35-unit
            // margin on each side.
            GreyScreen.Children.Add(insideContainer,
                                   Constraint.Constant(IxrirexConstants.ToPixels(35)),
                                   Constraint.Constant((AppHelper.ScreenSize.Height / 2) - IxrirexConstants.ToPixels(400)),
                                   Constraint.Constant(AppHelper.ScreenSize.Width - IxrirexConstants.ToPixels(70)),
                                   Constraint.Constant(IxrirexConstants.ToPixels(800)));

            Content = GreyScreen;
		}

        async void HandleCreatePlaylist(object sender, EventArgs e)
		{
			// Only a confirmed, non-blank name creates a playlist.
			var prompt = await UserDialogs.Instance.PromptAsync("Create Playlist", "", "SAVE", "CANCEL", "", Acr.UserDialogs.InputType.Default, null);

			if (prompt.Ok && !string.IsNullOrWhiteSpace(prompt.Text))
			{
                await SavePlaylist(new Playlist { Name = prompt.Text });
			}
		}

        /// <summary>
        /// Rejects a name that matches an existing playlist exactly, using a case-sensitive Equals.
        /// Otherwise it seeds the new playlist with the current item, saves it, and re-sorts the
        /// list by name.
        /// </summary>
        private async Task SavePlaylist(Playlist playlist ){

            if ( Item != null){

                if (Playlists.Count > 0 && Playlists.FirstOrDefault(P => P.Name != null && P.Name.Equals(playlist.Name)) != null)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Playlist already exists!");
                    return;
                }
					
                playlist.MediaIds = new ObservableCollection<string>();
                playlist.MediaIds.Add(Item.FeedItemId);
                playlist.UserId = IxrirexConstants.USER_ID;

                Playlist newPlaylist = await RestClient.SavePlaylist(playlist);
                // Drops any entry equal to the returned playlist so it is not listed twice.
                Playlists.Remove(newPlaylist);
                Playlists.Add(newPlaylist);

                // ObservableCollection has no in-place sort, so the ordered copy is written back
                // by clearing and re-adding.
                var sorted = Playlists.OrderBy(x => x.Name).ToList();
                Playlists.Clear();
                foreach (var item in sorted)
                {
                    Playlists.Add(item);
                }
            }
		}
	}
}
