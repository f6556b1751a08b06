// Stand-in for Xamarin.Forms: MessagingCenter (messages keyed by name, sender type and argument type; optional source filter; subscribers held weakly when the callback is their own method).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Xamarin.Forms
{
	public static class MessagingCenter
	{
		sealed class Subscription
		{
			readonly WeakReference _subscriber;
			readonly Delegate _callback;
			readonly MethodInfo _method;

			public Subscription(object subscriber, Delegate callback, object source)
			{
				_subscriber = new WeakReference(subscriber);
				Source = source;
				if (callback.Target == subscriber && subscriber != null)
					_method = callback.Method;
				else
					_callback = callback;
			}

			public object Source { get; }
			public object Subscriber => _subscriber.Target;

			public void Invoke(object[] args)
			{
				try
				{
					if (_method == null)
						_callback.DynamicInvoke(args);
					else if (_subscriber.Target is object target)
						_method.Invoke(target, args);
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		static readonly Dictionary<(string, Type, Type), List<Subscription>> s_subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

		public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			InnerSend(message, typeof(TSender), typeof(TArgs), sender, new object[] { sender, args });
		}

		public static void Send<TSender>(TSender sender, string message) where TSender : class
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			InnerSend(message, typeof(TSender), null, sender, new object[] { sender });
		}

		public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
			InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), callback, source);

		public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
			InnerSubscribe(subscriber, message, typeof(TSender), null, callback, source);

		public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
			InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);

		public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class =>
			InnerUnsubscribe(message, typeof(TSender), null, subscriber);

		static void InnerSend(string message, Type senderType, Type argType, object sender, object[] args)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			List<Subscription> copy;
			lock (s_subscriptions)
			{
				if (!s_subscriptions.TryGetValue((message, senderType, argType), out var list))
					return;
				copy = list.ToList();
			}
			foreach (var s in copy)
			{
				bool still;
				lock (s_subscriptions)
					still = s_subscriptions.TryGetValue((message, senderType, argType), out var list) && list.Contains(s);
				if (still && s.Subscriber != null && (s.Source == null || ReferenceEquals(s.Source, sender)))
					Device.OnUiThread(() => s.Invoke(args)); // as on the UI thread, where the app sends its messages
			}
		}

		static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, Delegate callback, object source)
		{
			if (subscriber == null)
				throw new ArgumentNullException(nameof(subscriber));
			if (callback == null)
				throw new ArgumentNullException(nameof(callback));
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			lock (s_subscriptions)
			{
				var key = (message, senderType, argType);
				if (!s_subscriptions.TryGetValue(key, out var list))
					s_subscriptions[key] = list = new List<Subscription>();
				list.RemoveAll(s => s.Subscriber == null);
				list.Add(new Subscription(subscriber, callback, source));
			}
		}

		static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
		{
			if (subscriber == null)
				throw new ArgumentNullException(nameof(subscriber));
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			lock (s_subscriptions)
			{
				var key = (message, senderType, argType);
				if (!s_subscriptions.TryGetValue(key, out var list))
					return;
				list.RemoveAll(s => s.Subscriber == subscriber || s.Subscriber == null);
				if (list.Count == 0)
					s_subscriptions.Remove(key);
			}
		}
	}
}
