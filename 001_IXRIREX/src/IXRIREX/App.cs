/*
 * Startup for the Xamarin.Forms app. The constructor first writes platform-specific font names
 * into the shared IxrirexConstants, then runs Init (cache name, version, XLabs app events),
 * initializes FlowListView, and builds the root page through GetMainPage. GetMainPage pairs every
 * page type with its view model in the XLabs ViewFactory, opens a NavigationPage on the login
 * page, and records navigation history into IxrirexConstants as pages are pushed and popped. The
 * lifecycle overrides broadcast a "mix-event" through MessagingCenter whose type depends on
 * whether the now-playing view model reports playback. MenuListData and UserInfo hold a one-item
 * menu and a process-wide cookie container.
 */
using Xamarin.Forms;
using System.Net;
using System.Collections.Generic;
using XLabs.Platform.Mvvm;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Services;
using XLabs.Forms.Services;
using XLabs.Ioc;
using DLToolkit.Forms.Controls;

namespace IXRIREX
{
	public class App : Application
	{
		/// <summary>
		/// Taken once when App is constructed; OnSleep and OnResume read its IsPlaying flag to pick
		/// the event type they broadcast.
		/// </summary>
		NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

		public App()
		{
            // Font names must be set before any page is built, because pages read them from
            // IxrirexConstants. On any platform other than iOS or Android the constants keep
            // whatever values they already had.
            switch (Device.RuntimePlatform)
            {
                // iOS takes bundled fonts by their PostScript-style names.
                case Device.iOS:
                    IxrirexConstants.HELVETICA_NEUI = "HelveticaNeue";
                    IxrirexConstants.HELVETICA_NEUI_MEDIUM = "HelveticaNeue-Medium";
                    IxrirexConstants.HELVETICA_NEUI_BOLD = "HelveticaNeue-Bold";
                    IxrirexConstants.ADOBE_GOTHICS_BOLD = "AdobeGothicStd-Bold";
                    IxrirexConstants.IXRIREX_FONT = "TimeBurner-Bold";
                    break;
                case Device.Android:

                    // Android takes "asset path#family name": the part before '#' locates the font
                    // file under the app's assets and the part after names the family inside that
                    // file.
                    IxrirexConstants.HELVETICA_NEUI = "fonts/helvetica_neue.TTF#Helvetica Neue"; 
                    IxrirexConstants.HELVETICA_NEUI_MEDIUM = "fonts/helvetica_neue_medium.TTF#Helvetica Neue";
                    IxrirexConstants.HELVETICA_NEUI_BOLD = "fonts/helvetica_neue_bold.otf#Helvetica Neue LT Pro";
                    IxrirexConstants.ADOBE_GOTHICS_BOLD = "fonts/adobe_gothics_bold.OTF#Adobe Gothic Std";
                    IxrirexConstants.IXRIREX_FONT = "fonts/timeburnerbold.ttf#TimeBurner";
                    break;
            }
            // Init must run before GetMainPage so that the cache name and VERSION are set before
            // the first page is created.
            Init();
            FlowListView.Init();
            MainPage = GetMainPage();
		}

        /// <summary>
        /// Resolved through the Xamarin.Forms DependencyService when the App type is initialized,
        /// so each platform project supplies its own implementation.
        /// </summary>
        private static IVersionService VersionService = DependencyService.Get<IVersionService>();

        /// <summary>
        /// Sets the Akavache application name, which must happen before any BlobCache store is
        /// touched, and copies the platform-reported version into IxrirexConstants.VERSION. It then
        /// subscribes handlers to each XLabs app lifecycle event.
        /// </summary>
        public static void Init()
        {
            Akavache.BlobCache.ApplicationName = IxrirexConstants.IXRIREX;
            IxrirexConstants.VERSION = VersionService.GetCurrentVersion();

            // When no IXFormsApp is registered with the XLabs resolver, the event subscriptions
            // below are skipped, but the cache name and version are already set.
            var xfapp = Resolver.Resolve<IXFormsApp>();
            if (xfapp == null)
            {
                return;
            }
            xfapp.Closing += (o, e) => { };
            xfapp.Error += (o, e) => { };
            xfapp.Initialize += (o, e) => { };
            xfapp.Resumed += (o, e) => { };
            xfapp.Rotation += (o, e) => { };
            xfapp.Startup += (o, e) => { };
            xfapp.Suspended += (o, e) => { };
        }

