/*
 * Tests that drive a table terminal's data source against the cashier's REST service and the
 * shared database, together with terminal sign-in and the cashier's TCP sockets. ApiHostFixture
 * opens one WebServiceHost per test class and closes it on dispose. seedTable writes rows through
 * BaseDAO and sets R.user and R.offlineSession, the static state the service calls read. The "db"
 * collection makes these tests run one after another with the other database tests, which matters
 * because they all change R and RT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel.Web;
using Common;
using lanrinia.DAO;
using Xunit;

namespace lanrinia.Tests
{
    /// <summary>
    /// The cashier's LAN API, hosted as App.StartApiService hosts it but on loopback, for the tests of one class.
    /// </summary>
    public class ApiHostFixture : IDisposable
    {
        private readonly WebServiceHost host;

        /// <summary>
        /// The host opens in the constructor, so the API is already listening when the first test
        /// of the class asks the terminal for data.
        /// </summary>
        public ApiHostFixture()
        {
            host = new WebServiceHost(new RestService(), new Uri("http://127.0.0.1:8000/api"));
            host.Open();
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// A table terminal (TableDataSourceByServer) against the cashier's API and database.
    /// </summary>
    [Collection("db")]
    public class LanTests : IClassFixture<ApiHostFixture>
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test gets a fresh data
        /// source.
        /// </summary>
        private readonly ITableDataSource terminal = new TableDataSourceByServer();

        /// <summary>
        /// The cashier is signed in, with an area, a table and a product; answers the new table's id.
        /// </summary>
        private static string seedTable(out string areaId)
        {
            Dictionary<string, object> user = new Dictionary<string, object> { { "name", "收银员" }, { "mobile", "13800000000" } };
            BaseDAO.insert(BaseDAO.USER, user);
            // BaseDAO.insert puts the new "_id" into the dictionary it was given, which is how the
            // session can name the user as its creator.
            Dictionary<string, object> session = new Dictionary<string, object> { { "creator", user["_id"] },
                { "createTime", DateUtils.ConvertDataTimeLong(DateTime.Now) }, { "status", OfflineSessionStatus.STARTING.ToString() } };
            BaseDAO.insert(BaseDAO.OFFLINE_SESSION, session);
            // R holds the rows as read back from the database, not the dictionaries passed to
            // insert.
            R.user = BaseDAO.getById(BaseDAO.USER, (string)user["_id"]);
            R.offlineSession = BaseDAO.getById(BaseDAO.OFFLINE_SESSION, (string)session["_id"]);

            Dictionary<string, object> area = new Dictionary<string, object> { { "name", "大厅" }, { "sortNo", 1 } };
            BaseDAO.insert(BaseDAO.AREA_INFO, area);
            areaId = (string)area["_id"];
            // a name that looks like a date, which must come back as text
            Dictionary<string, object> table = new Dictionary<string, object> { { "name", "2026-12-13T18:00:00" }, { "areaInfoId", areaId }, { "sortNo", 1 } };
            BaseDAO.insert(BaseDAO.TABLE_INFO, table);
            return (string)table["_id"];
        }

        [Fact]
        public void TerminalOpensATableAndOrdersADish()
        {
            // The database is never emptied between tests, so each test seeds its own area and
            // table with new ids.
            string tableInfoId = seedTable(out string areaId);
            Dictionary<string, object> product = new Dictionary<string, object> { { "name", "Coca Cola" }, { "productNo", "1001" },
                { "sellPrice", 6.5m }, { "isDeploy", true }, { "isNeedMake", true } };
            BaseDAO.insert(BaseDAO.PRODUCT_INFO, product);
            string productId = (string)product["_id"];

            // 开台
            Dictionary<string, object> orderInfo = terminal.startOrder(tableInfoId);
            // The area was just created with one table, so Rows[0] is that table.
            DataRow tableRow = terminal.getTableInfo(areaId).Rows[0];
            Assert.Equal("2", tableRow["status"].ToString());
            Assert.Equal("2026-12-13T18:00:00", tableRow["tableName"]);
            string tableOrderId = (string)tableRow["tableOrderId"];

            // 点菜, as TablePage.updateOrderItem saves a new dish
            Assert.Null(terminal.getOrderItem((string)orderInfo["_id"], productId));
            Dictionary<string, object> orderItem = terminal.saveOrderItem(new Dictionary<string, object> { { "productId", productId },
                { "name", "Coca Cola" }, { "productNo", "1001" }, { "orderId", orderInfo["_id"] }, { "sellPrice", 6.5m }, { "tagInfo", "[]" } });
            // Before saveTableOrderItem, the new order item has no table order item yet.
            Assert.Null(terminal.getTableOrderItem(tableOrderId, (string)orderItem["_id"]));
            terminal.saveTableOrderItem(new Dictionary<string, object> { { "tableOrderId", tableOrderId }, { "makeStatus", 0 },
                { "itemId", orderItem["_id"] }, { "count", 1 } });

            DataTable items = terminal.getOrderItems(tableOrderId, tableInfoId);
            Assert.Equal("Coca Cola", items.Rows[0]["name"]);
            // makeStatus was saved as 0 but comes back as the enum member's name, and isNeedMake
            // as the text "True", so both are compared as strings.
            Assert.Equal(MakeStatus.已提交.ToString(), items.Rows[0]["makeStatus"]);
            Assert.Equal("True", items.Rows[0]["isNeedMake"]);
            // Reading the row straight from BaseDAO shows the terminal's save reached the
            // cashier's database.
            Assert.Equal("Coca Cola", BaseDAO.getById(BaseDAO.ORDER_ITEM, (string)orderItem["_id"])["name"]);
        }

        [Fact]
        public void OpeningAnOccupiedTableFails()
        {
            string tableInfoId = seedTable(out string areaId);
            terminal.startOrder(tableInfoId);

            // The table is still open from the first startOrder, so the second one must be refused
            // with this message.
            UserOperationException ex = Assert.Throws<UserOperationException>(() => terminal.startOrder(tableInfoId));
            Assert.Equal("此桌台已占用", ex.Message);
        }

        [Fact]
        public void TerminalSignsInAtTheCashier()
        {
            // The stored password is the SHA1 of the plain text, and doLogin is then given the
            // plain text.
            Dictionary<string, object> cashier = new Dictionary<string, object> { { "name", "李收银" }, { "mobile", "13700000009" },
                { "password", MyEncrypt.EncryptToSHA1("111111") } };
            BaseDAO.insert(BaseDAO.USER, cashier);
            R.user = cashier;
            // StartSession creates the cashier's open shift, which the terminal login has to find.
            LoginService.StartSession();
            string sessionId = (string)R.offlineSession["_id"];
            // R.isClient and a posId in RegisterInfo make doLogin sign in as a table terminal.
            R.isClient = true;
            R.RegisterInfo = new Dictionary<string, object> { { "posId", "POS2" } };
            try
            {
                // These are cleared first, so the assertions below can only pass if the login sets
                // them again.
                R.user = null;
                RT.token = null;
                R.loginType = R.LOGIN_TYPE_OFFLINE;
                Assert.Null(terminalLogin("13700000009", "111111"));
                Assert.NotNull(RT.token);
                Assert.Equal(R.LOGIN_TYPE_ONLINE, R.loginType);
                Assert.Equal(cashier["_id"], R.user["_id"]);
                // The terminal takes over the cashier's open shift, not a new one.
                Assert.Equal(sessionId, R.offlineSession["_id"]);

                Assert.Equal("用户名或密码错误", terminalLogin("13700000009", "wrong"));
                // the cashier has not signed in yet
                R.offlineSession = null;
                Assert.Equal("服务器收银机必须先登录后桌台终端才可以使用", terminalLogin("13700000009", "111111"));
            }
            finally
            {
                // Other tests in the collection read R, so the terminal settings are undone even
                // when an assertion fails.
                R.isClient = false;
                R.RegisterInfo = null;
            }
        }

        [Fact]
        public void CashierBroadcastsWhileTerminalsConnect()
        {
            MyTcpServer cashier = new MyTcpServer("127.0.0.1", 18624);
            List<TcpClient> terminals = new List<TcpClient>();
            // Thirty clients connect from a background task while the loop below keeps calling
            // SendMsg.
            Task connecting = Task.Run(() => { for (int i = 0; i < 30; i++) terminals.Add(new TcpClient("127.0.0.1", 18624)); });
            try
            {
                // each terminal that the cashier takes in joins the list while it broadcasts
                while (cashier.Clients.Count < 30)
                {
                    cashier.SendMsg("table reload");
                    Thread.Sleep(1);
                }
                // Wait rethrows any exception from the connecting task.
                connecting.Wait();
            }
            finally
            {
                terminals.ForEach(t => t.Close());
                cashier.Shutdown();
            }
        }

        [Fact]
        public void ClosedTerminalConnectionStaysClosed()
        {
            // the cashier is not up yet when the table page leaves
            new MyTcpClient("127.0.0.1", 18524).Close();
            TcpListener cashier = new TcpListener(IPAddress.Loopback, 18524);
            cashier.Start();
            try
            {
                // After 3.5 seconds, a connection attempt made after Close would be waiting in the
                // listener's queue.
                Thread.Sleep(3500);
                Assert.False(cashier.Pending());
            }
            finally
            {
                cashier.Stop();
            }
        }

        // null when signed in, else the error callback's message
        private static string terminalLogin(string mobile, string password)
        {
            string msg = null;
            System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
            // doLogin answers through callbacks; either one sets the event, and only the error
            // callback sets msg.
            new LoginService().doLogin(mobile, password, r => done.Set(), (c, m) => { msg = m; done.Set(); });
            // If neither callback runs within 15 seconds, the test fails here instead of hanging.
            Assert.True(done.WaitOne(15000));
            return msg;
        }
    }
}
