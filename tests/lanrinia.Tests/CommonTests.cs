using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrinia.Tests
{
    public class CommonTests
    {
        private static int freePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // answers one request with the given status and body
        private static string serveOnce(int status, string body)
        {
            string prefix = "http://127.0.0.1:" + freePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                byte[] data = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
                listener.Stop();
            });
            return prefix;
        }

        [Fact]
        public void HttpTaskServiceUnwrapsTheLanEnvelope()
        {
            string url = serveOnce(200, "{\"content\":\"{\\\"items\\\":[{\\\"name\\\":\\\"Coca Cola\\\"}],\\\"t\\\":\\\"2026-12-13 17:15:52\\\"}\"}");
            Response r = HttpTaskService.postDataSync(url, new JObject { { "a", 1 } }, HttpVerb.POST);
            Assert.Equal(HttpStatusCode.OK, r.code);
            Assert.Equal("Coca Cola", (string)r.result["items"][0]["name"]);
            Assert.Equal(JTokenType.String, r.result["t"].Type);
        }

        [Fact]
        public void HttpTaskServiceHandsErrMsgAndStatusToTheErrorCallback()
        {
            string url = serveOnce(400, "{\"errMsg\":\"密码错误\"}");
            HttpStatusCode code = 0;
            string msg = null;
            ManualResetEvent done = new ManualResetEvent(false);
            HttpTaskService.getData(url, r => done.Set(), (c, m) => { code = c; msg = m; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal(HttpStatusCode.BadRequest, code);
            Assert.Equal("密码错误", msg);

            // nothing listens: no network
            Response none = HttpTaskService.getDataSync("http://127.0.0.1:" + freePort() + "/");
            Assert.Equal(HttpStatusCode.RequestTimeout, none.code);
        }

        [Fact]
        public void JsonNullBecomesDBNullAndNumbersKeepTheirKind()
        {
            DataTable dt = BeanUtils.JArrayToDataTable(JArray.Parse("[{\"status\":null,\"orderId\":\"o1\"},{\"status\":2,\"totalPrice\":12.5}]"));
            Assert.Equal(DBNull.Value, dt.Rows[0]["status"]);
            Assert.Equal(DBNull.Value, dt.Rows[0]["totalPrice"]);
            Assert.Equal(2, dt.Rows[1]["status"]);
            var dic = BeanUtils.Json2Dic(JObject.Parse("{\"isPaying\":false,\"v\":5000000000,\"money\":1.5,\"n\":null}"));
            Assert.Equal(false, dic["isPaying"]);
            Assert.Equal(5000000000L, dic["v"]);
            Assert.Equal(1.5m, dic["money"]);
            Assert.Null(dic["n"]);
        }

        [Fact]
        public void MyMathRoundsAsTheCallersSay()
        {
            Assert.Equal(11.00m, MyMath.RoundFloor(12.50m * 0.88m));
            Assert.Equal(12.34m, MyMath.RoundFloor("012.34"));
            Assert.Equal(3.5m, MyMath.Round(3.46m, 1));
            Assert.Equal(2.468m, MyMath.Round(12.34m / 5.00m, 3));
        }
    }
}
