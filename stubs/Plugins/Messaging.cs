// Stand-in for Plugin.Messaging: SMS and phone calls are not sent; each is recorded for the host or a test to read.
using System.Collections.Generic;

namespace Plugin.Messaging
{
	/// <summary>One message or call as it was asked for: kind ("Sms", "Call"), recipient, subject and text.</summary>
	public class SentMessage
	{
		public string Kind { get; set; }
		public string To { get; set; }
		public string Subject { get; set; }
		public string Text { get; set; }
	}

	public class SmsMessenger
	{
		public bool CanSendSms => true;
		public void SendSms(string recipient = null, string message = null) => CrossMessaging.Record("Sms", recipient, null, message);
	}

	public class PhoneDialer
	{
		public bool CanMakePhoneCall => true;
		public void MakePhoneCall(string number, string name = null) => CrossMessaging.Record("Call", number, name, null);
	}

	public class MessagingImplementation
	{
		public SmsMessenger SmsMessenger { get; } = new SmsMessenger();
		public PhoneDialer PhoneDialer { get; } = new PhoneDialer();
	}

	public static class CrossMessaging
	{
		public static MessagingImplementation Current { get; } = new MessagingImplementation();

		/// <summary>Every SMS and call asked for, oldest first.</summary>
		public static List<SentMessage> Sent { get; } = new List<SentMessage>();

		internal static void Record(string kind, string to, string subject, string text)
		{
			lock (Sent)
				Sent.Add(new SentMessage { Kind = kind, To = to, Subject = subject, Text = text });
		}
	}
}
