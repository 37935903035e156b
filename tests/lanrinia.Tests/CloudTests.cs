using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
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
        /// <summary>
        /// No seed path is passed, so the Server reads seed.json from the test assembly's
        /// directory. That file must hold the user 13800000001, product P001 and member M1002 that
        /// the tests below expect.
        /// </summary>
        public CloudServer.Server server = new CloudServer.Server(AppSettingsUtils.Get("cloudServer"));

        public CloudFixture()
        {
            server.Start();
        }

        public void Dispose()
        {
            // Stop closes the listener, which ends the accept loop, and waits up to two seconds
            // for its thread.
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

        /// <summary>
        /// Turns the callback-based LoginService.doLogin into a blocking call. Either callback sets
        /// the event, and WaitOne asserts that one of them came within 15 seconds. The result is
        /// (response, 0, null) on success or (null, status, message) on failure.
        /// </summary>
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

        // as GetInstace makes one (GetInstace itself names App, which needs WPF)
        private static T service<T>(string module, string table, SyncDoneEvent done) where T : new()
        {
            T s = new T();
            typeof(T).GetField("modelName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, module);
            typeof(T).GetField("tableName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, table);
            typeof(T).GetField("syncDone").SetValue(s, done);
            return s;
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
            // The login fills R.offlineSession, whose _id the order is linked to below.
            login("13800000001", "111111");
            R.networkType = R.NETWORK_TYPE_ONLINE;
            string sessionId = (string)R.offlineSession["_id"];
            var order = new Dictionary<string, object> { { "status", 5 }, { "payType", 6 }, { "payMoney", 9.5m }, { "totalPrice", 9.5m },
                { "memberId", "-1" }, { "createTime", DateUtils.ConvertDataTimeLong(DateTime.Now) } };
            // insert writes the new _id back into the dictionary, which is read on the next line.
            BaseDAO.insert(BaseDAO.ORDER_INFO, order);
            string orderId = (string)order["_id"];
            BaseDAO.insert(BaseDAO.ORDER_ITEM, new Dictionary<string, object> { { "orderId", orderId }, { "productId", "P001" }, { "productNo", "6901" },
                { "name", "可口 可乐" }, { "count", 2m }, { "price", 4.75m }, { "itemPrice", 9.5m } });
            // a second line of the same product stays a line of its own
            BaseDAO.insert(BaseDAO.ORDER_ITEM, new Dictionary<string, object> { { "orderId", orderId }, { "productId", "P001" }, { "productNo", "6901" },
                { "name", "可口 可乐" }, { "count", 1m }, { "price", 0m }, { "itemPrice", 0m } });
            BaseDAO.insert(BaseDAO.OFFLINE_SESSION_ORDER, new Dictionary<string, object> { { "orderId", orderId }, { "sessionId", sessionId } });

            UploadDataService.StartUploadData();
            JObject uploaded = server.getUpload("OrderInfo", orderId);
            Assert.Equal("可口 可乐", (string)uploaded["orderItems"][0]["name"]);
            // The two lines count 2 and 1, so a sum of 3 shows that both lines arrived and neither
            // was merged into the other or dropped.
            Assert.Equal(3m, (decimal)uploaded["orderItems"][0]["count"] + (decimal)uploaded["orderItems"][1]["count"]);
            Assert.Equal(9.5m, (decimal)uploaded["payMoney"]);
            // The shift linked through OFFLINE_SESSION_ORDER is uploaded along with the order.
            Assert.NotNull(server.getUpload("OfflineSession", sessionId));
            Assert.Equal(1, BaseDAO.getById(BaseDAO.ORDER_INFO, orderId)["uploadStatus"]);

            // the cloud does not answer: the order waits, one try counted
            string url = R.upload_data_url;
            // Nothing listens on loopback port 1, so the connection fails at once instead of
            // waiting for a timeout.
            R.upload_data_url = "http://127.0.0.1:1/api/upload";
            try
            {
                // Setting uploadStatus back to 0 makes the order a candidate for upload again.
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
        public void FirstDownloadAndSyncFillTheDatabase()
        {
            Exception error = null;
            AutoResetEvent done = new AutoResetEvent(false);
            SyncDoneEvent onDone = ex => { error = ex; done.Set(); };
            // StartTask reports through onDone, and the AutoResetEvent is shared by every step of
            // this test, so each WaitOne consumes exactly one completion.
            service<InitDataService>(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, onDone).StartTask();
            Assert.True(done.WaitOne(15000));
            Assert.Null(error);
            // The 3.5 is the seed's sellPrice for P001, which reaches the local table through the
            // init download.
            Assert.Equal(3.5m, BaseDAO.getById(BaseDAO.PRODUCT_INFO, "P001")["sellPrice"]);

            // a download that fails after the table is emptied leaves its version at 0: the next sync brings the products back
            string initUrl = R.get_init_data;
            // The failing url keeps the four placeholders, so the service can still format it with
            // module, table, page number and page size.
            R.get_init_data = "http://127.0.0.1:1/api/{0}/{1}/init?pageNo={2}&pageSize={3}";
            try
            {
                service<InitDataService>(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, onDone).StartTask();
                Assert.True(done.WaitOne(15000));
                Assert.NotNull(error);
            }
            finally
            {
                R.get_init_data = initUrl;
            }
            service<SyncDataService>(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, onDone).StartTask();
            Assert.True(done.WaitOne(15000));
            Assert.Null(error);
            Assert.Equal(3.5m, BaseDAO.getById(BaseDAO.PRODUCT_INFO, "P001")["sellPrice"]);

            // one change a page: a second run that did not start at page 1 again would miss the first new member
            SyncDataService sync = service<SyncDataService>(BaseDAO.MODULE_ORDER, BaseDAO.MEMBER, onDone);
            // The value is boxed as a decimal, so the field must be declared decimal, or
            // FieldInfo.SetValue throws an ArgumentException.
            typeof(SyncDataService).GetField("pageSize", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sync, 1m);
            sync.StartTask();
            Assert.True(done.WaitOne(15000));
            Assert.Null(error);
            // This first run pulls in the seed's members, including M1002.
            Assert.NotNull(BaseDAO.getById(BaseDAO.MEMBER, "M1002"));
            string[] ids = { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };
            for (int i = 0; i < ids.Length; i++)
            {
                // as SelectMemberControl registers a member
                JObject member = new JObject { { "name", "新会员" + i }, { "loginName", "1390000010" + i }, { "_id", ids[i] } };
                // The members are saved through the cloud, so they reach the local table only
                // through the next sync.
                Assert.Equal(HttpStatusCode.OK, HttpTaskService.postDataSync(R.save_member_info, member, HttpVerb.POST).code);
            }
            sync.StartTask();
            Assert.True(done.WaitOne(15000));
            Assert.Null(error);
            // The loginName is "1390000010" + i, so i = 0 gives 13900000100 and i = 1 gives
            // 13900000101.
            Assert.Equal("13900000100", BaseDAO.getById(BaseDAO.MEMBER, ids[0])["loginName"]);
            Assert.Equal("13900000101", BaseDAO.getById(BaseDAO.MEMBER, ids[1])["loginName"]);
        }
    }
}
