using System.Runtime.Serialization;
using XLabs.Data;

namespace IXRIREX
{
    /// <summary>
    /// The DataMember names, not the property names, are the serialized keys, so a property can be
    /// renamed without changing the wire format as long as its Name stays.
    /// </summary>
    [DataContract(Name = "LoginInformation")]
    public class LoginInformation : ObservableObject
    {
        private string _userName;
        private string _password;

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>The user name.</value>
        [DataMember(Name = "username")]
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                this.SetProperty(ref this._userName, value);
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [DataMember(Name = "password")]
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this.SetProperty(ref this._password, value);
            }
        }

        /// <summary>
        /// Both arguments are optional and default to null. Values go through the setters, so
        /// property-change notification fires.
        /// </summary>
        public LoginInformation(string u = null, string p = null)
        {
            this.UserName = u;
            this.Password = p;
        }
    }

    /// <summary>
    /// Registration user name and password model
    /// </summary>
    [DataContract(Name = "RegistrationInformation")]
    public class RegistrationInformation : LoginInformation
    {
        /// <summary>
        /// Starts with both fields null. It declares no members of its own and so carries only the
        /// inherited username and password.
        /// </summary>
        public RegistrationInformation() : base(null, null)
        {
            
        }
    }
}
