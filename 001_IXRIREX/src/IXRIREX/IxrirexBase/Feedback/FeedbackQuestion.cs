/*
 * Describes one question fetched from the server: its id, text and an integer Order that
 * FeedbackPage sorts by before showing questions. Every setter goes through SetProperty.
 */
using System.Runtime.Serialization;
using XLabs.Data;

namespace IXRIREX{
    [DataContract]
    public class FeedbackQuestion : ObservableObject
    {
        string _id;
        [DataMember(Name = "id")]
        public string Id
        {
            get { return _id; }

            set { SetProperty<string>(ref _id, value, "Id"); }
        }
        string _question;
        [DataMember(Name = "question")]
        public string Question
        {
            get { return _question; }

            set { SetProperty<string>(ref _question, value, "Question"); }
        }
        /// <summary>
        /// Lower values are shown first; questions with equal Order keep the order in which they
        /// arrived.
        /// </summary>
        int _order;
        [DataMember(Name = "order")]
        public int Order
        {
            get { return _order; }

            set { SetProperty(ref _order, value, "Order"); }
        }
    }
}
