/*
 * Handles the Android side of login: it pushes and pops a login page on the app's shared
 * navigation page and runs a Twitter OAuth 1.0a sign-in. Both login methods first look in
 * Akavache's UserAccount store for a token under the TWITTER key. With none cached, they open
 * Xamarin.Auth's authenticator activity; on success, they store the account properties as a JSON
 * token tagged with the Twitter service. Once a token exists, they await the client's
 * CreateOrLoginUser and report true.
 */
using System;
using Akavache;
using IXRIREX;
using IXRIREX.Droid;
using Newtonsoft.Json.Linq;
using Xamarin.Auth;
using System.Reactive.Linq;
using XLabs.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(IxrirexRestClientSupport))]
namespace IXRIREX.Droid
{
    public class IxrirexRestClientSupport : IIxrirexRestClientSupport
    {
        public IxrirexRestClientSupport()
        {
            
        }

        /// <summary>
        /// The pop is queued on the main thread, so this returns before the page is removed.
        /// </summary>
        public void DismissLoginView()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
            });
        }

        /// <summary>
        /// Pushes p on the main thread and returns immediately, before the push completes.
        /// </summary>
        public void PresentLoginView(Xamarin.Forms.Page p)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(p);
            });
        }

        public async System.Threading.Tasks.Task<bool> ExecuteTwitterLogin(IIxrirexRestClient client)
        {
            bool isLoggedIn = false;
            // Set by the Completed handler so the method can wait for the external sign-in
            // activity to end; the bool result itself is never read.
            var authCompletion = new System.Threading.Tasks.TaskCompletionSource<bool>();
            JObject token = null;
            try
            {
                // A missing key makes GetObject throw, so the catch leaves token null and the flow
                // falls through to interactive login.
                token = await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.TWITTER);
            }
            catch (Exception)
            {
                // thrown when the token is not cached
            }

            if (token == null)
            {
                // The authenticator watches for navigation to the callback URL, the API host's
                // oauth_receiver page, to finish the flow.
                OAuth1Authenticator auth = new OAuth1Authenticator(
                    consumerKey: IxrirexConstants.TWITTER_CONSUMER_KEY,
                    consumerSecret: IxrirexConstants.TWITTER_CONSUMER_SECRET,
                    requestTokenUrl: new Uri("https://api.twitter.com/oauth/request_token"),
                    authorizeUrl: new Uri("https://api.twitter.com/oauth/authorize"),
                    accessTokenUrl: new Uri("https://api.twitter.com/oauth/access_token"),
                    callbackUrl: new Uri(IxrirexConstants.IXRIREX_API_URL + "/oauth_receiver.html"));

                // Raised when sign-in succeeds, fails or is cancelled. token is captured by this
                // closure, so setting it here is what the check after the await sees.
                auth.Completed += async (s, eventArgs) =>
                {
                    if (eventArgs.IsAuthenticated)
                    {
                        if (eventArgs.Account != null && eventArgs.Account.Properties != null)
                        {

                            token = new JObject();
                            foreach (var item in eventArgs.Account.Properties)
                            {
                                token.Add(item.Key, item.Value);
                            }
                            // Tags the token with the enum name, "Twitter", so stored tokens
                            // record their provider.
                            token["service"] = ServiceType.Twitter.ToString();
                            // Caching under the TWITTER key lets later calls skip the browser flow
                            // entirely.
                            await BlobCache.UserAccount.InsertObject(IxrirexConstants.TWITTER, token);
                        }
                        else
                        {
                            isLoggedIn = false;
                        }
                    }
                    // Success and failure both dismiss the login view and release the waiting
                    // method; on failure token stays null and the method returns false.
                    DismissLoginView();
                    // TrySetResult does not throw if Completed is raised more than once.
                    authCompletion.TrySetResult(true);
                };


                var ui = auth.GetUI(global::Android.App.Application.Context);
                // Android requires the NewTask flag when starting an activity from the application
                // context rather than from an Activity.
                ui.AddFlags(global::Android.Content.ActivityFlags.NewTask);
                global::Android.App.Application.Context.StartActivity(ui);
                // Suspends until the Completed handler runs, so the token check below sees the
                // result of the sign-in.
                await authCompletion.Task;
            }
            // Reached with either a cached or a freshly stored token; the server-side user is
            // created or logged in before success is reported.
            if (token != null)
            {
                await client.CreateOrLoginUser();
                isLoggedIn = true;
            }
            return isLoggedIn;
        }
        /// <summary>
        /// Follows the ExecuteTwitterLogin flow without waiting. After starting the authenticator
        /// it goes straight to the token check, so with no cached token it returns false while
        /// sign-in continues. The Completed handler still caches any token for a later call.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Temp_ExecuteTwitterLogin(IIxrirexRestClient client)
        {
            bool isLoggedIn = false;
            JObject token = null;
            try
            {
                token = await BlobCache.UserAccount.GetObject<JObject>(IxrirexConstants.TWITTER);
            }
            catch (Exception)
            {
                // thrown when the token is not cached
            }

            if (token == null)
            {
                OAuth1Authenticator auth = new OAuth1Authenticator(
                    consumerKey: IxrirexConstants.TWITTER_CONSUMER_KEY,
                    consumerSecret: IxrirexConstants.TWITTER_CONSUMER_SECRET,
                    requestTokenUrl: new Uri("https://api.twitter.com/oauth/request_token"),
                    authorizeUrl: new Uri("https://api.twitter.com/oauth/authorize"),
                    accessTokenUrl: new Uri("https://api.twitter.com/oauth/access_token"),
                    callbackUrl: new Uri(IxrirexConstants.IXRIREX_API_URL + "/oauth_receiver.html"));

                auth.Completed += async (s, eventArgs) =>
                {
                    if (eventArgs.IsAuthenticated)
                    {
                        if (eventArgs.Account != null && eventArgs.Account.Properties != null)
                        {

                            token = new JObject();
                            foreach (var item in eventArgs.Account.Properties)
                            {
                                token.Add(item.Key, item.Value);
                            }
                            token["service"] = ServiceType.Twitter.ToString();
                            await BlobCache.UserAccount.InsertObject(IxrirexConstants.TWITTER, token);
                        }
                        else
                        {
                            isLoggedIn = false;
                        }
                    }
                    DismissLoginView();
                };


                var ui = auth.GetUI(global::Android.App.Application.Context);
                global::Android.App.Application.Context.StartActivity(ui);
            }
            if (token != null)
            {
                await client.CreateOrLoginUser();
                isLoggedIn = true;
            }
            return isLoggedIn;
        }
    }
}
