using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Media.Abstractions;
using RestSharp;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Serialization;

namespace IXRIREX
{
    public partial class IxrirexRestClient : IIxrirexRestClient
    {
        public async Task<Like> DeleteLike(Like like)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new Like();

            var serializer = Resolver.Resolve<IJsonSerializer>();
            var returnLike = new Like();
            var Request = new RestRequest("/like", RestSharp.Method.DELETE);
            var källData = serializer.SerializeToString(like, Encoding.UTF8);
            Request.AddParameter("application/json", källData, ParameterType.RequestBody);
            var Response = await EClient.ExecuteTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                returnLike = serializer.DeserializeFromString<Like>(Response.Content, Encoding.UTF8);
            }
            return returnLike;
        }

        public async Task<ObservableCollection<Like>> GetLikesByMedia(string mediaId)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Like>();

            var likes = new ObservableCollection<Like>();
            var Request = new RestRequest("/like2?{\"mediaid\":\"" + mediaId + "\"}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                likes = serializer.DeserializeFromString<ObservableCollection<Like>>(Response.Content, Encoding.UTF8);
            }
            return likes;
        }

        public async Task<Like> GetLikesCountByMedia(string mediaId)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new Like();

            var like = new Like();
            var Request = new RestRequest("/likecounts2?{\"mediaid\":\"" + mediaId + "\"}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                like = serializer.DeserializeFromString<Like>(Response.Content, Encoding.UTF8);
            }
            return like;
        }

        public async Task<ObservableCollection<Like>> GetLikesByUser(string userId)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Like>();

            var likes = new ObservableCollection<Like>();
            var Request = new RestRequest("/like2?{\"userid\":\"" + userId + "\"}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                likes = serializer.DeserializeFromString<ObservableCollection<Like>>(Response.Content, Encoding.UTF8);
            }
            return likes;
        }

        public async Task<ObservableCollection<Media>> GetSearchResults(string criteria, int limit = 5)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Media>();

            var searchResults = new ObservableCollection<Media>();
            var Request = new RestRequest("/mediasearch?{\"search\":\"" + WebUtility.UrlEncode(criteria) + "\"," +
            "\"project\":{\"title\":1,\"description\":1,\"tags\":1,\"genres\":1,\"createdBy\":1,\"image\":1,\"stream\":1,\"score\":{\"$meta\":\"textScore\"}}," +
            "\"limit\":" + limit + "}", RestSharp.Method.GET);
            var uriStr = EClient.BuildUri(Request).ToString();
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                searchResults = serializer.DeserializeFromString<ObservableCollection<Media>>(Response.Content, Encoding.UTF8);
            }
            return searchResults;
        }

        public async Task<ObservableCollection<Tag>> GetTagSearchResults(string criteria, int limit = 5)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Tag>();

            var searchResults = new ObservableCollection<Tag>();
            var Request = new RestRequest("/tagsearch?{\"search\":\"" + WebUtility.UrlEncode(criteria.Trim()) + "\"," + "\"limit\":" + limit + "}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                searchResults = serializer.DeserializeFromString<ObservableCollection<Tag>>(Response.Content, Encoding.UTF8);
            }
            return searchResults;
        }

        public async Task<ObservableCollection<User>> GetUsersSearchResults(string criteria, int limit = 5)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<User>();

            var searchResults = new ObservableCollection<User>();
            var Request = new RestRequest("/userssearch?{\"search\":\"" + WebUtility.UrlEncode(criteria.Trim()) + "\"," + "\"limit\":" + limit + "}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                searchResults = serializer.DeserializeFromString<ObservableCollection<User>>(Response.Content, Encoding.UTF8);
            }
            return searchResults;
        }

        public async Task<ObservableCollection<Channel>> GetChannelSearchResults(string criteria, int limit = 5)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Channel>();

            var searchResults = new ObservableCollection<Channel>();
            var Request = new RestRequest("/channelsearch2?{\"search\":\"" + WebUtility.UrlEncode(criteria.Trim()) + "\"," + "\"limit\":" + limit + "}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                searchResults = serializer.DeserializeFromString<ObservableCollection<Channel>>(Response.Content, Encoding.UTF8);
            }
            return searchResults;
        }


        public async Task<ObservableCollection<Media>> WhatsHot()
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Media>();

            return await this.GetRandomMedia(1);
        }

        public async Task<User> GetUser(string Id)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new User();

            var user = new User();
            if (string.IsNullOrWhiteSpace(Id)) return user;
            var Request = new RestRequest("/userwithfollowers?{\"_id\":\"{id}\"}", RestSharp.Method.GET);
            Request.AddUrlSegment("id", Id);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                user = serializer.DeserializeFromString<User>(Response.Content, Encoding.UTF8);
                //hold current users in memory
                IxrirexConstants.CURRENT_USER = user;
            }
            return user;
        }

        public async Task<User> GetUserMeta(string Id)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new User();

            var user = new User();
            var Request = new RestRequest("/usermeta", RestSharp.Method.GET);
            Request.AddQueryParameter("id", Id);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                user = serializer.DeserializeFromString<User>(Response.Content, Encoding.UTF8);
            }
            return user;
        }

        public async Task<ObservableCollection<FeedItem>> GetMediaByUser(string Id, long limit = -1, long skip = 0)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<FeedItem>();

            var feedList = new ObservableCollection<FeedItem>();
            var Request = new RestRequest($"/mediabyuser?{{\"userid\":\"{Id}\",\"limit\":{limit},\"skip\":{skip}}}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                var mediaItems = serializer.DeserializeFromString<ObservableCollection<Media>>(Response.Content, Encoding.UTF8);
                foreach (var o in mediaItems) feedList.Add(o.ToFeedItem());
            }
            return feedList;
        }

        public async Task<ObservableCollection<Genre>> GetGenres()
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Genre>();

            var genres = new ObservableCollection<Genre>();
            var Request = new RestRequest("/genre?status=true", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                genres = serializer.DeserializeFromString<ObservableCollection<Genre>>(Response.Content, Encoding.UTF8);
            }
            return genres;
        }

        public async Task<ObservableCollection<Tag>> GetTags(int limit = 8, int days = 1)
        {
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Tag>();

            var tags = new ObservableCollection<Tag>();
            var Request = new RestRequest(@"/tagsghot?&limit=" + limit + @"&days=" + days, RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                tags = serializer.DeserializeFromString<ObservableCollection<Tag>>(Response.Content, Encoding.UTF8);
            }
            return tags;
        }

        public async Task<ObservableCollection<Tag>> GetRandomTags()
        {
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Tag>();

            var tags = new ObservableCollection<Tag>();
            var Request = new RestRequest(@"/randomtags", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                tags = serializer.DeserializeFromString<ObservableCollection<Tag>>(Response.Content, Encoding.UTF8);
            }
            return tags;
        }

        // Duplicate copy, kept out: GetUsers in IXRIREX_BE-master_ALL_PROJ_MERGED_/ixrirex.android/IxrirexRestClient.cs (cached) is built instead.
