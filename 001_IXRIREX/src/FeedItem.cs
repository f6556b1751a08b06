/*
 * Holds the data one track entry shows: media links, poster and thumbnail links and sizes, owner
 * profile, social counters, local and trimmed file paths, and play-button state. Each setter goes
 * through the base class SetProperty with the property's own name, so views bound to a FeedItem
 * are notified when a value is assigned. No property here derives another, so related values must
 * be set together by whoever fills the item. Identity is FeedItemId alone: Equals and GetHashCode
 * both read only that field, so collections treat two instances with the same id as one item.
 */
using Xamarin.Forms;
using XLabs.Data;

namespace IXRIREX
{
    public class FeedItem : ObservableObject
    {
        /// <summary>
        /// Equals and GetHashCode read only this field, so changing it on an item already used as a
        /// HashSet member or dictionary key leaves that item in the wrong hash bucket.
        /// </summary>
        private string _feedItemId;
        public string FeedItemId
        {
            get { return _feedItemId; }
            // The string passed to SetProperty must match the property name exactly. Every setter
            // in this class follows that rule; a mismatched name would leave bindings to that
            // property showing stale values.
            set { SetProperty<string>(ref _feedItemId, value, "FeedItemId");}
        }

        private string _profileImageUrl;
        public string ProfileImageUrl
        {
            get { return _profileImageUrl; }
            set { SetProperty<string>(ref _profileImageUrl, value, "ProfileImageUrl"); }
        }

        private string _profileName;
        public string ProfileName
        {
            get { return _profileName; }
            set { SetProperty<string>(ref _profileName, value, "ProfileName"); }
        }

        private string _profileId;
        public string ProfileId
        {
            get { return _profileId; }
            set { SetProperty<string>(ref _profileId, value, "ProfileId"); }
        }

        private string _lastLoggedOn;
        public string LastLoggedOn
        {
            get { return _lastLoggedOn; }
            set { SetProperty<string>(ref _lastLoggedOn, value, "LastLoggedOn"); }
        }

        private long _numberOfPlays;
        public long NumberOfPlays
        {
            get { return _numberOfPlays; }
            set { SetProperty<long>(ref _numberOfPlays, value, "NumberOfPlays"); }
        }

        private string _trackPosterUrl;
        public string TrackPosterUrl
        {
            get { return _trackPosterUrl; }
            set { SetProperty<string>(ref _trackPosterUrl, value, "TrackPosterUrl"); }
        }

        private string _trackPosterUrlFallback;
        public string TrackPosterUrlFallback
        {
            get { return _trackPosterUrlFallback; }
            set { SetProperty<string>(ref _trackPosterUrlFallback, value, "TrackPosterUrlFallback"); }
        }

        /// <summary>
        /// The original and the displayed poster dimensions are stored independently, and setting
        /// one pair never recomputes the other, so code that sizes the poster must assign both
        /// height and width of each pair itself.
        /// </summary>
        private double _trackPosterOriginalImageHeight;
        public double TrackPosterOriginalImageHeight
        {
            get { return _trackPosterOriginalImageHeight; }
            set { SetProperty<double>(ref _trackPosterOriginalImageHeight, value, "TrackPosterOriginalImageHeight"); }
        }

        private double _trackPosterImageHeight;
        public double TrackPosterImageHeight
        {
            get { return _trackPosterImageHeight; }
            set { SetProperty<double>(ref _trackPosterImageHeight, value, "TrackPosterImageHeight"); }
        }

        private double _trackPosterOriginalImageWidth;
        public double TrackPosterOriginalImageWidth
        {
            get { return _trackPosterOriginalImageWidth; }
            set { SetProperty<double>(ref _trackPosterOriginalImageWidth, value, "TrackPosterOriginalImageWidth"); }
        }

        private double _trackPosterImageWidth;
        public double TrackPosterImageWidth
        {
            get { return _trackPosterImageWidth; }
            set { SetProperty<double>(ref _trackPosterImageWidth, value, "TrackPosterImageWidth"); }
        }

        private string _trackThumbUrl;
        public string TrackThumbUrl
        {
            get { return _trackThumbUrl; }
            set { SetProperty<string>(ref _trackThumbUrl, value, "TrackThumbUrl"); }
        }

        private string _trackTitle;
        public string TrackTitle
        {
            get { return _trackTitle; }
            set { SetProperty<string>(ref _trackTitle, value, "TrackTitle"); }
        }

        private string _trackDescription;
        public string TrackDescription
        {
            get { return _trackDescription; }
            set { SetProperty<string>(ref _trackDescription, value, "TrackDescription"); }
        }

        private string _trackProducer;
        public string TrackProducer
        {
            get { return _trackProducer; }
            set { SetProperty<string>(ref _trackProducer, value, "TrackProducer"); }
        }

        private string _trackGenre;
        public string TrackGenre
        {
            get { return _trackGenre; }
            set { SetProperty<string>(ref _trackGenre, value, "TrackGenre"); }
        }

        private string _trackStreamingUrl;
        public string TrackStreamingUrl
        {
            get { return _trackStreamingUrl; }
            set { SetProperty<string>(ref _trackStreamingUrl, value, "TrackStreamingUrl"); }
        }

        private long _likesCount;
        public long LikesCount
        {
            get { return _likesCount; }
            set { SetProperty<long>(ref _likesCount, value, "LikesCount"); }
        }

        private long _eqqosCount;
        public long EqqosCount
        {
            get { return _eqqosCount; }
            set { SetProperty<long>(ref _eqqosCount, value, "EqqosCount") ; }
        }

