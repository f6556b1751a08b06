/*
 * Builds a profile screen that shows a user's picture, counts, name, type and bio above a row of
 * tab buttons and a swipeable carousel of content pages, for either the signed-in user or the user
 * whose id is in IxrirexConstants.REMOTE_USER_ID. The constructor builds every view once and wires
 * the handlers. The Appearing handler does the per-visit work: it attaches the shared toolbar,
 * picks own-profile or remote mode, fetches the User through the REST client, binds it and adds or
 * removes the Beats tab. Disappearing undoes the toolbar and banner insertion and the scroll
 * subscription, so the two handlers must stay paired.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xamarin.Forms.PlatformConfiguration;
using XLabs.Forms.Controls;
using System.Linq;
using FFImageLoading.Transformations;
using System.Collections.Generic;
using FFImageLoading.Forms;
using TwinTechs.Controls;
using FFImageLoading.Svg.Forms;

namespace IXRIREX
{
	/// <summary>
	/// Profile page that also supplies its own transition animation through IAnimationPage.
	/// </summary>
	public class ProfilePage : BaseView, IAnimationPage
    {
        /// <summary>
        /// Each read builds a new short slide-in-from-the-right animation object.
        /// </summary>
        public IPageAnimation PageAnimation
        {
            get { return new SlidePageAnimation() { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight }; }
        }

        /// <summary>
        /// Resolved once per page instance and used for every user, follow and media request on
        /// this page.
        /// </summary>
        readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        /// <summary>
        /// Taken from the shared NowPlayingViewModel in the constructor, so playback started here
        /// drives the same player as the rest of the app.
        /// </summary>
        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;
        /// <summary>
        /// Size 50; load shows it while a fetch is running and hides it afterwards.
        /// </summary>
        private IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50);


        /// <summary>
        /// Set by the Appearing handler from GetUser. The social buttons, the email button, load
        /// and play all read it, so they rely on a visit having finished loading.
        /// </summary>
        private User ProfileUser { get; set;}
        /// <summary>
        /// Cleared on Disappearing; load uses its Count as the paging offset for the next request.
        /// </summary>
        private ObservableCollection<Media> Medias { get; set;}
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        /// <summary>
        /// Rebuilt on each own-profile visit with the fetched user; the Edit Profile click pushes
        /// it only when it is non-null.
        /// </summary>
        private ProfileEdit ProfileEditView { get; set; }
        
        /// <summary>
        /// Current follow record between the signed-in user and the viewed user. It is loaded on
        /// Appearing in remote mode and replaced by each save from the follow button.
        /// </summary>
        private Follow Following {get;set;}

		private IxrirexListView listView { get; set; }
		/// <summary>
		/// Carousel that starts with Songs and Playlists; Appearing inserts BeatsView at index 0
		/// for producers.
		/// </summary>
		private CarouselPage InnerPages { get; set; }
 		/// <summary>
 		/// Tab buttons that select carousel pages; setTicker colours the active one green.
 		/// </summary>
 		private ExtendedButton Beats { get; set; }
		private ExtendedButton Songs { get; set; }
		private ExtendedButton Videos { get; set; }
		private ExtendedButton Playlists { get; set; }

		/// <summary>
		/// Carousel content pages, each created once by ViewFactory in the constructor.
		/// </summary>
		private ContentPage BeatsView { get; set; }
		private ContentPage SongsView { get; set; }
		private ContentPage VideosView { get; set; }
		private ContentPage PlaylistsView { get; set; }

        /// <summary>
        /// Added to the shared toolbar on Appearing: the right button opens settings, the left
        /// button goes back.
        /// </summary>
        private SvgCachedImageButton topBarRightButton { get; set; }
        private SvgCachedImageButton topBarLeftButton { get; set; }
		/// <summary>
		/// Row holding the tab buttons between the header and the carousel.
		/// </summary>
		private StackLayout tickerLayout {get;set;}

        /// <summary>
        /// Measured height of the header, captured on the first scroll message of a visit. Zero
        /// means not yet measured, and Disappearing resets it to zero.
        /// </summary>
        private double TopLayerHeight {get;set;}


        /// <summary>
        /// The toolbar and bottom bar are shared objects; this page inserts and configures them on
        /// each Appearing and removes the toolbar on Disappearing.
        /// </summary>
        public ProfilePage(TopToolbar topToolbar, BottomBar bottomBar)
        {

            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundColor = IxrirexConstants.appBackgroundColor;

			// The init callback passes REMOTE_USER_ID when it is non-null, otherwise USER_ID, so
			// the Beats list is tied to the id held at that moment.
			BeatsView = ViewFactory.CreatePage<ProfilePageBeatsPageViewModel, Page>(
				(vm, v) => {
					vm.Init((IxrirexConstants.REMOTE_USER_ID != null) ? IxrirexConstants.REMOTE_USER_ID : IxrirexConstants.USER_ID); 
				}	
            ) as ContentPage;

            // Songs uses the same id choice as Beats.
            SongsView = ViewFactory.CreatePage<ProfilePageSongsPageViewModel, Page>(
                (vm, v) => {
                    vm.Init((IxrirexConstants.REMOTE_USER_ID != null) ? IxrirexConstants.REMOTE_USER_ID : IxrirexConstants.USER_ID);
                }
            ) as ContentPage;

            // Videos and Playlists are created without an init callback.
            VideosView = ViewFactory.CreatePage<ProfilePageVideosPageViewModel, Page>() as ContentPage;

            PlaylistsView = ViewFactory.CreatePage<PlaylistViewModel, Page>() as ContentPage;

            // Playback uses the app-wide player from the shared view model rather than a player of
            // its own.
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

			this.Title = "PROFILE";
            this.Medias = new ObservableCollection<Media>();
            this.Padding = new Thickness(0, 0, 0, 0);


            //set up the top toolbar            
            topBarRightButton = new SvgCachedImageButton(){
                Source = new SvgImageSource(IxrirexConstants.SettingsIcon, 0, 0, true, new Dictionary<string, string> {
                    {"#FFF", "#FFFFF"}
                }),
                HeightRequest = IxrirexConstants.ToPixelsFloat(40),
                WidthRequest = IxrirexConstants.ToPixelsFloat(40),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Besides the command binding, the Clicked handler below pushes a new settings page
            // onto the app's navigation page on every click.
            topBarRightButton.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "SettingsCommand");
            topBarRightButton.Clicked += async (sender, e) =>
            {
                // A fresh settings page is created for each click.
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<SettingsViewModel, Page>() as Page);
            };

            topBarLeftButton = new SvgCachedImageButton()
            {
                Source = new SvgImageSource(IxrirexConstants.WHITEBACK, 0, 0, true, new Dictionary<string, string> {
                    {"#fff", "#fffff"}
                }),
                HeightRequest = IxrirexConstants.ToPixelsFloat(40),
                WidthRequest = IxrirexConstants.ToPixelsFloat(40),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The back button's Clicked handler pops the app's navigation page.
            topBarLeftButton.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "BackCommand");
            topBarLeftButton.Clicked += async (sender, e) =>
            {
                // Pops the app-level navigation page rather than this page's own Navigation.
                await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
            };


            //profile image

            var profileImage = new CachedImage
			{
                WidthRequest = 75,
                HeightRequest = 75,
				Source = "ProfileDefaultImage.jpg",
				Aspect = Aspect.AspectFill,
				ErrorPlaceholder = "ProfileDefaultImage.jpg",
                LoadingPlaceholder = "ProfileDefaultImage.jpg"
            };

			// Bound to Picture on the bound User; Appearing also assigns Source directly from
			// ProfileUser.Picture.
			profileImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Picture");
            // Crops the picture to a circle with a width-10 border in the given colour.
            profileImage.Transformations.Add(new
            CircleTransformation(10, "#41c1b7"));


            //numbers
            var topNums =
                new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };
            // Each count label shows "0" until the bound User supplies Uploads, Followers or
            // Following.
            var postCount = new Label
            {
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                Text = "0",
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Binds the number to the Uploads property of the bound User.
            postCount.SetBinding(Label.TextProperty, "Uploads");

            //posts section
            var posts =
            new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                postCount,
                new Label
                {
                    Text="posts",
                    TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                }
            }
            };

            //followers section
            var FollowersCount = new Label
            {
                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                Text = "0",
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Binds the number to the Followers property of the bound User.
            FollowersCount.SetBinding(Label.TextProperty, "Followers");

            var followers =
            new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                FollowersCount,
                new Label
                {
                    Text="followers",
                    TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                }
            }
            };

            //folwing section
            var Followingcount = new Label
            {
				FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                Text = "0",
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Binds the number to the Following property of the bound User.
            Followingcount.SetBinding(Label.TextProperty, "Following");

            var following =
            new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                Followingcount,
                new Label
                {
                    Text="following",
                    TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                }
            }
            };

            //profilefollow button
            var followUserButton = new Button{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text="follow",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.White,
                FontSize = 16,
                HeightRequest = 30,
                BorderRadius = 5,
                BorderWidth = 1.5,
                BorderColor = IxrirexConstants.IXRIREX_GREEN,
                FontAttributes = FontAttributes.Bold,
            };

            // The button's Text doubles as its mode: "Edit Profile" opens the edit page, "follow"
            // creates or reactivates a follow, and "following" offers to unfollow. Appearing and
            // this handler set those exact strings, so the comparisons below must match them
            // character for character.
            followUserButton.Clicked += async (sender2, e2) => { 
                // Own-profile mode: ProfileEditView exists only after Appearing has fetched the
                // user, so an early click does nothing.
                if(followUserButton.Text.Equals("Edit Profile")) {
                    //load ProfileEditView
                    if (ProfileEditView != null)
                        await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ProfileEditView);
                }
                else if (followUserButton.Text.Equals("follow")) {

                    //get Follow Object
                    this.Following = await this.RestClient.GetFollow( new Follow {
                        CreatedBy = IxrirexConstants.USER_ID,
                        Following = IxrirexConstants.REMOTE_USER_ID,
                        Status = false
                    });

                    // A null result or a blank Id means no follow record exists yet, so a new one
                    // is saved with only Following set. Otherwise the existing record is
                    // reactivated below.
                    if (Following == null || string.IsNullOrWhiteSpace(Following.Id)) {
                        this.Following = await this.RestClient.SaveFollow(new Follow
                        {
                            Following = IxrirexConstants.REMOTE_USER_ID
                        });
                    } else {
                        // Reuses the stored record, flipping Status to true before saving it back.
                        Following.Status = true;
                        this.Following = await RestClient.SaveFollow(this.Following);
                    }


                    //update button label
                    if(this.Following != null && this.Following.Status) {
                        // The button switches to the filled "following" style only when the saved
                        // record comes back with Status true; otherwise it stays in "follow" mode.
                        followUserButton.Text = "following";
                        followUserButton.TextColor = Color.White;
                        followUserButton.BorderWidth = 0;
                        followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
                    }
                } else if(followUserButton.Text.Equals("following")) {
                    //prompt for unfollow
                    if (await this.DisplayAlert("Un-Follow?", "", "OK", "CANCEL")) {
                        // Unfollowing saves the same record with Status false instead of deleting
                        // it, so a later follow finds it again and only flips Status.
                        Following.Status = false;
                        this.Following = await this.RestClient.SaveFollow(this.Following);
                        //set mode back
                        if (this.Following != null && !this.Following.Status) {
                            // The outlined "follow" style returns only when the server confirms
                            // Status false.
                            followUserButton.Text = "follow";
                            followUserButton.TextColor = IxrirexConstants.IXRIREX_GREEN;
                            followUserButton.BackgroundColor = Color.White;
                            followUserButton.BorderWidth = 1.5;
                        }
                    }
                }
            };


            //top layer
			var layer1 = new StackLayout{          
				Padding=new Thickness(10, 5, 10, 0),
				HorizontalOptions=LayoutOptions.FillAndExpand,
                Orientation= StackOrientation.Horizontal,
                Children={profileImage,
                    new StackLayout{
                        Margin = new Thickness(10,0,10,0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children={
                            new StackLayout{
                            // Inner row of post, follower and following counts, with the follow
                            // button stacked beneath it.
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Children={posts, followers, following}
                            },
                            followUserButton
                        }
                    }
                }
            };

            // Shows NickName from the bound User.
            var profileName = new Label{
                TextColor=IxrirexConstants.IXRIREX_GREY,
                FontSize = 14,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
            };

            profileName.SetBinding(Label.TextProperty, "NickName");

            // Text is set on Appearing from the bio, cut to 140 characters.
            var profileBio = new Label
			{ TextColor =IxrirexConstants.IXRIREX_GREY,
                LineBreakMode = LineBreakMode.WordWrap, 
                FontSize = 14,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
			};

            // Fixed label text; nothing in this page changes it.
            var UserTypeLabel = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 13,
                Text="Artist"
            };

            // Hidden by default; the bindings below supply the link target and visibility, and
            // Appearing replaces the text with the site's host name.
            var profilePersonWebPage = new HyperLinkLabel
            {
				FontSize = 14,
				TextColor = IxrirexConstants.FACEBOOK_COLOR,
				Text = "website",
                IsVisible = false
			};

            // NavigateUri comes from WebSite and IsVisible from WebSitePresent on the bound User.
            profilePersonWebPage.SetBinding(HyperLinkLabel.NavigateUriProperty, "WebSite");
            profilePersonWebPage.SetBinding(Label.IsVisibleProperty, "WebSitePresent");

            // Icon holds a glyph code in the button's icon font.
            var twitter = new IxrirexIconButton()
            {
                Icon = "\uF099",
                IconSize = 50,
                IconColor = IxrirexConstants.TWITTER_COLOR,
                BackgroundColor = Color.Transparent
            };
            // Opens the stored link only when it is non-blank; new Uri requires an absolute URI
            // string.
            twitter.Clicked += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ProfileUser.Twitter))
                {
                    Device.OpenUri(new Uri(ProfileUser.Twitter));
                }
            };



            // Same pattern as the Twitter button, using the SoundCloud link.
            var soundcloud = new IxrirexIconButton()
            {
                Icon = "\uF1BE",
                IconSize = 50,
                IconColor = IxrirexConstants.SOUNDCLOUD_COLOR,
                BackgroundColor = Color.Transparent
            };
            soundcloud.Clicked += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ProfileUser.SoundCloud))
                {
                    Device.OpenUri(new Uri(ProfileUser.SoundCloud));
                }
            };

            // Same pattern, using the Facebook link.
            var facebook = new IxrirexIconButton()
            {
                Icon = "\uF09A",
                IconSize = 50,
                IconColor = IxrirexConstants.FACEBOOK_COLOR,
                BackgroundColor = Color.Transparent
            };
            facebook.Clicked += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ProfileUser.Facebook))
                {
                    Device.OpenUri(new Uri(ProfileUser.Facebook));
                }
            };

            // Uses the Ionicons font for its glyph; Appearing hides it when the user has no email.
            var profileEmailButton = new IxrirexIconButton()
            {
				IconFontName = IxrirexConstants.FONT_IONICONS,
                Icon = "\uF422",
                IconSize = 50,
                IconColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = IxrirexConstants.ToPixels(50),
            };
            // Composes a mailto link from the user's address with a fixed bcc and subject, and
            // opens it only when Email is non-blank.
            profileEmailButton.Clicked += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ProfileUser.Email))
                {
                    Device.OpenUri(new Uri("mailto:"+ProfileUser.Email+"?bcc=noreply@mailer.example&subject=Instrumental.ly producer can you help?"));
                }
            };


            // Second header row: name, type label and bio. Its height is added to layer1's height
            // to size the collapsible header.
            var layer2 = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
                Children = {profileName, UserTypeLabel, profileBio}
            };



            //lower nav menu

            Beats = new ExtendedButton()
            {
                Text = "Beats",
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalContentAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // No Videos button is created, so Videos stays null and setTicker checks for that
            // before resetting its colour.
            Songs = new ExtendedButton()
            {
                Text = "Songs",
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalContentAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Third tab button; its Clicked handler selects PlaylistsView in the carousel.
            Playlists = new ExtendedButton()
            {
                Text = "Playlists",
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalContentAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Starts with Songs then Playlists, so Songs is the first page unless Beats is
            // inserted ahead of it.
            InnerPages = new CarouselPage
            {
                Children = { SongsView, PlaylistsView }    
            };

            // Every added child makes the first child current. For a producer, inserting BeatsView
            // at index 0 raises this and makes Beats the visible page.
            InnerPages.ChildAdded += (s, e) => InnerPages.CurrentPage = InnerPages.Children.FirstOrDefault();

            // Beats is hidden for non-producers, whose carousel does not contain BeatsView.
            Beats.Clicked += (sender, e) => InnerPages.CurrentPage = BeatsView;
            Songs.Clicked += (sender, e) => InnerPages.CurrentPage = SongsView;
            Playlists.Clicked += (sender, e) => InnerPages.CurrentPage = PlaylistsView;

            // Container that hosts the carousel page as a view inside this page's layout.
            var page = new PageViewContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // Fires on swipes and on tab clicks alike, so the tab colours follow whichever page is
            // shown.
            InnerPages.CurrentPageChanged += async (sender, e) =>
            {
                await setTicker(InnerPages);
            };

            // The carousel is placed inside the container as a Page.
            page.Content = (Page)InnerPages;

            // Starts as FillAndExpand; Appearing switches it to Start so the row does not take
            // extra height above the list.
            tickerLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromRgb(232, 237, 237),
                Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {Beats, Songs, Playlists},
            };
            //end lower nav menu
            var layer1and2 = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { layer1, layer2 }
            };

            // Vertical order: header rows, tab row, carousel.
            var mainLayout = new StackLayout
            {
                Padding = new Thickness(0, 0,0 , 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    layer1and2,
                    tickerLayout,
                    page
                }
            };

            // Outer stack. Appearing inserts the toolbar at index 0 and, in remote mode, the
            // banner at index 2, which places it after mainLayout.
            var stack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children= {mainLayout}
            };

            // The outer stack becomes the page content; per-visit children are added to it later.
            this.Content = stack;


            // Created once and inserted only while viewing another user's profile.
            var bottomBanner = new NowPlayingBanner();


            // Runs on every visit. The catch block does nothing, so an exception at any step
            // silently skips the remaining setup.
            this.Appearing += async (sender, e) => {
                try
                {
                    // Re-shows the shared toolbar and the now-playing banner, which other pages
                    // may have hidden.
                    topToolbar.Show();
                    bottomBar.BottomBanner.IsVisible = true;
                    //remove the empty space above the listview
                    tickerLayout.VerticalOptions = LayoutOptions.Start;

                    followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;

                    //set up the top bar
                    topToolbar.ResetTitleSection(true);
                    // Clears whatever the previous page left in the shared toolbar before adding
                    // this page's own button.
                    topToolbar.ResetIcons();
                    // Title stays empty unless the user has a non-blank nickname, which is set
                    // later in this handler.
                    topToolbar.TitleLabel.Text = "";

                    // The settings button is added on every visit; the mode branch below decides
                    // its visibility and image.
                    topToolbar.RightIcons.Children.Add(topBarRightButton);

                    // Index 0 puts the toolbar above the profile content; Disappearing removes it
                    // again.
                    stack.Children.Insert(0, topToolbar);

                    //handle viewing someone else's profile
                    if (!string.IsNullOrWhiteSpace(IxrirexConstants.REMOTE_USER_ID)) {
                        // Remote mode adds a back button, since the page was reached from another
                        // screen.
                        topToolbar.LeftIcons.Children.Add(topBarLeftButton);

                        // Shrinks the carousel by BOTTOM_BAR_HEIGHT after converting its current
                        // height with ToPixels, leaving room for the banner.
                        page.HeightRequest = IxrirexConstants.ToPixels(page.Height) - IxrirexConstants.BOTTOM_BAR_HEIGHT;

                        // The Contains check keeps repeat visits from inserting the banner twice.
                        if (!stack.Children.Contains(bottomBanner))
                        {
                            // Index 2 places the banner after the toolbar at 0 and mainLayout at
                            // 1.
                            stack.Children.Insert(2, bottomBanner);
                        }

                        // Both platforms force a layout so the inserted children and the new
                        // height take effect immediately.
                        Device.OnPlatform(iOS: () => {
                            stack.ForceLayout();
                        }, Android: () => {
                            stack.ForceLayout();
                        });
                    }


                    // Opening one's own profile through a remote id clears the remote id, so the
                    // own-profile branch runs. USER_ID must be non-null for this call.
                    if (IxrirexConstants.USER_ID.Equals(IxrirexConstants.REMOTE_USER_ID))
                    {
                        IxrirexConstants.REMOTE_USER_ID = "";
                    }

                    
                    // Own-profile mode: Edit Profile button, visible settings icon, own user data.
                    if (string.IsNullOrWhiteSpace(IxrirexConstants.REMOTE_USER_ID)) {
                        followUserButton.Text = "Edit Profile";
                        followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
                        followUserButton.TextColor = IxrirexConstants.IXRIREX_GREY;
                        followUserButton.BorderWidth = 0;
                        topBarRightButton.IsVisible = true;
                        topBarRightButton.Source = new SvgImageSource(IxrirexConstants.SettingsIcon, 0, 0, true, new Dictionary<string, string> {
                            {"#FFF", "#FFFFF"}
                        });

                        // Fetches the signed-in user and builds the edit page around that same
                        // object.
                        this.ProfileUser = await this.RestClient.GetUser(IxrirexConstants.USER_ID);

                        ProfileEditView = new ProfileEdit
                        {
                            BindingContext = new ProfileEditViewModel { CurrentUser = this.ProfileUser }
                        };
                    } else {
                        // Starts from the plain "follow" style, since a previous visit may have
                        // left "following" or "Edit Profile" on the button.
                        followUserButton.Text = "follow";
                        followUserButton.TextColor = IxrirexConstants.IXRIREX_GREEN;
                        followUserButton.BackgroundColor = Color.White;
                        followUserButton.BorderWidth = 1.5;

                        //get the current users relationship
                        this.Following = await this.RestClient.GetFollow( new Follow {
                            CreatedBy = IxrirexConstants.USER_ID,
                            Following = IxrirexConstants.REMOTE_USER_ID,
                            Status = true
                        });

                        // A returned record with a non-blank Id means an active follow exists, so
                        // the button shows the filled "following" style.
                        if (this.Following != null && !string.IsNullOrWhiteSpace(this.Following.Id)) {
                            followUserButton.Text = "following";
                            followUserButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
                            followUserButton.TextColor = Color.White;
                            followUserButton.BorderWidth = 0;
                        }

                        // Remote mode swaps the right button's image and then hides it.
                        topBarRightButton.Source = new SvgImageSource(IxrirexConstants.MOREFILLEDBLACKIMG, 0, 0, true, new Dictionary<string, string> {
                            {"#fff", "#fffff"}
                        });
                        topBarRightButton.IsVisible = false;

                        // Loads the viewed user's profile, which the binding and the steps below
                        // use.
                        this.ProfileUser = await RestClient.GetUser(IxrirexConstants.REMOTE_USER_ID);
                    }

                    //create binding for VM
                    this.BindingContext = ProfileUser;
				    // Producers get the Beats tab. The Contains check stops a second insert on
				    // repeat visits, and the insert at index 0 triggers ChildAdded, which selects
				    // Beats.
				    if (this.ProfileUser.IsProducer)
				    {
                        if (!this.InnerPages.Children.Contains(BeatsView))
                        {
					        this.InnerPages.Children.Insert(0, BeatsView);
                        }
                        Beats.IsVisible = true;
				    }
				    else
				    {
					    // Non-producers lose the tab; Remove on a page not in the carousel leaves
					    // it unchanged.
					    InnerPages.Children.Remove(BeatsView);
                        Beats.IsVisible = false;
				    }

                    // A non-null Picture must be an absolute URI; the loaded image is cached for 5
                    // minutes.
                    if (ProfileUser.Picture != null) {
                        profileImage.Source = new UriImageSource {
                            Uri = new Uri(ProfileUser.Picture),
                            CachingEnabled = true,
                            CacheValidity = TimeSpan.FromMinutes(5)
                        };
                    } else {
                        // A null Picture falls back to the bundled default image.
                        profileImage.Source = "ProfileDefaultImage.jpg";
                    }
                    if (!string.IsNullOrWhiteSpace(ProfileUser.NickName))
                    {
                        // Shows the nickname as the toolbar title at size 20 when it is non-blank.
                        topToolbar.TitleLabel.FontSize = 20;
                        topToolbar.TitleLabel.Text = ProfileUser.NickName;
                    } 

				    // Caps the bio at 140 characters using the app's Truncate helper.
				    profileBio.Text = IxrirexConstants.Truncate(ProfileUser.Bio, 140);

                    if (ProfileUser.WebSitePresent)
                    {
                        profilePersonWebPage.Text = new Uri(ProfileUser.WebSite).Host;
                    }
                    // Users without an email get no email button.
                    if (string.IsNullOrWhiteSpace(ProfileUser.Email))
                    {
                        profileEmailButton.IsVisible = false;
                    }

                    // Sends a screen-view "mix-event" with page=profile through MessagingCenter.
                    MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent
                    {
                        EventType = IxrirexMixEventType.Screen,
                        Properties = new Dictionary<string, object> {
                            {"page", "profile"}
                        }
                    });

                    // Keeps the header's requested height equal to the sum of its two rows
                    // whenever either row changes size.
                    layer1.SizeChanged += (layer1S, layer1E) => {
                        layer1and2.HeightRequest = layer1.Height + layer2.Height;
                    };
                    layer2.SizeChanged += (layer2S, layer2E) => {
                        layer1and2.HeightRequest = layer1.Height + layer2.Height;
                    };

                    // Collapses the header as the content scrolls: the first message stores the
                    // full header height, later ones shrink it by Y, floored at zero. With a
                    // header of 200 and Y = 50 the height is 150; with Y = 250 it is 0.
                    MessagingCenter.Subscribe<MessagingPage, double>(IxrirexConstants.MESSAGE_PAGE, "-PROFILE-SCROLL-", (pg, Y) => {
                        if (this.TopLayerHeight == 0)
                        {
                            this.TopLayerHeight = layer1.Height + layer2.Height;
                        }
                        layer1and2.HeightRequest = Math.Max(0, this.TopLayerHeight - Y);
                    });

                    // Colours the tab row for the page that is current once setup is done.
                    await setTicker(InnerPages);
                }
                catch (Exception)
                {
                }
            };


            // Undoes the per-visit changes so the shared toolbar and banner are not left attached
            // to this page.
            this.Disappearing += async (sender, e) => {
                //zero stuff out!
                Device.BeginInvokeOnMainThread(() => {
                    // An empty User clears every bound label and image before the next visit binds
                    // new data.
                    this.BindingContext = new User { };
                    // Empties the media list so load starts again from offset 0.
                    this.Medias.Clear();

                    //kill the top toolbar
                    stack.Children.Remove(topToolbar);

                    //remove the bottom banner
                    if (stack.Children.Contains(bottomBanner)) {
                        // The banner exists in the stack only after a remote-profile visit, hence
                        // the check.
                        stack.Children.Remove(bottomBanner);
                    }
                });

                // Forces the header height to be measured again on the next visit's first scroll
                // message.
                this.TopLayerHeight = 0;

				//remove listeners
				MessagingCenter.Unsubscribe<MessagingPage, double>
                    (IxrirexConstants.MESSAGE_PAGE, "-PROFILE-SCROLL-");
                // Requests a full garbage collection once teardown has been queued.
                System.GC.Collect();
            };
        }

		/// <summary>
		/// Appends the next page of up to 10 of the profile user's media, using the current count
		/// as offset; with 20 loaded, the request asks for items starting at 20. The IsBusy flag
		/// makes overlapping calls return without fetching.
		/// </summary>
		private async Task load()
		{

			if (!base.IsBusy)
			{
				base.IsBusy = true;
				LoadingIndicator.IsVisible = true;

                // Each result contributes its OriginalMedia to the list.
                foreach(var m in await RestClient.GetMediaByUser(ProfileUser.Id, 10, Medias.Count))
                {
                    Medias.Add(m.OriginalMedia);
                }

				base.IsBusy = false;
				LoadingIndicator.IsVisible = false;
			}
		}

        /// <summary>
        /// Plays a track from the current play list and then counts the play. Nothing happens when
        /// PLAY_LIST is null or empty.
        /// </summary>
        private async void play(string url) {
			if (IxrirexConstants.PLAY_LIST != null &&
				IxrirexConstants.PLAY_LIST.Count > 0)
			{
					//update UI
					IxrirexConstants.CURRENT_PLAYING_TYPE = NowPlayingType.Profile;
                
					// The null-conditional leaves the radio name null when no profile user is
					// loaded.
					IxrirexConstants.CURRENT_RADIO = ProfileUser?.NickName;

                    // The given url is first converted to an absolute streaming URL through the
                    // REST client, then played as audio.
                    await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(url, RestClient), MediaFileType.Audio);

                    //add a count of plays to the model
                    await Task.Run(async () => {
                        // Runs off the UI thread and matches the play-list entry by the url as
                        // passed in, not by the converted streaming URL.
                        var oldItem = IxrirexConstants.PLAY_LIST.FirstOrDefault(F => F.TrackStreamingUrl.Equals(url));

                        // If no entry matches, no play is counted.
                        if (oldItem != null) {
                            // Fetches the current media record so the play count is incremented
                            // from the server's value.
                            var data = await RestClient.GetMedia(new Media{ Id = oldItem.FeedItemId });

                            // Increments both the server record and the local play-list entry so
                            // the shown count matches.
                            data.Plays++;
                            oldItem.NumberOfPlays++;

                            await RestClient.SaveMedia(data);

                            // Also records a play event for the signed-in user.
                            await RestClient.Played(new PlayEvent {
                                MediaId=oldItem.FeedItemId,
                                UserId=IxrirexConstants.USER_ID
                            });
                        }
                    });
			}
		}

		/// <summary>
		/// Resets every tab to grey, then turns green the tab whose page type exactly equals the
		/// current page's runtime type. It awaits nothing and completes synchronously.
		/// </summary>
		private async Task setTicker(CarouselPage InnerPages)
		{
			//updates the colors of the "tab"
			this.Beats.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
			this.Songs.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
			if (this.Videos != null)
				this.Videos.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
			this.Playlists.TextColor = IxrirexConstants.IXRIREX_MID_GREY;

            if (InnerPages.CurrentPage.GetType().Equals(typeof(ProfilePageBeatsPage)))
            {
                this.Beats.TextColor = IxrirexConstants.IXRIREX_GREEN;
            }
            else if (InnerPages.CurrentPage.GetType().Equals(typeof(ProfilePageSongsPage)))
            {
                this.Songs.TextColor = IxrirexConstants.IXRIREX_GREEN;
            }
            else if (InnerPages.CurrentPage.GetType().Equals(typeof(ProfilePageVideosPage)))
            {
                this.Videos.TextColor = IxrirexConstants.IXRIREX_GREEN;
            }
            else if (InnerPages.CurrentPage.GetType().Equals(typeof(ProfilePlaylistsView)))
            {
                this.Playlists.TextColor = IxrirexConstants.IXRIREX_GREEN;
            }
		}

        /// <summary>
        /// Required by IAnimationPage; nothing runs when a transition finishes.
        /// </summary>
        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Required by IAnimationPage; nothing runs when a transition starts.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }
    }
}