#if IXRIREX_DUPLICATE_COPY
        public async Task<ObservableCollection<User>> GetUsers()
        {
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<User>();

            var users = new ObservableCollection<User>();
            var Request = new RestRequest(@"/users", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                users = serializer.DeserializeFromString<ObservableCollection<User>>(Response.Content, Encoding.UTF8);
            }
            return users;
        }
#endif

        public async Task<ObservableCollection<Media>> GetRandomMedia(long rnd = 0)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Media>();

            var medias = new ObservableCollection<Media>();
            var Request = new RestRequest(@"/randommedia?{""size"":" + rnd + "}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                medias = serializer.DeserializeFromString<ObservableCollection<Media>>(Response.Content, Encoding.UTF8);
            }
            return medias;
        }

        public async Task<ObservableCollection<FeedItem>> GetMediaByTag(string tag, long limit = -1, long skip = 0)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<FeedItem>();

            var feedList = new ObservableCollection<FeedItem>();
            var Request = new RestRequest($"/mediabytag2?{{\"tag\":\"{tag}\",\"limit\":{limit},\"skip\":{skip}}}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                var mediaItems = serializer.DeserializeFromString<ObservableCollection<Media>>(Response.Content, Encoding.UTF8);
                foreach (var o in mediaItems) feedList.Add(o.ToFeedItem());
            }
            return feedList;
        }

        public async Task<MediaImage> UploadImage(MediaFile file)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new MediaImage();

            var ixrirexFile = await UploadFile(file.Path);
            var newFile = new MediaImage(ixrirexFile);
            var fileInfo = await GetFileInfo(newFile.Filename);
            try
            {
                newFile.Width = int.Parse(fileInfo["Width"]?.ToString());
                newFile.Height = int.Parse(fileInfo["Height"]?.ToString());
            }
            catch (Exception)
            {
            }
            return newFile;
        }

        public async Task<MediaStream> UploadMedia(MediaFile file)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new MediaStream();

            var ixrirexFile = await UploadFile(file.Path);
            var newFile = new MediaStream(ixrirexFile);
            var fileInfo = await GetFileInfo(newFile.Filename);
            try
            {
                newFile.Duration = double.Parse(fileInfo["Duration"]?.ToString());
            }
            catch (Exception)
            {
            }
            return newFile;
        }

        private async Task<IxrirexFile> SaveFile(FileUploadResponse file)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new IxrirexFile();

            var serializer = Resolver.Resolve<IJsonSerializer>();
            var returnFile = new IxrirexFile();
            var Request = new RestRequest("/files", RestSharp.Method.POST);
            string källData = serializer.SerializeToString(file, Encoding.UTF8);
            Request.AddParameter("application/json", källData, ParameterType.RequestBody);
            var Response = await EClient.ExecuteTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                returnFile = serializer.DeserializeFromString<IxrirexFile>(Response.Content, Encoding.UTF8);
            }
            return returnFile;
        }

        private async Task<Dictionary<string, string>> GetFileInfo(string filename)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new Dictionary<string, string>();

            var Request = new RestRequest(@"/getfileinfo", RestSharp.Method.GET);
            Request.AddParameter("filename", filename);
            var Response = await EClient.ExecuteTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                return serializer.DeserializeFromString<Dictionary<string, string>>(Response.Content, Encoding.UTF8);
            }
            return new Dictionary<string, string>();
        }

        // Duplicate copy, kept out: GetChannels in IXRIREX_BE-master_ALL_PROJ_MERGED_/ixrirex.android/IxrirexRestClient.cs (cached) is built instead.
