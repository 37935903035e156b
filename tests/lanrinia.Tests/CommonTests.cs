/*
 * Tests the Common helpers that need neither the database nor the cloud: how HttpTaskService
 * answers when no server listens, how BeanUtils converts JSON nulls and numbers, and how MyMath
 * rounds.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrinia.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS choose an unused port, which is read back and released,
        /// so the request below finds no listener.
        /// </summary>
        private static int freePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void HttpTaskServiceAnswers408WhenNothingListens()
        {
            Response none = HttpTaskService.getDataSync("http://127.0.0.1:" + freePort() + "/");
            // A connection that fails is reported as 408 in Response.code rather than thrown.
            Assert.Equal(HttpStatusCode.RequestTimeout, none.code);
        }

        [Fact]
        public void JsonNullBecomesDBNullAndNumbersKeepTheirKind()
        {
            DataTable dt = BeanUtils.JArrayToDataTable(JArray.Parse("[{\"status\":null,\"orderId\":\"o1\"},{\"status\":2,\"totalPrice\":12.5}]"));
            Assert.Equal(DBNull.Value, dt.Rows[0]["status"]);
            // The first object has no totalPrice at all, yet its row still gets the column (from
            // the second object), holding DBNull.
            Assert.Equal(DBNull.Value, dt.Rows[0]["totalPrice"]);
            Assert.Equal(2, dt.Rows[1]["status"]);
            var dic = BeanUtils.Json2Dic(JObject.Parse("{\"isPaying\":false,\"v\":5000000000,\"money\":1.5,\"n\":null}"));
            Assert.Equal(false, dic["isPaying"]);
            // 5000000000 does not fit an int, so the value comes back as a long.
            Assert.Equal(5000000000L, dic["v"]);
            Assert.Equal(1.5m, dic["money"]);
            Assert.Null(dic["n"]);
        }

        [Fact]
        public void MyMathRoundsAsTheCallersSay()
        {
            // a member price cuts off past two decimals (12.35 x 0.88 = 10.868), it does not round
            Assert.Equal(10.86m, MyMath.RoundFloor(12.35m * 0.88m));
            Assert.Equal(2.34m, MyMath.RoundFloor("2.349"));
            // halves go away from zero, not to the even digit
            Assert.Equal(12.3m, MyMath.Round(12.25m, 1));
            Assert.Equal(0.125m, MyMath.Round("0.1245", 3));
        }
    }
}
