using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// A blocking JSON request over HTTP. A timeout or no network answers 408 (RequestTimeout).
    /// </summary>
    public class RestClient
    {
        private static readonly CookieContainer cookies = new CookieContainer();
        internal const int timeout = 15000;

        public string EndPoint { get; set; }
        public HttpVerb Method { get; set; }
        public JObject PostData { get; set; }
        public Response Response { get; private set; }

        public void MakeRequest()
        {
            Response = send(EndPoint, Method, PostData, timeout);
        }

        /// <summary>
        /// Whether the store's cloud back end (the cloudServer setting) answers at all.
        /// </summary>
        public static bool IsConnectInternet()
        {
            string server = AppSettingsUtils.Get("cloudServer");
            if (string.IsNullOrEmpty(server))
                return false;
            return send(server, HttpVerb.GET, null, 3000).code != HttpStatusCode.RequestTimeout;
        }

        /// <summary>
        /// The cookie goes with every later request to that server.
        /// </summary>
        public static void SetCookie(string server, string name, string value)
        {
            cookies.Add(new Uri(server), new Cookie(name, value));
        }

        internal static Response send(string url, HttpVerb verb, JObject body, int timeoutMs)
        {
            Response resp = new Response();
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = verb.ToString();
                req.Timeout = timeoutMs;
                req.ReadWriteTimeout = timeoutMs;
                req.CookieContainer = cookies;
                req.Accept = "application/json";
                if (verb != HttpVerb.GET)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body == null ? "{}" : body.ToString(Formatting.None));
                    req.ContentType = "application/json; charset=utf-8";
                    req.ContentLength = data.Length;
                    using (Stream s = req.GetRequestStream())
                        s.Write(data, 0, data.Length);
                }
                using (HttpWebResponse r = (HttpWebResponse)req.GetResponse())
                    read(r, resp);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (HttpWebResponse r = (HttpWebResponse)ex.Response)
                    read(r, resp);
            }
            catch (Exception)
            {
                resp.code = HttpStatusCode.RequestTimeout;
            }
            return resp;
        }

        private static void read(HttpWebResponse r, Response resp)
        {
            resp.code = r.StatusCode;
            using (StreamReader sr = new StreamReader(r.GetResponseStream(), Encoding.UTF8))
                resp.result = parse(sr.ReadToEnd());
            // the LAN API wraps its answer as {"content":"<json>"}
            if (resp.result != null && resp.result.Count == 1 && resp.result["content"] is JValue content && content.Type == JTokenType.String)
                resp.result = parse((string)content);
        }

        private static JObject parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.TrimStart()[0] != '{')
                return null;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }
    }
}
