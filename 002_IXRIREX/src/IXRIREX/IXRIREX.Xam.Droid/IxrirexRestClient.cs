/*
 * Wraps the app's REST endpoints for project parts, file uploads, songs and notifications as async
 * methods. Each returns an empty or default object, not an exception, when the server can't be
 * reached or answers with anything but 200 OK. Every method first runs the same gate: off Android,
 * or when the connectivity plugin reports no connection, it probes the API host for up to 3000 ms
 * and gives up if that fails. List queries send their filters as compact JSON after "?" instead of
 * key=value pairs. Responses are decoded by the IJsonSerializer resolved from the XLabs container.
 * UploadFile calls FileDuplicateCheck before sending and SaveFile after.
 */
using Plugin.Connectivity;
using RestSharp;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Auth;
using XLabs.Ioc;
using XLabs.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using XLabs.Platform.Services;
using WaitCancellationToken = System.Threading.CancellationToken;
using Xamarin.Forms.Xaml;
using MimeTypes;

namespace IXRIREX
{
    public partial class IxrirexRestClient : IIxrirexRestClient
    {
        /// <summary>
        /// Static, so it is set from UserInfo.CookieContainer once, when the class is first used;
        /// if UserInfo.CookieContainer is later given a new instance, this field keeps the old one.
        /// </summary>
        private static CookieContainer CookieJar = UserInfo.CookieContainer;

