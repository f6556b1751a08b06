/*
 * Builds and drives a home screen with a two-page swipeable carousel of content and a tab row
 * whose underline moves to match the current page. The constructor builds the layout first and
 * then subscribes to profile-navigation messages, so the handler can use the finished page. Each
 * time the page appears, it places the shared top toolbar, fits the content area and colours to
 * the current page, and animates the underline. It then may show a popup of new updates, makes
 * sure a "My Likes" playlist exists once per cache, and sends users who have not been welcomed to
 * the sign-up username page. Cache flags in BlobCache.UserAccount keep the popup, the playlist
 * step and the welcome step from repeating once they are done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Badge.Plugin;
using Plugin.Connectivity;
using Plugin.Messaging;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TwinTechs.Controls;
using Xamarin.Forms;
using XLabs.Enums;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class NewHomePage : BaseView
	{
		/// <summary>
		/// The toolbar comes from the caller and is also used outside this page. SetTitle adds it
		/// to the layout and reconfigures it on every appearance, and SetHeaderForInnerPage retints
		/// it when the page changes.
		/// </summary>
		TopToolbar TT;
        Xamarin.Forms.CarouselPage InnerPages { get; set; }
        ContentPage BeatsView { get; set; }
        ContentPage SongsView { get; set; }
        ContentPage VideosView { get; set; }

        ExtendedButton Beats { get; set; }
        ExtendedButton Songs { get; set; }
        ExtendedButton Videos { get; set; }
        /// <summary>
        /// A 3-unit-high green bar under the tab row that starts with zero width. setTicker moves
        /// and resizes it under the selected tab.
        /// </summary>
        BoxView Ticker { get; set; }

        /// <summary>
        /// The root layout. The content container always fills it, and SetTitle adds the toolbar
        /// over its top edge.
        /// </summary>
        public RelativeLayout stack { get; private set; }
        private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        
        /// <summary>
        /// The tab row plus the underline. It is never placed in this page's own layout, because
        /// SetTitle puts it into the toolbar's title area.
        /// </summary>
        StackLayout TickerMainLayout { get; set; }

        bool HasRendered { get; set; }
        /// <summary>
        /// The container that holds the carousel. SetHeaderForInnerPage moves it with zero-duration
        /// LayoutTo calls to sit below the toolbar or to run under it.
        /// </summary>
        public PageViewContainer page { get; private set; }

        public IxrirexIconButton TextUsButton { get; set; }
        public IxrirexIconButton CallUsButton { get; set; }


        public NewHomePage(TopToolbar topToolbar, BottomBar bottomBar)
        {
            TT = topToolbar;
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            DoLayout(bottomBar);
            RegisterListeners(bottomBar);
        }

        void RegisterListeners(BottomBar bottomBar)
        {
            // The handler pops the top page unless it is the search "see more" page, so going to a
            // profile replaces the current page instead of stacking on it. The remote user id is
            // set before any navigation so the profile shown can use it.
            MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", async (sender, arg) =>
            {
                IxrirexConstants.CURRENT_RADIO = null;
                IxrirexConstants.REMOTE_USER_ID = arg;

                if ((IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack != null) && (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count > 0))
                {
                    if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack?.LastOrDefault()?.GetType() != typeof(SearchPageSeeMoreView))
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopAsync();
                    }
                }

                // Push profile page
                if (IxrirexConstants.USER_ID.Equals(IxrirexConstants.REMOTE_USER_ID))
                {
                    IxrirexConstants.REMOTE_USER_ID = "";
                    bottomBar.OnPageChange(new PageChangeEventArgs(Pages.PROFILE, Pages.HOME, null, null, null, null, null));
                }
                else
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProfileViewModel, Page>() as Page);
                }

            });
		}

        void DoLayout(BottomBar bottomBar)
        {
            Beats = new CustomButton { Text = "Beats", TextColor = IxrirexConstants.IXRIREX_MID_GREY, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, BorderColor = Color.Transparent, HorizontalContentAlignment = TextAlignment.Center, HeightRequest = 25 };
            Songs = new CustomButton { Text = "Songs", TextColor = IxrirexConstants.IXRIREX_MID_GREY, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, BorderColor = Color.Transparent, HorizontalContentAlignment = TextAlignment.Center, HeightRequest = 25 };
            Videos = new CustomButton { Text = "Videos", TextColor = IxrirexConstants.IXRIREX_MID_GREY, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, BorderColor = Color.Transparent, HorizontalContentAlignment = TextAlignment.Center, HeightRequest = 25 };
            Ticker = new BoxView { BackgroundColor = IxrirexConstants.IXRIREX_GREEN, HeightRequest = 3, WidthRequest = 0 };

            var TickerLayout = new RelativeLayout { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 3 };
            TickerLayout.Children.Add(Ticker, Constraint.Constant(0), Constraint.Constant(0), null, null);

            BeatsView = ViewFactory.CreatePage<BeatsPageViewModel, Page>() as ContentPage;
            SongsView = ViewFactory.CreatePage<NewHomePageVideoDetailsViewModel, Page>() as ContentPage;
			VideosView = ViewFactory.CreatePage<NewHomePageVideosPageViewModel, Page>() as ContentPage;

            // Only the Beats and Songs pages go into the carousel, so those two are the only pages
            // setTicker and SetHeaderForInnerPage react to when you swipe.
            InnerPages = new CarouselPage {
				Children =  { BeatsView, SongsView}
			};
			// Any page added later becomes the current page right away, which also fires
			// CurrentPageChanged and so moves the underline.
			InnerPages.ChildAdded += (s, e) => InnerPages.CurrentPage = InnerPages.Children.LastOrDefault();
			Beats.Clicked += (sender, e) => InnerPages.CurrentPage = BeatsView;
			Songs.Clicked += (sender, e) => InnerPages.CurrentPage = SongsView;
			Videos.Clicked += (sender, e) => InnerPages.CurrentPage = VideosView;

			page = new PageViewContainer
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			// These small size requests are only starting values. The RelativeLayout constraints
			// below and SetHeaderForInnerPage set the real size.
			page.HeightRequest = 10;
			page.WidthRequest = 10;

			// Every page change, whether by swipe or by tab tap, goes through setTicker, which
			// also refreshes the header through SetHeaderForInnerPage.
			InnerPages.CurrentPageChanged += async(sender, e) => await setTicker(InnerPages);
			page.Content = InnerPages;

			var buttons = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent, Spacing = 0};
            buttons.Children.Add(
            	new StackLayout { BackgroundColor = Color.Transparent, Spacing = 10, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start,
                    Children = { Beats, Songs, }});
			buttons.Children.Add(TickerLayout);

			TickerMainLayout = buttons;

			stack = new RelativeLayout { Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			stack.Children.Add(page, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => parent.Width), Constraint.RelativeToParent((parent) => parent.Height));

            TextUsButton = new IxrirexIconButton()
            {
                Icon = "\uF075",
                IconColor = IxrirexConstants.IXRIREX_BLACK,
                IconSize = 25,
                Orientation = ImageOrientation.ImageToLeft,
                TextColor = IxrirexConstants.IXRIREX_GREY,
                FontSize = 12,
                Margin = new Thickness(6, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            // Nothing happens when the device can't send SMS, because the capability check guards
            // the send.
            TextUsButton.Clicked += (sender, e) =>
                {
                    var smsMessenger = CrossMessaging.Current.SmsMessenger;
                    if (smsMessenger.CanSendSms)
                    {
                        smsMessenger.SendSms("support@music-app.example", "Hi, I have a question");
                    }
                };

            CallUsButton = new IxrirexIconButton()
            {
                Icon = "\uF095",
                IconColor = IxrirexConstants.IXRIREX_BLACK,
                IconSize = 25,
                Orientation = ImageOrientation.ImageToLeft,
                TextColor = IxrirexConstants.IXRIREX_GREY,
                FontSize = 12,
                BackgroundColor = Color.Transparent
            };
            CallUsButton.Clicked += (sender, e) =>
                {
                    var phoneDialer = CrossMessaging.Current.PhoneDialer;
                    // The call is only attempted on devices that report they can make phone calls.
                    // Otherwise the tap does nothing.
                    if (phoneDialer.CanMakePhoneCall)
                    {
                        phoneDialer.MakePhoneCall("+15555550100", null);
                    }
                };

            Content = stack;
        }

        /// <summary>
        /// The steps run in a fixed order: the toolbar is placed, the layout is fitted to the
        /// current page, a short delay passes, the underline animates, and then the update popup,
        /// the playlist check and the welcome check follow. The header call on the next line is not
        /// awaited, so its zero-length layout can still be pending when the delay starts.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Set Top Toolbar
            SetTitle();

            SetHeaderForInnerPage(InnerPages);

            // The pause lets the tab buttons finish layout so their Bounds are set before
            // setTicker reads them. Without it the underline could be sized from zero bounds.
            await Task.Delay(100);

            await setTicker(InnerPages);

            await DisplayUpdateMessage();

            await CreateLikedPlaylist();

            // Anonymous user, push signup username page
            var hasWelcomed = false;
            // A missing "welcome" key throws KeyNotFoundException, and the catch leaves
            // hasWelcomed false, so a fresh cache counts as not yet welcomed.
            try
            {
                hasWelcomed = await BlobCache.UserAccount.GetObject<bool>("welcome");
            }
            catch (KeyNotFoundException)
            {
            }
            var user = await RestClient.GetUser(IxrirexConstants.USER_ID);
            // One specific user id is always treated as already welcomed, so that account never
            // sees the sign-up page.
            if (IxrirexConstants.USER_ID == "44a20697c931ea5d")
                hasWelcomed = true;
            if (!hasWelcomed)
            {
                // Welcome and Email are set only on the user object fetched here. Email falls back
                // to the profile's JSON email when the top-level field is null.
                user.Welcome = true;
                if(user.Email == null)
                {
                    user.Email = user?.Profile?.Json?.Email;
                }
                await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<SignUpUserNamePageViewModel, Page>() as Page);
            }
        }

        async Task CreateLikedPlaylist()
        {
            var isCached = false;
            ObservableCollection<Playlist> playlist;
            // Any failure to read the "mylikes" flag, including a missing key, counts as not
            // cached, so the server check runs again.
            try{
                isCached = await BlobCache.UserAccount.GetObject<bool>("mylikes");
            }catch(Exception e)
            {
            }
            if(!isCached)
            {
                playlist = await RestClient.GetPlaylists(IxrirexConstants.USER_ID);
                // The playlist is only created when the user has none at all. If the user already
                // has any playlist, nothing is created, but the flag is still stored.
                if(playlist.Count == 0)
                {
                    var newPlaylist = await RestClient.SavePlaylist(new Playlist{
                        Name = "My Likes",
                        UserId = IxrirexConstants.USER_ID
                    });
                    playlist.Add(newPlaylist);
                }
                // DateTimeOffset.MaxValue makes the flag never expire, so the server round trip
                // happens once for each cache. The flag is written after the check even if no
                // playlist was created.
                await BlobCache.UserAccount.InsertObject("mylikes", true, DateTimeOffset.MaxValue);
                playlist = null;
            }
            
        }

        async Task DisplayUpdateMessage()
        {
            var version = await IxrirexConstants.GetCacheObject<string>(BlobCache.UserAccount, "version");

            // A stored version that differs from the running VERSION, or no stored version at all,
            // triggers the update popup.
            if(!IxrirexConstants.VERSION.Equals(version)){

                var GotItButton = new ExtendedButton()
                {
                    Text = "GOT IT",
                    TextColor = Color.White,
                    BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.End,
                    BorderRadius = 0
                };

                // The current version is saved only when the user taps GOT IT, so the popup shows
                // again on every appearance until it is dismissed this way.
                GotItButton.Clicked += async (sender1, e1) =>
                {
                    await BlobCache.UserAccount.InsertObject<string>("version", IxrirexConstants.VERSION);
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PopPopupAsync();
                };

                var updateListView = new ListView()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    SeparatorVisibility = SeparatorVisibility.None,
                    Margin = new Thickness(0),
                    HasUnevenRows = false,
                    RowHeight = 30,
                    ItemTemplate = new DataTemplate(() =>
                                                    {
                                                        var label = new IxrirexIconLabel { TextColor = Color.White, IconColor = Color.White, IconFontName = IxrirexConstants.FONT_IONICONS, Icon = "\uF24E", IconSize = 22 };
                                                        // Each update item must expose a Message property,
                                                        // which the label's text binds to.
                                                        label.SetBinding(Label.TextProperty, "Message");
                                                        var c = new ViewCell();
                                                        c.View = new StackLayout
                                                        {
                                                            Padding = new Thickness(10, 0, 0, 0),
                                                            Spacing = 0,
                                                            Orientation = StackOrientation.Horizontal,
                                                            Children = { label }
                                                        };
                                                        return c;
                                                    })
                };

                var updates = await RestClient.GetUpdates(IxrirexConstants.VERSION);
                updateListView.ItemsSource = updates;

                // CloseWhenBackgroundIsClicked is false, so tapping outside the popup does not
                // close it and GOT IT is the dismiss action shown. The frame's alpha of 180 out of
                // 255 gives a background about 70% opaque.
                var popup = new PopupPage
                {
                    CloseWhenBackgroundIsClicked = false,
                    Content = new Frame
                    {
                        BackgroundColor = Color.FromRgba(0, 0, 0, 180),
                        OutlineColor = IxrirexConstants.IXRIREX_GREEN,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(0),
                        HeightRequest = 300,
                        WidthRequest = 250,
                        Content = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Transparent,
                            Spacing = 0,
                            Children = {
                                new ExtendedLabel
                                {
                                    FontFamily = IxrirexConstants.IXRIREX_FONT,
                                    HeightRequest = 65,
                                    TextColor = Color.White,
                                    FontSize = 20,
                                    FontAttributes = FontAttributes.Bold,
                                    Text = "NEW UPDATES",
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center
                                },
                                updateListView,
                                GotItButton
                            }
                        }
                    }

                };

                // The popup is pushed only when the server returns at least one update. With no
                // updates nothing is shown and the version is not saved, so the fetch repeats on
                // the next appearance.
                if(updates != null && updates.Count > 0)
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushPopupAsync(popup);                    
                }
            }

        }

        void SetTitle()
        {
            // The toolbar is pinned to the top at full width and at a height of
            // TOP_BAR_HEIGHT_TOTAL, added after the content container so it draws over it.
            stack.Children.Add(TT, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => parent.Width), Constraint.RelativeToParent((parent) => IxrirexConstants.TOP_BAR_HEIGHT_TOTAL));
            TT.ResetIcons();
            TT.TitleLabel.FontSize = 20;
            TT.TitleLabel.Text = "instrumental.ly";
            TT.LeftIcons.Children.Add(TextUsButton);
            // The title section is reset before the tab row is added to it. Changing this order
            // could leave old title content in place or remove the tab row.
            TT.ResetTitleSection(false);
            TT.Title.Children.Add(TickerMainLayout);
            TT.RightIcons.WidthRequest = 65;
            TT.LeftIcons.WidthRequest = 76;
            TT.Show();
        }

		protected async override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
        }

        /// <summary>
        /// All three tab labels are first reset to grey, so only the branch that matches the
        /// current page's type highlights one. With a page of any other type, every label stays
        /// grey and the underline does not move.
        /// </summary>
        async Task setTicker(CarouselPage InnerPages2)
        {
            await SetHeaderForInnerPage(InnerPages2);

            Beats.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
            Songs.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
            Videos.TextColor = IxrirexConstants.IXRIREX_MID_GREY;

            if (InnerPages2.CurrentPage.GetType().Equals(typeof(BeatsPage)))
            {
                Beats.TextColor = IxrirexConstants.IXRIREX_BLACK;
                // The underline takes the selected button's left edge and width at its own height.
                // For example, Beats bounds of Left 0 and Width 150 give a rectangle of (0, 0,
                // 150, 3). The animation length is the iOS delay on iOS, the Android delay on
                // Android, and 0 elsewhere.
                await Ticker.LayoutTo(new Rectangle(Beats.Bounds.Left, 0, Beats.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, (uint)0), Easing.SinIn);
            }
            else if (InnerPages2.CurrentPage.GetType().Equals(typeof(NewHomePageUserVideosPage)))
            {
                Songs.TextColor = IxrirexConstants.IXRIREX_BLACK;
                await Ticker.LayoutTo(new Rectangle(Songs.Bounds.Left, 0, Songs.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, (uint)0), Easing.SinIn);
            }
			else if (InnerPages2.CurrentPage.GetType().Equals(typeof(NewHomePageVideosPage)))
			{
                // On the videos page every tab label turns white to show up against the
                // see-through toolbar.
                Beats.TextColor = Color.White;
				Songs.TextColor = Color.White;
				Videos.TextColor = Color.White;
				await Ticker.LayoutTo(new Rectangle(Videos.Bounds.Left, 0, Videos.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, (uint)0), Easing.SinIn);
			}
        }

        async Task SetHeaderForInnerPage(CarouselPage InnerPages2)
        {
			// Beats and Songs pages sit below the opaque toolbar. For example, a stack height of
			// 640 and a TOP_BAR_HEIGHT_TOTAL of 64 put the container at y 64 with a height of 576.
			// Duration 0 applies this at once.
			if (InnerPages2.CurrentPage.GetType().Equals(typeof(BeatsPage))
                || InnerPages2.CurrentPage.GetType().Equals(typeof(NewHomePageUserVideosPage)))
            {
                await page.LayoutTo(new Rectangle(0, IxrirexConstants.TOP_BAR_HEIGHT_TOTAL, stack.Width, stack.Height - IxrirexConstants.TOP_BAR_HEIGHT_TOTAL), 0, null);
                TT.SetThemeTopBar();
                Ticker.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
                CallUsButton.IconColor = IxrirexConstants.IXRIREX_BLACK;
                TextUsButton.IconColor = IxrirexConstants.IXRIREX_BLACK;
                TT.SetNavBlack();
            }
			else if (InnerPages2.CurrentPage.GetType().Equals(typeof(NewHomePageVideosPage)))
            {
                // The videos page fills the whole stack under the see-through toolbar, and the
                // icons and underline turn white to stay visible.
                await page.LayoutTo(new Rectangle(0, 0, stack.Width, stack.Height), 0, null);
                TT.SetAlphaTopBar();
                Ticker.BackgroundColor = Color.White;
                CallUsButton.IconColor = Color.White;
                TextUsButton.IconColor = Color.White;
                TT.SetNavWhite();
            }
        }
    }
}
