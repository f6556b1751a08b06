/*
 * Describes one follow relation as a JSON data contract. Following and CreatedBy hold id strings,
 * and two flags record status and whether the follow has been seen; the setters notify through
 * SetProperty.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using XLabs.Data;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;

namespace IXRIREX
{
    [DataContract]
    public class Follow : ObservableObject
    {
        private string _id;
        [DataMember(Name = "id")]
        public string Id { get { return _id; } set { SetProperty(ref _id, value); } }

        private string _following;
        [DataMember(Name = "following")]
        public string Following { get { return _following; } set { SetProperty(ref _following, value); } }

        private string _createdBy;
        /// <summary>
        /// This key is camel-cased "createdBy", as in Media and IxrirexFile, while the other keys
        /// here are all lower-case.
        /// </summary>
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get { return _createdBy; } set { SetProperty(ref _createdBy, value); } }

        private bool _status;
        [DataMember(Name = "status")]
        public bool Status { get { return _status; } set { SetProperty(ref _status, value); } }

        private bool _seen;
        [DataMember(Name = "seen")]
        public bool Seen { get { return _seen; } set { SetProperty(ref _seen, value); } }

    }
}
