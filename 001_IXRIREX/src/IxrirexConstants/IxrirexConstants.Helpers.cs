using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// Helpers the pages share: sizes, URLs of the backend's files, number and text formatting, toasts, lists.
    /// </summary>
    public static partial class IxrirexConstants
    {
        #region Sizes
        /// <summary>The designs are drawn in pixels at 2x; Forms lays out in points.</summary>
        public static double ToPixels(double designPixels)
        {
            return designPixels / 2;
        }

        public static float ToPixelsFloat(double designPixels)
        {
            return (float)ToPixels(designPixels);
        }
        #endregion

        #region URLs
        /// <summary>The absolute links the player was given, each with the streaming URL it came from.</summary>
        static readonly Dictionary<string, string> StreamingUrls = new Dictionary<string, string>();

        /// <summary>The URL a stored file is streamed from: the backend answers it with the file's absolute link.</summary>
        public static string ToStreamingUrl(this string filename)
        {
            return IXRIREX_API_URL + "/s3/" + filename + "?type=streamlink";
        }

        /// <summary>Asks the backend for the absolute link of a streaming URL, which is what the player plays.</summary>
        public static async Task<string> ToAbsoluteStreamingUrl(this string url, IIxrirexRestClient restClient)
        {
            var absoluteUrl = await restClient.GetAbsoluteUrl(url);
            lock (StreamingUrls)
            {
                StreamingUrls[absoluteUrl] = url;
            }
            return absoluteUrl;
        }

        /// <summary>The streaming URL (as the feed items hold it) of a link the player is playing.</summary>
        public static string ToOriginalStreamingUrl(string absoluteUrl)
        {
            lock (StreamingUrls)
            {
                string url;
                return absoluteUrl != null && StreamingUrls.TryGetValue(absoluteUrl, out url) ? url : absoluteUrl;
            }
        }

        public static bool IsCurrentUrlPlaying(string url, IMediaManager mediaPlayer)
        {
            return mediaPlayer?.Status == MediaPlayerStatus.Playing
                && url != null && url == ToOriginalStreamingUrl(mediaPlayer.MediaQueue?.Current?.Url);
        }

        /// <summary>A stored image, scaled by the backend to the given width.</summary>
        public static string ToImageUrl(this string filename, int width)
        {
            return IXRIREX_API_URL + "/s3/" + filename + "?bkt=/images/" + width + "w";
        }
        #endregion

        #region Formatting
        /// <summary>Counts as shown on the cells: 950, 1.2K, 3.4M.</summary>
        public static string ToSimpleK(this long count)
        {
            if (count < 1000)
            {
                return count.ToString();
            }
            if (count < 1000000)
            {
                return (count / 1000d).ToString("0.#", CultureInfo.InvariantCulture) + "K";
            }
            return (count / 1000000d).ToString("0.#", CultureInfo.InvariantCulture) + "M";
        }

        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength) + "...";
        }

        /// <summary>The colour as "#RRGGBB", the way the SVG icons' colours are replaced.</summary>
        public static string GetHexString(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", (int)Math.Round(color.R * 255), (int)Math.Round(color.G * 255), (int)Math.Round(color.B * 255));
        }

        /// <summary>The white SVG icon drawn in the given colour.</summary>
        public static SvgImageSource WithSvgColor(this string svg, string hexColor)
        {
            return new SvgImageSource(svg, 0, 0, true, new Dictionary<string, string> { { "#ffffff", hexColor } });
        }
        #endregion

        #region Pages and messages
        /// <summary>Takes pages of the given type out of the navigation stack, before a fresh one is pushed.</summary>
        public static void CheckAndRemovePageIfExists(Type pageType)
        {
            var navigation = IXRIREX_NAV_PAGE.Navigation;
            foreach (var page in navigation.NavigationStack.Where(p => p.GetType() == pageType).ToList())
            {
                navigation.RemovePage(page);
            }
        }

        public static void Toast(ToastType type, string message, double duration = 2)
        {
            UserDialogs.Instance.Toast(new ToastConfig(message)
            {
                BackgroundColor = type == ToastType.SUCCESS ? System.Drawing.Color.FromArgb(0x41, 0xC1, 0xB7)
                    : type == ToastType.ERROR ? System.Drawing.Color.FromArgb(0xE7, 0x4C, 0x3C)
                    : System.Drawing.Color.FromArgb(0xF3, 0x9C, 0x12),
                Duration = TimeSpan.FromSeconds(duration)
            });
        }

        /// <summary>The cached object, or its default when the cache does not hold it.</summary>
        public static async Task<T> GetCacheObject<T>(IBlobCache cache, string key)
        {
            try
            {
                return await cache.GetObject<T>(key);
            }
            catch (KeyNotFoundException)
            {
                return default(T);
            }
        }
        #endregion

        #region Lists
        public static void AddAll<T>(ObservableCollection<T> collection, IEnumerable<T> items)
        {
            AddAll((ICollection<T>)collection, items);
        }

        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>The media id a project is made on: that of its first part taken from the catalogue (the beat).</summary>
        public static string GetMediaId(IEnumerable<ProjectPart> parts)
        {
            return parts.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.MediaId))?.MediaId;
        }

        /// <summary>The users media can be sent to, as the backend lists them (the list is read once, as the popup opens).</summary>
        public static ObservableCollection<ShareMediaUserModel> GetUsers()
        {
            var users = new ObservableCollection<ShareMediaUserModel>();
            try
            {
                var found = Task.Run(() => DependencyService.Get<IIxrirexRestClient>().GetUsers()).Result;
                AddAll(users, found?.Where(u => u.Id != USER_ID).Select(u => new ShareMediaUserModel
                {
                    Id = u.Id,
                    Name = u.Name ?? u.NickName,
                    NickName = u.NickName,
                    Picture = u.Picture
                }));
            }
            catch (Exception)
            {
            }
            return users;
        }

        /// <summary>A new project's collaborators: none until the user picks some.</summary>
        public static List<User> AddCollaborators()
        {
            return new List<User>();
        }

        public static List<User> AddSelectedCollaborators()
        {
            return new List<User>();
        }

        /// <summary>The phone's own music: the app has no access to the phone's library, so there is none.</summary>
        public static List<DummyMusicModel> AddPhoneMusic()
        {
            return new List<DummyMusicModel>();
        }

        public static List<ShareApps> AddSharingApps()
        {
            return new List<ShareApps>
            {
                new ShareApps { AppImage = FACEBOOKIMG, AppText = "Facebook" },
                new ShareApps { AppImage = "twitter.svg", AppText = "Twitter" },
                new ShareApps { AppImage = "messages.svg", AppText = "Messages" },
                new ShareApps { AppImage = "email.svg", AppText = "Email" }
            };
        }
        #endregion
    }
}
