/*
 * Turns server media and song records into FeedItem view models, builds project parts and media
 * streams from them, renders hashtag text as clickable HTML, and supplies Xamarin.Forms value
 * converters for bindings. MediaToFeedItem and SongToFeedItem follow one pattern. They fill
 * defaults for the poster and profile image, then overwrite them with whatever the record carries,
 * sizing the poster to the screen width from AppHelper.ScreenSize. The converters are nested
 * classes used by bindings, and most of them catch any exception and return a fixed fallback
 * instead of failing the binding. The two show-more helpers read shared static search result lists
 * on IxrirexConstants, so their answers depend on whatever search code last filled those lists.
 */
using System;
using System.Linq;
using TwinTechs.Example;
using Plugin.MediaManager.Abstractions;
using Akavache;
using System.Reactive.Linq;
using System.Globalization;

using Xamarin.Forms;

namespace IXRIREX
{
    public static class Converter
    {
        /// <summary>
        /// Splits on single spaces and rebuilds the text word by word, putting a space before each
        /// word, so the result starts with a space and runs of spaces survive as empty words. Words
        /// starting with # become anchors whose onclick calls openTag with the word. An empty
        /// message splits to one empty word and yields a single space; a null message throws.
        /// </summary>
        public static string ToClickableTags(string message)
        {
            string msg = "";
            String[] msgSplit = message.Split(' ');

            if (msgSplit != null && msgSplit.Length > 0)
            {
                foreach (String value in msgSplit)
                {
                    if (value.StartsWith("#"))
                    {
                        // The tag is JS-escaped first and HTML-encoded second because the browser
                        // HTML-decodes the attribute before running the script. For #a'b,
                        // JsStringEncode gives #a\'b and HtmlEncode gives #a\&#39;b. The attribute
                        // then decodes back to #a\'b, and the JS string literal holds #a'b.
                        msg += " <a style=\"color:rgb(65, 193, 183); text-decoration:none !important; #\" href=\"javascript:void(0)\" onclick=\"openTag('" + HtmlEncode(JsStringEncode(value)) + "')\">" + HtmlEncode(value) + "</a>";
                    }
                    else
                    {
                        msg += " " + HtmlEncode(value);
                    }
                }
            }


            return msg;
        }