#if IXRIREX_DUPLICATE_COPY
        public async Task<ObservableCollection<Channel>> GetChannels()
        {
            if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android") && CrossConnectivity.Current.IsConnected && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<Channel>();

            var channels = new ObservableCollection<Channel>();
            var Request = new RestRequest(@"/channels", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                channels = serializer.DeserializeFromString<ObservableCollection<Channel>>(Response.Content, Encoding.UTF8);
            }
            return channels;
        }
#endif

        public async Task<ObservableCollection<FeedItem>> GetMediaByChannel(string channel, long limit = -1, int skip = 0)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return new ObservableCollection<FeedItem>();

            var feedList = new ObservableCollection<FeedItem>();
            var Request = new RestRequest($"/mediabychannel2?{{\"limit\":{limit},\"skip\":{skip},\"channel\":\"{channel}\"}}", RestSharp.Method.GET);
            var Response = await EClient.ExecuteGetTaskAsync(Request);
            if (Response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var serializer = Resolver.Resolve<IJsonSerializer>();
                var mediaItems = serializer.DeserializeFromString<ObservableCollection<Media>>(Response.Content, Encoding.UTF8);
                foreach (var o in mediaItems) feedList.Add(o.ToFeedItem());
            }
            return feedList;
        }
        public async Task<bool> SendSingleDownloadLink(string id, string title, string username, string email)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected) && !(await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))) return false;

            var Request = new RestRequest("/sendlink");
            JObject @object = new JObject();
            @object.Add("id", id);
            @object.Add("title", title);
            @object.Add("username", username);
            @object.Add("to", email);

            Request.AddParameter("application/json", @object.ToString(), ParameterType.RequestBody);

            var rsponse = await EClient.ExecutePostTaskAsync(Request);
            if (rsponse.StatusCode == HttpStatusCode.OK) return true;
            return false;
        }
    }
}
