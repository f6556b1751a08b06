// Stand-in for PushNotification.Plugin: no push service; the host or a test hands a token or a message to the registered
// listener with CrossPush.DeliverToken / DeliverMessage. (The app imports PushNotification.Plugin.CrossPushNotification as a
// namespace, so the cross-platform entry point lives in that namespace, as CrossPush.)
using System;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin.Abstractions;

namespace PushNotification.Plugin.Abstractions
{
	public enum DeviceType
	{
		Android,
		iOS,
		WindowsPhone,
		Windows
	}

	public interface IPushNotificationListener
	{
		void OnMessage(JObject values, DeviceType deviceType);
		void OnRegistered(string token, DeviceType deviceType);
		void OnUnregistered(DeviceType deviceType);
		void OnError(string message, DeviceType deviceType);
		bool ShouldShowNotification();
	}
}

namespace PushNotification.Plugin
{
	public class PushNotificationImplementation
	{
		public string Token { get; internal set; }
		public bool IsRegistered { get; private set; }

		public void Register() => IsRegistered = true;

		public void Unregister()
		{
			IsRegistered = false;
			Token = null;
			CrossPushNotification.CrossPush.PushNotificationListener?.OnUnregistered(DeviceType.Android);
		}
	}
}

namespace PushNotification.Plugin.CrossPushNotification
{
	public static class CrossPush
	{
		public static IPushNotificationListener PushNotificationListener { get; private set; }

		public static PushNotificationImplementation Current { get; } = new PushNotificationImplementation();

		public static void Initialize<T>(T listener) where T : IPushNotificationListener => PushNotificationListener = listener;

		public static void Initialize<T>() where T : IPushNotificationListener, new() => Initialize(new T());

		/// <summary>Host/test: the push service hands out a token; the listener's OnRegistered gets it.</summary>
		public static void DeliverToken(string token)
		{
			Current.Token = token;
			PushNotificationListener?.OnRegistered(token, DeviceType.Android);
		}

		/// <summary>Host/test: a push message arrives; the listener's OnMessage gets it.</summary>
		public static void DeliverMessage(JObject values) => PushNotificationListener?.OnMessage(values, DeviceType.Android);
	}
}
