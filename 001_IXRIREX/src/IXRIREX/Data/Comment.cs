/*
 * Holds one comment record as read from or written to JSON. Each property is a DataMember whose
 * Name gives its JSON key, and each setter goes through SetProperty on the ObservableObject base
 * so that changes are reported to listeners. Nested User and FeedItem objects are carried as they
 * arrive.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using XLabs.Data;
using Newtonsoft.Json;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace IXRIREX
{
    [DataContract(Name = "Comment")]
    public class Comment : ObservableObject
    {
        /// <summary>
        /// Unlike Like, Media and Playlist, this type has no "_id" fallback, so Id stays null
        /// unless the payload has "id".
        /// </summary>
        private string _id;
        [DataMember(Name = "id")]
        public string Id { get { return _id; } set { SetProperty(ref _id, value); } }

        private string _userId;
        [DataMember(Name = "userid")]
        public string UserId { get { return _userId; } set { SetProperty(ref _userId, value); } }

        private string _mediaId;
        [DataMember(Name = "mediaid")]
        public string MediaId { get { return _mediaId; } set { SetProperty(ref _mediaId, value); } }

        private string _message;
        [DataMember(Name = "message")]
        public string Message { get { return _message; } set { SetProperty(ref _message, value); } }

        private long _likes;
        [DataMember(Name = "likes")]
        public long Likes { get { return _likes; } set { SetProperty(ref _likes, value); } }

        private User _user;
        [DataMember(Name = "user")]
        public User User { get { return _user; } set { SetProperty(ref _user, value); } }

        /// <summary>
        /// The JSON key here is "count", not "commentcount", so a payload must use "count" for this
        /// value to be filled.
        /// </summary>
        private long _commentCount;
        [DataMember(Name = "count")]
        public long CommentCount { get { return _commentCount; } set { SetProperty(ref _commentCount, value); } }

        private FeedItem _feed;
        [DataMember(Name = "feed")]
        public FeedItem Feed { get { return _feed; } set { SetProperty(ref _feed, value); } }
    }
}
