/*
 * Carries an update record: a string id, an integer version and a message. Each is serialized
 * under its data-member name, and each setter goes through SetProperty so bindings see new values.
 */
using System;
using Newtonsoft.Json;
using XLabs.Data;
using System.Runtime.Serialization;

namespace IXRIREX
{
	[DataContract]
	public class Update : ObservableObject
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


		int _version;
		[DataMember(Name ="version")]
		public int Version
		{ 
			get {
				return _version;
			}
			set
			{ 
				SetProperty (ref _version, value);
			}
		}


		string _message;
		[DataMember(Name ="message")]
		public string Message
		{ 
			get {
				return _message;
			}
			set
			{ 
				SetProperty (ref _message, value);
			}
		}


	}
}