        private long _commentsCount;
        public long CommentsCount
        {
            get { return _commentsCount; }
            set { SetProperty<long>(ref _commentsCount, value, "CommentsCount"); }
        }

        /// <summary>
        /// TrackDuration and TrimFileDuration are separate values, and assigning either one does
        /// not set TrackDurationUpdated; that flag changes only when it is assigned directly.
        /// </summary>
        private double _trackDuration;
        public double TrackDuration
        {
            get { return _trackDuration; }
            set { SetProperty<double>(ref _trackDuration, value, "TrackDuration"); }
        }

        private long _trackFileSize;
        public long TrackFileSize
        {
            get { return _trackFileSize; }
            set { SetProperty<long>(ref _trackFileSize, value, "TrackFileSize"); }
        }

        private bool _trackDurationUpdated;
        public bool TrackDurationUpdated
        {
            get { return _trackDurationUpdated; }
            set { SetProperty<bool>(ref _trackDurationUpdated, value, "TrackDurationUpdated"); }
        }

        /// <summary>
        /// Holds a Like object rather than a flag, so bindings to TrackLiked receive the object
        /// reference and are notified only when a different reference is assigned.
        /// </summary>
        private Like _trackLiked;
        public Like TrackLiked
        {
            get { return _trackLiked; }
            set { SetProperty<Like>(ref _trackLiked, value, "TrackLiked"); }
        }
        /// <summary>
        /// Keeps a Media reference next to the flattened fields above; this class never copies
        /// values between them, so editing OriginalMedia does not update TrackTitle, LikesCount or
        /// the other properties.
        /// </summary>
        private Media _originalMedia;
        public Media OriginalMedia
        {
            get { return _originalMedia; }
            set { SetProperty<Media>(ref _originalMedia, value, "OriginalMedia"); }
        }

        /// <summary>
        /// The backing field's casing differs from the property, but the notification name matches
        /// the property, which is what bindings listen for.
        /// </summary>
        private bool _doNotshowSocialLayout;
        public bool DoNotShowSocialLayout
        {
            get { return _doNotshowSocialLayout; }
            set { SetProperty<bool>(ref _doNotshowSocialLayout, value, "DoNotShowSocialLayout"); }
        }

        private string _section;
        public string Section
        {
            get { return _section; }
            set { SetProperty<string>(ref _section, value, "Section"); }
        }
        private string _sectionShort;
        public string SectionShort
        {
            get { return _sectionShort; }
            set { SetProperty<string>(ref _sectionShort, value, "SectionShort"); }
        }

        private string _localFile;
        public string LocalFile
        {
            get { return _localFile; }
            set { SetProperty<string>(ref _localFile, value, "LocalFile"); }
        }
        private string _trimFile;
        public string TrimFile
        {
            get { return _trimFile; }
            set { SetProperty<string>(ref _trimFile, value, "TrimFile"); }
        }
        private double _trimFileDuration;
        public double TrimFileDuration
        {
            get { return _trimFileDuration; }
            set { SetProperty<double>(ref _trimFileDuration, value, "TrimFileDuration"); }
        }

        private bool _isPlaying;
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { SetProperty<bool>(ref _isPlaying, value, "IsPlaying"); }
        }

        /// <summary>
        /// Every new item starts with this constant icon. IsPlaying does not touch it, so changing
        /// IsPlaying alone leaves the icon and border color unchanged; callers must set them as
        /// well.
        /// </summary>
        string _playButtonSource = IxrirexConstants.PlayGreyBorderIcon;
        public string PlayButtonSource
        {
            get {
                return _playButtonSource;
            }
            set {
                SetProperty<string>(ref _playButtonSource, value, "PlayButtonSource");
            }
        }

       /// <summary>
       /// Starts from a shared constant color, so all new items show the same border until
       /// PlayBorderColor is assigned.
       /// </summary>
       Color _playBorderColor = IxrirexConstants.PlayFrameGrey_COLOR;
        public Color PlayBorderColor
        {
            get
            {
                return _playBorderColor;
            }
            set
            {
                SetProperty<Color>(ref _playBorderColor, value, "PlayBorderColor");
            }
        }

        private string _buyItUrl;
		public string BuyItUrl
		{
			get { return _buyItUrl; }
			set { SetProperty<string>(ref _buyItUrl, value, "BuyItUrl"); }
		}

		/// <summary>
		/// Not derived from BuyItUrl: assigning a link leaves this false until it is set on its
		/// own, so bindings that show a buy option depend on both being assigned.
		/// </summary>
		private bool _hasBuyItUrl;
		public bool HasBuyItUrl
		{
			get { return _hasBuyItUrl; }
			set { SetProperty<bool>(ref _hasBuyItUrl, value, "HasBuyItUrl"); }
		}
		/// <summary>
		/// Compares ids only. For example, two items with id "a" are equal even if their titles or
		/// counters differ, so ObservableCollection.Contains, IndexOf and Remove treat them as the
		/// same entry. Two items whose ids are both null also compare equal.
		/// </summary>
		public override bool Equals(object obj)
        {
            if (obj == null || !(obj is FeedItem))
                return false;
            return (obj as FeedItem).FeedItemId == this.FeedItemId;
        }

        /// <summary>
        /// Requires FeedItemId to be set: a null id makes this call throw, which happens as soon as
        /// the item is used in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return this.FeedItemId.GetHashCode();
        }
    }
}
