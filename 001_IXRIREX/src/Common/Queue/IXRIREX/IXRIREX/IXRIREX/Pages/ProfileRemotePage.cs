/*
 * Shows a user profile page: the signed-in user's own profile when IxrirexConstants.REMOTE_USER_ID
 * is blank or equal to USER_ID, otherwise another user's profile with a follow toggle. The
 * constructor builds the whole view tree and wires handlers, but data arrives only in the
 * Appearing handler, which fetches the user and follow state through the REST client and sets
 * BindingContext so the bound count and name labels fill in. Tracks are paged into Medias by load,
 * ten at a time, using the current count as the offset. Playback goes through the shared
 * NowPlayingViewModel player and the static PLAY_LIST and NOW_PLAYING in IxrirexConstants.
 * Disappearing restores the bar colour and empties the list, so each visit reloads from the first
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

namespace IXRIREX {
	public class ProfileRemotePage : BaseView, IAnimationPage {
		#region Variables
		/// <summary>
		/// Resolved once when the page is constructed; every network call on this page goes through
		/// this client.
		/// </summary>
		readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
		/// <summary>
		/// Made visible only while load is fetching, and placed after the list in the content
		/// stack.
		/// </summary>
		readonly IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50);
		/// <summary>
		/// Assigned in the Appearing handler from USER_ID or REMOTE_USER_ID and then used as the
		/// page's BindingContext; the button handlers and load read its fields.
		/// </summary>
		private User ProfileUser { get; set; }
		/// <summary>
		/// Items source of listView; its Count is also the paging offset in load, so clearing it
		/// makes the next load start again from the first item.
		/// </summary>
		private ObservableCollection<Media> Medias { get; set; }
		/// <summary>
		/// Created only when the page shows the signed-in user's own profile, and pushed when the
		/// button is in "Edit Profile" mode.
		/// </summary>
		private ProfileEdit ProfileEditView { get; set; }
		/// <summary>
		/// Last follow record returned by the server for USER_ID following REMOTE_USER_ID; Status
		/// true means the follow is active.
		/// </summary>
		private Follow Following { get; set; }
		private IxrirexListView listView { get; set; }
		private SegmentControl SortPicker { get; set; }
		private Label TitleLabel { get; set; }
		private IxrirexIconButton BackButton { get; set; }
		/// <summary>
		/// Taken from the NowPlayingViewModel singleton in the constructor, so this page plays
		/// through the same player instance as the view model.
		/// </summary>
		private IMediaManager MediaPlayer = null;
		private IPlaybackController PlaybackController = null;
		readonly NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance ();
		#endregion

		#region Methods
		public ProfileRemotePage () : base() {
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			//initialization of MediaPlayer
			MediaPlayer = _vm.MediaPlayer;
			PlaybackController = MediaPlayer.PlaybackController;

			// The page draws its own header with back button and title, so the navigation bar is
			// hidden.
			NavigationPage.SetHasNavigationBar (this, false);
			Title = "";
			Medias = new ObservableCollection<Media> ();
			Padding = new Thickness (0, 0, 0, 0);

			var bottomBanner = new NowPlayingBanner ();
			TitleLabel = new Label {
				FontFamily = IxrirexConstants.IXRIREX_FONT,
				Text = "",
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				FontSize = 30,
			};

			BackButton = new IxrirexIconButton {
				IconFontName = IxrirexConstants.FONT_IONICONS,
				Icon = "\uf2ca",
				IconColor = Color.White,
				IconSize = 35,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent
			};
			// Pops from the app-wide navigation page held in IxrirexConstants rather than from
			// this page's own Navigation.
			BackButton.Clicked += async (sender, e) => {
				await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync ();
			};

			var relativeLayout = new RelativeLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			// Circle-cropped avatar with a coloured border; the default image shows while loading
			// and on error, and RetryCount 0 means a failed download is not retried.
			CachedImage profileImage = new CachedImage {
				Aspect = Aspect.AspectFit,
				WidthRequest = 80,
				HeightRequest = 80,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				DownsampleToViewSize = true,
				RetryCount = 0,
				RetryDelay = 250,
				TransparencyEnabled = false,
				LoadingPlaceholder = "ProfileDefaultImage.jpg",
				ErrorPlaceholder = "ProfileDefaultImage.jpg",
				Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>() {
					new CircleTransformation(10, "#41c1b7")
				}
			};

			var tracksCountLabel = new Label {
				FontFamily = "Optima-ExtraBlack",
				Text = "0",
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			// Binding paths resolve against the User set as BindingContext in Appearing; until
			// then the literal "0" is shown.
			tracksCountLabel.SetBinding (Label.TextProperty, "Uploads");

			var tracksLabel = new Label {
				Text = "tracks",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			var trackStackLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children = {
					tracksCountLabel,
					tracksLabel,
				},
			};

			var followersCountLabel = new Label {
				FontFamily = "Optima-ExtraBlack",
				Text = "0",
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			followersCountLabel.SetBinding (Label.TextProperty, "Followers");

			var followingLabel = new Label {
				Text = "followers",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			var followingStackLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children = {
					followersCountLabel,
					followingLabel,
				},
			};

			var followingCountLabel = new Label {
				FontFamily = "Optima-ExtraBlack",
				Text = "0",
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			followingCountLabel.SetBinding (Label.TextProperty, "Following");

			var followerLabel = new Label {
				Text = "following",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center,
			};

			var followerStackLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children = {
					followingCountLabel,
					followerLabel,
				}
			};

			var followUserButton = new Button {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				Text = "follow",
				TextColor = Color.White,
				HeightRequest = 25,
				FontSize = 16,
				BorderRadius = 3,
				FontAttributes = FontAttributes.Bold,
			};
			followUserButton.BorderWidth = 0;
			// The button's text doubles as its state ("Edit Profile", "follow" or "following"),
			// compared by exact string, so changing any displayed text also changes which branch
			// runs.
			followUserButton.Clicked += async (object sender, EventArgs e) => {
				if ( followUserButton.Text.Equals( "Edit Profile" ) ) {
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync( ProfileEditView );
				} else if ( followUserButton.Text.Equals( "follow" ) ) {
					// Looks for an existing inactive record between the two users first; if one
					// with an Id comes back it is reactivated and saved, otherwise a new Follow
					// carrying only the target user is saved.
					Following = await RestClient.GetFollow( new Follow {
						CreatedBy = IxrirexConstants.USER_ID,
						Following = IxrirexConstants.REMOTE_USER_ID,
						Status = false
					} );

					if ( (Following != null) && !(string.IsNullOrWhiteSpace( Following.Id )) ) {
						Following.Status = true;
						Following = await RestClient.SaveFollow( Following );
					} else {
						Following = await RestClient.SaveFollow( new Follow {
							Following = IxrirexConstants.REMOTE_USER_ID
						} );
					}

					// The label flips to "following" only when the server's reply reports an
					// active follow; HomePage.Loaded is cleared whenever the follow state changes
					// here.
					if ( (Following != null) && Following.Status ) {
						HomePage.Loaded = false;
						followUserButton.Text = "following";
						followUserButton.TextColor = Color.White;
						followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN.AddLuminosity( -0.2 );
					}
				} else if ( followUserButton.Text.Equals( "following" ) ) {
					// After confirmation, the record held from Appearing or from a previous follow
					// is saved with Status false, and the label returns to "follow" only if the
					// reply comes back inactive.
					if ( await DisplayAlert( "Un-Follow?", "", "OK", "CANCEL" ) ) {
						HomePage.Loaded = false;
						Following.Status = false;
						Following = await RestClient.SaveFollow( Following );

						if ( (Following != null) && !Following.Status ) {
							followUserButton.Text = "follow";
							followUserButton.TextColor = Color.White;
							followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
						}
					}
				}
			};

			var profileBasicRemoteInformationStackLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = {
					profileImage,
					new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = {
							new StackLayout {
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Orientation = StackOrientation.Horizontal,
								Children = {
									trackStackLayout,
									followingStackLayout,
									followerStackLayout,
								}
							},
							followUserButton,
						},
					},
				}
			};

			var profileNickNameLabel = new Label {
				TextColor = IxrirexConstants.IXRIREX_GREY,
				FontAttributes = FontAttributes.Bold,
				FontSize = 16,
			};
			profileNickNameLabel.SetBinding (Label.TextProperty, "NickName");

			var profileBio = new Label {
				TextColor = IxrirexConstants.IXRIREX_GREY,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = 14,
			};

			// Hidden by default; visibility is bound to WebSitePresent and the text is later
			// replaced with the site's host in Appearing.
			var profilePersonWebPage = new XLabs.Forms.Controls.HyperLinkLabel {
				FontSize = 14,
				TextColor = IxrirexConstants.FACEBOOK_COLOR,
				Text = "website",
				IsVisible = false,
			};

			profilePersonWebPage.SetBinding (HyperLinkLabel.NavigateUriProperty, "WebSite");
			profilePersonWebPage.SetBinding (HyperLinkLabel.IsVisibleProperty, "WebSitePresent");

			//social media icons
			var twitterButton = new IxrirexIconButton {
				Icon = "\uf099",
				IconSize = 50,
				IconColor = IxrirexConstants.TWITTER_COLOR,
				BackgroundColor = Color.Transparent,
			};
			// Each social button opens the stored link only when it is non-blank; the string must
			// be an absolute URI for the Uri constructor to accept it.
			twitterButton.Clicked += ( sender, e ) => {
				if ( !string.IsNullOrWhiteSpace( ProfileUser.Twitter ) ) {
					Device.OpenUri (new Uri ( ProfileUser.Twitter ) );
				}
			};


			var soundcloudButton = new IxrirexIconButton {
				Icon = "\uf1be",
				IconSize = 50,
				IconColor = IxrirexConstants.SOUNDCLOUD_COLOR,
				BackgroundColor = Color.Transparent,
			};
			soundcloudButton.Clicked += ( sender, e ) => {
				if ( !string.IsNullOrWhiteSpace( ProfileUser.SoundCloud ) ) {
					Device.OpenUri (new Uri ( ProfileUser.SoundCloud ) );
				}
			};

			var facebookButton = new IxrirexIconButton {
				Icon = "\uf09a",
				IconSize = 50,
				IconColor = IxrirexConstants.FACEBOOK_COLOR,
				BackgroundColor = Color.Transparent,
			};
			facebookButton.Clicked += ( sender, e ) => {
				if ( !string.IsNullOrWhiteSpace( ProfileUser.Facebook ) ) {
					Device.OpenUri (new Uri ( ProfileUser.Facebook ) );
				}
			};

			var profileEmailButton = new IxrirexIconButton {
				IconFontName = IxrirexConstants.FONT_IONICONS,
				Icon = "\uf422",
				IconSize = 50,
				IconColor = IxrirexConstants.IXRIREX_GREEN,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = IxrirexConstants.ToPixels( 50 ),
			};
			profileEmailButton.Clicked += ( sender, e ) => {
				if ( !string.IsNullOrWhiteSpace( ProfileUser.Email ) ) {
					// Builds a mailto URI to the profile's address with a fixed bcc recipient and
					// subject line.
					Device.OpenUri (new Uri ("mailto:" + ProfileUser.Email + "?bcc=noreply@mailer.example&subject=Serious Inquiry About Your Beat?"));
				}
			};

			var profileInfoStackLayout = new StackLayout {
				Padding = new Thickness (0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					profileNickNameLabel,
					profileBio,
					new StackLayout {
						Padding = new Thickness (0, 0, 0, 0),
						Margin = new Thickness (0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						Children = {
							profilePersonWebPage,
							new Separator {
								WidthRequest = 1
							},
							profileEmailButton,
						}
					},
				},
			};

			// Segment index 0 is A-Z and 1 is Recent; load takes no sort argument, so the choice
			// travels only through IxrirexConstants.PROFILE_SORT_TYPE.
			SortPicker = new SegmentControl {
				TintColor = IxrirexConstants.IXRIREX_GREEN,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			SortPicker.AddSegment( "A - Z" );
			SortPicker.AddSegment( "Recent" );

			// Medias is cleared before loading so the offset passed by load restarts at 0 under
			// the new ordering.
			SortPicker.SelectedSegmentChanged += async (sender, e) => {
				switch (e) {
				case 0:
					IxrirexConstants.PROFILE_SORT_TYPE = ProfileSortType.AZ;
					Medias.Clear();
					await load();
					break;
				case 1:
					IxrirexConstants.PROFILE_SORT_TYPE = ProfileSortType.RECENT;
					Medias.Clear();
					await load();
					break;
				}
			};

			// Recent is the initial selection.
			SortPicker.SelectedSegment = 1;
			var sortPickerStackLayout = new StackLayout {
				Padding = new Thickness( 0, 10, 0, 0 ),
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			sortPickerStackLayout.Children.Add( SortPicker );


			var playShuffleButton = new ExtendedButton {
				FontFamily = "Optima-ExtraBlack",
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				Text = "PLAY SHUFFLE",
				TextColor = Color.White,
				BorderColor = Color.Transparent,
				BorderRadius = 0,
				BorderWidth = 0,
			};
			// Sets the sort type to SHUFFLE and a random seed from "0" to "9" (the upper bound of
			// Next is exclusive), fetches the first ten items at offset 0, replaces PLAY_LIST and
			// plays the first; PROFILE_SORT_TYPE stays SHUFFLE until the picker or Appearing sets
			// it again.
			playShuffleButton.Clicked += async ( sender, e ) => {
				IxrirexConstants.PROFILE_SORT_TYPE = ProfileSortType.SHUFFLE;
				IxrirexConstants.PROFILE_RND = IxrirexConstants.RND.Next( 0, 10 ).ToString();

				var items = await RestClient.GetMediaByUser( ProfileUser.Id, 10, 0 );
				IxrirexConstants.PLAY_LIST.Clear ();

				foreach ( FeedItem m in items ) {
					IxrirexConstants.PLAY_LIST.Add( m);
				}

				if ( IxrirexConstants.PLAY_LIST.Count > 0 ) {
					IxrirexConstants.NOW_PLAYING = IxrirexConstants.PLAY_LIST [0];
					play( IxrirexConstants.PLAY_LIST [0].TrackStreamingUrl );
					// Moves the main menu's selection to its first entry once playback has
					// started.
					IxrirexMainPage.menuPage.Menu.SelectedItem = IxrirexMainPage.menus.ElementAt (0);
				}
			};

			var shuffleStackLayout = new StackLayout {
				Padding = new Thickness( 0, 5, 0, 5 ),
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			shuffleStackLayout.Children.Add( playShuffleButton );

			listView = new IxrirexListView {
				SeparatorVisibility = SeparatorVisibility.None,
				SeparatorColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HasUnevenRows = true,
				RowHeight = 55,
				ItemsSource = Medias,
				IsPullToRefreshEnabled = false,
				ItemTemplate = new ProfileViewCellTemplateSelector (),
				HandleScroll = true,
				AllowsSelection = true,
			};
			// Remembers whether the last row was visible on the previous scroll report, so load
			// runs only on a false-to-true change past 100 units of scroll; reports of false then
			// true trigger one load, while true then true do nothing. Starting at true means the
			// first report never loads.
			bool previousLastValue = true;
			listView.OnScroll += async (sender, args) => {
				if ( !previousLastValue && args.iOSLastRowVisible && args.Y > 100 ) {
					await load();
				}
				previousLastValue = args.iOSLastRowVisible;
			};

			// Rebuilds PLAY_LIST from every loaded item in list order, makes the tapped item
			// NOW_PLAYING, plays it and refreshes the banner; clearing SelectedItem afterwards
			// removes the row highlight.
			listView.ItemTapped += async (object sender, ItemTappedEventArgs e) => {
				if (e == null) return;
				var item = (Media)e.Item;

				IxrirexConstants.PLAY_LIST.Clear ();
				foreach ( Media m in Medias ) {
					IxrirexConstants.PLAY_LIST.Add( m.ToFeedItem() );
				}

				if ( IxrirexConstants.PLAY_LIST.Count > 0 ) {
					IxrirexConstants.NOW_PLAYING = item.ToFeedItem();
					play( IxrirexConstants.NOW_PLAYING.TrackStreamingUrl );
					await bottomBanner.reload();
				}

				((ListView)sender).SelectedItem = null;
			};

			// Top padding is 5 on iOS and 0 on Android and Windows Phone.
			var profileInfoContainmentStackLayout = new StackLayout {
				Padding = new Thickness( 10, Device.OnPlatform( 5, 0, 0 ), 10, 0 ),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					profileBasicRemoteInformationStackLayout,
					profileInfoStackLayout,
					shuffleStackLayout,
					sortPickerStackLayout,
					listView,
					LoadingIndicator
				}
			};
		
			// A spacer of 38 converted by ToPixels, then a bar holding the back button, the
			// centred title and an empty right column that balances the back button's space.
			var profileHeaderInformationStackLayout = new StackLayout () { 
				Spacing = 0,
				Padding = new Thickness(0),
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				Children = {
					new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = IxrirexConstants.ToPixels( 38 ),
					},
					new StackLayout {
						Spacing = 0,
						Padding = new Thickness(0),
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
						Children = {
							new StackLayout {
								VerticalOptions = LayoutOptions.CenterAndExpand,
								HorizontalOptions = LayoutOptions.Start,
								Padding = new Thickness (IxrirexConstants.ToPixels (15), 0, 0, 0),
								Children = {
									BackButton,
								}
							},
							new StackLayout {
								Padding = new Thickness(0),
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								Children = {
									TitleLabel
								}
							},
							new StackLayout {
								Padding = new Thickness(0, 0, IxrirexConstants.ToPixels( 15 ), 0),
								HorizontalOptions = LayoutOptions.End,
								VerticalOptions = LayoutOptions.CenterAndExpand,
							},
						},
					}
				}
			};

			var mainStackLayout = new StackLayout () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					profileHeaderInformationStackLayout,
					profileInfoContainmentStackLayout,
					bottomBanner,
				}
			};

			// The main stack is pinned to the screen size read once at construction.
			relativeLayout.Children.Add (mainStackLayout, Constraint.Constant (0), Constraint.Constant (0), Constraint.Constant(TwinTechs.Example.AppHelper.ScreenSize.Width), Constraint.Constant(TwinTechs.Example.AppHelper.ScreenSize.Height));
			Content = relativeLayout;

			// Holds the bar text colour found before Appearing switches it to white, so
			// Disappearing can put it back.
			Color currentBarTextColor = IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor;
			Appearing += async (sender, e) => {
				currentBarTextColor = IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor;
				IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = Color.White;
				followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;

				// Opening one's own id as a remote profile is treated as the own profile: clearing
				// REMOTE_USER_ID sends control down the "Edit Profile" branch.
				if ( IxrirexConstants.USER_ID.Equals( IxrirexConstants.REMOTE_USER_ID ) ) {
					IxrirexConstants.REMOTE_USER_ID = "";
				}

				if ( string.IsNullOrWhiteSpace( IxrirexConstants.REMOTE_USER_ID ) ) {
					followUserButton.Text = "Edit Profile";
					followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
					followUserButton.TextColor = IxrirexConstants.IXRIREX_GREY;

					ProfileUser = await RestClient.GetUser( IxrirexConstants.USER_ID );
					ProfileEditView = new ProfileEdit {
						BindingContext = new ProfileEditViewModel {
							CurrentUser = ProfileUser
						}
					};
				} else {
					followUserButton.Text = "follow";
					followUserButton.TextColor = Color.White;
					followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;

					// Asks for an active follow (Status true); the label shows "following" only
					// when a record with an Id is returned, otherwise it stays "follow".
					Following = await RestClient.GetFollow (new Follow {
						CreatedBy = IxrirexConstants.USER_ID,
						Following = IxrirexConstants.REMOTE_USER_ID,
						Status = true
					});
					if ( (Following != null) && !(string.IsNullOrWhiteSpace (Following.Id)) ) {
						followUserButton.Text = "following";
						followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN.AddLuminosity( -0.2 );

					}
					ProfileUser = await RestClient.GetUser( IxrirexConstants.REMOTE_USER_ID );
				}

				// Set after ProfileUser is fetched so the bound uploads, followers, following,
				// nickname and website fields refresh together.
				BindingContext = ProfileUser;
				if ( ProfileUser.Picture != null ) {
					profileImage.Source = ProfileUser.Picture;
				} else {
					profileImage.Source = "ProfileDefaultImage.jpg";
				}

				// Re-applies the sort type from the picker because shuffle may have changed it,
				// and loads only when the list is empty, which is the case after every
				// Disappearing.
				switch(SortPicker.SelectedSegment) {
				case 0:
					IxrirexConstants.PROFILE_SORT_TYPE = ProfileSortType.AZ;
					if ( Medias.Count == 0 ) {
						Medias.Clear();
						await load ();
					}
					break;
				case 1:
					IxrirexConstants.PROFILE_SORT_TYPE = ProfileSortType.RECENT;
					if ( Medias.Count == 0 ) {
						Medias.Clear();
						await load ();
					}
					break;
				}

				// The title stays empty when the nickname is blank; a nickname shrinks the font
				// from its initial 30 to 20.
				if ( !string.IsNullOrWhiteSpace ( ProfileUser.NickName ) ) {
					TitleLabel.FontSize = 20;
					TitleLabel.Text = ProfileUser.NickName;
				}
				// The bio is cut to 140 characters by Truncate.
				profileBio.Text = IxrirexConstants.Truncate( ProfileUser.Bio, 140);

				if ( ProfileUser.WebSitePresent ) {
					// Only the host part of the website URI is shown, so a link with a long path
					// displays just its domain.
					profilePersonWebPage.Text = (new Uri (ProfileUser.WebSite)).Host;
				}

				if ( string.IsNullOrWhiteSpace (ProfileUser.Email) ) {
					// The email button is hidden when the profile has no address.
					profileEmailButton.IsVisible = false;
				}

				// Publishes a screen-view "mix-event" tagged with the page name "remote-profile".
				MessagingCenter.Send( ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent {
					EventType = IxrirexMixEventType.Screen,
					Properties = new Dictionary<string, object> {
						{ "page", "remote-profile"},
					},
				} );
			};

			// Resets BindingContext to an empty User and clears Medias so the next visit shows
			// fresh data and reloads from offset 0.
			Disappearing += (sender, e) => {
				IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = currentBarTextColor;
				BindingContext = new User ();
				Medias.Clear ();
			};
		}

		/// <summary>
		/// Runs base handling, then forces a full garbage collection each time the page disappears.
		/// </summary>
		protected override void OnDisappearing() {
			base.OnDisappearing ();
			GC.Collect ();
		}

		/// <summary>
		/// IsBusy drops any call made while a fetch is in flight, such as a scroll load overlapping
		/// a sort change. Each call asks for ten items at offset Medias.Count; with 20 already
		/// loaded it requests items 20 to 29 and appends the OriginalMedia of each.
		/// </summary>
		private async Task load () {
			if ( IsBusy == false ) {
				IsBusy = true;
				LoadingIndicator.IsVisible = true;

				var items = await RestClient.GetMediaByUser (ProfileUser.Id, 10, Medias.Count);
				foreach ( FeedItem f in items ) {
					Medias.Add( f.OriginalMedia );
				}

				IsBusy = false;
				LoadingIndicator.IsVisible = false;
			}
		}

		/// <summary>
		/// Callers do not await this async void method. It runs only with a non-empty PLAY_LIST,
		/// marks the profile (by nickname) as the current playing source, resolves the URL to an
		/// absolute streaming URL and plays it, then in the background adds one play to both the
		/// server media record and the local playlist item.
		/// </summary>
		async void play( string url ) {
			if ( IxrirexConstants.PLAY_LIST != null && IxrirexConstants.PLAY_LIST.Count > 0 ) {
				IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Profile;
				IxrirexConstants.CURRENT_RADIO = ProfileUser?.NickName;

				await MediaPlayer.Play(await url.ToAbsoluteStreamingUrl(RestClient), MediaFileType.Audio, ResourceAvailability.Remote);

				await Task.Run( async () => {
					// Matches on the URL as passed in, the same form stored in PLAY_LIST, and
					// takes the first match only.
					var oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));
					if ( oldItem != null ) {
						var mediaToUpdate = await RestClient.GetMedia( new Media { Id = oldItem.FeedItemId} );
						mediaToUpdate.Plays = mediaToUpdate.Plays + 1;
						oldItem.NumberOfPlays = oldItem.NumberOfPlays + 1;
						await RestClient.SaveMedia( mediaToUpdate );
					}
				});
			}
		}
		#endregion

		/// <summary>
		/// Each read returns a new short slide-from-bottom animation.
		/// </summary>
		public IPageAnimation PageAnimation {
			get { return new SlidePageAnimation {
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromBottom
				};
			}
		}
	}
}
