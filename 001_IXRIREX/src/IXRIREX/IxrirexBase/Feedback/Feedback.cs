/*
 * Carries one answered feedback question, pairing the question text with the user's answer and an
 * id, each setter raising change notifications.
 */
using System.Runtime.Serialization;

namespace IXRIREX{
    [DataContract]
    public class Feedback : XLabs.Data.ObservableObject
    {
		/// <summary>
		/// FeedbackViewModel treats an empty Id on the object that SaveFeedback returns as a failed
		/// send.
		/// </summary>
		string _id;
        [DataMember(Name="id")]
		public string Id{
			get{ return _id; }

			set{ SetProperty<string>(ref _id, value, "Id"); }
		}
		string _question;
		[DataMember(Name = "question")]
		public string question
		{
			get { return _question; }

			set { SetProperty<string>(ref _question, value, "question"); }
		}
		string _answer;
        [DataMember(Name = "answer")]
		public string Answer
		{
			get { return _answer; }

			set { SetProperty<string>(ref _answer, value, "Answer"); }
		}
    }
}
