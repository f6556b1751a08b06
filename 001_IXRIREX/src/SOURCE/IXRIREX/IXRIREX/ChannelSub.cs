/*
 * Channel entry with a name and a poster image, serialized as the "name" and "image" members; each
 * setter raises change notification through SetProperty.
 */
using System.Runtime.Serialization;

using XLabs.Data;

namespace IXRIREX
{
	[DataContract]
	public class ChannelSub: ObservableObject
	{
		private string _name;
		private string _image;

		[DataMember(Name = "name")]
		public string Name
		{
			get { return _name; }
			set { SetProperty<string>(ref _name, value); }
		}

		[DataMember(Name = "image")]
		public string Posterimage
		{
			get { return _image; }
			set { SetProperty<string>(ref _image, value); }
		}
	}
}
