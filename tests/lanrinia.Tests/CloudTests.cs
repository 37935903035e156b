using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Common;
using lanrinia.DAO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrinia.Tests
{
    /// <summary>The cloud stand-in, in-process at the test setting cloudServer.</summary>
    public class CloudFixture : IDisposable
    {
        public CloudServer.Server server = new CloudServer.Server(AppSettingsUtils.Get("cloudServer"));

        public CloudFixture()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    [Collection("db")]
    public class CloudTests : IClassFixture<CloudFixture>
    {
        private readonly CloudServer.Server server;

        public CloudTests(CloudFixture fixture)
        {
            server = fixture.server;
        }

        private static (Response, HttpStatusCode, string) login(string mobile, string password)
        {
            Response ok = null;
            HttpStatusCode code = 0;
            string msg = null;
            ManualResetEvent done = new ManualResetEvent(false);
            new LoginService().doLogin(mobile, password, r => { ok = r; done.Set(); }, (c, m) => { code = c; msg = m; done.Set(); });
            Assert.True(done.WaitOne(15000));
            return (ok, code, msg);
        }

        private static Response pay(Dictionary<string, object> order)
        {
            RestClient rest = new RestClient { EndPoint = R.online_pay_url, Method = HttpVerb.POST, PostData = JObject.FromObject(order) };
            rest.MakeRequest();
            return rest.Response;
        }

        [Fact]
        public void DoLoginSignsTheCashierInAtTheCloud()
        {
            var (resp, _, _) = login("13800000001", "111111");
            Assert.NotNull(resp.result["$$storeList"]);
            Assert.Equal("U1002", R.user["_id"]);
            Assert.Equal("111111", R.user["password"]);
            Assert.Equal(R.LOGIN_TYPE_ONLINE, R.loginType);
            Assert.Equal("U1002", R.offlineSession["creator"]);

            var (none, code, msg) = login("13800000001", "wrong");
            Assert.Null(none);
            Assert.Equal(HttpStatusCode.BadRequest, code);
            Assert.False(string.IsNullOrEmpty(msg));
        }

        [Fact]
        public void UploadSendsAPaidOrderWithItsShiftAndCountsFailures()
        {
            login("13800000001", "111111");
            R.networkType = R.NETWORK_TYPE_ONLINE;
            string sessionId = (string)R.offlineSession["_id"];
            var order = new Dictionary<string, object> { { "status", 5 }, { "payType", 6 }, { "payMoney", 9.5m }, { "totalPrice", 9.5m },
                { "memberId", "-1" }, { "createTime", DateUtils.ConvertDataTimeLong(DateTime.Now) } };
            BaseDAO.insert(BaseDAO.ORDER_INFO, order);
            string orderId = (string)order["_id"];
            BaseDAO.insert(BaseDAO.ORDER_ITEM, new Dictionary<string, object> { { "orderId", orderId }, { "productId", "P001" }, { "productNo", "6901" },
                { "name", "可口 可乐" }, { "count", 2m }, { "price", 4.75m }, { "itemPrice", 9.5m } });
            BaseDAO.insert(BaseDAO.OFFLINE_SESSION_ORDER, new Dictionary<string, object> { { "orderId", orderId }, { "sessionId", sessionId } });

            UploadDataService.StartUploadData();
            JObject uploaded = server.getUpload("OrderInfo", orderId);
            Assert.Equal("可口 可乐", (string)uploaded["orderItems"][0]["name"]);
            Assert.Equal(9.5m, (decimal)uploaded["payMoney"]);
            Assert.NotNull(server.getUpload("OfflineSession", sessionId));
            Assert.Equal(1, BaseDAO.getById(BaseDAO.ORDER_INFO, orderId)["uploadStatus"]);

            // the cloud does not answer: the order waits, one try counted
            string url = R.upload_data_url;
            R.upload_data_url = "http://127.0.0.1:1/api/upload";
            try
            {
                BaseDAO.update(BaseDAO.ORDER_INFO, new Dictionary<string, object> { { "_id", orderId }, { "uploadStatus", 0 } });
                UploadDataService.StartUploadData();
            }
            finally
            {
                R.upload_data_url = url;
            }
            Dictionary<string, object> row = BaseDAO.getById(BaseDAO.ORDER_INFO, orderId);
            Assert.Equal(0, row["uploadStatus"]);
            Assert.Equal(1, row["retryCount"]);
        }

        [Fact]
        public void ScanCodePaymentStaysPendingUntilPaid()
        {
            // as OnlinePayControl sends a sale: the order itself, its amount due in payMoney
            var order = new Dictionary<string, object> { { "_id", Guid.NewGuid().ToString("N") }, { "payMoney", 12.5m }, { "type", R.ORDER_TYPE_PRODUCT },
                { "payType", "10" }, { "clientType", "ScanCode" }, { "memberId", "-1" }, { "authCode", "134567890123456789" } };
            Response first = pay(order);
            Assert.Equal(HttpStatusCode.OK, first.code);
            Assert.False((bool)first.result["isSuccess"]);
            order["payId"] = (string)first.result["payId"];
            Assert.False((bool)pay(order).result["isSuccess"]);

            Assert.True(server.MarkPaid((string)order["payId"]));
            Assert.True((bool)pay(order).result["isSuccess"]);
        }

        [Fact]
        public void MemberAccountPaymentChecksPasswordAndBalance()
        {
            decimal balance = server.getBalance("M1001");
            var order = new Dictionary<string, object> { { "_id", Guid.NewGuid().ToString("N") }, { "type", R.ORDER_TYPE_PRODUCT },
                { "payType", PayType.PAY_TYPE_CASH }, { "totalFee", 10m }, { "memberId", "M1001" }, { "authCode", "000000" } };
            Response wrong = pay(order);
            Assert.Equal(HttpStatusCode.BadRequest, wrong.code);
            Assert.Equal("支付密码错误", (string)wrong.result["errMsg"]);

            order["authCode"] = "888888";
            order["totalFee"] = balance + 1;
            Assert.Equal("余额不足，请充值", (string)pay(order).result["errMsg"]);

            order["totalFee"] = 10m;
            Assert.True((bool)pay(order).result["isSuccess"]);
            Assert.Equal(balance - 10m, server.getBalance("M1001"));
        }

        [Fact]
        public void InitAndSyncPageThroughTheVersions()
        {
            Response version = HttpTaskService.getDataSync(string.Format(R.get_entity_version, BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO));
            Response page = HttpTaskService.getDataSync(string.Format(R.get_init_data, BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, 2, 1));
            Assert.Equal(2, (int)page.result["pageNo"]);
            Assert.Equal((int)page.result["totalNum"], (int)page.result["totalPage"]);
            Assert.NotNull((string)page.result["items"][0]["_id"]);

            // the first sync page pins the window's end; the later pages keep it
            Response first = HttpTaskService.getDataSync(string.Format(R.get_data_version, BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, 0, 0, 1, 1));
            long end = (long)first.result["__lastVersion"];
            Assert.True(end >= int.Parse((string)version.result["version"]));
            Response second = HttpTaskService.getDataSync(string.Format(R.get_data_version, BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, 0, end, 2, 1));
            Assert.Equal(end, (long)second.result["__lastVersion"]);
            Assert.NotEqual((string)first.result["items"][0]["entityId"], (string)second.result["items"][0]["entityId"]);
            Assert.Equal((string)second.result["items"][0]["entityId"], (string)second.result["items"][0]["entityJson"]["_id"]);
        }
    }
}
