using System;
using System.Threading.Tasks;
using RestSharp;
using TwinTechs;
using XLabs.Ioc;
using XLabs.Serialization;
using Xamarin.Auth;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using Akavache;
using System.Reactive.Linq;
using Plugin.Connectivity;
using System.Reactive.Subjects;
using System.Reactive;

namespace IXRIREX
{
    public partial class IxrirexRestClient : IIxrirexRestClient
    {
        // Duplicate copy, kept out: GetHotBeats in IXRIREX.Droid/Core/Services/IxrirexRestClient.cs is built instead.
#if IXRIREX_DUPLICATE_COPY
        public async Task<ObservableCollection<FeedItem>> GetHotBeats(long limit, long skip)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected)
                && !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new ObservableCollection<FeedItem>();
            }

            var req = new RestRequest("/hotbeats?{\"limit\":" + limit + ",\"skip\":" + skip + "}", Method.GET);
            var url = EClient.BuildUri(req).ToString();
            var urlSubj = BlobCache.Secure.GetOrFetchObject<ObservableCollection<FeedItem>>(url, async () =>
            {

                return new ObservableCollection<FeedItem>();
            },
            DateTimeOffset.Now.AddMinutes(0));

            return await urlSubj;
        }
#endif

        public async Task<ObservableCollection<User>> GetTopProducers(long limit, long skip)
        {
            if ((!Xamarin.Forms.Device.RuntimePlatform.Equals("Android") || !CrossConnectivity.Current.IsConnected)
                && !await CrossConnectivity.Current.IsReachable(IxrirexConstants.IXRIREX_API_HOST, 3000))
            {
                return new ObservableCollection<User>();
            }

            var req = new RestRequest("/topproducers?{\"limit\":" + limit + ",\"skip\":" + skip + "}", Method.GET);
            var url = EClient.BuildUri(req).ToString();
            var urlSubj = BlobCache.Secure.GetOrFetchObject<ObservableCollection<User>>(url, async () =>
            {
                try
                {
                    var resp = await EClient.ExecuteTaskAsync(req);
                    if (resp.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var t = Resolver.Resolve<IJsonSerializer>().DeserializeFromString<ObservableCollection<User>>(resp.Content);
                        for (int i = 0; i < t.Count; i++)
                        {
                            t[i].Idx = i + 1;
                        }
                        return t;
                    } 
                }
                catch (Exception)
                { }
                return new ObservableCollection<User>();
            },
            DateTimeOffset.Now.AddMinutes(0));

            return await urlSubj;
        }

        async void oauth_Completed(object sender, AuthenticationCompleteEventArgs e)
        {
            await CookieService.SaveAllCookies();

            RestClientSupport.DismissLoginView();

            if (e.IsAuthenticated)
            {
                if (e.Service == ServiceType.Google)
                {
                    JObject test = new JObject();
                    test["value"] = "yes";

                    await BlobCache.UserAccount.InsertObject(IxrirexConstants.GOOGLE, test, TimeSpan.FromDays(30));
                    await CreateOrLoginUser();
                }
                else if (e.Service == ServiceType.Facebook)
                {
                    JObject test = new JObject();
                    test["value"] = "yes";

                    await BlobCache.UserAccount.InsertObject(IxrirexConstants.FACEBOOK, test, TimeSpan.FromDays(30));
                    await CreateOrLoginUser();
                } else if (e.Service == ServiceType.Twitter) {
                    JObject test = new JObject();
                    test["value"] = "yes";

                    await BlobCache.UserAccount.InsertObject(IxrirexConstants.TWITTER, test, TimeSpan.FromDays(30));
                    await CreateOrLoginUser();
                }
            }
        }

    }
}
