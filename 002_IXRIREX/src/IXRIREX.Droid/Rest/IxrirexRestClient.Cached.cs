/*
 * Fetches users, channels, feedback questions, recent media and raw files from the REST API, and
 * caches the results in Akavache's UserAccount blob cache under the full request URL. Each method
 * first checks connectivity and, when offline, returns an empty result without reading or writing
 * the cache. The list methods build a RestRequest, derive the cache key from EClient.BuildUri, and
 * let GetOrFetchObject perform the HTTP call only when no unexpired entry exists. A non-200
 * response becomes a WebException, which the caller sees as an empty collection.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Text;
using Plugin.Connectivity;
using RestSharp;
using Akavache;
using XLabs.Ioc;
using XLabs.Serialization;
using Xamarin.Forms;
using TwinTechsFormsExample;
using RestSharp.Authenticators;
using System.Security.Cryptography.X509Certificates;

namespace IXRIREX
{
	public partial class IxrirexRestClient : IIxrirexRestClient
	{
		public async Task<ObservableCollection<User>> GetUsers()
		{
            // The check short-circuits. On Android with the connectivity flag set, no probe runs.
            // In every other case, including Android reporting no connection, the API host is
            // probed with a 3000 ms timeout.
            if((Device.RuntimePlatform.Equals(Device.Android) && CrossConnectivity.Current.IsConnected) || await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)){
                var req = new RestRequest("/users2", Method.GET);

                // The absolute URI, such as the base URL plus "/users2", is the cache key, so
                // entries are separated per endpoint and per query string.
                string apiUrl = EClient.BuildUri(req).ToString();
                return await BlobCache.UserAccount.GetOrFetchObject(apiUrl, async () => {
                    var response = await EClient.ExecuteTaskAsync(req);

                    if ((int)response.StatusCode == 200 )
                    {
                        var users = XLabs.Ioc.Resolver.Resolve<XLabs.Serialization.IJsonSerializer>().DeserializeFromString<ObservableCollection<User>>(response.Content, Encoding.UTF8);
                        return users;
                    }
                    // Throwing here, instead of returning, keeps GetOrFetchObject from storing a
                    // failed result. The outer Catch then returns an empty collection that is
                    // never cached, so the next call retries the request.
                    throw new WebException("Request failed with status " + response.StatusCode);
                }, DateTimeOffset.Now.AddMinutes(10)).Catch<ObservableCollection<User>, WebException>(ex => Observable.Return(new ObservableCollection<User>()));
            }
            return new ObservableCollection<User>();
		}

		public async Task<ObservableCollection<Channel>> GetChannels()
		{
            if((Device.RuntimePlatform.Equals(Device.Android) && CrossConnectivity.Current.IsConnected) || await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)){
                var req = new RestRequest("/channels2", Method.GET);

                string apiUrl = EClient.BuildUri(req).ToString();
                // Channels share the users pattern and its 10-minute absolute expiry.
                return await BlobCache.UserAccount.GetOrFetchObject(apiUrl, async () =>
                { 
                    var response = await EClient.ExecuteTaskAsync(req);

                    if ((int)response.StatusCode == 200 )
                    {
                        var channels = XLabs.Ioc.Resolver.Resolve<XLabs.Serialization.IJsonSerializer>().DeserializeFromString<ObservableCollection<Channel>>(response.Content, Encoding.UTF8);
                        return channels;
                    }
                    throw new WebException("Request failed with status " + response.StatusCode);
                }, DateTimeOffset.Now.AddMinutes(10)).Catch<ObservableCollection<Channel>, WebException>(ex => Observable.Return(new ObservableCollection<Channel>()));
            }
            return new ObservableCollection<Channel>();
		}

        public async Task<ObservableCollection<FeedbackQuestion>> GetQuestions()
        {
            if((Device.RuntimePlatform.Equals(Device.Android) && CrossConnectivity.Current.IsConnected) || await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)){
                var req = new RestRequest("/feedback-question", Method.GET);

                string apiUrl = EClient.BuildUri(req).ToString();
                // Questions are cached for one day instead of ten minutes, so a server change can
                // take up to a day to appear.
                return await BlobCache.UserAccount.GetOrFetchObject(apiUrl, async () => {
                    var response = await EClient.ExecuteTaskAsync(req);

                    if ((int)response.StatusCode == 200)
                    {
                        var questionCol = XLabs.Ioc.Resolver.Resolve<XLabs.Serialization.IJsonSerializer>().DeserializeFromString<ObservableCollection<FeedbackQuestion>>(response.Content, Encoding.UTF8);
                        return questionCol;
                    }
                    throw new WebException("Request failed with status " + response.StatusCode);
                }, DateTimeOffset.Now.AddDays(1)).Catch<ObservableCollection<FeedbackQuestion>, WebException>(ex => Observable.Return(new ObservableCollection<FeedbackQuestion>()));
            }
            return new ObservableCollection<FeedbackQuestion>();
        }

		public async Task<byte[]> GetFile(string url)
		{
            if((Device.RuntimePlatform.Equals(Device.Android) && CrossConnectivity.Current.IsConnected) || await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)){
                var getDataHeaders = new Dictionary<string, string>();

                var temp = "";

                // Cookies are joined as name=value pairs separated by "; ". For example, cookies
                // a=1 and b=2 give "a=1; b=2". With no cookies, the header is an empty string.
                foreach (Cookie cookie in GetAllCookies(CookieJar))
                {
                    temp = temp + (temp.Length > 0 ? "; " : "") + cookie.Name + "=" + cookie.Value;
                }

                getDataHeaders.Add("Cookie", temp);

                // DownloadUrl sends the Cookie header and caches the returned bytes under the
                // given url.
                return await BlobCache.UserAccount.DownloadUrl(url, getDataHeaders);
            }
            // When offline, the method returns a zero-length array rather than null.
            return new byte[0];
        }

		public async Task<ObservableCollection<FeedItem>> GetOldVideos(long limit, long skip)
		{
            if((Device.RuntimePlatform.Equals(Device.Android) && CrossConnectivity.Current.IsConnected) || await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000)){                
                var req = new RestRequest("/media-obj/recent", Method.GET);
                req.AddHeader("Content-Type", "application/json");
                // Because limit and skip become query parameters of the GET, each page gets its
                // own cache key. For example, limit=20 and skip=40 are cached apart from skip=0.
                req.AddParameter("limit", limit);
                req.AddParameter("skip", skip);

                string apiUrl = EClient.BuildUri(req).ToString();
                return await BlobCache.UserAccount.GetOrFetchObject(apiUrl, async () =>
                {
                    // Unlike the other fetchers, this one throws nothing. Any exception or non-200
                    // status falls through to an empty collection, which GetOrFetchObject then
                    // stores for ten minutes like a real page.
                    try
                    {
                        var response = await EClient.ExecuteTaskAsync(req);

                        if ((int)response.StatusCode == 200)
                        {
                            ObservableCollection<FeedItem> result = new ObservableCollection<FeedItem>();
                            ObservableCollection<Media> apiMedia = XLabs.Ioc.Resolver.Resolve<XLabs.Serialization.IJsonSerializer>().DeserializeFromString<ObservableCollection<Media>>(response.Content, Encoding.UTF8);
                            foreach (Media media in apiMedia)
                            {
                                // Each Media item is converted by Converter.ToFeedItem and kept in
                                // the order the server returned it.
                                result.Add(Converter.ToFeedItem(media));
                            }
                            return result;
                        }
                    }
                    catch (Exception e) { }
                    return new ObservableCollection<FeedItem>();
                }, DateTimeOffset.Now.AddMinutes(10));
            }
            return new ObservableCollection<FeedItem>();
		}
    }
}
