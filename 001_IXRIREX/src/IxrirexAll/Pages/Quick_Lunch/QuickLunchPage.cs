/*
 * Builds a tabbed browsing screen: a green header with menu and search buttons, a row of three tab
 * buttons (CHANNELS, PRODUCERS, TAGS) with a sliding green ticker under them, and a CarouselPage
 * holding one inner page per tab. Tab clicks set the carousel's current page, and every page
 * change, whether from a click or a swipe, runs setTicker to recolour the tabs and slide the
 * ticker under the active one. Each time the page appears it shows a "new updates" popup once per
 * app version, makes sure the user has a playlist, and sends the user to sign-up until the welcome
 * and phone-validated flags are cached.
 */
using System;
using System.Threading.Tasks;
using TwinTechs.Example;
using Plugin.Share;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Plugin.Media;
using System.Collections.ObjectModel;
using XLabs.Platform.Services;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Cache;
using Newtonsoft.Json;
using Akavache;
using Newtonsoft.Json.Linq;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Plugin.Connectivity;
using System.Collections.Generic;
using Splat;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.MediaManager;
using FFImageLoading.Work;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions;
using TwinTechs.Extensions;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Plugin.Media.Abstractions;
using XLabs.Forms.Controls;
using TwinTechs.Controls;

namespace IXRIREX
{
	public class QuickLunchPage : BaseView, IAnimationPage
	{
		/// <summary>
		/// Resolved once per page instance through the DependencyService and used by the Appearing
		/// handler for updates, playlists and user data.
		/// </summary>
		readonly IIxrirexRestClient RestClient = Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();


