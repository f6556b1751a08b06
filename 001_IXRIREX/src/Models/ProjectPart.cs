using System.Runtime.Serialization;
using Plugin.MediaManager.Abstractions;
using Xamarin.Forms;
using XLabs.Data;

namespace IXRIREX
{
    /// <summary>
    /// One part of a project: the beat or music it is made on, a vocal take or a video, with where it is cut and how loud it plays.
    /// </summary>
    [DataContract]
    public class ProjectPart : ObservableObject
    {
        string _id2;
        string _id;
        string _projectId;
        string _createdBy;
        string _mediaId;
        int _idx;
        string _title;
        string _producer;
        RecordingType _type;
        string _localFile;
        MediaStream _remoteFile;
        double _startTime;
        double _endTime;
        double _duration;
        double _offset;
        double _volume = 1;
        bool _muted;
        bool _enabled;
        bool _status;
        bool _hasAudio;
        bool _hasVideo;
        bool _showWaves;
        Color _color;
        Color _backgroundColor;
        string _recordingIcon;
        FeedItem _originalFeedItem;

        [DataMember(Name = "_id")]
        public string Id2 { get { return _id2; } set { SetProperty(ref _id2, value); } }
        [DataMember(Name = "id")]
        public string Id { get { return _id ?? _id2; } set { SetProperty(ref _id, value); } }
        [DataMember(Name = "projectid")]
        public string ProjectId { get { return _projectId; } set { SetProperty(ref _projectId, value); } }
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get { return _createdBy; } set { SetProperty(ref _createdBy, value); } }
        /// <summary>The catalogue media this part was taken from (a beat or music), if any.</summary>
        [DataMember(Name = "mediaid")]
        public string MediaId { get { return _mediaId; } set { SetProperty(ref _mediaId, value); } }
        /// <summary>Position in the project; -1 for the "Add Vocals" placeholder.</summary>
        [DataMember(Name = "idx")]
        public int Idx { get { return _idx; } set { SetProperty(ref _idx, value); } }
        [DataMember(Name = "title")]
        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }
        [DataMember(Name = "producer")]
        public string Producer { get { return _producer; } set { SetProperty(ref _producer, value); } }
        [DataMember(Name = "type")]
        public RecordingType Type { get { return _type; } set { SetProperty(ref _type, value); } }
        /// <summary>The part's audio (or video) file on this device.</summary>
        [DataMember(Name = "localFile")]
        public string LocalFile { get { return _localFile; } set { SetProperty(ref _localFile, value); } }
        [DataMember(Name = "remoteFile")]
        public MediaStream RemoteFile { get { return _remoteFile; } set { SetProperty(ref _remoteFile, value); } }
        /// <summary>Seconds into the source where the part starts and ends.</summary>
        [DataMember(Name = "startTime")]
        public double StartTime { get { return _startTime; } set { SetProperty(ref _startTime, value); } }
        [DataMember(Name = "endTime")]
        public double EndTime { get { return _endTime; } set { SetProperty(ref _endTime, value); } }
        [DataMember(Name = "duration")]
        public double Duration { get { return _duration; } set { SetProperty(ref _duration, value); } }
        /// <summary>How far the part is moved along the project's time line.</summary>
        [DataMember(Name = "offset")]
        public double Offset { get { return _offset; } set { SetProperty(ref _offset, value); } }
        /// <summary>0 to 1.</summary>
        [DataMember(Name = "volume")]
        public double Volume { get { return _volume; } set { SetProperty(ref _volume, value); } }
        [DataMember(Name = "muted")]
        public bool Muted { get { return _muted; } set { SetProperty(ref _muted, value); } }
        [DataMember(Name = "enabled")]
        public bool Enabled { get { return _enabled; } set { SetProperty(ref _enabled, value); } }
        [DataMember(Name = "status")]
        public bool Status { get { return _status; } set { SetProperty(ref _status, value); } }
        [DataMember(Name = "hasAudio")]
        public bool HasAudio { get { return _hasAudio; } set { SetProperty(ref _hasAudio, value); } }
        [DataMember(Name = "hasVideo")]
        public bool HasVideo { get { return _hasVideo; } set { SetProperty(ref _hasVideo, value); } }

        #region Shown on the recording screens
        public bool ShowWaves { get { return _showWaves; } set { SetProperty(ref _showWaves, value); } }
        public Color Color { get { return _color; } set { SetProperty(ref _color, value); } }
        public Color BackgroundColor { get { return _backgroundColor; } set { SetProperty(ref _backgroundColor, value); } }
        public string RecordingIcon { get { return _recordingIcon; } set { SetProperty(ref _recordingIcon, value); } }
        /// <summary>The feed item of the media the part was taken from, loaded with the part.</summary>
        public FeedItem OriginalFeedItem { get { return _originalFeedItem; } set { SetProperty(ref _originalFeedItem, value); } }
        #endregion
    }
}
