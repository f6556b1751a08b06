/*
 * Represents a user's playlist as a JSON data contract. It holds media ids, the loaded Media
 * objects and a count, plus an image name that is not part of the contract. Id resolves "id"
 * before "_id", and equality and hashing follow that Id, as in Media.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using XLabs.Data;
using Newtonsoft.Json;
using PushNotification.Plugin;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using TwinTechsFormsExample;

namespace IXRIREX
{
    [DataContract(Name = "Playlist")]
    public class Playlist : ObservableObject
    {

        private string _id2;
        [DataMember(Name = "_id")]
        public string Id2 { get { return _id2; } set { SetProperty(ref _id2, value); } }

        private string _id;
        [DataMember(Name = "id")]
        public string Id { get { return _id ?? _id2; } set { SetProperty(ref _id, value); } }

        private string _userId;
        [DataMember(Name = "userid")]
        public string UserId { get { return _userId; } set { SetProperty(ref _userId, value); } }

        private string _name;
        [DataMember(Name = "name")]
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

        private string _previousName;
        [DataMember(Name = "previousName")]
        public string PreviousName { get { return _previousName; } set { SetProperty(ref _previousName, value); } }

        private ObservableCollection<String> _mediaIds;
        [DataMember(Name = "mediaids")]
        public ObservableCollection<string> MediaIds { get { return _mediaIds; } set { SetProperty(ref _mediaIds, value); } }

        private bool _hasItems;
        /// <summary>
        /// The getter ignores _hasItems and derives the value from MediaCount, so a count of 3
        /// gives true and 0 gives false. A value assigned here, including one read from "hasItems",
        /// is stored but never returned.
        /// </summary>
        [DataMember(Name = "hasItems")]
        public bool HasItems { get { return MediaCount > 0; } set { SetProperty(ref _hasItems, value); } }

        private bool _hasItem;
        [DataMember(Name = "hasItem")]
        public bool HasItem { get { return _hasItem; } set { SetProperty(ref _hasItem, value); } }

        private long _mediaCount;
        [DataMember(Name = "mediaCount")]
        public long MediaCount { get { return _mediaCount; } set { SetProperty(ref _mediaCount, value); } }

        private ObservableCollection<Media> _medias;
        [DataMember(Name = "medias")]
        public ObservableCollection<Media> Medias { get { return _medias; } set { SetProperty(ref _medias, value); } }


        /// <summary>
        /// This property has no DataMember, so under the DataContract it is neither written to nor
        /// read from JSON. New instances start with the placeholder name.
        /// </summary>
        private string _playlistImage = "playlist_placeholder.png";
        public string PlaylistImage { get { return _playlistImage; } set { SetProperty(ref _playlistImage, value); } }

        public override bool Equals(object obj)
        {
            if (!(obj is Playlist))
                return false;
            return ((Playlist)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            // Needs Id or Id2 to be set; with both null, the call throws NullReferenceException.
            return Id.GetHashCode();
        }

    }
}
