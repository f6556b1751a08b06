// Stand-in for Xamarin.Forms: Device (RuntimePlatform set by the platform through Internals.FormsHost, OnPlatform, the main-thread call run at once, real timers, OpenUri recorded for the host).
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }

	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";
		public const string UWP = "UWP";

		static readonly HashSet<Timer> s_timers = new HashSet<Timer>();

		public static string RuntimePlatform { get; internal set; }

		public static TargetPlatform OS
		{
			get
			{
				switch (RuntimePlatform)
				{
					case iOS: return TargetPlatform.iOS;
					case Android: return TargetPlatform.Android;
					case UWP: return TargetPlatform.Windows;
					case "WinPhone": return TargetPlatform.WinPhone;
					default: return TargetPlatform.Other;
				}
			}
		}

		public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
		{
			switch (OS)
			{
				case TargetPlatform.iOS: (iOS ?? Default)?.Invoke(); break;
				case TargetPlatform.Android: (Android ?? Default)?.Invoke(); break;
				case TargetPlatform.WinPhone:
				case TargetPlatform.Windows: (WinPhone ?? Default)?.Invoke(); break;
				default: Default?.Invoke(); break;
			}
		}

		public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
		{
			switch (OS)
			{
				case TargetPlatform.Android: return Android;
				case TargetPlatform.WinPhone:
				case TargetPlatform.Windows: return WinPhone;
				default: return iOS;
			}
		}

		[ThreadStatic] static List<Action> t_posted;

		// There is no UI thread to post to: the action runs at once on the calling thread, holding the UI lock as it would hold the UI
		// thread, except while a navigation is under way, where (as the UI thread's queue does) it waits until the navigation has
		// finished and raised its events.
		public static void BeginInvokeOnMainThread(Action action)
		{
			if (t_posted != null)
				t_posted.Add(action);
			else
				OnUiThread(action);
		}

		// Runs the action holding the UI lock, with a synchronization context that runs what it awaits holding the lock again,
		// as code started on the UI thread continues there.
		internal static void OnUiThread(Action action)
		{
			var outer = SynchronizationContext.Current;
			lock (FormsHost.UiLock)
			{
				SynchronizationContext.SetSynchronizationContext(UiContext.Instance);
				try
				{
					action();
				}
				finally
				{
					SynchronizationContext.SetSynchronizationContext(outer);
				}
			}
		}

		sealed class UiContext : SynchronizationContext
		{
			internal static readonly UiContext Instance = new UiContext();

			public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => OnUiThread(() => d(state)));

			public override void Send(SendOrPostCallback d, object state) => OnUiThread(() => d(state));

			public override SynchronizationContext CreateCopy() => this;
		}

		internal static void Navigating(Action navigation)
		{
			var outer = t_posted;
			t_posted = new List<Action>();
			try
			{
				OnUiThread(navigation);
			}
			finally
			{
				var posted = t_posted;
				t_posted = outer;
				posted.ForEach(BeginInvokeOnMainThread);
			}
		}

		// A real timer: the callback runs after each interval (on a pool thread) for as long as it returns true.
		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ =>
			{
				bool again;
				try
				{
					again = callback();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Device.StartTimer callback failed: " + e);
					again = false;
				}
				if (again)
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				else
				{
					lock (s_timers)
						s_timers.Remove(timer);
					timer.Dispose();
				}
			});
			lock (s_timers)
				s_timers.Add(timer);
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}

		public static void OpenUri(Uri uri)
		{
			lock (FormsHost.OpenedUris)
				FormsHost.OpenedUris.Add(uri);
		}
	}
}
