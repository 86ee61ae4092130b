using DataDownloader.Objects;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DataDownloader.Helpers
{
    /// <summary>
    ///     sends JSON messages to the order server over HTTP, directly or through the user's proxy
    /// </summary>
    class ConnectionHelper
    {
        /// <summary>
        ///     sends the message and returns the answer's body, an error status's body too; "BADPROXY"
        ///     when the proxy in use gave no answer, "" when the server gave none
        /// </summary>
        public string MakeHttpWebRequest(string url, ProxySettings proxySettings, string contentType, string method, string message, string appName)
        {
            string body;
            if (Send(url, proxySettings, contentType, method, message, appName, out body) != null)
            {
                return body;
            }
            return IsProxyInUse(proxySettings) ? "BADPROXY" : "";
        }

        /// <summary>
        ///     true when the server answers at all
        /// </summary>
        public bool CheckForConnectionToServer(string url, ProxySettings proxySettings, string contentType, string method, string appName)
        {
            string body;
            return Send(url, proxySettings, contentType, method, "{}", appName, out body) != null;
        }

        /// <summary>
        ///     true when a request through the proxy reaches the server
        /// </summary>
        public bool IsProxySettingsValid(string url, ProxySettings proxySettings)
        {
            string body;
            return IsProxyInUse(proxySettings) && Send(url, proxySettings, "application/json", "POST", "{}", "", out body) != null;
        }

        /// <summary>
        ///     sends the request and, when the server sends the file, writes the header line and
        ///     then the file's text to localFilePath
        /// </summary>
        public void DownloadFileToFolder(string url, ProxySettings proxySettings, string contentType, string method, string message, string appName,
                                         string localFilePath, string fileNameOnServer, string fileHeader)
        {
            string body;
            if (Send(url, proxySettings, contentType, method, message, appName, out body) == HttpStatusCode.OK)
            {
                File.WriteAllText(localFilePath, fileHeader + Environment.NewLine + body);
            }
            else
            {
                Console.WriteLine("*** WARNING: DOWNLOAD *** - " + fileNameOnServer + " was not sent by the server");
            }
        }

        private static bool IsProxyInUse(ProxySettings proxySettings)
        {
            return proxySettings != null && proxySettings.ProxySetting;
        }

        /// <summary>
        ///     the answer's status and body, or null when nothing answered
        /// </summary>
        private static HttpStatusCode? Send(string url, ProxySettings proxySettings, string contentType, string method, string message, string appName, out string body)
        {
            body = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.ContentType = contentType;
                request.UserAgent = appName;
                request.Proxy = IsProxyInUse(proxySettings) ? new WebProxy(proxySettings.ProxyAddress, proxySettings.ProxyPort) : null;

                byte[] data = Encoding.UTF8.GetBytes(message ?? "");
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    body = ReadBody(response);
                    return response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (HttpWebResponse response = (HttpWebResponse)e.Response)
                {
                    body = ReadBody(response);
                    return response.StatusCode;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("*** WARNING: CONNECTION *** - " + e.Message);
                return null;
            }
        }

        private static string ReadBody(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
