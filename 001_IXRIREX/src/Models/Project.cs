/*
 * Defines a data-contract model of a recording project whose serialized members map to the
 * backend's field names. Every setter goes through SetProperty, so bound views are notified of
 * changes. Two identifiers are kept, and Id falls back to Id2 when no "id" value was set, so
 * either key from the backend gives a usable Id. Parts has no DataMember and is left out of this
 * contract. IsOwner is computed on each read from CreatedBy and the signed-in user's id, and it
 * raises no change notification of its own.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using XLabs.Data;

namespace IXRIREX
{
    /// <summary>
    /// A recording project: parts (beat, vocals, takes, video) mixed into a song, which is published or kept private.
    /// </summary>
    [DataContract]
    public class Project : ObservableObject
    {
        /// <summary>
        /// _id2 is filled from the "_id" key and _id from the "id" key. The two are stored
        /// separately and are merged only in Id's getter.
        /// </summary>
        string _id2;
        string _id;
        string _title;
        string _description;
        MediaImage _projectImage;
        MediaStream _song;
        string _mediaId;
        bool _published;
        bool _isVideo;
        bool _status;
        string _createdBy;
        bool _liked;
        ObservableCollection<ProjectPart> _parts;

        [DataMember(Name = "_id")]
        public string Id2 { get { return _id2; } set { SetProperty(ref _id2, value); } }
        /// <summary>
        /// The getter returns _id when it is set, else _id2. For example, data with only "_id":"a1"
        /// gives Id "a1", and serializing that object writes "a1" under both keys. Setting Id never
        /// changes _id2.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get { return _id ?? _id2; } set { SetProperty(ref _id, value); } }
        [DataMember(Name = "title")]
        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }
        [DataMember(Name = "description")]
        public string Description { get { return _description; } set { SetProperty(ref _description, value); } }
        [DataMember(Name = "projectImage")]
        public MediaImage ProjectImage { get { return _projectImage; } set { SetProperty(ref _projectImage, value); } }
        /// <summary>The mixed song, once published.</summary>
        [DataMember(Name = "song")]
        public MediaStream Song { get { return _song; } set { SetProperty(ref _song, value); } }
        /// <summary>The catalogue media (the beat) the project is made on.</summary>
        [DataMember(Name = "mediaid")]
        public string MediaId { get { return _mediaId; } set { SetProperty(ref _mediaId, value); } }
        [DataMember(Name = "published")]
        public bool Published { get { return _published; } set { SetProperty(ref _published, value); } }
        [DataMember(Name = "video")]
        public bool IsVideo { get { return _isVideo; } set { SetProperty(ref _isVideo, value); } }
        [DataMember(Name = "status")]
        public bool Status { get { return _status; } set { SetProperty(ref _status, value); } }
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get { return _createdBy; } set { SetProperty(ref _createdBy, value); } }
        /// <summary>Whether the signed-in user likes it.</summary>
        [DataMember(Name = "liked")]
        public bool Liked { get { return _liked; } set { SetProperty(ref _liked, value); } }
        /// <summary>The parts are saved and loaded on their own (/project-parts).</summary>
        public ObservableCollection<ProjectPart> Parts { get { return _parts; } set { SetProperty(ref _parts, value); } }

        /// <summary>
        /// True only when CreatedBy is non-empty and equals USER_ID, so a project with no recorded
        /// creator never counts as owned.
        /// </summary>
        public bool IsOwner => !string.IsNullOrEmpty(CreatedBy) && CreatedBy == IxrirexConstants.USER_ID;
    }
}
