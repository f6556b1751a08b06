/*
 * Holds the app's visual constants in one part of IxrirexConstants, so pages read fonts, colours,
 * bar heights, image transformations and image file names from one place instead of repeating
 * literals. The fonts are plain static strings that can be reassigned while the app runs. The
 * colours and transformations are built once, when the class is initialised, and every reader
 * shares those same values. Sizes and image names are const, so the compiler copies their values
 * into each caller.
 */
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// The app's look: fonts (set per platform by App), colours, bar sizes and image file names.
    /// </summary>
    public static partial class IxrirexConstants
    {
        #region Fonts
        /// <summary>
        /// Each font string has the form "file path#family name": the part before # picks the font
        /// file, and the part after it must match the family name stored inside that file. These
        /// fields are mutable statics, not const, so they can be replaced before views read them. A
        /// view that has already read one keeps the value it got.
        /// </summary>
        public static string HELVETICA_NEUI = "fonts/helvetica_neue.TTF#Helvetica Neue";
        /// <summary>
        /// This has the same family name as HELVETICA_NEUI, so only the file part selects the
        /// medium weight.
        /// </summary>
        public static string HELVETICA_NEUI_MEDIUM = "fonts/helvetica_neue_medium.TTF#Helvetica Neue";
        /// <summary>
        /// Its family name after # differs from the two Helvetica entries above, so that part must
        /// be kept in step with this file.
        /// </summary>
        public static string HELVETICA_NEUI_BOLD = "fonts/helvetica_neue_bold.otf#Helvetica Neue LT Pro";
        public static string ADOBE_GOTHICS_BOLD = "fonts/adobe_gothics_bold.OTF#Adobe Gothic Std";
        public static string IXRIREX_FONT = "fonts/timeburnerbold.ttf#TimeBurner";
        /// <summary>
        /// This is the family to set on a label whose text is an Ionicons glyph such as FA_ISEARCH.
        /// </summary>
        public static string FONT_IONICONS = "fonts/ionicons.ttf#Ionicons";

        /// <summary>Ionicons glyph of the search icon.</summary>
        public const string FA_ISEARCH = "\uf4a5";
        #endregion

        #region Colours
        /// <summary>
        /// Color.FromHex parses each "#RRGGBB" string once, at type initialisation. readonly stops
        /// the shared values from being reassigned, and since Color is a struct, each reader gets
        /// its own copy.
        /// </summary>
        public static readonly Color IXRIREX_GREEN = Color.FromHex("#41C1B7");
        public static readonly Color IXRIREX_BLACK = Color.FromHex("#1A1A1A");
        public static readonly Color IXRIREX_THEME_GRAY = Color.FromHex("#222222");
        public static readonly Color IXRIREX_GREY = Color.FromHex("#646464");
        public static readonly Color IXRIREX_MID_GREY = Color.FromHex("#9B9B9B");
        public static readonly Color IXRIREX_LIGHT_GREY = Color.FromHex("#E8EDED");
        public static readonly Color IXRIREX_LIGHTER_GREY = Color.FromHex("#EDEFEF");
        public static readonly Color IXRIREX_RED = Color.FromHex("#E74C3C");
        public static readonly Color IXRIREX_MID_RED = Color.FromHex("#C0392B");
        public static readonly Color IXRIREX_HEART_RED = Color.FromHex("#ED4956");
        public static readonly Color IXRIREX_BLUE = Color.FromHex("#0099FF");
        public static readonly Color IXRIREX_DARKBLUE = Color.FromHex("#00527D");
        public static readonly Color IXRIREX_SKYBLUE = Color.FromHex("#5BC0EB");
        public static readonly Color IXRIREX_PURPLE = Color.FromHex("#8E44AD");
        public static readonly Color IXRIREX_PINK = Color.FromHex("#E91E63");
        public static readonly Color IXRIREX_YELLOW = Color.FromHex("#F1C40F");
        public static readonly Color IXRIREX_GOLD = Color.FromHex("#D4AF37");
        public static readonly Color appBackgroundColor = Color.FromHex("#F5F5F5");
        public static readonly Color PlayFrameGrey_COLOR = Color.FromHex("#C0C0C0");

        public static readonly Color FACEBOOK_COLOR = Color.FromHex("#3B5998");
        public static readonly Color TWITTER_COLOR = Color.FromHex("#55ACEE");
        public static readonly Color SOUNDCLOUD_COLOR = Color.FromHex("#FF5500");
        /// <summary>
        /// The Google fill uses the built-in Color.White, while the text and border of that button
        /// get their own entries.
        /// </summary>
        public static readonly Color GOOGLE_COLOR = Color.White;
        public static readonly Color GOOGLE_TEXT_COLOR = Color.FromHex("#757575");
        public static readonly Color GOOGLE_BORDER_COLOR = Color.FromHex("#DDDDDD");
        #endregion

        #region Sizes
        /// <summary>
        /// Heights are in Xamarin.Forms device-independent units. TOP_BAR_HEIGHT_TOTAL follows this
        /// value: 50 + 20 = 70. BOTTOM_BAR_HEIGHT equals it but is a separate constant, so either
        /// bar can change alone.
        /// </summary>
        public const double TOP_BAR_HEIGHT = 50;
        /// <summary>The top bar with the status bar above it.</summary>
        public const double TOP_BAR_HEIGHT_TOTAL = TOP_BAR_HEIGHT + 20;
        public const double BOTTOM_BAR_HEIGHT = 50;
        #endregion

        #region Profile image in the bottom bar
        /// <summary>
        /// CircleTransformation(10, "#41c1b7") crops an image to a circle with a border of size 10
        /// in that hex colour. The colour string equals IXRIREX_GREEN's hex value but is written
        /// separately because the constructor takes a string, so changing the green means editing
        /// both places. One instance is shared by every image that uses it.
        /// </summary>
        public static readonly ITransformation profileImageSelectedTransformation = new CircleTransformation(10, "#41c1b7");
        /// <summary>
        /// This differs from the selected transformation only in border colour. Swapping between
        /// the two restyles the profile image without changing its border size.
        /// </summary>
        public static readonly ITransformation profileImageUnselectedTransformation = new CircleTransformation(10, "#ffffff");
        #endregion

        #region Images
        /// <summary>
        /// Image entries are bare file names, not paths. The .svg ones need an SVG-capable source
        /// such as SvgImageSource or SvgCachedImage, while the .png and .jpg names further down
        /// load as ordinary images.
        /// </summary>
        public const string HOME_FILLED = "home_filled.svg";
        public const string HOME_OUTLINED = "home_outlined.svg";
        public const string SEARCH_OUTLINED = "search_outlined.svg";
        public const string SEARCH_OUTLINED_THICK = "search_outlined_thick.svg";
        public const string NOTIFICATION_FILLED = "notification_filled.svg";
        public const string NOTIFICATION_OUTLINED = "notification_outlined.svg";
        public const string PlusRedIcon = "plus_red.svg";
        public const string USER_BLACK_ICON = "user_black.svg";

        public const string WHITEBACK = "back_white.svg";
        public const string GREYBACK = "back_grey.svg";
        public const string RIGHT_ARROW = "right_arrow.svg";
        public const string UpArrowFilled = "up_arrow_filled.svg";
        public const string DownArrowFilled = "down_arrow_filled.svg";
        public const string MOREFILLEDWHITEIMG = "more_filled_white.svg";
        public const string MOREFILLEDBLACKIMG = "more_filled_black.svg";
        public const string SettingsIcon = "settings.svg";

        public const string PLAY_BLACK = "play_black.svg";
        public const string PLAY_FILLED = "play_filled.svg";
        public const string PLAY_FILL_CIRCLE = "play_fill_circle.svg";
        public const string PAUSE_FILL_CIRCLE = "pause_fill_circle.svg";
        public const string PLAYWITHCIRCLEWHITEIMG = "play_circle_white.svg";
        public const string PAUSEWITHCIRCLEGREENIMG = "pause_circle_green.svg";
        public const string PAUSEWITHOUTCIRCLEGREENIMG = "pause_green.svg";
        /// <summary>An image source (not a file name): cells compare their SvgImageSource's source with it.</summary>
        public static readonly ImageSource PLAYWITHTRANSPERENTCIRCLEIMG = ImageSource.FromFile("play_circle_transparent.svg");
        /// <summary>
        /// Unlike the play image above, this is a string file name, so code that needs an
        /// ImageSource has to wrap it, for example with ImageSource.FromFile.
        /// </summary>
        public const string PAUSEWITHTRANSPERENTCIRCLEIMG = "pause_circle_transparent.svg";
        public const string PlayGreyBorderIcon = "play_grey_border.svg";
        public const string StopGreenBorderIcon = "stop_green_border.svg";
        public const string PlayLargeOutlineIcon = "play_large_outline.svg";
        public const string STOP_BUTTON = "stop_button.svg";
        public const string REWIND_FAST_FORWARD_TRACK = "rewind_fast_forward.svg";
        public const string SHUFFLE_THIN = "shuffle_thin.svg";
        public const string LOOP = "loop.svg";
        public const string VolumeIcon = "volume.svg";
        public const string VolumeMuteIcon = "volume_mute.svg";

        public const string HeartIcon = "heart.svg";
        public const string HeartOutlineIcon = "heart_outline.svg";
        public const string CommentFilledIcon = "comment_filled.svg";
        public const string CommentOutlineIcon = "comment_outline.svg";
        public const string PaperPlaneWhiteIcon = "paper_plane_white.svg";
        public const string PaperPlaneWhiteOutlineIcon = "paper_plane_white_outline.svg";
        public const string DOWNLOAD = "download.svg";
        public const string LockWhiteIcon = "lock_white.svg";
        public const string UploadWhiteIcon = "upload_white.svg";

        public const string MICROPHONEIMG = "microphone.svg";
        public const string VIDEOWHITEIMG = "video_white.svg";
        public const string CameraIcon = "camera.svg";
        public const string CameraFilledIcon = "camera_filled.svg";
        public const string FLIPCAMERAIMG = "flip_camera.svg";
        public const string TIMERWHITEIMG = "timer_white.svg";
        public const string BOLTWHITEIMG = "bolt_white.svg";
        public const string BlueHeadphoneIcon = "headphone_blue.svg";
        public const string ADD_COLLABS_ICON = "add_collabs.svg";
        public const string ADDGREENIMG = "add_green.svg";
        public const string STARTIMG = "start.svg";
        public const string FINGER = "finger.svg";

        public const string CHECKEDIMG = "checked.svg";
        public const string CheckeBlueCircleIcon = "check_blue_circle.svg";
        public const string CircleXRed = "circle_x_red.svg";
        public const string CircleXGrey = "circle_x_grey.svg";
        public const string ValidUserNameIMG = "valid_username.svg";
        public const string FORGOTPASSWORD = "forgot_password.svg";
        public const string FACEBOOKIMG = "facebook.svg";
        public const string GPlUSREDIMG = "google_plus_red.svg";
        public const string CHIRPINIMAGE = "chirpin.png";

        public const string ARTISTBGIMAGE = "artists_bg.jpg";
        public const string PRODUCERBGIMAGE = "producers_bg.jpg";
        public const string HOTBEATBGIMAGE = "hot_beats_bg.jpg";
        public const string TOPSONGSBGIMAGE = "top_songs_bg.jpg";
        #endregion
    }
}