        /// <summary>
        /// Builds and returns the root NavigationPage, and as a side effect registers
        /// INavigationService in the XLabs container and stores the navigation page in
        /// IxrirexConstants.IXRIREX_NAV_PAGE.
        /// </summary>
        public static Page GetMainPage()
        {
            // Turns on the ViewFactory view cache before any page is created through it.
            XLabs.Forms.Mvvm.ViewFactory.EnableCache = true;
            // Every pair must be registered before CreatePage is called for its view model,
            // because the factory looks up the page type from the view model type.
            ViewFactory.Register<CartPage, CartViewModel>();
            ViewFactory.Register<IxrirexMainPage, IxrirexMainViewModel>();
            ViewFactory.Register<HomePage, HomeViewModel>();
            ViewFactory.Register<LoginPage, LoginViewModel>();
            ViewFactory.Register<RegisterView, RegisterViewModel>();
            ViewFactory.Register<SignUpUserNamePage, SignUpUserNamePageViewModel>();
            ViewFactory.Register<SignUpPhoneNoPage, SignUpPhoneNoPageViewModel>();
            ViewFactory.Register<SignUpPhonoNoVerificationPage, SignUpPhonoNoVerificationPageViewModel>();
            ViewFactory.Register<SignUpCompletePage, SignUpCompletePageViewModel>();
            ViewFactory.Register<SignUpProfileImagePage, SignUpProfileImagePageViewModel>();
            ViewFactory.Register<SignUpFollowProducersPage, SignUpFollowProducersPageViewModel>();
            ViewFactory.Register<MainTabbedPage, MainTabbedViewModel>();
            ViewFactory.Register<NowPlayingPage, NowPlayingViewModel>();
            ViewFactory.Register<NotificationsPage, NotificationsViewModel>();
            ViewFactory.Register<ProfilePage, ProfileViewModel>();
            ViewFactory.Register<ProfileRemotePage, ProfileRemotePageViewModel>();
            ViewFactory.Register<ProfileEdit, ProfileEditViewModel>();
            ViewFactory.Register<SearchPage, SearchViewModel>();
            ViewFactory.Register<QuickLunchPage, QuickLunchViewModel>();
            ViewFactory.Register<ProjectsPage, ProjectsViewModel>();
            ViewFactory.Register<EditRecordingPage, EditRecordingViewModel>();
            ViewFactory.Register<ProjectSelectMusicPage, ProjectSelectMusicViewModel>();
            ViewFactory.Register<ChannelPage, ChannelViewModel>();
            ViewFactory.Register<QuickLunchUsersPage, QuickLunchUsersPageViewModel>();
            ViewFactory.Register<QuickLunchTagsPage, QuickLunchTagsPageViewModel>();
            ViewFactory.Register<FirstTimePage, FirstTimePageViewModel>();
            ViewFactory.Register<PlaylistDetailsPage, PlaylistDetailsViewModel>();
            ViewFactory.Register<AddToPlaylistInnerPopUp, AddToPlaylistInnerPopUpViewModel>();
            ViewFactory.Register<ProjectInfoPage, ProjectInfoViewModel>();
            ViewFactory.Register<SendMediaPopup, SendMediaPopupViewModel>();
            ViewFactory.Register<RecordOptionsPopup, RecordOptionsPopupViewModel>();
            ViewFactory.Register<FeedbackPage, FeedbackViewModel>();
            ViewFactory.Register<RecordPage, RecordPageViewModel>();
            ViewFactory.Register<ContactUsPage, ContactUsViewModel>();
            ViewFactory.Register<BeatsPage, BeatsPageViewModel>();
            ViewFactory.Register<ProfilePageBeatsPage, ProfilePageBeatsPageViewModel>();
            ViewFactory.Register<GenrePageBeatsPage, GenrePageBeatsPageViewModel>();
            ViewFactory.Register<HashTagBeatsPageBeatsPage, HashTagBeatsPageBeatsPageViewModel>();
            ViewFactory.Register<GenrePageSongsPage, GenrePageSongsPageViewModel>();
            ViewFactory.Register<HashTagBeatsPageSongsPage, HashTagBeatsPageSongsPageViewModel>();
            ViewFactory.Register<BeatDetailsPageSongsPage, BeatDetailPageSongsPageViewModel>();
            ViewFactory.Register<ProfilePageSongsPage, ProfilePageSongsPageViewModel>();
            ViewFactory.Register<GenrePageVideosPage, GenrePageVideosPageViewModel>();
            ViewFactory.Register<HashTagBeatsPageVideosPage, HashTagBeatsPageVideosPageViewModel>();
            ViewFactory.Register<BeatDetailsPageVideosPage, BeatDetailPageVideosPageViewModel>();
            ViewFactory.Register<SongDetailsPageVideosPage, SongDetailPageVideosPageViewModel>();
            ViewFactory.Register<SongsPage, SongsPageViewModel>();
            ViewFactory.Register<VideosPage, VideosViewModel>();
            ViewFactory.Register<ProfilePlaylistsView, PlaylistViewModel>();
            ViewFactory.Register<ProfilePageVideosPage, ProfilePageVideosPageViewModel>();
            ViewFactory.Register<ProfileVideoPreviewPage, ProfileVideoPreviewPageViewModel>();
            ViewFactory.Register<SelectPhotoPage, SelectPhotoPageViewModel>();
            ViewFactory.Register<SearchSongPage, SearchSongViewModel>();
            ViewFactory.Register<HotBeatPage, HotBeatViewModel>();
            ViewFactory.Register<TopSongPage, TopSongViewModel>();
            ViewFactory.Register<ProducersPage, ProducerViewModel>();
            ViewFactory.Register<ArtistPage, ArtistViewModel>();
            ViewFactory.Register<GenrePage, GenreViewModel>();
            ViewFactory.Register<HashTagBeatsPage, HashTagBeatViewModel>();
            ViewFactory.Register<ProfilePlaylistSelectionPage, ProfilePlaylistSelectionViewModel>();
            ViewFactory.Register<VideoDetailsPage, VideoDetailsViewModel>();
            ViewFactory.Register<UserVideosPage, UserVideosViewModel>();
            ViewFactory.Register<NewHomePageUserVideosPage, NewHomePageVideoDetailsViewModel>();
            ViewFactory.Register<BeatsDetailPage, BeatsDetailViewModel>();
            ViewFactory.Register<SongsDetailPage, SongDetailViewModel>();
            ViewFactory.Register<ProjectTrimBeatPage, ProjectTrimBeatViewModel>();
            ViewFactory.Register<SettingsPage, SettingsViewModel>();
            ViewFactory.Register<ChangePasswordPage, ChangePasswordViewModel>();
            ViewFactory.Register<RecordVideoPage, RecordVideoViewModel>();
			ViewFactory.Register<ForgotPasswordPage,ForgotPasswordViewModel>();
			ViewFactory.Register<NewHomePage,NewHomeViewModel>();
			ViewFactory.Register<ProjectsOnlineLibraryPage,ProjectOnlineMusicViewModel>();
			ViewFactory.Register<ProjectPhoneMusicPage,ProjectPhoneMusicViewModel>();
			ViewFactory.Register<PromoteSongPage, PromoteSongPageViewModel>();
			ViewFactory.Register<ProjectsSetupPage,ProjectsSetupViewModel>();
			ViewFactory.Register<NewHomePageVideosPage, NewHomePageVideosPageViewModel>();
			ViewFactory.Register<TermsPage, TermsPageViewModel>();
			ViewFactory.Register<PrivacyPage, PrivacyPageViewModel>();
            // The login page is the first entry in the navigation stack, so every later page is
            // pushed on top of it.
            Page page = new NavigationPage(ViewFactory.CreatePage<LoginViewModel,Page>() as Page);
            ((NavigationPage)page).Popped += (sender, e) => 
			{
				// Records the page just removed from the stack so other code can tell where the
				// user came back from.
				IxrirexConstants.PREVIOUS_PAGE = ((Page)e.Page);
			};
            ((NavigationPage)page).Pushed+= (sender, e) => 
            {
                // NEXT_PAGE is the page just pushed. FROM_PAGE is the page directly beneath it.
                // For example, with the stack [Login, Home] after pushing Home, Count is 2, so
                // FROM_PAGE becomes stack[0], the login page.
                IxrirexConstants.NEXT_PAGE = ((Page)e.Page);
                // With only one page on the stack there is nothing beneath it, so FROM_PAGE is
                // left unchanged.
                if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count > 1)
                {
                    IxrirexConstants.FROM_PAGE = IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack[IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Count - 2];
                }
            };
            // Assigned after the handlers are attached but before any push can happen, so the
            // Pushed handler can rely on it being set.
            IxrirexConstants.IXRIREX_NAV_PAGE = ((NavigationPage)page);
            var container = Resolver.Resolve<IDependencyContainer>();
            // The factory lambda captures this navigation page, so every resolved
            // INavigationService drives the same root stack.
            container.Register<INavigationService>(t => new NavigationService(((NavigationPage)page).Navigation));
            return page;

        }

