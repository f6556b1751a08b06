/*
 * Contract for cookies: Init and SaveAllCookies are asynchronous, while reading and clearing
 * System.Net cookies are synchronous.
 */
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXRIREX
{
    public interface ICookieService
    {
        Task Init();
        Task SaveAllCookies();
        List<Cookie> GetCookies();
        void ClearCookies();
    }
}
