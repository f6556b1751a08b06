/*
 * Holds one play record as four string ids. Each id is serialized under the data-member name
 * shown, and each setter goes through SetProperty so bound views are told of changes.
 */
using Newtonsoft.Json;
using XLabs.Data;
using System.Runtime.Serialization;

namespace IXRIREX
{
	/// <summary>
	/// The contract name "Play" is used in place of the class name when the type is serialized.
	/// </summary>
	[DataContract(Name="Play")]
	public class PlayEvent : ObservableObject
	{
		string _id;
		[DataMember(Name ="id")]
		public string Id
		{ 
			get {
				return _id;
			}
			set
			{ 
				SetProperty (ref _id, value);
			}
		}


		string _userId;
		[DataMember(Name ="userid")]
		public string UserId
		{ 
			get
			{ 
				return _userId;
			}
			set
			{ 
				SetProperty (ref _userId, value);
			}
		}


		string _mediaId;
		[DataMember(Name ="mediaid")]
		public string MediaId
		{ 
			get
			{ 
				return _mediaId;
			}
			set
			{ 
				SetProperty (ref _mediaId, value);
			}
		}


		string _projectId;
		[DataMember(Name ="projectid")]
		public string ProjectId
		{ 
			get
			{ 
				return _projectId;
			}
			set
			{ 
				SetProperty (ref _projectId, value);
			}
		}




	}
}
