/*
 * Defines the media item contract and its parts. Media holds a track's text, tags, genres,
 * licenses, counters and owner, and nests a MediaImage, a MediaStream and License entries, all of
 * which derive from or contain IxrirexFile. Every property is a DataMember whose Name is its JSON
 * key, and its setter calls SetProperty on the ObservableObject base. Id on Media and IxrirexFile
 * resolves to "id" when present and otherwise to "_id", and Media's equality and hashing use that
 * resolved Id. The file-typed classes can be built from a plain IxrirexFile through copy
 * constructors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using XLabs.Enums;
using XLabs.Data;
using XLabs;
using Newtonsoft.Json;
using XLabs.Ioc;
using TwinTechs;
using IXRIREX;

namespace IXRIREX
{
    [DataContract(Name = "Media")]
    public class Media : ObservableObject
    {
        private string _id2;
        [DataMember(Name = "_id")]
        public string Id2 { get { return _id2; } set { SetProperty(ref _id2, value); } }

        private string _id;
        /// <summary>
        /// This resolved id is what Equals and GetHashCode use; it falls back to the "_id" value in
        /// Id2 when "id" is null.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get { return _id ?? _id2; } set { SetProperty(ref _id, value); } }

        private string _title;
        [DataMember(Name = "title")]
        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }

        private string _description;
        [DataMember(Name = "description")]
        public string Description { get { return _description; } set { SetProperty(ref _description, value); } }

        private List<string> _tags;
        [DataMember(Name = "tags")]
        public List<string> Tags { get { return _tags; } set { SetProperty(ref _tags, value); } }

        private List<string> _channels;
        [DataMember(Name = "channels")]
        public List<string> Channels { get { return _channels; } set { SetProperty(ref _channels, value); } }

        private MediaImage _image;
        [DataMember(Name = "image")]
        public MediaImage Image { get { return _image; } set { SetProperty(ref _image, value); } }

        private MediaStream _stream;
        [DataMember(Name = "stream")]
        public MediaStream Stream { get { return _stream; } set { SetProperty(ref _stream, value); } }

        private List<Genre> _genres;
        [DataMember(Name = "genres")]
        public List<Genre> Genres { get { return _genres; } set { SetProperty(ref _genres, value); } }

        private string _tempo;
        [DataMember(Name = "tempo")]
        public string Tempo { get { return _tempo; } set { SetProperty(ref _tempo, value); } }

        private List<License> _licenses;
        [DataMember(Name = "licenses")]
        public List<License> Licenses { get { return _licenses; } set { SetProperty(ref _licenses, value); } }

        private string _discountRate;
        [DataMember(Name = "discountrate")]
        public string DiscountRate { get { return _discountRate; } set { SetProperty(ref _discountRate, value); } }

        private long _idx;
        [DataMember(Name = "idx")]
        public long Idx { get { return _idx; } set { SetProperty(ref _idx, value); } }

        private long _rnd;
        [DataMember(Name = "rnd")]
        public long Rnd { get { return _rnd; } set { SetProperty(ref _rnd, value); } }

        private long _plays;
        [DataMember(Name = "plays")]
        public long Plays { get { return _plays; } set { SetProperty(ref _plays, value); } }

        private long _likes;
        [DataMember(Name = "likes")]
        public long Likes { get { return _likes; } set { SetProperty(ref _likes, value); } }

        private long _eqqos;
        [DataMember(Name = "eqqos")]
        public long Eqqos { get { return _eqqos; } set { SetProperty(ref _eqqos, value); } }

        private long _comments;
        [DataMember(Name = "comments")]
        public long Comments { get { return _comments; } set { SetProperty(ref _comments, value); } }

        private User _user;
        [DataMember(Name = "user")]
        public User User { get { return _user; } set { SetProperty(ref _user, value); } }

        private string _createdBy;
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get { return _createdBy; } set { SetProperty(ref _createdBy, value); } }

        private long _createdDate;
        [DataMember(Name = "createdDate")]
        public long CreatedDate { get { return _createdDate; } set { SetProperty(ref _createdDate, value); } }

        private Like _like;
        [DataMember(Name = "like")]
        public Like Like { get { return _like; } set { SetProperty(ref _like, value); } }

        private long _score;
        [DataMember(Name = "score")]
        public long Score { get { return _score; } set { SetProperty(ref _score, value); } }

        private string _section;
        [DataMember(Name = "section")]
        public string Section { get { return _section; } set { SetProperty(ref _section, value); } }


        private string _sectionShort;
        [DataMember(Name = "sectionShort")]
        public string SectionShort { get { return _sectionShort; } set { SetProperty(ref _sectionShort, value); } }

        private bool _isBusy;
        /// <summary>
        /// IsBusy is part of the data contract, so it is written out and read back along with the
        /// other keys.
        /// </summary>
        [DataMember(Name = "isBusy")]
        public bool IsBusy { get { return _isBusy; } set { SetProperty(ref _isBusy, value); } }

        private string _globalBuyItUrl;
        [DataMember(Name = "globalbuyiturl")]
        public string GlobalBuyItUrl { get { return _globalBuyItUrl; } set { SetProperty(ref _globalBuyItUrl, value); } }

        private string _buyItUrl;
        [DataMember(Name = "buyiturl")]
        public string BuyItUrl { get { return _buyItUrl; } set { SetProperty(ref _buyItUrl, value); } }

        /// <summary>
        /// Two Media objects are equal when their resolved Ids match, whatever their other fields
        /// hold, and obj may be a subclass of Media. A null obj fails the is test, so the method
        /// returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Media))
                return false;
            return ((Media)obj).Id == Id;
        }

        /// <summary>
        /// Hashes the same resolved Id that Equals compares, so equal items hash alike in sets and
        /// dictionaries. It needs Id or Id2 to be set, because calling GetHashCode on a null Id
        /// throws NullReferenceException.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Joins the title, description, tags and genre names into one string, skipping a blank
        /// title or description and null lists. The title and each tag or genre name get a trailing
        /// space but the description does not: title "Beat", description "Dark", tags ["trap"] and
        /// no genres give "Beat Darktrap ".
        /// </summary>
        public override string ToString()
        {
            string outString = "";

            if (!string.IsNullOrWhiteSpace(_title))
                outString = outString + _title + " ";
            if (!string.IsNullOrWhiteSpace(_description))
                outString = outString + _description;
            if (_tags!=null)
            foreach(string str in _tags)
            outString = outString + str + " ";
            if (_genres!=null)
                foreach(Genre str in _genres)
                outString = outString + str.Name + " ";
            return outString;
        }

    }


    /// <summary>
    /// An audio stream file with its duration. The contract name "Stream" differs from the class
    /// name, which changes the serializer's type name but not the JSON keys.
    /// </summary>
    [DataContract(Name = "Stream")]
    public class MediaStream : IxrirexFile
    {
        private double _duration;
        [DataMember(Name = "duration")]
        public double Duration { get { return _duration; } set { SetProperty(ref _duration, value); } }

        public MediaStream()
        { }

        /// <summary>
        /// Copies CreatedBy, Filename, Id, Id2 and Original from the given file. Size is not copied
        /// and stays 0, and Duration keeps its default. Because file.Id is the resolved id, a
        /// source with only "_id" set ends up with both id fields holding that value.
        /// </summary>
        public MediaStream(IxrirexFile file)
        {
            this.CreatedBy = file.CreatedBy;
            this.Filename = file.Filename;
            this.Id = file.Id;
            this.Id2 = file.Id2;
            this.Original = file.Original;
        }
    }

    [DataContract]
    public class MediaImage : IxrirexFile
    {
        private int _width;
        [DataMember(Name = "width")]
        public int Width { get { return _width; } set { SetProperty(ref _width, value); } }

        private int _height;
        [DataMember(Name = "height")]
        public int Height { get { return _height; } set { SetProperty(ref _height, value); } }
        
        public MediaImage()
        { }

        /// <summary>
        /// Makes the same copy as the MediaStream constructor: Size, Width and Height are left at
        /// 0, and the copy's own Id field takes the source's resolved id.
        /// </summary>
        public MediaImage(IxrirexFile file)
        {
            this.CreatedBy = file.CreatedBy;
            this.Filename = file.Filename;
            this.Id = file.Id;
            this.Id2 = file.Id2;
            this.Original = file.Original;
        }

    }

    /// <summary>
    /// The base file record shared by images, streams and license files, with the same "id"/"_id"
    /// fallback as Media.
    /// </summary>
    [DataContract]
    public class IxrirexFile : ObservableObject
    {
        private string _id2;
        [DataMember(Name = "_id")]
        public string Id2 { get { return _id2; } set { SetProperty(ref _id2, value); } }

        private string _id;
        [DataMember(Name = "id")]
        public string Id { get { return _id ?? _id2; } set { SetProperty(ref _id, value); } }

        private string _filename;
        [DataMember(Name = "filename")]
        public string Filename { get { return _filename; } set { SetProperty(ref _filename, value); } }

        private string _original;
        [DataMember(Name = "original")]
        public string Original { get { return _original; } set { SetProperty(ref _original, value); } }

        private long _size;
        [DataMember(Name = "size")]
        public long Size { get { return _size; } set { SetProperty(ref _size, value); } }

        private string _createdBy;
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get { return _createdBy; } set { SetProperty(ref _createdBy, value); } }
    }

    [DataContract]
    public class License : ObservableObject
    {
        /// <summary>
        /// Name is a list of strings rather than a single string, so the JSON "name" value is
        /// expected as an array.
        /// </summary>
        private List<string> _name;
        [DataMember(Name = "name")]
        public List<string> Name { get { return _name; } set { SetProperty(ref _name, value); } }

        private IxrirexFile _file;
        [DataMember(Name = "file")]
        public IxrirexFile File { get { return _file; } set { SetProperty(ref _file, value); } }

        /// <summary>
        /// Price stays a string as received; this class does no number parsing.
        /// </summary>
        private string _price;
        [DataMember(Name = "price")]
        public string Price { get { return _price; } set { SetProperty(ref _price, value); } }
    }
}
