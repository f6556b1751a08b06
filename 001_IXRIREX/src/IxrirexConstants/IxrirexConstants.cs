using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace IXRIREX
{
    /// <summary>
    /// The app's shared constants and state: the API address, message and cache keys, and what the pages share
    /// (the signed-in user, the navigation page, what is playing). Style and helpers are in the other partial files.
    /// </summary>
    public static partial class IxrirexConstants
    {
        #region API
        /// <summary>Base address of the backend, without a trailing slash (callers append "/s3/...").</summary>
        public static string IXRIREX_API_URL = "http://127.0.0.1:5080";
        /// <summary>Host of the backend, checked for reachability before each call.</summary>
        public static string IXRIREX_API_HOST = "127.0.0.1";

        public static string TERMS_URL => IXRIREX_API_URL + "/terms";
        public static string PRIVACY_URL => IXRIREX_API_URL + "/privacy";

        /// <summary>Site of the local (username/password) login in the web view flow; the social ones are f, g and t.</summary>
        public const string IXRIREX_LOCAL_LOGIN_SITE = "l";

        public static string TWITTER_CONSUMER_KEY = "";
        public static string TWITTER_CONSUMER_SECRET = "";
        public static string PUSH_SENDER_ID = "";
        #endregion

        #region Messages
        public static readonly MessagingPage MESSAGE_PAGE = MessagingPage.Page;

        public const string LOGIN_STATUS = "login-status";
        public const string LOGIN_SUCCESSFUL = "login-successful";
        public const string FEED_ITEM_LIKED = "feed-item-liked";
        public const string FEED_ITEM_UNLIKED = "feed-item-unliked";
        public const string SONG_LIKED = "song-liked";
        public const string SONG_COMMENT_ADDED = "song-comment-added";
        public const string DOWNLOAD_PROGRESS = "download-progress";
        public const string DOWLOAD_COMPLETE = "download-complete";
        public const string RECORDING_ITEM_SELECTED = "recording-item-selected";
        public const string IXRIREX_OPEN_TAG = "open-tag";
        public const string IXRIREX_VIDEO_TAG = "video-tag";

        /// <summary>Raised when a profile has been saved.</summary>
        public static event EventHandler OnProfileUpdated;
        #endregion

        #region Cache keys
        public const string IXRIREX = "IXRIREX";
        public const string LOCAL = "LOCAL";
        public const string FACEBOOK = "FACEBOOK";
        public const string GOOGLE = "GOOGLE";
        public const string TWITTER = "TWITTER";
        public const string USER_ID_KEY = "USER_ID";
        #endregion

        #region App state
        public static string VERSION;
        public static string USER_ID;
        public static User CURRENT_USER;
        /// <summary>Id of the user whose profile is shown; empty for the signed-in user's own.</summary>
        public static string REMOTE_USER_ID;

        public static NavigationPage IXRIREX_NAV_PAGE;
        public static Page PREVIOUS_PAGE;
        public static Page NEXT_PAGE;
        public static Page FROM_PAGE;
        public static bool IsQuickLaunchOpen;

        public static IDevice DEVICE => Resolver.Resolve<IDevice>();
        public static readonly string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static readonly Random RND = new Random();
        public static string PROFILE_RND;
        public static string TAGS_RND;
        public static ProfileSortType PROFILE_SORT_TYPE = ProfileSortType.RECENT;
        #endregion

        #region Player state
        public static FeedItem NOW_PLAYING;
        public static Song NOW_PLAYING_SONG;
        public static NowPlayingType CURRENT_PLAYING_TYPE = NowPlayingType.None;
        public static Playlist CURRENT_PLAYLIST;
        /// <summary>Name of the radio being played: "Feed", a channel, "#tag" or a user's name.</summary>
        public static string CURRENT_RADIO;
        public static bool IsShuffle;
        public static bool IsRepeating;

        public static ObservableCollection<FeedItem> PLAY_LIST = new ObservableCollection<FeedItem>();
        public static ObservableCollection<FeedItem> PLAY_LIST_TEMP = new ObservableCollection<FeedItem>();
        public static readonly PlaylistGroup HISTORY_SECTION = new PlaylistGroup("History");
        public static readonly PlaylistGroup NOW_PLAYING_SECTION = new PlaylistGroup("Now Playing");
        public static readonly PlaylistGroup UP_NEXT_SECTION = new PlaylistGroup("Up Next");
        #endregion

        #region Recording state
        public static ProjectPart SELECTED_FOR_RECORDING;
        public static string SELECTED_MEDIA_ID_FOR_DETAIL;
        /// <summary>Milliseconds the beat is shifted by when mixed with the takes.</summary>
        public const int BEAT_SHIFT = 0;
        #endregion

        #region Search results
        public static readonly SearchGroup SEARCH_TRACKS_RESULTS = new SearchGroup("Tracks");
        public static readonly SearchGroup SEARCH_USERS_RESULTS = new SearchGroup("Users");
        public static readonly SearchGroup SEARCH_TAG_RESULTS = new SearchGroup("Tags");
        public static readonly SearchGroup SEARCH_TRACKS_SELECT_MUSIC_RESULTS = new SearchGroup("Tracks");
        public static readonly ObservableCollection<object> SEARCH_TRACKS_MAIN_RESULTS = new ObservableCollection<object>();
        public static readonly ObservableCollection<object> SEARCH_USERS_MAIN_RESULTS = new ObservableCollection<object>();
        public static readonly ObservableCollection<object> SEARCH_TAG_MAIN_RESULTS = new ObservableCollection<object>();
        public static readonly ObservableCollection<object> SEARCH_TRACKS_SELECT_MUSIC_MAIN_RESULTS = new ObservableCollection<object>();
        #endregion

        #region Limits
        public const int VideoSongsFeedLimit = 10;
        public const int IosTickerDelayMS = 250;
        public const int AndroidTickerDelayMS = 250;
        #endregion
    }
}
