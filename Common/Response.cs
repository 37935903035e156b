using System.Net;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// The answer of one HTTP request: the status and the parsed JSON body (null when the body is no JSON object).
    /// </summary>
    public class Response
    {
        public HttpStatusCode code { get; set; }
        public JObject result { get; set; }
    }
}
