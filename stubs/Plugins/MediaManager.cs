// Stand-in for Plugin.MediaManager (the app's fork, with multi-track files): CrossMediaManager.Current plays nothing aloud,
// but its status, queue, position and events behave as a player's. The host or a test says when the current file has played to its end: Finish().
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;
using Xamarin.Forms;

namespace Plugin.MediaManager.Abstractions.Enums
{
	public enum MediaFileType
	{
		Other,
		Audio,
		Video
	}

	public enum ResourceAvailability
	{
		Remote,
		Local
	}

	public enum MediaPlayerStatus
	{
		Stopped,
		Paused,
		Playing
	}

	public enum VideoAspectMode
	{
		AspectFit,
		AspectFill
	}
}

namespace Plugin.MediaManager.Abstractions.EventArguments
{
	public class StatusChangedEventArgs : EventArgs
	{
		public StatusChangedEventArgs(MediaPlayerStatus status)
		{
			Status = status;
		}

		public MediaPlayerStatus Status { get; }
	}

	public class PlayingChangedEventArgs : EventArgs
	{
		public PlayingChangedEventArgs(double progress, TimeSpan position, TimeSpan duration)
		{
			Progress = progress;
			Position = position;
			Duration = duration;
		}

		/// <summary>Position / duration, from 0 to 1.</summary>
		public double Progress { get; }
		public TimeSpan Position { get; }
		public TimeSpan Duration { get; }
	}

	public class BufferingChangedEventArgs : EventArgs
	{
		public BufferingChangedEventArgs(double bufferProgress, TimeSpan bufferedTime)
		{
			BufferProgress = bufferProgress;
			BufferedTime = bufferedTime;
		}

		public double BufferProgress { get; }
		public TimeSpan BufferedTime { get; }
	}

	public class MediaFinishedEventArgs : EventArgs
	{
		public MediaFinishedEventArgs(IMediaFile file)
		{
			File = file;
		}

		public IMediaFile File { get; }
	}

	public class MediaFileChangedEventArgs : EventArgs
	{
		public MediaFileChangedEventArgs(IMediaFile file)
		{
			File = file;
		}

		public IMediaFile File { get; }
	}
}

namespace Plugin.MediaManager.Abstractions
{
	public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);
	public delegate void PlayingChangedEventHandler(object sender, PlayingChangedEventArgs e);
	public delegate void BufferingChangedEventHandler(object sender, BufferingChangedEventArgs e);
	public delegate void MediaFinishedEventHandler(object sender, MediaFinishedEventArgs e);
	public delegate void MediaFileChangedEventHandler(object sender, MediaFileChangedEventArgs e);

	/// <summary>The kind of a project part (beat, vocals, takes...); the fork's multi-track files carry it per track.
	/// Music is the beat (the app makes the beat's part as Music and looks for it as Beat).</summary>
	public enum RecordingType
	{
		Beat,
		Music = Beat,
		Vocals,
		Video,
		Combination,
		TeacherTrack,
		TempTake,
		VerticalTake
	}

	/// <summary>One track of the fork's multi-track media file: a local file mixed at a volume, shifted by a number of seconds.</summary>
	public class Track
	{
		public string LocalFile { get; set; }
		public RecordingType Type { get; set; }
		public double Volume { get; set; } = 1;
		public double shift { get; set; }
	}

	public interface IMediaFile
	{
		Guid Id { get; set; }
		string Url { get; set; }
		MediaFileType Type { get; set; }
		ResourceAvailability Availability { get; set; }
		MediaFileMetadata Metadata { get; set; }
		bool MetadataExtracted { get; set; }
	}

	public interface IMediaQueue : IList<IMediaFile>
	{
		IMediaFile Current { get; }
		int Index { get; }
	}

	public interface IPlaybackController
	{
		Task Play();
		Task Pause();
		Task Stop();
		Task SeekTo(double seconds);
		Task SeekToStart();
	}

	public interface IMediaManager
	{
		IMediaQueue MediaQueue { get; }
		IPlaybackController PlaybackController { get; }
		MediaPlayerStatus Status { get; }
		TimeSpan Position { get; }
		TimeSpan Duration { get; }

		event StatusChangedEventHandler StatusChanged;
		event PlayingChangedEventHandler PlayingChanged;
		event BufferingChangedEventHandler BufferingChanged;
		event MediaFinishedEventHandler MediaFinished;
		event MediaFileChangedEventHandler MediaFileChanged;

		Task Play(IMediaFile mediaFile = null);
		Task Play(string url);
		Task Play(string url, MediaFileType fileType);
		Task Play(string url, MediaFileType fileType, ResourceAvailability availability);
		Task Pause();
		Task Stop();
		Task Seek(TimeSpan position);
	}
}

