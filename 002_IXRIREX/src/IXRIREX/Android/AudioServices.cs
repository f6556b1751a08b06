/*
 * Registers three Android services with Xamarin.Forms' DependencyService: duration lookup,
 * trimming and mixing. All three are built on AudioSource, which opens a file by its extension as
 * MP3 (NLayer) or WAV (NAudio) and hands out float samples. Open returns null instead of throwing,
 * and each caller treats null as a missing input: the duration becomes 0, a trim returns null, and
 * a mix skips that part. Trim and Mix run on a thread-pool task, write 16-bit WAV files into
 * IxrirexConstants.FilePath and return the new path, disposing the sources they opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXRIREX.Droid;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NLayer;

[assembly: Xamarin.Forms.Dependency(typeof(AudioInfoService))]
[assembly: Xamarin.Forms.Dependency(typeof(AudioTrimService))]
[assembly: Xamarin.Forms.Dependency(typeof(AudioMixService))]
namespace IXRIREX.Droid
{
    /// <summary>The length of an audio file, in seconds (0 where it can't be read).</summary>
    public class AudioInfoService : IAudioInfoService
    {
        public double GetDuration(string filePath)
        {
            // C# allows using on a null value, so a failed open still reaches the null check
            // below.
            using (var audio = AudioSource.Open(filePath))
            {
                return audio == null ? 0 : audio.Duration.TotalSeconds;
            }
        }
    }

    /// <summary>Cuts the beat's downloaded file (FeedItem.LocalFile) between two times into a new WAV file.</summary>
    public class AudioTrimService : IAudioTrimService
    {
        public Task<string> Trim(FeedItem item, float startTime, float endTime)
        {
            return Task.Run(() =>
            {
                using (var audio = AudioSource.Open(item.LocalFile))
                {
                    if (audio == null)
                    {
                        return null;
                    }
                    // The name comes only from the input's file name, so trimming the same file
                    // again overwrites the earlier trimmed file.
                    var path = Path.Combine(IxrirexConstants.FilePath, "trimmed-" + Path.GetFileNameWithoutExtension(item.LocalFile) + ".wav");
                    // Skip then Take keeps the span between the two times. For example, start 5
                    // and end 20 give seconds 5 to 20, a 15-second file, which is shorter if the
                    // source ends first.
                    WaveFileWriter.CreateWaveFile16(path, audio.Skip(TimeSpan.FromSeconds(startTime)).Take(TimeSpan.FromSeconds(endTime - startTime)));
                    return path;
                }
            });
        }
    }

    /// <summary>Mixes the parts' audio files, each at its volume (none when muted) and moved by its offset, into a new WAV file.</summary>
    public class AudioMixService : IAudioMixService
    {
        /// <summary>
        /// Every input is brought to this rate and to stereo, because MixingSampleProvider accepts
        /// only inputs that match its own wave format.
        /// </summary>
        const int SampleRate = 44100;

        public Task<string> Mix(List<ProjectPart> parts)
        {
            return Task.Run(() =>
            {
                // Every source is opened up front so the finally block can dispose it. The list
                // stays index-aligned with parts, null entries included, which the loop relies on.
                var sources = parts.Select(p => AudioSource.Open(p.LocalFile)).ToList();
                try
                {
                    var mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, 2));
                    for (int i = 0; i < parts.Count; i++)
                    {
                        ISampleProvider samples = sources[i];
                        if (samples == null)
                        {
                            continue;
                        }
                        // Mono is widened to stereo here. A file with more than two channels fails
                        // the channels == 2 test below and is left out of the mix.
                        if (samples.WaveFormat.Channels == 1)
                        {
                            samples = samples.ToStereo();
                        }
                        if (samples.WaveFormat.SampleRate != SampleRate)
                        {
                            samples = new WdlResamplingSampleProvider(samples, SampleRate);
                        }
                        if (samples.WaveFormat.Channels == 2)
                        {
                            // Muted overrides the volume with 0. For example, Volume 0.8 plays at
                            // 0.8 when not muted and at 0 when muted.
                            var volume = new VolumeSampleProvider(samples) { Volume = parts[i].Muted ? 0 : (float)parts[i].Volume };
                            // Negative offsets are clamped to 0, so a part can only be delayed,
                            // never started early. An offset of -2 plays from 0, and an offset of
                            // 3.5 starts 3.5 s in.
                            mixer.AddMixerInput(new OffsetSampleProvider(volume) { DelayBy = TimeSpan.FromSeconds(Math.Max(0, parts[i].Offset)) });
                        }
                    }
                    // A timestamp to the millisecond keeps successive mixes from overwriting one
                    // another.
                    var path = Path.Combine(IxrirexConstants.FilePath, "mix-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".wav");
                    // With ReadFully left false, the mixer ends when its last input ends, so the
                    // file lasts until the latest-ending delayed part. With no usable inputs, the
                    // file has no samples.
                    WaveFileWriter.CreateWaveFile16(path, mixer);
                    return path;
                }
                finally
                {
                    sources.ForEach(s => s?.Dispose());
                }
            });
        }
    }

    /// <summary>An audio file's samples: WAV read by NAudio, MP3 by NLayer.</summary>
    sealed class AudioSource : ISampleProvider, IDisposable
    {
        readonly WaveFileReader wav;
        readonly ISampleProvider wavSamples;
        readonly MpegFile mp3;

        AudioSource(string path)
        {
            // Only the extension decides the reader. Anything not ending in .mp3 goes to
            // WaveFileReader, which throws on non-WAV data, and Open turns that into null.
            if (".mp3".Equals(Path.GetExtension(path), StringComparison.OrdinalIgnoreCase))
            {
                mp3 = new MpegFile(path);
                // NLayer decodes to interleaved float samples, so the format is IEEE float at the
                // file's own rate and channel count.
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mp3.SampleRate, mp3.Channels);
                Duration = mp3.Duration;
            }
            else
            {
                wav = new WaveFileReader(path);
                // ToSampleProvider converts the WAV's PCM to float, so both branches hand out the
                // same sample type.
                wavSamples = wav.ToSampleProvider();
                WaveFormat = wavSamples.WaveFormat;
                Duration = wav.TotalTime;
            }
        }

        public WaveFormat WaveFormat { get; }

        public TimeSpan Duration { get; }

        /// <summary>The file's samples, or null where there is no such file or it is neither WAV nor MP3.</summary>
        public static AudioSource Open(string path)
        {
            try
            {
                return File.Exists(path) ? new AudioSource(path) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int Read(Span<float> buffer)
        {
            // Exactly one of mp3 and wav is set by the constructor, and reads go to that one.
            return mp3 != null ? mp3.ReadSamples(buffer) : wavSamples.Read(buffer);
        }

        public void Dispose()
        {
            // Only the reader that was created is disposed; the other field is null.
            wav?.Dispose();
            mp3?.Dispose();
        }
    }
}
