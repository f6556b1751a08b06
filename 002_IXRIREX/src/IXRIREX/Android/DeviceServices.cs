/*
 * Registers Android versions of five device services that work without the hardware. Recording
 * writes silence, playback only reports state, headphone detection returns false, and the gallery
 * and album are folders under IxrirexConstants.FilePath. Files these services create get names
 * timestamped to the millisecond, so successive calls don't overwrite one another. RecordService
 * keeps only a start time, so each StopRecording needs a StartRecording before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using IXRIREX.Droid;
using NAudio.Wave;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using SkiaSharp;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RecordService))]
[assembly: Xamarin.Forms.Dependency(typeof(AudioMultiPlayerService))]
[assembly: Xamarin.Forms.Dependency(typeof(OutputSourceValidatorService))]
[assembly: Xamarin.Forms.Dependency(typeof(GalleryImageService))]
[assembly: Xamarin.Forms.Dependency(typeof(PhotoAlbumService))]
namespace IXRIREX.Droid
{
    /// <summary>The microphone, a device: what it hears here is silence, written as a WAV file as long as the time between start and stop.</summary>
    public class RecordService : IRecordService
    {
        /// <summary>
        /// Null means not recording, and IsRecording reads only this field.
        /// </summary>
        DateTime? started;

        public void InitializeRecordingSession()
        {
        }

        public void StartRecording()
        {
            started = DateTime.Now;
        }

        public string StopRecording()
        {
            // started.Value throws InvalidOperationException when no StartRecording came first.
            var length = DateTime.Now - started.Value;
            started = null;
            var path = Path.Combine(IxrirexConstants.FilePath, "recording-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".wav");
            // The length is the wall-clock time between the calls. For example, 4.5 s gives 4.5 ×
            // 44100 = 198,450 mono samples of silence.
            WaveFileWriter.CreateWaveFile16(path, new SilenceProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 1)).ToSampleProvider().Take(length));
            return path;
        }

        public bool IsRecording()
        {
            return started != null;
        }
    }

    /// <summary>Plays the parts together, a device: it keeps and tells its state, with no sound.</summary>
    public class AudioMultiPlayerService : IAudioMultiPlayerService
    {
        /// <summary>
        /// Starts as an empty list, so PlayAll before Init reports a zero duration instead of
        /// failing.
        /// </summary>
        List<ProjectPart> parts = new List<ProjectPart>();

        public event PlayingChangedEventHandler PlayingChanged;

        public bool IsPlaying { get; private set; }

        public void Init(List<ProjectPart> parts)
        {
            // The caller's list itself is kept, so later changes to that list show up in PlayAll.
            this.parts = parts;
        }

        public void PlayAll()
        {
            IsPlaying = true;
            // The duration is the latest end of any part. Parts at offset 0 lasting 30 s and at
            // offset 10 lasting 25 s give 35 s. DefaultIfEmpty makes an empty list give 0 instead
            // of letting Max throw.
            var duration = TimeSpan.FromSeconds(parts.Select(p => p.Offset + p.Duration).DefaultIfEmpty(0).Max());
            PlayingChanged?.Invoke(this, new PlayingChangedEventArgs(0, TimeSpan.Zero, duration));
        }

        public void StopAll()
        {
            // Unlike PlayAll, this raises no PlayingChanged.
            IsPlaying = false;
        }
    }

    /// <summary>Headphones, a device: none are plugged in.</summary>
    public class OutputSourceValidatorService : IOutputSourceValidatorService
    {
        public bool HasHeadPhones()
        {
            return false;
        }
    }

    /// <summary>The gallery, a device: the image files in the app's folder.</summary>
    public class GalleryImageService : IGalleryImageService
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        public Task<ObservableCollection<DummyAddPhotoModel>> GetGalleryImages()
        {
            // Every matching file is read whole into memory for its Stream. The extension test
            // ignores case through ToLowerInvariant.
            return Task.Run(() => new ObservableCollection<DummyAddPhotoModel>(Directory.EnumerateFiles(IxrirexConstants.FilePath)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => new DummyAddPhotoModel { Photo = ImageSource.FromFile(f), Stream = new MemoryStream(File.ReadAllBytes(f)) })));
        }

        public void DownloadFile(string path, string filename)
        {
            using (var client = new WebClient())
            {
                // Blocks until the download finishes, writing under FilePath with the given name.
                client.DownloadFile(path, Path.Combine(IxrirexConstants.FilePath, filename));
            }
        }

        public string SaveFile(Stream stream, string filename)
        {
            // File.Create truncates an existing file, so the same filename replaces the earlier
            // contents. The stream is copied from its current position.
            var path = Path.Combine(IxrirexConstants.FilePath, filename);
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return path;
        }

        public void DeleteFile(string filepath)
        {
            // File.Delete raises no error for a file that is already gone.
            File.Delete(filepath);
        }
    }

    /// <summary>The photo album, a device: a folder beside the app's files.</summary>
    public class PhotoAlbumService : IPhotoAlbumService
    {
        public static readonly string AlbumPath = Path.Combine(IxrirexConstants.FilePath, "Album");

        public void SaveVideo(string path)
        {
            // A missing source is ignored, and a file of the same name already in the album is
            // overwritten.
            if (File.Exists(path))
            {
                Directory.CreateDirectory(AlbumPath);
                File.Copy(path, Path.Combine(AlbumPath, Path.GetFileName(path)), true);
            }
        }

        /// <summary>The video's thumbnail as a JPEG file; with no video decoder here, a plain dark frame.</summary>
        public string SavePhoto(string videoPath, bool firstFrame = false, bool toAlbum = true)
        {
            var folder = toAlbum ? AlbumPath : IxrirexConstants.FilePath;
            // Only the album folder is created here; FilePath is expected to exist.
            if (toAlbum)
            {
                Directory.CreateDirectory(AlbumPath);
            }
            var path = Path.Combine(folder, "thumbnail-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg");
            // A 320×320 black frame, encoded as a JPEG at quality 80.
            using (var bitmap = new SKBitmap(320, 320))
            {
                bitmap.Erase(SKColors.Black);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }
            return path;
        }
    }
}