namespace Plugin.MediaManager.Abstractions.Messages
{
	/// <summary>The files import this namespace but use nothing from it: a message about the player.</summary>
	public class MediaManagerMessage
	{
	}
}

namespace Plugin.MediaManager.Abstractions.Implementations
{
	public class MediaFileMetadata
	{
		public string Title { get; set; }
		public string Artist { get; set; }
		public string AlbumArtUri { get; set; }
		public bool IsSong { get; set; }
	}

	public class MediaFile : IMediaFile
	{
		public MediaFile(string url, MediaFileType type = MediaFileType.Audio, ResourceAvailability? availability = null)
		{
			Url = url;
			Type = type;
			Availability = availability ?? (url != null && !url.Contains("://") && Path.IsPathRooted(url) ? ResourceAvailability.Local : ResourceAvailability.Remote);
		}

		// The fork's multi-track file: the tracks are mixed and played together.
		public MediaFile(List<Track> tracks) : this(tracks.FirstOrDefault()?.LocalFile, MediaFileType.Audio, ResourceAvailability.Local)
		{
			Tracks = tracks;
		}

		public Guid Id { get; set; } = Guid.NewGuid();
		public string Url { get; set; }
		public MediaFileType Type { get; set; }
		public ResourceAvailability Availability { get; set; }
		public MediaFileMetadata Metadata { get; set; } = new MediaFileMetadata();
		public bool MetadataExtracted { get; set; }
		public List<Track> Tracks { get; set; } = new List<Track>();
		public bool WithRecording { get; set; }
		/// <summary>Load the file without starting it.</summary>
		public bool PrepareOnly { get; set; }
		/// <summary>Start the file that was loaded with PrepareOnly, where it stands.</summary>
		public bool PlayOnly { get; set; }
	}

	public class MediaQueue : ObservableCollection<IMediaFile>, IMediaQueue
	{
		public int Index { get; internal set; } = -1;
		public IMediaFile Current => Index >= 0 && Index < Count ? this[Index] : null;

		protected override void ClearItems()
		{
			base.ClearItems();
			Index = -1;
		}
	}
}

namespace Plugin.MediaManager
{
	public class PlaybackController : IPlaybackController
	{
		readonly IMediaManager manager;

		public PlaybackController(IMediaManager manager)
		{
			this.manager = manager;
		}

		public Task Play() => manager.Play();
		public Task Pause() => manager.Pause();
		public Task Stop() => manager.Stop();
		public Task SeekTo(double seconds) => manager.Seek(TimeSpan.FromSeconds(seconds));
		public Task SeekToStart() => manager.Seek(TimeSpan.Zero);
	}

	public class MediaManagerImplementation : IMediaManager
	{
		readonly MediaQueue queue = new MediaQueue();
		MediaPlayerStatus status = MediaPlayerStatus.Stopped;

		public MediaManagerImplementation()
		{
			PlaybackController = new PlaybackController(this);
		}

		/// <summary>Host/test: how long a file lasts (asked when it starts); by default unknown (zero).</summary>
		public Func<IMediaFile, TimeSpan> DurationOf { get; set; } = file => TimeSpan.Zero;

		public IMediaQueue MediaQueue => queue;
		public IPlaybackController PlaybackController { get; }
		public TimeSpan Position { get; private set; }
		public TimeSpan Duration { get; private set; }

		public MediaPlayerStatus Status
		{
			get => status;
			private set
			{
				if (status == value)
					return;
				status = value;
				StatusChanged?.Invoke(this, new StatusChangedEventArgs(value));
			}
		}

