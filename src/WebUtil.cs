/*
 * Fetches a URL over HTTP, passing in at most one cookie and handing at most one back. GetPage
 * sends a GET or POST with no body, replaces the caller's cookie with the first cookie held for
 * the request URI, and can read the body as UTF-8.
 */
using System;
using System.Text;
using System.Net;
using System.Web;
using System.IO;

namespace PlurkApi
{
    public class WebUtil
    {
        /// <summary>
        /// On any failure it writes the message to the console and returns an empty string, the
        /// same result as waitContent false.
        /// </summary>
        public string GetPage(string url, string method, ref Cookie cookie, bool waitContent)
        {
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.ContentType = "application/x-www-form-urlencoded";
                request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US; rv:1.9.0.11) Gecko/2009060215 Firefox/3.0.11 GTB5 (.NET CLR 3.5.30729)";
                // A new container is made on each call, so only the cookie passed in is sent.
                request.CookieContainer = new CookieContainer();
                if (cookie != null)
                {
                    request.CookieContainer.Add(cookie);
                }
                // Null, empty or any casing of "get" selects GET; any other value selects POST.
                request.Method = string.IsNullOrEmpty(method) || string.Compare(method, "get", true) == 0 ? WebRequestMethods.Http.Get : WebRequestMethods.Http.Post;
                // No body is written, so any parameters must travel in the URL.
                request.ContentLength = 0;
                response = (HttpWebResponse)request.GetResponse();
                try
                {
                    // Indexing an empty collection throws, and the catch turns that into a null
                    // cookie.
                    cookie = request.CookieContainer.GetCookies(request.RequestUri)[0];
                }
                catch
                {
                    cookie = null;
                }
                if (waitContent)
                {
                    return new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }
}
