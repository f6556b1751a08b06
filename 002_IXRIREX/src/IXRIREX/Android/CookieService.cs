/*
 * Keeps the cookie jar in Akavache's UserAccount cache under one key. Init copies saved cookies
 * into UserInfo.CookieContainer, SaveAllCookies writes the whole jar back, and ClearCookies
 * removes the saved entry but leaves the in-memory jar as it is. Cookies from a previous start
 * exist only after Init has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using IXRIREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(CookieService))]
namespace IXRIREX.Droid
{
    /// <summary>Keeps the REST client's cookies (its jar, UserInfo.CookieContainer) across starts, in the user's account cache.</summary>
    public class CookieService : ICookieService
    {
        const string CookiesKey = "cookies";

        public async Task Init()
        {
            try
            {
                // GetObject throws KeyNotFoundException when nothing was ever stored, and that
                // case is treated as an empty jar.
                foreach (var cookie in await BlobCache.UserAccount.GetObject<List<Cookie>>(CookiesKey))
                {
                    UserInfo.CookieContainer.Add(cookie);
                }
            }
            catch (KeyNotFoundException)
            {
                // none saved yet
            }
        }

        public async Task SaveAllCookies()
        {
            await BlobCache.UserAccount.InsertObject(CookiesKey, UserInfo.CookieContainer.GetAllCookies().ToList());
        }

        public List<Cookie> GetCookies()
        {
            // Returns only the cookies the jar would send to the API's URL, not the whole jar.
            return UserInfo.CookieContainer.GetCookies(new Uri(IxrirexConstants.IXRIREX_API_URL)).ToList();
        }

        public void ClearCookies()
        {
            BlobCache.UserAccount.InvalidateObject<List<Cookie>>(CookiesKey);
        }
    }
}
