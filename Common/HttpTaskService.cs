using System;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// JSON over HTTP. The asynchronous calls answer on a pool thread: onSuccess for a 2xx status, otherwise
    /// onError with the status and the body's errMsg (or a readable text).
    /// </summary>
    public static class HttpTaskService
    {
        public static void getData(string url, Action<Response> onSuccess, Action<HttpStatusCode, string> onError)
        {
            ThreadPool.QueueUserWorkItem(o => answer(getDataSync(url), onSuccess, onError));
        }

        public static void postData(string url, JObject body, HttpVerb verb, Action<Response> onSuccess, Action<HttpStatusCode, string> onError)
        {
            ThreadPool.QueueUserWorkItem(o => answer(postDataSync(url, body, verb), onSuccess, onError));
        }

        public static Response getDataSync(string url)
        {
            return RestClient.send(url, HttpVerb.GET, null, RestClient.timeout);
        }

        public static Response postDataSync(string url, JObject body, HttpVerb verb)
        {
            return RestClient.send(url, verb, body, RestClient.timeout);
        }

        private static void answer(Response resp, Action<Response> onSuccess, Action<HttpStatusCode, string> onError)
        {
            if ((int)resp.code >= 200 && (int)resp.code < 300)
            {
                onSuccess?.Invoke(resp);
                return;
            }
            string msg = resp.result?["errMsg"]?.ToString();
            if (string.IsNullOrEmpty(msg))
                msg = resp.code == HttpStatusCode.RequestTimeout ? "网络连接失败，请检查网络" : "请求失败(" + (int)resp.code + ")";
            onError?.Invoke(resp.code, msg);
        }
    }
}
