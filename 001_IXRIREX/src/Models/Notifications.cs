/*
 * Models one notification read from serialized data, with each property mapped to a wire name
 * through DataMember attributes. Every setter goes through SetProperty from the ObservableObject
 * base, so bound views can be told of changes. A record names an actor, an audience and a follow
 * by id, and can also carry the acting user, a media item and a song as nested objects. Two
 * identifier fields exist, and the public Id falls back to the "_id" value when "id" is absent.
 */
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Principal;
using XLabs.Data;
using Newtonsoft.Json;
using FFImageLoading.Forms;

namespace IXRIREX
{
        [DataContract(Name = "Notification")]
        public class Notification : ObservableObject
        {
            private string _id2, _id, _actorId, _audienceId, _followId,
                           _notificationType;

            private bool _seen;

            private User _actor;
            private Media _media;
            private Song _song;

            /// <summary>
            /// Values expected in NotificationType; they are static fields rather than constants,
            /// so code can reassign them at run time.
            /// </summary>
            public static string NOTIFICATION_TYPE_LIKE = "like";
            public static string NOTIFICATION_TYPE_FOLLOW = "follow";
       
            [DataMember(Name = "_id")]
            public string Id2
            {
                get { return _id2; }
                set { SetProperty(ref _id2, value); }
            }

            [DataMember(Name = "id")]
            public string Id
            {
                // Returns the "id" value when it is present, otherwise the "_id" value; for
                // example, data carrying only "_id":"a1" gives Id "a1".
                get { return _id ?? _id2; }
                set { SetProperty(ref _id, value); }
            }

            [DataMember(Name = "actorid")]
            public string ActorId
            {
                get { return _actorId; }
                set { SetProperty(ref _actorId, value); }
            }

            [DataMember(Name = "audienceid")]
            public string AudienceId
            {
                get { return _audienceId; }
                set { SetProperty(ref _audienceId, value); }
            }

            [DataMember(Name = "followid")]
            public string FollowId
            {
                get { return _followId; }
                set { SetProperty(ref _followId, value); }
            }

            [DataMember(Name = "type")]
            public string NotificationType
            {
                get { return _notificationType; }
                set { SetProperty(ref _notificationType, value); }
            }

            [DataMember(Name = "seen")]
            public bool Seen
            {
                get { return _seen; }
                set { SetProperty(ref _seen, value); }
            }

            [DataMember(Name = "actor")]
            public User Actor
            {
                get { return _actor; }
                set { SetProperty(ref _actor, value); }
            }

            [DataMember(Name = "media")]
            public Media Media
            {
                get { return _media; }
                set { SetProperty(ref _media, value); }
            }

            [DataMember(Name = "song")]
            public Song Song 
            { 
                get { return _song; } 
                set { SetProperty(ref _song, value); } 
            }
    }
}