		public QuickLunchPage (TopToolbar topToolbar, BottomBar bottomBar)
		{
			this.BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar (this, false);
			this.Padding = new Thickness (0, 0, 0, 0);


			StackLayout BeatsLabel = new StackLayout {
				Padding = new Thickness (20, 0, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = { new Label {
					FontFamily = IxrirexConstants.IXRIREX_FONT,
						Text = "SELECT BEATS TO PLAY",
						FontSize = 18, 
						FontAttributes = FontAttributes.Bold,
						TextColor = Color.White, 
						HorizontalTextAlignment = TextAlignment.Center 
					}
				}
			};

			IxrirexIconButton failtimeBlack = new IxrirexIconButton {
				Icon = "\uF394",
				IconColor = Color.White,
				IconFontName = IxrirexConstants.FONT_IONICONS,
				IconSize = 35,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent
			};

			// Opens the flyout by setting IsPresented on the master-detail page that contains the
			// toolbar's page.
			failtimeBlack.Clicked += (sender, e) => topToolbar.PAGE.GetMasterDetailParentPage ().IsPresented = true;

			IxrirexIconButton searchIconButton = new IxrirexIconButton {
				FontSize = 16,
				IconFontName = IxrirexConstants.FONT_IONICONS,
				Icon = IxrirexConstants.FA_ISEARCH,
				IconColor = Color.White,
				IconSize = 30,
				TextAlignement = TextAlignment.Start,
				BackgroundColor = Color.Transparent
			};

			searchIconButton.Clicked += (sender, e) => {
				// Does not navigate here; it broadcasts a "page-change" message naming SEARCH and
				// HOME, and whatever subscribes on MESSAGE_PAGE performs the switch.
				MessagingCenter.Send<MessagingPage, PageChangeEventArgs> (IxrirexConstants.MESSAGE_PAGE, "page-change", new PageChangeEventArgs (Pages.SEARCH, Pages.HOME, null, null, null, null, null));
			};

			TAGS = new ExtendedButton {
				Text = "  TAGS  ",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontFamily = IxrirexConstants.IXRIREX_FONT,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalContentAlignment = TextAlignment.Center
			};

			USERS = new ExtendedButton {
				Text = "PRODUCERS",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontFamily = IxrirexConstants.IXRIREX_FONT,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalContentAlignment = TextAlignment.Center
			};

			// CHANNELS starts green and the other two grey, which matches ChannelsPage being the
			// carousel's first child before setTicker has run.
			CHANNELS = new ExtendedButton {
				Text = "CHANNELS",
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontFamily = IxrirexConstants.IXRIREX_FONT,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalContentAlignment = TextAlignment.Start,
				Margin = new Thickness (13, 0, 0, 0)
			};

			// Starts at x 0 with a width of screen width / 2.5; the first setTicker call resizes
			// and moves it to the selected tab's bounds.
			Ticker = new BoxView {
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				HeightRequest = 3,
				WidthRequest = AppHelper.ScreenSize.Width / 2.5
			};

			// A 3-unit-high grey track whose only child is the ticker; the ticker's position
			// inside it is changed only by LayoutTo in setTicker.
			RelativeLayout Page_Select_Layout = new RelativeLayout { 
				VerticalOptions = LayoutOptions.Start, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				HeightRequest = 3,
				BackgroundColor = Color.FromRgb(232, 237, 237),
				Children = {
					{ Ticker, Constraint.Constant (0), Constraint.Constant (0) }
				}
			};



			ContentPage TagsPage = ViewFactory.CreatePage<QuickLunchTagsPageViewModel, Page> () as ContentPage;
			ContentPage UsersPage = ViewFactory.CreatePage<QuickLunchUsersPageViewModel, Page> () as ContentPage;
			ContentPage ChannelsPage = ViewFactory.CreatePage<ChannelViewModel, Page> () as ContentPage;
			// Child order Channels, Users, Tags is the swipe order and matches the left-to-right
			// order of the tab buttons.
			CarouselPage InnerPages = new CarouselPage {
				Children = {
					ChannelsPage,
					UsersPage,
					TagsPage
				}
			};

			// If a page is added to the carousel later, the carousel jumps to the last child,
			// which is the newly appended page.
			InnerPages.ChildAdded += (s,e) => InnerPages.CurrentPage = InnerPages.Children.LastOrDefault ();
			CHANNELS.Clicked += (sender, e) => InnerPages.CurrentPage = ChannelsPage;
			USERS.Clicked += (sender, e) => InnerPages.CurrentPage = UsersPage;
			TAGS.Clicked += (sender, e) => InnerPages.CurrentPage = TagsPage;
			InnerPages.CurrentPageChanged += async (sender, e) => await setTicker (InnerPages);

			Appearing += async  (sender, e) => {

				// string.Equals returns false for null, so a missing cached version enters the
				// popup branch just like an older one.
				string version = await IxrirexConstants.GetCacheObject<string> (BlobCache.UserAccount, "version");

				if (!IxrirexConstants.VERSION.Equals (version)) {

					ExtendedButton button = new ExtendedButton {
						Text = "GOT IT",
						TextColor = Color.White,
						FontSize = 18,
						FontAttributes = FontAttributes.Bold,
						BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
						VerticalOptions = LayoutOptions.End,
						BorderRadius = 0
					};

					// Storing VERSION here is what stops the popup from coming back; it runs only
					// when the user taps GOT IT. If no updates are returned the popup is never
					// shown, the version is not stored, and the check repeats on the next
					// appearance.
					button.Clicked += async (sender1, e1) => {
						await BlobCache.UserAccount.InsertObject<string> ("version", IxrirexConstants.VERSION);
						await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopPopupAsync ();
					};

					ListView listView = new ListView {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						SeparatorVisibility = SeparatorVisibility.None,
						Margin = new Thickness (0),
						BackgroundColor = Color.Transparent,
						HasUnevenRows = false,
						RowHeight = 30,
						ItemTemplate = new DataTemplate (() => {
							var listBullet = new IxrirexIconLabel {
								TextColor = Color.White,
								IconColor = Color.White,
								IconFontName = IxrirexConstants.FONT_IONICONS,
								Icon = "\uF24E",
								IconSize = 22
							};
							// Each row shows the Update's Message property as the label text,
							// after a bullet icon.
							listBullet.SetBinding (Xamarin.Forms.Label.TextProperty, "Message");
							return new ViewCell {
								View = new StackLayout {
									Padding = new Thickness (10, 0, 0, 0),
									Spacing = 0,
									Orientation = StackOrientation.Horizontal,
									Children = {
										listBullet
									}
								}
							};
						}),
					};

					// The popup is built either way, but it is pushed only when this list is
					// non-null and non-empty.
					ObservableCollection<Update> updates = await RestClient.GetUpdates (IxrirexConstants.VERSION);
					listView.ItemsSource = updates;

					// CloseWhenBackgroundIsClicked is false, so the GOT IT button is the only way
					// to dismiss it from the page's own controls.
					PopupPage popup = new PopupPage {
						CloseWhenBackgroundIsClicked = false,
						Content = new Frame {
							BackgroundColor = Color.FromRgba (0, 0, 0, 180),
							OutlineColor = IxrirexConstants.IXRIREX_GREEN,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							Padding = new Thickness (0),
							HeightRequest = 300,
							WidthRequest = 250,
							Content = new StackLayout {
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								BackgroundColor = Color.Transparent,
								Spacing = 0,
								Children = {
									new ExtendedLabel {
										FontFamily = IxrirexConstants.IXRIREX_FONT,
										HeightRequest = 65,
										TextColor = Color.White,
										FontSize = 20,
										FontAttributes = FontAttributes.Bold,
										Text = "NEW UPDATES",
										HorizontalTextAlignment = TextAlignment.Center,
										VerticalTextAlignment = TextAlignment.Center
									},
									listView,
									button
								}
							}
						}
					};

					// don't show popup if there are no updates
					if (updates != null && updates.Count > 0)
						await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushPopupAsync (popup, true);

					button = null;
					listView = null;
				}

				// Runs on every appearance, not only when the carousel's page changes, so the tab
				// colours and ticker position match the current page on return.
				await setTicker (InnerPages);

				if (IxrirexConstants.IXRIREX_NAV_PAGE != null)
					IxrirexConstants.IXRIREX_NAV_PAGE.BarTextColor = Color.White;

				// GetObject throws when the key is absent; the catch accepts any exception and
				// leaves the flag false, so the playlist check runs.
				bool mylikes = false;
				try {
					mylikes = await BlobCache.UserAccount.GetObject<bool> ("mylikes");
				} catch (Exception e1) {
				}

				if (!mylikes) {

					// When the user has no playlists, one named "My Likes" is saved on the server;
					// either way the flag is then stored with a DateTimeOffset.MaxValue expiry so
					// this block runs only until that insert succeeds.
					var playlists = await RestClient.GetPlaylists (IxrirexConstants.USER_ID);

					if (playlists.Count == 0) {
						// create playlist
						var playlist = await RestClient.SavePlaylist (new Playlist { Name = "My Likes", UserId = IxrirexConstants.USER_ID });
						playlists.Add (playlist);
					}

					await BlobCache.UserAccount.InsertObject<bool> ("mylikes", true, DateTimeOffset.MaxValue);
				}

				// Unlike the mylikes read, only KeyNotFoundException is caught here, so a missing
				// key counts as false and other failures propagate out of the handler.
				bool welcome = false;
				try {
					welcome = await BlobCache.UserAccount.GetObject<bool> ("welcome");
				} catch (KeyNotFoundException e1) {
				}

				bool phoneValidated = false;
				try {
					phoneValidated = await BlobCache.UserAccount.GetObject<bool> ("phone-validated");
				} catch (KeyNotFoundException e1) {
				}

				User user = await RestClient.GetUser (IxrirexConstants.USER_ID);

				// Entered while either flag is missing or false. Example: welcome true but
				// phone-validated false, and the saved user has a blank Code, leaves
				// phone-validated unset, so sign-up is pushed again on the next appearance.
				if (!welcome || !phoneValidated) {

					user.Welcome = true;

					// Falls back to the email held in the profile's Json when the user record has
					// none.
					if (user.Email == null)
						user.Email = user?.Profile?.Json?.Email;

					// push the user to the SignUpPage if the email does not exist or phone is not validated (can happen after signup when user doesn't validate 
					// before terminating the application)
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync (ViewFactory.CreatePage<SignUpUserNamePageViewModel, Page> () as Page);

					user.Welcome = true;
					// PushAsync completes once the sign-up page is shown, not when the user
					// finishes it, so this save and the flag writes follow straight after
					// navigation.
					user = await RestClient.SaveUser (user);
					await BlobCache.UserAccount.InsertObject<bool> ("welcome", true);

					// phone-validated is cached only when the server-returned user has a non-blank
					// Code.
					if (!String.IsNullOrWhiteSpace (user.Code))
						await BlobCache.UserAccount.InsertObject<bool> ("phone-validated", true);
				}
			};


			// Top to bottom: a green spacer, the header row with the menu, title and search
			// controls, the tab row, the ticker track, and the carousel filling the remaining
			// height.
			Content = new StackLayout {
				Spacing = 0,
				Padding = new Thickness (0),
				Children = {
					new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = IxrirexConstants.ToPixels (38),
						BackgroundColor = IxrirexConstants.IXRIREX_GREEN
					},
					new StackLayout {
						Spacing = 0,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
						BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
						Padding = new Thickness (0, 0, 0, 0),
						Children = {
							new StackLayout {
								VerticalOptions = LayoutOptions.CenterAndExpand,
								HorizontalOptions = LayoutOptions.Start,
								Padding = new Thickness (IxrirexConstants.ToPixels (15), 0, 0, 0),
								Children = { failtimeBlack }
							},
							new StackLayout {
								Padding = new Thickness (0, 0, 0, 0),
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								Children = { BeatsLabel }
							},
							new StackLayout {
								Padding = new Thickness(0, 0, IxrirexConstants.ToPixels (15), 0),
								HorizontalOptions = LayoutOptions.End, 
								VerticalOptions = LayoutOptions.CenterAndExpand,
								Children = {searchIconButton }
							}
						}
					},
					new StackLayout {
						Spacing = 0,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = Color.FromRgb(232, 237, 237),
						Children = {
							CHANNELS, USERS, TAGS
						}
					},
					Page_Select_Layout,
					new PageViewContainer{ 
							Content = InnerPages, 
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand
						}
				}
			};
		}

