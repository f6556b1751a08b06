// Stand-in for PushNotification.Plugin: no push service; the host or a test hands a token or a message to the registered
// listener with CrossPushNotification.DeliverToken / DeliverMessage.
using System;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin.Abstractions;

namespace PushNotification.Plugin.Abstractions
{
	public enum DeviceType
	{
		Android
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
		public void Register()
		{
		}
	}

	public static class CrossPushNotification
	{
		static IPushNotificationListener listener;

		public static PushNotificationImplementation Current { get; } = new PushNotificationImplementation();

		/// <summary>The listener that gets the push service's tokens and messages (senderId names the app's sender with the service).</summary>
		public static void Initialize<T>(string senderId) where T : IPushNotificationListener, new() => listener = new T();

		/// <summary>Host/test: the push service hands out a token; the listener's OnRegistered gets it.</summary>
		public static void DeliverToken(string token) => listener?.OnRegistered(token, DeviceType.Android);

		/// <summary>Host/test: a push message arrives; the listener's OnMessage gets it.</summary>
		public static void DeliverMessage(JObject values) => listener?.OnMessage(values, DeviceType.Android);
	}
}
