/*
 * Models one tag as it travels to and from the REST service. DataContract serialization maps each
 * field to its lower-case key, for example Name to "tag" and MediaIds to "mediaids". Every stored
 * property goes through ObservableObject.SetProperty, so bound views hear about changes.
 * ColorSource and DisplayName are computed and unmarked, so they are never serialized and raise no
 * change notifications of their own.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using XLabs.Ioc;
using XLabs.Data;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace IXRIREX
{
    [DataContract]
    public class Tag : ObservableObject
    {
        string _id;
        [DataMember(Name = "id")]
        public string Id { get { return _id; } set { SetProperty(ref _id, value); } }

        string _tag;
        [DataMember(Name = "tag")]
        public string Name { get { return _tag; } set { SetProperty(ref _tag, value); } }

        MediaImage _image;
        [DataMember(Name = "image")]
        public MediaImage Image { get { return _image; } set { SetProperty(ref _image, value); } }

        ObservableCollection<string> _mediaIds;
        [DataMember(Name = "mediaids")]
        public ObservableCollection<string> MediaIds { get { return _mediaIds; } set { SetProperty(ref _mediaIds, value); } }

        ObservableCollection<Media> _medias;
        [DataMember(Name = "medias")]
        public ObservableCollection<Media> Medias { get { return _medias; } set { SetProperty(ref _medias, value); } }

        /// <summary>
        /// Count, Rank, Plays and Likes are all stored as float, so whole numbers from the service
        /// arrive as floating-point values.
        /// </summary>
        float _count;
        [DataMember(Name = "count")]
        public float Count { get { return _count; } set { SetProperty(ref _count, value); } }

        float _rank;
        [DataMember(Name = "rank")]
        public float Rank { get { return _rank; } set { SetProperty(ref _rank, value); } }

        float _plays;
        [DataMember(Name = "plays")]
        public float Plays { get { return _plays; } set { SetProperty(ref _plays, value); } }

        float _likes;
        [DataMember(Name = "likes")]
        public float Likes { get { return _likes; } set { SetProperty(ref _likes, value); } }

        bool _isChecked;
        [DataMember(Name = "checked")]
        public bool IsChecked { get { return _isChecked; } set { SetProperty(ref _isChecked, value); } }

        Pages _from;
        [DataMember(Name = "from")]
        public Pages From { get { return _from; } set { SetProperty(ref _from, value); } }

        string _color;
        [DataMember(Name = "color")]
        public string Color { get { return _color; } set { SetProperty(ref _color, value); } }

        /// <summary>
        /// Setting Color notifies only for Color, so a binding to ColorSource picks up a new value
        /// only when it is read again.
        /// </summary>
        public Xamarin.Forms.Color ColorSource
        {
            get
            {
                // A null or empty string falls back to the brand green. Otherwise FromHex parses
                // it, so "#FF0000" gives red.
                if (!string.IsNullOrEmpty(_color))
                {
                    return Xamarin.Forms.Color.FromHex(_color);
                }
                return IxrirexConstants.IXRIREX_GREEN;
            }
        }

        public string DisplayName
        {
            get
            {
                // A Name of "jazz" gives "#jazz"; a null Name gives just "#".
                return "#" + Name;
            }
        }
    }
}