        /// <summary>
        /// Starts App Center with analytics, crash reporting, distribution and push, then announces
        /// startup on the "mix-event" channel and clears the app icon badge.
        /// </summary>
        protected override void OnStart()
		{
            Microsoft.AppCenter.AppCenter.Start("ios=<IOS_APP_SECRET>;android=<ANDROID_APP_SECRET>",
            typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes),typeof(Microsoft.AppCenter.Distribute.Distribute),typeof(Microsoft.AppCenter.Push.Push));
			MessagingCenter.Send(ApplicationMessagingPage.Page,"mix-event",new IxrirexMixEvent()
			{
				EventType = IxrirexMixEventType.Startup
			});
            Badge.Plugin.CrossBadge.Current.ClearBadge();
		}

		/// <summary>
		///	Notifies the MessagingCenter on sleep event.
		/// </summary>
		protected override void OnSleep()
		{
			// Listeners subscribed to "mix-event" on ApplicationMessagingPage.Page learn whether
			// the app went to sleep while audio was playing or while it was paused or stopped.
			MessagingCenter.Send(ApplicationMessagingPage.Page,"mix-event",new IxrirexMixEvent()
			{
				EventType = (_vm.IsPlaying) ? IxrirexMixEventType.SleepWhilePlaying : IxrirexMixEventType.SleepWhilePausedOrStopped
			});
		}

		/// <summary>
		/// Notifies the MessagingCenter on resume event.
		/// </summary>
		protected override void OnResume()
		{
			// Mirrors OnSleep, so a listener can pair each sleep event with the matching wake
			// event.
			MessagingCenter.Send(ApplicationMessagingPage.Page,"mix-event",new IxrirexMixEvent()
			{
				EventType = (_vm.IsPlaying) ? IxrirexMixEventType.WakeWhilePlaying : IxrirexMixEventType.WakeWhilePausedOrStopped
			});
            // Clears the badge again on resume, as OnStart does on launch.
            Badge.Plugin.CrossBadge.Current.ClearBadge();
		}
	}

	/// <summary>
	/// A menu list that its constructor fills with a single Home entry.
	/// </summary>
	public class MenuListData : List<IxrirexMenuItem>
	{
		public MenuListData()
		{
			// TargetType is the view model type, not a page type, which matches how ViewFactory
			// creates pages from view models.
			this.Add(new IxrirexMenuItem()
			{
				Title="Home",
				TitleColor = Color.White,
				IconSource = "\uF448",
				TargetType = typeof(MainTabbedViewModel)
			});
		}
	}

	/// <summary>
	/// Holds one CookieContainer for the whole process. Instances carry no state of their own.
	/// </summary>
	public class UserInfo
	{
		public UserInfo()
		{

		}
		/// <summary>
		/// Static, so any HTTP code that uses UserInfo.CookieContainer shares the same cookies for
		/// as long as the app runs.
		/// </summary>
		public static CookieContainer CookieContainer = new CookieContainer();
	}
}
