/*
 * Maps service field names onto observable model classes through DataContract and DataMember: a
 * user account with a nested social profile, search result containers, search statistics and a
 * genre. Stored values are assigned through SetProperty on the XLabs ObservableObject base, which
 * raises change notifications. Several User getters derive a value instead of returning the field:
 * the id, email, nickname and both picture properties fall back to other fields or to
 * Profile.Json. The two picture getters write their derived value back into the backing field on
 * first read. Because DataContract is opt-in, members without DataMember, such as WebSitePresent,
 * stay out of the contract.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using XLabs.Data;

namespace IXRIREX
{
   //
   // User
   //

    [DataContract]
    public class User : ObservableObject
    {
        /// <summary>
        /// Two backing fields hold the user id, one per JSON key ("_id" and "id"). A payload may
        /// fill either or both.
        /// </summary>
        private string _id2;
        [DataMember(Name = "_id")]
        public string Id2
        {
            get { return _id2; }
            set { SetProperty(ref _id2, value); }
        }
        private string _id;
        [DataMember(Name = "id")]
        public string Id
        {
            // Prefers "id" and falls back to "_id" only when _id is null, not when it is empty.
            // Any serializer that reads through this getter writes the "_id" value under "id" when
            // only "_id" was received.
            get { return _id ?? _id2; }
            set { SetProperty(ref _id, value); }
        }
        private int _idx;
        [DataMember(Name = "idx")]
        public int Idx
        {
            get { return _idx; }
            set { SetProperty(ref _idx, value); }
        }
        private string _username;
        [DataMember(Name = "username")]
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }
        private string _password;
        [DataMember(Name = "password")]
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }
        private string _email;

        [DataMember(Name = "email")]
        public string Email
        {
            // The fallback chain is the explicit email, then the username, then the email in the
            // nested social profile. The null-conditional operators return null if Profile or Json
            // is missing. The result can therefore be the username even when no email was sent.
            get { return _email ?? _username ?? Profile?.Json?.Email;  }
            set { SetProperty(ref _email, value); }
        }
        private string _gender;
        [DataMember(Name = "gender")]
        public string Gender
        {
            get { return _gender; }
            set { SetProperty(ref _gender, value); }
        }
        private string _city;
        [DataMember(Name = "city")]
        public string City
        {
            get { return _city; }
            set { SetProperty(ref _city, value); }
        }
        private string _state;
        [DataMember(Name = "state")]
        public string State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }
        private string _zip;
        [DataMember(Name = "zip")]
        public string Zip
        {
            get { return _zip; }
            set { SetProperty(ref _zip, value); }
        }
        private string _image;
        [DataMember(Name = "image")]
        public string Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }
        private string _birthDate;
        [DataMember(Name = "birthdate")]
        public string BirthDate
        {
            get { return _birthDate; }
            set { SetProperty(ref _birthDate, value); }
        }
        private bool _status;
        [DataMember(Name = "status")]
        public bool Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        private string _socialAccount;
        [DataMember(Name = "socialAccount")]
        public string SocialAccount
        {
            get { return _socialAccount; }
            set { SetProperty(ref _socialAccount, value); }
        }

        private string _socialAccountId;
        [DataMember(Name = "socialAccountId")]
        public string SocialAccountId
        {
            get { return _socialAccountId; }
            set { SetProperty(ref _socialAccountId, value); }
        }
        private UserProfile _profile;
        [DataMember(Name = "profile")]
        public UserProfile Profile
        {
            get { return _profile; }
            set { SetProperty(ref _profile, value); }
        }
        private string _name;
        [DataMember(Name = "name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        private string _nickName;
        [DataMember(Name = "nickname")]
        public string NickName
        {
            // Falls back to Name when no nickname was set. Example: a null nickname and the name
            // "DJ Max Power" give "djmaxpower". Only plain spaces are removed, and ToLower uses
            // the current culture. A null or whitespace-only value is returned unchanged.
            get { string nick = _nickName ?? _name; return !string.IsNullOrWhiteSpace(nick) ? nick.ToLower().Replace(" ", "") : nick; }
            set { SetProperty(ref _nickName, value); }
        }
        private string _webSite;
        [DataMember(Name = "website")]
        public string WebSite
        {
            get { return _webSite; }
            set { SetProperty(ref _webSite, value); }
        }
        /// <summary>
        /// Computed only and not serialized. It is true only for an absolute, well-formed URI: a
        /// bare host name with no scheme gives false, and so does null.
        /// </summary>
        public bool WebSitePresent
        {
            get { return Uri.IsWellFormedUriString(_webSite, UriKind.Absolute); }
        }
        private string _soundCloud;
        [DataMember(Name = "soundcloud")]
        public string SoundCloud
        {
            get { return _soundCloud; }
            set { SetProperty(ref _soundCloud, value); }
        }
        private string _facebook;
        [DataMember(Name = "facebook")]
        public string Facebook
        {
            get { return _facebook; }
            set { SetProperty(ref _facebook, value); }
        }
        private string _twitter;
        [DataMember(Name = "twitter")]
        public string Twitter
        {
            get { return _twitter; }
            set { SetProperty(ref _twitter, value); }
        }
        private string _bio;
        [DataMember(Name = "bio")]
        public string Bio
        {
            get { return _bio; }
            set { SetProperty(ref _bio, value); }
        }

        private string _phone;
        [DataMember(Name = "phone")]
        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }
        private string _picture;
        [DataMember(Name = "picture")]
        public string Picture
        {
            get
            {
                // A stored picture without a query string gets a fixed "?bkt=/images/320w" suffix.
                // Example: "a.jpg" becomes "a.jpg?bkt=/images/320w", while "a.jpg?x=1" is returned
                // as stored. The suffix is added at read time only, so the field keeps the bare
                // value.
                if (!string.IsNullOrWhiteSpace(_picture)) return (_picture.Contains("?")) ? _picture : $"{_picture}?bkt=/images/320w";
                else
                {
                    // When no picture is stored, the value is derived from the social account. The
                    // comparison is case-sensitive and safe when SocialAccount is null. The
                    // derived value is written straight to the field, bypassing SetProperty, so no
                    // change notification is raised.
                    if ("google".Equals(SocialAccount)) _picture = Profile?.Json?.GoogleProfileImage;
                    else if ("facebook".Equals(SocialAccount)) _picture = $"http://graph.facebook.com/{SocialAccountId}/picture?width=1000&height=1000";
                }
                // The Facebook URL already contains "?", so later reads return it unchanged. A
                // Google image without "?" takes the suffix branch on the next read. If no source
                // applies, this returns whatever blank value was stored, and the derivation is
                // tried again on the next read.
                return _picture;
            }
            set { SetProperty(ref _picture, value); }
        }

        private string _profilePicture;
        [DataMember(Name = "profilePicture")]
        public string ProfilePicture
        {
            get
            {
                // A stored profile picture is returned as is, with none of the size suffix Picture
                // adds.
                if (!string.IsNullOrWhiteSpace(_profilePicture)) return _profilePicture;
                else
                {
                    // The same social-account derivation as Picture, except Facebook is asked for
                    // type=large. Here an account that is neither Google nor Facebook gets a
                    // default image under the API base URL. A null Google image leaves the field
                    // null, so the derivation runs again on the next read.
                    if ("google".Equals(SocialAccount)) _profilePicture = Profile?.Json?.GoogleProfileImage;
                    else if ("facebook".Equals(SocialAccount)) _profilePicture = $"http://graph.facebook.com/{SocialAccountId}/picture?type=large";
                    else _profilePicture = string.Concat(IxrirexConstants.IXRIREX_API_URL, "/s3/82a06990-cd65-11e5-91c0-218437c3cf10.jpg");
                }
                // As with Picture, the derived value is cached by direct field assignment, without
                // a change notification.
                return _profilePicture;
            }
            set { SetProperty(ref _profilePicture, value); }
        }

        /// <summary>
        /// Error, Errors and Code let a failure response deserialize into the same User type as a
        /// successful one.
        /// </summary>
        private string _error;
        [DataMember(Name = "error")]
        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        /// <summary>
        /// Uploads, followers, following and plays are counts held as long.
        /// </summary>
        private long _uploads;
        [DataMember(Name = "uploads")]
        public long Uploads
        {
            get { return _uploads; }
            set { SetProperty(ref _uploads, value); }
        }
        private long _followers;
        [DataMember(Name = "followers")]
        public long Followers
        {
            get { return _followers; }
            set { SetProperty(ref _followers, value); }
        }
        private long _following;
        [DataMember(Name = "following")]
        public long Following
        {
            get { return _following; }
            set { SetProperty(ref _following, value); }
        }
        /// <summary>
        /// Keyed "following_users". It holds Follow entries rather than User objects, and is null
        /// when the payload omits it.
        /// </summary>
        private List<Follow> _followingUsers;
        [DataMember(Name = "following_users")]
        public List<Follow> FollowingUsers
        {
            get { return _followingUsers; }
            set { SetProperty(ref _followingUsers, value); }
        }
        private bool _isProducer;
        [DataMember(Name = "isProducer")]
        public bool IsProducer
        {
            get { return _isProducer; }
            set { SetProperty(ref _isProducer, value); }
        }
        private long _plays;
        [DataMember(Name = "plays")]
        public long Plays
        {
            get { return _plays; }
            set { SetProperty(ref _plays, value); }
        }
        private string _lastLoginDate;
        [DataMember(Name = "lastlogindate")]
        public string LastLoginDate
        {
            get { return _lastLoginDate; }
            set { SetProperty(ref _lastLoginDate, value); }
        }
        private bool _welcome;
        [DataMember(Name = "welcome")]
        public bool Welcome
        {
            get { return _welcome; }
            set { SetProperty(ref _welcome, value); }
        }
        /// <summary>
        /// Tags, like FollowingUsers, is assigned as a whole collection through SetProperty. Items
        /// added to it later change the collection but do not set this property again.
        /// </summary>
        private ObservableCollection<string> _tags;
        [DataMember(Name = "tags")]
        public ObservableCollection<string> Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }
        private bool _used;
        [DataMember(Name = "used")]
        public bool Used
        {
            get { return _used; }
            set { SetProperty(ref _used, value); }
        }
        private string _errors;
        [DataMember(Name = "errors")]
        public string Errors
        {
            get { return _errors; }
            set { SetProperty(ref _errors, value); }
        }
        private string _code;
        [DataMember(Name = "code")]
        public string Code
        {
            get { return _code; }
            set { SetProperty(ref _code, value); }
        }
        
    }


    //
    // UserProfile
    //
    [DataContract(Name = "UserProfile")]
    public class UserProfile : ObservableObject
    {
        /// <summary>
        /// Keyed "_json". User reads GoogleProfileImage and Email from it through Profile?.Json, so
        /// a missing profile yields null rather than an exception.
        /// </summary>
        private UserProfileJson _json;
        [DataMember(Name = "_json")]
        public UserProfileJson Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); }
        }
    }

    [DataContract(Name = "UserProfileJson")]
    public class UserProfileJson : ObservableObject
    {
        /// <summary>
        /// "profile_image_url" maps to TwitterProfileImage. No User getter shown here reads it.
        /// </summary>
        private string _twitterProfileImage;
        [DataMember(Name = "profile_image_url")]
        public string TwitterProfileImage
        {
            get { return _twitterProfileImage; }
            set { SetProperty(ref _twitterProfileImage, value); }
        }
        private string _googleProfileImage;
        /// <summary>
        /// The provider's "picture" key maps to GoogleProfileImage. User's picture getters read it
        /// when SocialAccount is "google".
        /// </summary>
        [DataMember(Name = "picture")]
        public string GoogleProfileImage
        {
            get { return _googleProfileImage; }
            set { SetProperty(ref _googleProfileImage, value); }
        }
        private string _email;
        [DataMember(Name = "email")]
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
    }

    //
    // SearchResults
    //
    [DataContract(Name = "SearchResults")]
    public class SearchResults : ObservableObject
    {
        /// <summary>
        /// Results holds Media objects directly, not SearchResult wrappers, so score data is not
        /// kept at this level.
        /// </summary>
        private ObservableCollection<Media> _results;
        [DataMember(Name = "results")]
        public ObservableCollection<Media> Results
        {
            get { return _results; }
            set { SetProperty(ref _results, value); }
        }
        /// <summary>
        /// Ok is an int flag read from the response, not a bool.
        /// </summary>
        private int _ok;
        [DataMember(Name = "ok")]
        public int Ok
        {
            get { return _ok; }
            set { SetProperty(ref _ok, value); }
        }
        
    }

    //
    // result
    //

    [DataContract(Name = "results")]
    public class SearchResult : ObservableObject
    {
        /// <summary>
        /// The score is kept as a string, so any numeric sorting needs parsing first.
        /// </summary>
        private string _score;
        [DataMember(Name = "score")]
        public string Score
        {
            get { return _score; }
            set { SetProperty(ref _score, value); }
        }
        /// <summary>
        /// The matched item is wrapped together with its score.
        /// </summary>
        private Media _obj;
        [DataMember(Name = "obj")]
        public Media Obj
        {
            get { return _obj; }
            set { SetProperty(ref _obj, value); }
        }
    }

    //
    // SearchStats
    //
    [DataContract(Name = "stats")]
    public class SearchStats : ObservableObject
    {
        /// <summary>
        /// Integer counters taken from the response under their own names; this file does nothing
        /// further with them.
        /// </summary>
        private int _nscanned;
        [DataMember(Name = "nscanned")]
        public int Nscanned
        {
            get { return _nscanned; }
            set { SetProperty(ref _nscanned, value); }
        }
        private int _nscannedObjects;
        [DataMember(Name = "nscannedObjects")]
        public int NscannedObjects
        {
            get { return _nscannedObjects; }
            set { SetProperty(ref _nscannedObjects, value); }
        }
        private int _n;
        [DataMember(Name = "n")]
        public int N
        {
            get { return _n; }
            set { SetProperty(ref _n, value); }
        }
        private int _timeMicros;
        [DataMember(Name = "timeMicros")]
        public int TimeMicros
        {
            get { return _timeMicros; }
            set { SetProperty(ref _timeMicros, value); }
        }
    }
   

    //
    // Genres
    //

    [DataContract]
    public class Genre : ObservableObject
    {
        private string _id;
        [DataMember(Name = "id")]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }
        private string _name;
        [DataMember(Name = "name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        private string _color;
        [DataMember(Name = "color")]
        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }

        /// <summary>
        /// The explicit parameterless constructor only calls the base constructor.
        /// </summary>
        public Genre() : base() { }

        public override string ToString()
        {
            // Interpolation turns a null name into an empty string, so ToString never returns
            // null.
            return $"{_name}";
        }
    }
}
