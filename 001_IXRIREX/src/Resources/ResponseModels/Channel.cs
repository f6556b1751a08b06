/*
 * Holds one channel as the API sends it. Each property maps to the JSON key named in its
 * DataMember, and each setter goes through SetProperty so bound views are notified of changes.
 * Names holds ChannelSub items, while NamesStrings holds plain strings under a separate key.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using XLabs.Data;

namespace IXRIREX
{
	[DataContract]
	public class Channel : ObservableObject
	{
        private string _id;
        /// <summary>
        /// Rank stays 0 when the response omits it, since an int cannot be null.
        /// </summary>
        private int _rank;
        private string _master;
        private ObservableCollection<ChannelSub> _names;
        private ObservableCollection<string> _namesStrings;
        private string _image;
        private Pages _from;

        [DataMember(Name = "id")]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        [DataMember(Name = "rank")]
        public int Rank
        {
            get { return _rank; }
            set { SetProperty(ref _rank, value); }
        }

        [DataMember(Name = "master")]
        public string Master
        {
            get { return _master; }
            set { SetProperty(ref _master, value); }
        }

        /// <summary>
        /// Names and NamesStrings come from separate keys, and nothing here fills one from the
        /// other.
        /// </summary>
        [DataMember(Name = "names")]
        public ObservableCollection<ChannelSub> Names
        {
            get { return _names; }
            set { SetProperty(ref _names, value); }
        }

        [DataMember(Name = "namesStrings")]
        public ObservableCollection<string> NamesStrings
        {
            get { return _namesStrings; }
            set { SetProperty(ref _namesStrings, value); }
        }

        [DataMember(Name = "image")]
        public string Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }

        [DataMember(Name = "from")]
        public Pages From
        {
            get { return _from; }
            set { SetProperty(ref _from, value); }
        }
    }
}
