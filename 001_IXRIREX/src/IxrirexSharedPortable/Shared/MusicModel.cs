/*
 * Data-contract model for a song, extending Project with artist, producer, media and counts of
 * plays, likes and comments. Each setter stores its value through SetProperty from the base chain,
 * and the serialized members use lower-case names.
 */
using System.Runtime.Serialization;

namespace IXRIREX
{
    [DataContract]
    public class Song : Project
    {
        User _artist;
        User _producer;
        Media _media;
        long _plays;
        long _likes;
        long _comments;
        Like _songLiked;

        [DataMember(Name = "artist")]
        public User Artist { get { return _artist; } set { SetProperty(ref _artist, value); } }
        [DataMember(Name = "producer")]
        public User Producer { get { return _producer; } set { SetProperty(ref _producer, value); } }
        [DataMember(Name = "media")]
        public Media Media { get { return _media; } set { SetProperty(ref _media, value); } }
        [DataMember(Name = "plays")]
        public long Plays { get { return _plays; } set { SetProperty(ref _plays, value); } }
        [DataMember(Name = "likes")]
        public long Likes { get { return _likes; } set { SetProperty(ref _likes, value); } }
        [DataMember(Name = "comments")]
        public long Comments { get { return _comments; } set { SetProperty(ref _comments, value); } }
        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer neither reads nor writes
        /// it.
        /// </summary>
        public Like SongLiked { get { return _songLiked; } set { SetProperty(ref _songLiked, value); } }
    }
}