		public event StatusChangedEventHandler StatusChanged;
		public event PlayingChangedEventHandler PlayingChanged;
		public event BufferingChangedEventHandler BufferingChanged;
		public event MediaFinishedEventHandler MediaFinished;
		public event MediaFileChangedEventHandler MediaFileChanged;

		void RaisePlaying()
			=> PlayingChanged?.Invoke(this, new PlayingChangedEventArgs(Duration > TimeSpan.Zero ? Math.Min(1, Position.TotalSeconds / Duration.TotalSeconds) : 0, Position, Duration));

		// Loads queue item `index` from the start and, unless only preparing, plays it.
		Task Start(int index, bool prepareOnly = false)
		{
			queue.Index = index;
			var file = queue.Current;
			Position = TimeSpan.Zero;
			Duration = DurationOf(file);
			MediaFileChanged?.Invoke(this, new MediaFileChangedEventArgs(file));
			BufferingChanged?.Invoke(this, new BufferingChangedEventArgs(1, Duration));
			Status = prepareOnly ? MediaPlayerStatus.Paused : MediaPlayerStatus.Playing;
			RaisePlaying();
			return Task.CompletedTask;
		}

		public Task Play(IMediaFile mediaFile = null)
		{
			if (mediaFile == null || (mediaFile == queue.Current && (mediaFile as MediaFile)?.PlayOnly == true))
			{
				if (queue.Current == null)
					return Task.CompletedTask;
				if (Status == MediaPlayerStatus.Paused)
				{
					Status = MediaPlayerStatus.Playing;
					RaisePlaying();
					return Task.CompletedTask;
				}
				return Start(queue.Index);
			}
			queue.Clear();
			queue.Add(mediaFile);
			return Start(0, (mediaFile as MediaFile)?.PrepareOnly == true);
		}

		public Task Play(string url) => Play(new MediaFile(url));
		public Task Play(string url, MediaFileType fileType) => Play(new MediaFile(url, fileType));
		public Task Play(string url, MediaFileType fileType, ResourceAvailability availability) => Play(new MediaFile(url, fileType, availability));

		public Task Pause()
		{
			if (Status == MediaPlayerStatus.Playing)
				Status = MediaPlayerStatus.Paused;
			return Task.CompletedTask;
		}

		public Task Stop()
		{
			Position = TimeSpan.Zero;
			Status = MediaPlayerStatus.Stopped;
			return Task.CompletedTask;
		}

		public Task Seek(TimeSpan position)
		{
			Position = position < TimeSpan.Zero ? TimeSpan.Zero : Duration > TimeSpan.Zero && position > Duration ? Duration : position;
			RaisePlaying();
			return Task.CompletedTask;
		}

		/// <summary>Host/test: the current file has played to its end: MediaFinished with that file.</summary>
		public void Finish()
		{
			if (queue.Current != null)
				MediaFinished?.Invoke(this, new MediaFinishedEventArgs(queue.Current));
		}
	}

	public static class CrossMediaManager
	{
		public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
	}
}

namespace Plugin.MediaManager.Forms
{
	/// <summary>The video surface: setting Source to a URL or path plays it as video on CrossMediaManager.Current; setting it empty stops it.
	/// TapAction is what a tap on the video runs (the host or a test may call it).</summary>
	public class VideoView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(string), typeof(VideoView), null,
			propertyChanged: (b, o, n) => ((VideoView)b).SourceChanged((string)o, (string)n));
		public static readonly BindableProperty AspectModeProperty = BindableProperty.Create("AspectMode", typeof(VideoAspectMode), typeof(VideoView), VideoAspectMode.AspectFit);
		public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create("AutoPlay", typeof(bool), typeof(VideoView), true);

		public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
		public VideoAspectMode AspectMode { get => (VideoAspectMode)GetValue(AspectModeProperty); set => SetValue(AspectModeProperty, value); }
		public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
		public Action TapAction { get; set; }

		void SourceChanged(string oldSource, string newSource)
		{
			var player = CrossMediaManager.Current;
			if (!string.IsNullOrWhiteSpace(newSource))
				player.Play(newSource, MediaFileType.Video);
			else if (oldSource != null && player.MediaQueue.Current?.Url == oldSource)
				player.Stop();
		}
	}
}
