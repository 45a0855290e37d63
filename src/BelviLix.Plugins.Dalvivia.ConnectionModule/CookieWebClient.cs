using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// A web client whose requests carry the cookies that the embedded browser holds for the given
    /// page, so that they run in the user's session. The browser's cookie store is WinINet's; where
    /// it does not exist (not on Windows) no cookies are sent.
    /// </summary>
    public class CookieWebClient : WebClient
    {
        private const int INTERNET_COOKIE_HTTPONLY = 0x2000;
        private readonly string url;

        public CookieWebClient(string url)
        {
            this.url = url;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            string cookies = GetBrowserCookies();
            if (!string.IsNullOrEmpty(cookies))
            {
                request.Headers.Add(HttpRequestHeader.Cookie, cookies);
            }
            return request;
        }

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, int flags, IntPtr reserved);

        private string GetBrowserCookies()
        {
            try
            {
                int size = 0;
                if (InternetGetCookieEx(url, null, null, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero) && size > 0)
                {
                    StringBuilder cookies = new StringBuilder(size);
                    if (InternetGetCookieEx(url, null, cookies, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                    {
                        return cookies.ToString();
                    }
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            return null;
        }
    }
}