        /// <summary>
        /// Fetches the parts of one project created by one user, then fills in each part's
        /// OriginalFeedItem from its media record.
        /// </summary>
        public async Task<ObservableCollection<ProjectPart>> GetProjectParts(string projectId, string userId)
        {
            // On Android a reported connection is trusted without a probe; on other platforms, or
            // with no reported connection, the host must answer the reachability check within 3000
            // ms.
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    // An empty collection here looks the same to callers as a project with no
                    // parts.
                    return new ObservableCollection<ProjectPart>();
                }
            }
            ObservableCollection<ProjectPart> projectParts = new ObservableCollection<ProjectPart>();
            var j = new JObject();
            j.Add("createdBy", userId);
            j.Add("projectid", projectId);
            // The whole filter object becomes the query text, e.g. userId "u1" and projectId "p9"
            // give "/project-parts2?{"createdBy":"u1","projectid":"p9"}".
            string query = "/project-parts2?" + j.ToString(Formatting.None);
            RestRequest request = new RestRequest(query);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                projectParts = serializer.DeserializeFromString<ObservableCollection<ProjectPart>>(response.Content, Encoding.UTF8);
                // Awaits GetMedia for each part in turn, so a project with n parts that have a
                // MediaId costs n more round trips after the list call.
                foreach (ProjectPart pp in projectParts)
                {
                    if (!string.IsNullOrWhiteSpace(pp.MediaId))
                    {
                        Media media = await GetMedia(new Media { Id = pp.MediaId });
                        // A media lookup that yields null clears OriginalFeedItem instead of
                        // leaving an earlier value.
                        pp.OriginalFeedItem = media == null ? null : Converter.ToFeedItem(media);
                    }
                }
            }
            return projectParts;
        }

        /// <summary>
        /// Sends the whole serialized part as the JSON body of a DELETE and returns the server's
        /// reply decoded as a ProjectPart.
        /// </summary>
        public async Task<ProjectPart> DeleteProjectPart(ProjectPart projectPart)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    // A blank ProjectPart signals both "unreachable" and, below, "server refused";
                    // callers must check its fields to tell success from failure.
                    return new ProjectPart();
                }
            }
            IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
            ProjectPart returnProjectPart = new ProjectPart();
            RestRequest request = new RestRequest("/project-parts", Method.DELETE);
            request.AddParameter("application/json", serializer.SerializeToString(projectPart, Encoding.UTF8), ParameterType.RequestBody);
            IRestResponse response = await EClient.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                returnProjectPart = serializer.DeserializeFromString<ProjectPart>(response.Content, Encoding.UTF8);                
            }
            return returnProjectPart;
        }

        /// <summary>
        /// Uploads a local file as multipart form data, unless the server already knows a file of
        /// the same name, and returns the stored file record.
        /// </summary>
        public async Task<IxrirexFile> UploadFile(string filepath)
        {
            // The local check runs before any network work, so a bad path returns at once even
            // when offline.
            if (!File.Exists(filepath))
            {
                return new IxrirexFile();
            }
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new IxrirexFile();
                }
            }
            IxrirexFile fileUploadResponse = new IxrirexFile();

            RestRequest req = new RestRequest("/s3", Method.POST);

            // The whole file is read into memory before the duplicate check, so this read happens
            // even when the upload is then skipped.
            byte[] bytes = File.ReadAllBytes(filepath);

            // For "/sdcard/rec/take1.mp4" this gives ext ".mp4" and filename "take1.mp4"; only the
            // file name, not the path, is sent to the server.
            string ext = System.IO.Path.GetExtension(filepath);
            string filename = System.IO.Path.GetFileName(filepath);
            IxrirexFile duplicateCheckFile = await FileDuplicateCheck(filename); //check for duplicate file on server
            // The match is by file name alone: an existing record with a non-blank Id is returned
            // and nothing is uploaded. An unreachable or failed check returns a blank IxrirexFile,
            // whose Id is blank, so the upload goes ahead.
            if (!string.IsNullOrWhiteSpace(duplicateCheckFile?.Id))
            {
                return duplicateCheckFile;
            }
            // The MIME type comes only from the extension, so ".mp4" maps to the video type
            // whatever the bytes hold.
            string mimeType = MimeTypeMap.GetMimeType(ext);
            // Forces multipart encoding so the file part and the "filename" field travel in one
            // form body.
            req.AlwaysMultipartFormData = true;
            req.AddFile("file", bytes, filename, mimeType);
            req.AddParameter("filename", filename);

            IRestResponse response = await EClient.ExecuteTaskAsync(req);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                FileUploadResponse uploadResult = serializer.DeserializeFromString<FileUploadResponse>(response.Content, Encoding.UTF8);
                // The upload reply is not the final result; SaveFile turns it into the IxrirexFile
                // returned to the caller.
                fileUploadResponse = await SaveFile(uploadResult);
            }
            return fileUploadResponse;
        }

        /// <summary>
        /// Asks the server for an existing file record by name; a blank IxrirexFile means none was
        /// found or the call failed.
        /// </summary>
        public async Task<IxrirexFile> FileDuplicateCheck(string filename)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new IxrirexFile();
                }
            }
            IxrirexFile file = new IxrirexFile();
            RestRequest req = new RestRequest("/fileduplicatecheck", Method.GET);
            req.AddQueryParameter("filename", filename);
            
            IRestResponse response = await EClient.ExecuteGetTaskAsync(req);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                file = serializer.DeserializeFromString<IxrirexFile>(response.Content, Encoding.UTF8);               
            }
            return file;
        }

        /// <summary>
        /// Pages through all songs; limit -1 and skip 0 are sent as they are, and what -1 means is
        /// left to the server.
        /// </summary>
        public async Task<ObservableCollection<Song>> GetSongs(long limit = -1L, long skip = 0L, bool onlyVideo = false, bool onlyVocal = false)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new ObservableCollection<Song>();
                }
            }
            ObservableCollection<Song> songs = new ObservableCollection<Song>();
            var j = new JObject();
            j.Add("limit", limit);
            j.Add("skip", skip);
            // onlyVideo wins when both flags are set. onlyVocal alone sends video:false, and
            // neither flag leaves "video" out. For example, GetSongs(20, 40, false, true) requests
            // "/song?{"limit":20,"skip":40,"video":false}".
            if (onlyVideo)
            {
                j.Add("video", true);
            }
            else if (onlyVocal)
            {
                j.Add("video", false);
            }
            RestRequest request = new RestRequest("/song?" + j.ToString(Formatting.None), Method.GET);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                songs = serializer.DeserializeFromString<ObservableCollection<Song>>(response.Content, Encoding.UTF8);
            }
            return songs;
        }

        /// <summary>
        /// Same paging and video filter as GetSongs, against the tag endpoint, optionally narrowed
        /// to one tag.
        /// </summary>
        public async Task<ObservableCollection<Song>> GetSongsByTag(string tag = null, long limit = -1L, long skip = 0L, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new ObservableCollection<Song>();
                }
            }
            ObservableCollection<Song> songs = new ObservableCollection<Song>();
            var j = new JObject();
            j.Add("limit", limit);
            j.Add("skip", skip);
            if (onlyVideo)
            {
                j.Add("video", true);
            }
            else if (onlyVocal)
            {
                j.Add("video", false);
            }
            // A null or empty tag leaves the key out, so the query is not narrowed to a tag.
            if (!string.IsNullOrEmpty(tag))
            {
                j.Add("tag", tag);
            }
            // By default only published songs are asked for; privateSongs true drops the filter
            // rather than asking for unpublished songs only.
            if (!privateSongs)
            {
                j.Add("published", true);
            }
            RestRequest request = new RestRequest("/songbytag?" + j.ToString(Formatting.None), Method.GET);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                songs = serializer.DeserializeFromString<ObservableCollection<Song>>(response.Content, Encoding.UTF8);
            }
            return songs;
        }

        /// <summary>
        /// Same as GetSongsByTag but narrowed by channel on the channel endpoint; an empty channel
        /// sends no channel key.
        /// </summary>
        public async Task<ObservableCollection<Song>> GetSongsByChannel(string channel, long limit = -1L, long skip = 0L, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new ObservableCollection<Song>();
                }
            }
            ObservableCollection<Song> songs = new ObservableCollection<Song>();
            var j = new JObject();
            j.Add("limit", limit);
            j.Add("skip", skip);
            if (onlyVideo)
            {
                j.Add("video", true);
            }
            else if (onlyVocal)
            {
                j.Add("video", false);
            }
            if (!string.IsNullOrEmpty(channel))
            {
                j.Add("channel", channel);
            }
            if (!privateSongs)
            {
                j.Add("published", true);
            }
            RestRequest request = new RestRequest("/songbychannel?" + j.ToString(Formatting.None), Method.GET);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                songs = serializer.DeserializeFromString<ObservableCollection<Song>>(response.Content, Encoding.UTF8);
            }
            return songs;
        }

        /// <summary>
        /// Songs linked to one media record, sent to the same "/song" endpoint as GetSongs with an
        /// extra "mediaid" key.
        /// </summary>
        public async Task<ObservableCollection<Song>> GetSongsByMedia(string mediaId, long limit = -1L, long skip = 0L, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new ObservableCollection<Song>();
                }
            }
            ObservableCollection<Song> songs = new ObservableCollection<Song>();
            var j = new JObject();
            // Unlike tag and channel, the media id is added even when empty.
            j.Add("mediaid", mediaId);
            j.Add("limit", limit);
            j.Add("skip", skip);
            if (onlyVideo)
            {
                j.Add("video", true);
            }
            else if (onlyVocal)
            {
                j.Add("video", false);
            }
            if (!privateSongs)
            {
                j.Add("published", true);
            }
            RestRequest request = new RestRequest("/song?" + j.ToString(Formatting.None), Method.GET);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                songs = serializer.DeserializeFromString<ObservableCollection<Song>>(response.Content, Encoding.UTF8);
            }
            return songs;
        }

        /// <summary>
        /// privateSongs defaults to true here, the reverse of the other song queries, so by default
        /// no "published" filter is sent and a user's unpublished songs come back too.
        /// </summary>
        public async Task<ObservableCollection<Song>> GetSongsByUser(string createdBy, long limit = -1L, long skip = 0L, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = true)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new ObservableCollection<Song>();
                }
            }
            ObservableCollection<Song> songs = new ObservableCollection<Song>();
            var j = new JObject();
            j.Add("createdBy", createdBy);
            j.Add("limit", limit);
            j.Add("skip", skip);
            if (onlyVideo)
            {
                j.Add("video", true);
            }
            else if (onlyVocal)
            {
                j.Add("video", false);
            }
            if (!privateSongs)
            {
                j.Add("published", true);
            }
            RestRequest request = new RestRequest("/songbyuser?" + j.ToString(Formatting.None), Method.GET);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                songs = serializer.DeserializeFromString<ObservableCollection<Song>>(response.Content, Encoding.UTF8);
            }
            return songs;
        }

        /// <summary>
        /// Pages through notifications with the same limit and skip scheme as the song queries; no
        /// user key is sent.
        /// </summary>
        public async Task<ObservableCollection<Notification>> GetNotifications(long limit = -1L, long skip = 0L)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new ObservableCollection<Notification>();
                }
            }
            ObservableCollection<Notification> notifications = new ObservableCollection<Notification>();
            var j = new JObject();
            j.Add("limit", limit);
            j.Add("skip", skip);
            RestRequest request = new RestRequest("/notifications2?" + j.ToString(Formatting.None), Method.GET);
            IRestResponse response = await EClient.ExecuteGetTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
                notifications = serializer.DeserializeFromString<ObservableCollection<Notification>>(response.Content, Encoding.UTF8);
            }
            return notifications;
        }

        /// <summary>
        /// Posts a notification as JSON and returns the server's version of it, or a blank
        /// Notification when unreachable or refused.
        /// </summary>
        public async Task<Notification> SaveNotification(Notification notification)
        {
            if (!Device.RuntimePlatform.Equals(Device.Android) || !CrossConnectivity.Current.IsConnected)
            {
                bool isReachable = await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000);
                if (!isReachable)
                {
                    return new Notification();
                }
            }
            IJsonSerializer serializer = Resolver.Resolve<IJsonSerializer>();
            Notification returnNotification = new Notification();
            RestRequest request = new RestRequest("/notification", Method.POST);
            string jsonString = serializer.SerializeToString(notification, Encoding.UTF8);
            request.AddParameter("application/json", jsonString, ParameterType.RequestBody);
            IRestResponse response = await EClient.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                returnNotification = serializer.DeserializeFromString<Notification>(response.Content, Encoding.UTF8);
            }
            return returnNotification;
        }

        /// <summary>
        /// Event handler that only asks RestClientSupport to dismiss the login view when login is
        /// cancelled.
        /// </summary>
        private void OnLoginCancelled(object sender, EventArgs e)
        {
            RestClientSupport.DismissLoginView();
        }
    }
}