        /// <summary>
        /// Ampersand is replaced first; done later, it would turn the &amp; of an already produced
        /// &amp;lt; into &amp;amp;lt;.
        /// </summary>
        private static string HtmlEncode(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                       .Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        /// <summary>
        /// Backslash is doubled first so the backslashes added for quotes and line breaks are not
        /// doubled again. U+2028 and U+2029 are escaped because JavaScript treats them as line
        /// terminators.
        /// </summary>
        private static string JsStringEncode(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                       .Replace("\r", "\\r").Replace("\n", "\\n")
                       .Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }
        /// <summary>
        /// Extension form of MediaToFeedItem, giving the same result.
        /// </summary>
        public static FeedItem ToFeedItem(this Media media)
        {
            return MediaToFeedItem(media);
        }
        /// <summary>
        /// Builds a FeedItem from one Media, which must be non-null. Each field starts at a default
        /// and is overwritten only when the record supplies a value, so a missing image, stream or
        /// user leaves those defaults in place.
        /// </summary>
        public static FeedItem MediaToFeedItem(Media media)
        {

            FeedItem feedItem = new FeedItem();
            feedItem.OriginalMedia = media;
            feedItem.FeedItemId = media.Id;

            // The nickname wins, and Name is used only when NickName is null.
            feedItem.ProfileName = media.User?.NickName ?? media.User?.Name;
            feedItem.ProfileImageUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/82a06990-cd65-11e5-91c0-218437c3cf10.jpg";

            feedItem.TrackTitle = media.Title;
            feedItem.TrackDescription = media.Description;

            feedItem.TrackPosterUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/8cb99d60-6e4d-11e5-aa55-a7f6a69c7d27.jpg";
            feedItem.TrackPosterUrlFallback = "not_found.jpg";
            int height = 500;
            int width = 500;
            feedItem.TrackPosterOriginalImageHeight = height;
            feedItem.TrackPosterOriginalImageWidth = width;
            //calculate size
            double factor = (AppHelper.ScreenSize.Width / width);
            // The poster fills the screen width and its height scales by the same factor, which
            // keeps the aspect ratio. With a 1000-wide screen and the default 500x500, the factor
            // is 2 and the height is 1000.
            feedItem.TrackPosterImageHeight = height * (factor);
            feedItem.TrackPosterImageWidth = AppHelper.ScreenSize.Width;

            MediaImage image = media.Image;
            if (image != null)
            {
                // The primary URL adds the bkt query for the 320w image, while the fallback points
                // at the plain stored file.
                feedItem.TrackPosterUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/" + image.Filename + "" + "?bkt=/images/320w";
                feedItem.TrackPosterUrlFallback = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/" + image.Filename;

                // Real dimensions replace the 500x500 default only when both are positive, which
                // also keeps a zero width out of the divisor. A 500x300 image on a 1000-wide
                // screen gives a factor of 2 and a height of 600.
                if (image.Height > 0 && image.Width > 0)
                {
                    height = image.Height;
                    width = image.Width;
                    feedItem.TrackPosterOriginalImageHeight = height;
                    feedItem.TrackPosterOriginalImageWidth = width;
                    //calculate size
                    factor = (AppHelper.ScreenSize.Width / width);
                    feedItem.TrackPosterImageHeight = height * (factor);
                    feedItem.TrackPosterImageWidth = AppHelper.ScreenSize.Width;
                }

            }

            var stream = media.Stream;
            // Streaming fields stay unset unless there is a stream with a filename.
            if (stream != null && stream.Filename != null)
            {
                feedItem.TrackStreamingUrl = IxrirexConstants.ToStreamingUrl(stream.Filename);
                feedItem.TrackDuration = stream.Duration;
                feedItem.TrackFileSize = stream.Size;
            }
            var user = media.User;
            if (user != null)
            {
                // Avatar priority is the user's own Picture, then the Google profile image for
                // google accounts, then a graph URL built from SocialAccountId for facebook
                // accounts. Otherwise the default set above stays.
                if (!string.IsNullOrWhiteSpace(user.Picture))
                {
                    feedItem.ProfileImageUrl = user.Picture;
                }
                else if ("google".Equals(user.SocialAccount))
                {
                    feedItem.ProfileImageUrl = user.Profile?.Json?.GoogleProfileImage;
                }
                else if ("facebook".Equals(user.SocialAccount))
                {
                    feedItem.ProfileImageUrl = $"http://graph.facebook.com/" + user.SocialAccountId + "/picture?type=square";
                }
                feedItem.ProfileId = user.Id;
                feedItem.LastLoggedOn = user.LastLoginDate;
            }

            // Only the first genre is kept.
            if (media.Genres != null && media.Genres.Count > 0)
            {
                feedItem.TrackGenre = media.Genres[0].Name;
            }

            feedItem.TrackLiked = media.Like;
            feedItem.NumberOfPlays = media.Plays;
            feedItem.LikesCount = media.Likes;
            feedItem.EqqosCount = media.Eqqos;
            feedItem.CommentsCount = media.Comments;

            // BuyItUrl falls back to GlobalBuyItUrl, but HasBuyItUrl looks only at the media's own
            // BuyItUrl. A global-only link therefore gives a URL with HasBuyItUrl false, and a
            // whitespace BuyItUrl is not null, so it is kept as the URL while HasBuyItUrl is
            // false.
            feedItem.BuyItUrl = media.BuyItUrl ?? media.GlobalBuyItUrl;
            feedItem.HasBuyItUrl = !string.IsNullOrWhiteSpace(media.BuyItUrl);

            return feedItem;
        }

        public static FeedItem ToFeedItemFromSong(this Song song)
        {
            return SongToFeedItem(song);
        }
        /// <summary>
        /// Same mapping as MediaToFeedItem but from a Song. Title, description and poster come from
        /// the song first and its Media second, the stream is song.Song, and the profile is the
        /// Producer. The song itself must be non-null because song.Media is read directly.
        /// </summary>
        public static FeedItem SongToFeedItem(Song song)
        {

            FeedItem feedItem = new FeedItem();
            feedItem.OriginalMedia = song.Media;
            feedItem.FeedItemId = song.Media?.Id;

            feedItem.ProfileName = song?.Producer?.NickName ?? song?.Producer?.Name;
            feedItem.ProfileImageUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/82a06990-cd65-11e5-91c0-218437c3cf10.jpg";

            feedItem.TrackTitle = song?.Title ?? song?.Media?.Title;
            feedItem.TrackDescription = song?.Description ?? song?.Media?.Description;

            feedItem.TrackPosterUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/8cb99d60-6e4d-11e5-aa55-a7f6a69c7d27.jpg";
            feedItem.TrackPosterUrlFallback = "not_found.jpg";
            int height = 500;
            int width = 500;
            feedItem.TrackPosterOriginalImageHeight = height;
            feedItem.TrackPosterOriginalImageWidth = width;
            //calculate size
            double factor = (AppHelper.ScreenSize.Width / width);
            feedItem.TrackPosterImageHeight = height * (factor);
            feedItem.TrackPosterImageWidth = AppHelper.ScreenSize.Width;

            // A ProjectImage sets only the URLs; its dimensions are not read, so the poster keeps
            // the 500x500 default sizing. Only the fallback to the Media image applies that
            // image's own dimensions.
            MediaImage image = song?.ProjectImage;
            if (image != null)
            {
                feedItem.TrackPosterUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/" + image.Filename + "" + "?bkt=/images/320w";
                feedItem.TrackPosterUrlFallback = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/" + image.Filename;
            }
            else
            {
                image = song?.Media?.Image;
                if (image != null)
                {
                    feedItem.TrackPosterUrl = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/" + image.Filename + "" + "?bkt=/images/320w";
                    feedItem.TrackPosterUrlFallback = IxrirexConstants.IXRIREX_API_URL + "" + "/s3/" + image.Filename;

                    if (image.Height > 0 && image.Width > 0)
                    {
                        height = image.Height;
                        width = image.Width;
                        feedItem.TrackPosterOriginalImageHeight = height;
                        feedItem.TrackPosterOriginalImageWidth = width;
                        //calculate size
                        factor = (AppHelper.ScreenSize.Width / width);
                        feedItem.TrackPosterImageHeight = height * (factor);
                        feedItem.TrackPosterImageWidth = AppHelper.ScreenSize.Width;
                    }
                }
            }

            var stream = song?.Song;
            if (stream != null && stream.Filename != null)
            {
                feedItem.TrackStreamingUrl = IxrirexConstants.ToStreamingUrl(stream.Filename);
                // Duration comes from the Media's stream, not from song.Song, and is 0 when Media
                // or its Stream is missing.
                feedItem.TrackDuration = song?.Media?.Stream != null ? song.Media.Stream.Duration : 0;
                feedItem.TrackFileSize = stream.Size;
            }
            var user = song?.Producer;
            if (user != null)
            {
                if (!string.IsNullOrWhiteSpace(user.Picture))
                {
                    feedItem.ProfileImageUrl = user.Picture;
                }
                else if ("google".Equals(user.SocialAccount))
                {
                    feedItem.ProfileImageUrl = user.Profile?.Json?.GoogleProfileImage;
                }
                else if ("facebook".Equals(user.SocialAccount))
                {
                    feedItem.ProfileImageUrl = $"http://graph.facebook.com/" + user.SocialAccountId + "/picture?type=square";
                }
                feedItem.ProfileId = user.Id;
                feedItem.LastLoggedOn = user.LastLoginDate;
            }

            // Without Media, the genre, counts and buy link stay at their defaults; EqqosCount is
            // not set on this path in any case.
            if (song.Media != null)
            {
                if (song.Media.Genres != null && song.Media.Genres.Count > 0)
                {
                    feedItem.TrackGenre = song?.Media.Genres[0].Name;
                }

                feedItem.TrackLiked = song.Media.Like;
                feedItem.NumberOfPlays = song.Media.Plays;
                feedItem.LikesCount = song.Media.Likes;
                feedItem.CommentsCount = song.Media.Comments;

                feedItem.BuyItUrl = song.Media.BuyItUrl ?? song.Media.GlobalBuyItUrl;
                feedItem.HasBuyItUrl = !string.IsNullOrWhiteSpace(song.Media.BuyItUrl);
            }

            return feedItem;
        }

        /// <summary>
        /// Makes an enabled, audio-only music part that spans the whole track, with StartTime 0 and
        /// EndTime the full duration, while Duration and LocalFile come from the trimmed file.
        /// item.OriginalMedia must be non-null because its Stream becomes RemoteFile.
        /// </summary>
        public static ProjectPart ToProjectPart(this FeedItem item, int idx = 1)
        {
            return new ProjectPart()
            {
                Enabled = true,
                EndTime = item.TrackDuration,
                Duration = item.TrimFileDuration,
                HasAudio = true,
                HasVideo = false,
                LocalFile = item.TrimFile,
                MediaId = item.FeedItemId,
                RemoteFile = item.OriginalMedia.Stream,
                ShowWaves = true,
                StartTime = 0,
                Status = true,
                Title = item.TrackTitle,
                Type = RecordingType.Music,
                Producer = item.ProfileName,
                Volume = 0.8,
                Color = Color.FromHex("#0099FF"),
                BackgroundColor = Color.FromHex("#0099FF"),
                RecordingIcon = IxrirexConstants.BlueHeadphoneIcon,
                OriginalFeedItem = item
            };
        }

        /// <summary>
        /// Copies the file's identity and size fields into a new MediaStream. The file carries no
        /// duration, so the caller passes one, defaulting to 0.
        /// </summary>
        public static MediaStream ToMediaStream(this IxrirexFile file, double duration = 0)
        {
            return new MediaStream()
            {
                Id = file.Id,
                Filename = file.Filename,
                Original = file.Original,
                Size = file.Size,
                CreatedBy = file.CreatedBy,
                Duration = duration
            };
        }

        /// <summary>
        /// Shows a 1-based row number, and the binding parameter must be the ListView. Each call
        /// copies its ItemsSource into a list and searches it, so the cost grows with list length.
        /// The third item gives "3", and an item not in the list gives IndexOf -1 and so "0". Any
        /// failure, such as a parameter that is not a ListView, returns 0.
        /// </summary>
        public class IndexConverter : IValueConverter
        {
            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {
                    int index = ((ListView)parameter).ItemsSource.Cast<object>().ToList().IndexOf(value) + 1;
                    return index.ToString();
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Truncates bound strings to the length fixed at construction; a value that cannot be cast
        /// to string comes back unchanged.
        /// </summary>
        public class StringTruncateConverter : IValueConverter
        {
            private int Length;

            public StringTruncateConverter(int length)
            {
                Length = length;
            }

            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return IxrirexConstants.Truncate((string)value, Length);
                }
                catch (Exception ex)
                {
                }
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The value must be a boxed long, because unboxing an int or any other type throws
        /// InvalidCastException, and with no catch here the exception escapes. ConvertBack returns
        /// the value untouched.
        /// </summary>
        public class ToSimpleKConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return IxrirexConstants.ToSimpleK((long)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }
        }
        /// <summary>
        /// Formats seconds as minutes:seconds, so 125.0 gives "2:05". The m specifier is the
        /// minutes component only, so hours drop out and 3725 seconds also gives "2:05". Anything
        /// that is not a boxed double yields "0:00".
        /// </summary>
        public class DoubleToTimeConverter : IValueConverter
        {
            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return TimeSpan.FromSeconds((double)value).ToString("m\\:ss");
                }
                catch (Exception ex)
                {
                    return "0:00";
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// A string is treated as a filename and anything else as an IxrirexFile, and both get the
        /// 320-wide image URL. A null value goes to the IxrirexFile branch, fails on Filename and
        /// falls through to the default poster image.
        /// </summary>
        public class IxrirexFileToImageUrlConverter : IValueConverter
        {
            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {
                    if (value?.GetType() == typeof(string))
                        return IxrirexConstants.ToImageUrl(((string)value), 320);
                    else
                        return IxrirexConstants.ToImageUrl(((IxrirexFile)value).Filename, 320);
                }
                catch (Exception ex)
                {
                    return IxrirexConstants.ToImageUrl("8cb99d60-6e4d-11e5-aa55-a7f6a69c7d27.jpg", 320);
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value;
            }
        }
        /// <summary>
        /// Returns the streaming URL for an IxrirexFile's filename, or null when the value is not
        /// one.
        /// </summary>
        public class IxrirexFileToStreamingUrlConverter : IValueConverter
        {
            private IIxrirexRestClient RestClient;

            public IxrirexFileToStreamingUrlConverter(IIxrirexRestClient restClient)
            {
                RestClient = restClient;
            }
            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return IxrirexConstants.ToStreamingUrl(((IxrirexFile)value).Filename);
                }
                catch (Exception ex)
                {
                    return null;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Colors are fixed at construction. A non-bool value shows FalseColor, and ConvertBack is
        /// true only for a color equal to TrueColor.
        /// </summary>
        public class BooleanToColorConverter : IValueConverter
        {
            private Color TrueColor;
            private Color FalseColor;

            public BooleanToColorConverter(Color trueColor, Color falseColor)
            {
                TrueColor = trueColor;
                FalseColor = falseColor;
            }

            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {

                    return ((bool)value) ? TrueColor : FalseColor;
                }
                catch (Exception ex)
                {
                    return FalseColor;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return ((Color)value) == TrueColor;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Negates in both directions so a two-way binding stays consistent; a non-bool value gives
        /// false either way.
        /// </summary>
        public class BooleanNegationConverter : IValueConverter
        {
            public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return !((bool)value);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return !((bool)value);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Decides whether a search section's show-more button is visible. The parameter is the
        /// button, whose BindingContext SearchGroup names the section. For Tags, Users or Tracks it
        /// is true while the shown results are fewer than the full results in the matching shared
        /// lists. If either list is null the lifted comparison is false, and a null value or any
        /// other section also gives false. ProvideValue returns this so it can be used directly as
        /// a XAML markup extension.
        /// </summary>
        public class SearchListShowMoreVisibilityHelper : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var group = ((parameter as Button)?.BindingContext as SearchGroup)?.Section;
                if (value == null)
                    return false;
                if (group == "Tags")
                    return IxrirexConstants.SEARCH_TAG_RESULTS?.Count < IxrirexConstants.SEARCH_TAG_MAIN_RESULTS?.Count;
                else if (group == "Users")
                    return IxrirexConstants.SEARCH_USERS_RESULTS?.Count < IxrirexConstants.SEARCH_USERS_MAIN_RESULTS?.Count;
                else if (group == "Tracks")
                    return IxrirexConstants.SEARCH_TRACKS_RESULTS?.Count < IxrirexConstants.SEARCH_TRACKS_MAIN_RESULTS?.Count;
                return false;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }

            public object ProvideValue(IServiceProvider serviceProvider)
            {
                return this;
            }
        }

        /// <summary>
        /// Same rule as SearchListShowMoreVisibilityHelper, limited to the Tracks section of the
        /// select-music search lists.
        /// </summary>
        public class SelectMusicSearchListShowMoreVisibilityHelper : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var group = ((parameter as Button)?.BindingContext as SearchGroup)?.Section;
                if (value == null)
                    return false;
                if (group == "Tracks")
                    return IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS?.Count
                         < IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_MAIN_RESULTS?.Count;
                return false;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value;
            }

            public object ProvideValue(IServiceProvider serviceProvider)
            {
                return this;
            }
        }
    }
}