		/// <summary>
		/// Assigned in the constructor and read by setTicker, which recolours them on every page
		/// change.
		/// </summary>
		private ExtendedButton CHANNELS { get; set; }
		private ExtendedButton USERS { get; set; }
		private ExtendedButton TAGS { get; set; }
		private BoxView Ticker { get; set; }



		/// <summary>
		/// Returns a new short slide-from-right animation on each read.
		/// </summary>
		public IPageAnimation PageAnimation {
			get {
				return new SlidePageAnimation {
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromRight
				};
			}
		}

		/// <summary>
		/// Forces a full garbage collection every time the page is hidden.
		/// </summary>
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			GC.Collect ();
		}


		/// <summary>
		/// Chooses a branch by the exact runtime type of the current carousel page; a page of any
		/// other type, or a subclass, changes nothing. The matching tab turns green, the other two
		/// turn grey, and the ticker animates to the tab's left edge and width. Device.OnPlatform
		/// supplies the iOS or Android duration constant and 0 for the third platform. For example,
		/// a CHANNELS button at Left 13 and Width 120 puts the ticker at x 3 with width 120,
		/// because the channels case subtracts 10 from the left edge.
		/// </summary>
		async Task setTicker (CarouselPage InnerPages)
		{
			if (InnerPages.CurrentPage.GetType ().Equals (typeof(ChannelPage))) {
				TAGS.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				USERS.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				CHANNELS.TextColor = IxrirexConstants.IXRIREX_GREEN;
				await Ticker.LayoutTo (
					new Rectangle (CHANNELS.Bounds.Left - 10, 0, CHANNELS.Bounds.Width, Ticker.HeightRequest),
					Device.OnPlatform ((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, (uint)0), Easing.SinIn);
			} else if (InnerPages.CurrentPage.GetType ().Equals (typeof(QuickLunchUsersPage))) {
				TAGS.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				USERS.TextColor = IxrirexConstants.IXRIREX_GREEN;
				CHANNELS.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				await Ticker.LayoutTo (
					new Rectangle (USERS.Bounds.Left, 0, USERS.Bounds.Width, Ticker.HeightRequest),
					Device.OnPlatform ((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, (uint)0), Easing.SinIn);
			} else if (InnerPages.CurrentPage.GetType ().Equals (typeof(QuickLunchTagsPage))) {
				TAGS.TextColor = IxrirexConstants.IXRIREX_GREEN;
				USERS.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				CHANNELS.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				await Ticker.LayoutTo (
					new Rectangle (TAGS.Bounds.Left, 0, TAGS.Bounds.Width, Ticker.HeightRequest),
					Device.OnPlatform ((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, (uint)0), Easing.SinIn);
			}
		}
	}
}
