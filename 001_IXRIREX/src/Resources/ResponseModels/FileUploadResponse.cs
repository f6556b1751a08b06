/*
 * Holds the server's answer to a file upload. Each property maps to the JSON key in its DataMember
 * and raises change notification through SetProperty. The profile editor builds a stored picture
 * address from Filename.
 */
using System.Runtime.Serialization;
using XLabs.Data;

namespace IXRIREX
{
	[DataContract]
    public class FileUploadResponse : ObservableObject
    {
        private string _id;
		private string _location;
		private string _bucket;
		private string _key;
		private string _filename;
		private string _original;
		private string _fileType;
		private int _fileSize;
        private int _etag;

		[DataMember(Name = "id")]
		public string Id
		{
			get { return _id; }
			set { SetProperty(ref _id, value); }
		}

		/// <summary>
		/// Location, Bucket and Key are mapped from capitalized keys, unlike the lower-case keys of
		/// the other members.
		/// </summary>
		[DataMember(Name = "Location")]
		public string Location
		{
			get { return _location; }
			set { SetProperty(ref _location, value); }
		}

		[DataMember(Name = "Bucket")]
		public string Bucket
		{
			get { return _bucket; }
			set { SetProperty(ref _bucket, value); }
		}

		[DataMember(Name = "Key")]
		public string Key
		{
			get { return _key; }
			set { SetProperty(ref _key, value); }
		}

		[DataMember(Name = "filename")]
		public string Filename
		{
			get { return _filename; }
			set { SetProperty(ref _filename, value); }
		}

		[DataMember(Name = "original")]
		public string Original
		{
			get { return _original; }
			set { SetProperty(ref _original, value); }
		}

		/// <summary>
		/// FileType reads the key "type", and FileSize below reads "size".
		/// </summary>
		[DataMember(Name = "type")]
		public string FileType
		{
			get { return _fileType; }
			set { SetProperty(ref _fileType, value); }
		}

		[DataMember(Name = "size")]
		public int FileSize
		{
			get { return _fileSize; }
			set { SetProperty(ref _fileSize, value); }
		}

		[DataMember(Name = "etag")]
		public int Etag
		{
			get { return _etag; }
			set { SetProperty(ref _etag, value); }
        }
    }
}
