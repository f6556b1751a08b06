/*
 * Models a like on a media item or project as a JSON data contract. It holds the like's own id,
 * the liker, the target ids, the owner of the liked media and the like totals. Setters route
 * through SetProperty for change notification.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using XLabs.Data;
using Newtonsoft.Json;
using PushNotification.Plugin;
using Xamarin.Forms;

namespace IXRIREX
{
    [DataContract(Name = "Like")]
    public class Like : ObservableObject
    {
        /// <summary>
        /// Filled from the "_id" key; Id returns this value when "id" was absent.
        /// </summary>
        private string _id2;
        [DataMember(Name = "_id")]
        public string Id2 { get { return _id2; } set { SetProperty(ref _id2, value); } }

        private string _id;
        /// <summary>
        /// The getter prefers _id and falls back to _id2. For example, {"_id":"a1"} gives Id "a1",
        /// and {"id":"b2","_id":"a1"} gives "b2". Setting Id to null brings the fallback back.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get { return _id ?? _id2; } set { SetProperty(ref _id, value); } }

        private string _userId;
        [DataMember(Name = "userid")]
        public string UserId { get { return _userId; } set { SetProperty(ref _userId, value); } }

        private string _mediaId;
        [DataMember(Name = "mediaid")]
        public string MediaId { get { return _mediaId; } set { SetProperty(ref _mediaId, value); } }

        private string _projectId;
        [DataMember(Name = "projectid")]
        public string ProjectId { get { return _projectId; } set { SetProperty(ref _projectId, value); } }

        private string _mediaByUserId;
        [DataMember(Name = "mediabyuserid")]
        public string MediaByUserId { get { return _mediaByUserId; } set { SetProperty(ref _mediaByUserId, value); } }

        private long _mediaLikes;
        [DataMember(Name = "medialikes")]
        public long MediaLikes { get { return _mediaLikes; } set { SetProperty(ref _mediaLikes, value); } }

        private long _projectLikes;
        [DataMember(Name = "projectlikes")]
        public long ProjectLikes { get { return _projectLikes; } set { SetProperty(ref _projectLikes, value); } }

        private bool _seen;
        [DataMember(Name = "seen")]
        public bool Seen { get { return _seen; } set { SetProperty(ref _seen, value); } }

        /// <summary>
        /// This count is separate from MediaLikes and ProjectLikes and is taken from the "count"
        /// key.
        /// </summary>
        private long _count;
        [DataMember(Name = "count")]
        public long Count { get { return _count; } set { SetProperty(ref _count, value); } }
    }
}
