/*
 * Holds one device's registration record as a data contract serialized under the name "Device",
 * with lowercase member names. Every setter goes through SetProperty, so bound views are told of
 * each change by property name.
 */
using System.Runtime.Serialization;

namespace IXRIREX{
    [DataContract(Name = "Device")]
    public class DeviceRegistration : XLabs.Data.ObservableObject
	{
		string _id;

		[DataMember(Name = "id")]
		public string Id
		{
			get { return _id; }

			set { SetProperty<string>(ref _id, value, "Id"); }
		}

		string _deviceId;

		/// <summary>
		/// DeviceUID
		/// </summary>
        [DataMember(Name = "deviceid")]
		public string DeviceId
		{
			get { return _deviceId; }

			set { SetProperty<string>(ref _deviceId, value, "DeviceId"); }
		}

		string _userId;

		/// <summary>
		/// UserId connected to the device
		/// </summary>
        [DataMember(Name = "userid")]
		public string UserId
		{
			get { return _userId; }

			set { SetProperty<string>(ref _userId, value, "UserId"); }
		}

		string _deviceToken;

		[DataMember(Name = "devicetoken")]
		public string DeviceToken
		{
			get { return _deviceToken; }

			set { SetProperty<string>(ref _deviceToken, value, "DeviceToken"); }
		}

		string _deviceType;

        [DataMember(Name = "devicetype")]
		public string DeviceType
		{
			get { return _deviceType; }

			set { SetProperty<string>(ref _deviceType, value, "DeviceType"); }
		}

		/// <summary>
		/// Being a plain bool, Status is false on a newly constructed registration, so it reads as
		/// inactive until set.
		/// </summary>
		bool _status;

		/// <summary>
		/// Status to identify if the device is active or not
		/// true if active
		/// </summary>
        [DataMember(Name = "status")]
		public bool Status
		{
			get { return _status; }

			set { SetProperty<bool>(ref _status, value, "Status"); }
		}
    }
}
