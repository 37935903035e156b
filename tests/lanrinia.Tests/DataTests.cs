/*
 * Checks the local SQLite layer through BaseDAO and SQLiteConn. It covers the CLR types the
 * columns read back as, the values stored for null inputs, insert writing a fresh _id into the
 * caller's dictionary, updates that leave other columns alone, the SQL built by genInsertSql and
 * genUpdateSql, and per-shift sequence numbers. The class is in the "db" collection, so xUnit runs
 * it one at a time with CloudTests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common;
using lanrinia.DAO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrinia.Tests
{
    [Collection("db")]
    public class DataTests
    {
        [Fact]
        public void SchemaGivesTheTypesTheCodeCastsTo()
        {
            string id = Guid.NewGuid().ToString("N");
            // isPaying and retryCount are inserted as null, and the assertions below read them
            // back as false and 0.
            BaseDAO.insert(BaseDAO.ORDER_INFO, new Dictionary<string, object> { { "_id", id }, { "status", 5 }, { "payType", 1 },
                { "createTime", DateUtils.ConvertDataTimeLong(DateTime.Now) }, { "payMoney", 12.5m }, { "isPaying", null }, { "retryCount", null } });
            DataRow row = SQLiteConn.GetInstance().getDataTable("select * from OrderInfo where _id = '" + id + "'").Rows[0];
            Assert.IsType<int>(row["status"]);
            Assert.IsType<int>(row["payType"]);
            // createTime holds the value from ConvertDataTimeLong and must come back as a long,
            // not an int.
            Assert.IsType<long>(row["createTime"]);
            Assert.Equal(12.5m, row["payMoney"]);
            Assert.Equal(false, row["isPaying"]);
            Assert.Equal(0, row["retryCount"]);
            // every revenue query counts orders whose cancelStatus is NULL
            Assert.Equal(DBNull.Value, row["cancelStatus"]);

            BaseDAO.insert(BaseDAO.PRODUCT_INFO, new Dictionary<string, object> { { "_id", id }, { "productNo", "0012" }, { "isDiscount", true } });
            Dictionary<string, object> product = BaseDAO.getById(BaseDAO.PRODUCT_INFO, id);
            Assert.Equal("0012", product["productNo"]);
            Assert.Equal(true, product["isDiscount"]);
            Assert.Equal(0, product["saleCount"]);
            Assert.Equal(1, SQLiteConn.GetInstance().getCount("select count(*) from OrderSession where _id = '1'"));
        }

        [Fact]
        public void InsertHandsBackTheNewIdAndUpdateKeepsOtherColumns()
        {
            // unknownKey matches no column, and the insert still succeeds.
            Dictionary<string, object> msg = new Dictionary<string, object> { { "content", "hello" }, { "creator", "u1" }, { "unknownKey", 1 } };
            BaseDAO.insert(BaseDAO.MESSAGE_BOARD, msg);
            string id = (string)msg["_id"];
            // A fresh _id is 32 characters long.
            Assert.Equal(32, id.Length);

            // Only content is given, so the assertion on creator checks that update leaves columns
            // it was not given unchanged.
            BaseDAO.update(BaseDAO.MESSAGE_BOARD, new Dictionary<string, object> { { "_id", id }, { "content", "changed" } });
            Dictionary<string, object> row = BaseDAO.getById(BaseDAO.MESSAGE_BOARD, id);
            Assert.Equal("changed", row["content"]);
            Assert.Equal("u1", row["creator"]);
            // An update whose dictionary has no _id throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => BaseDAO.update(BaseDAO.MESSAGE_BOARD, new Dictionary<string, object> { { "content", "x" } }));

            List<Dictionary<string, object>> list = BaseDAO.getListByWhere(BaseDAO.MESSAGE_BOARD, " creator = 'u1' ", " createTime desc ", "0,10");
            Assert.Contains(list, m => (string)m["_id"] == id);
            Assert.Null(list[0]["createTime"]);

            // a table's order saved before it has an _id is stored
            Dictionary<string, object> order = new Dictionary<string, object> { { "status", 2 } };
            // The order has no _id before this call, and saveOrderInfo must put the stored row's
            // _id into the dictionary for getById to find it.
            new TableDataSourceByDB().saveOrderInfo(order);
            Assert.NotNull(BaseDAO.getById(BaseDAO.ORDER_INFO, (string)order["_id"]));

            // the SQL made for the first download and the upload keeps quotes, slashes and dates
            exec(BaseDAO.genInsertSql(BaseDAO.PRODUCT_INFO, new List<JObject> { JObject.Parse("{'_id':'" + id + "','name':\"Tom's A/B\",'lastSaleTime':'2026-01-02T03:04:05'}") })[0]);
            Assert.Equal("Tom's A/B", BaseDAO.getById(BaseDAO.PRODUCT_INFO, id)["name"]);
            Assert.Equal("2026-01-02 03:04:05", BaseDAO.getById(BaseDAO.PRODUCT_INFO, id)["lastSaleTime"]);
            // Here the date arrives as a DateTime value, not as JSON, and must be stored in the
            // same "yyyy-MM-dd HH:mm:ss" text.
            exec(BaseDAO.genUpdateSql(BaseDAO.PRODUCT_INFO, new Dictionary<string, object> { { "_id", id }, { "name", "Tom's (B)" }, { "lastSaleTime", new DateTime(2026, 1, 3, 4, 5, 6) } }));
            Assert.Equal("Tom's (B)", BaseDAO.getById(BaseDAO.PRODUCT_INFO, id)["name"]);
            Assert.Equal("2026-01-03 04:05:06", BaseDAO.getById(BaseDAO.PRODUCT_INFO, id)["lastSaleTime"]);
        }

        /// <summary>
        /// Runs a generated statement on a new connection from CreateConn, and disposes both the
        /// command and the connection afterwards.
        /// </summary>
        private static void exec(string sql)
        {
            using (var conn = SQLiteConn.GetInstance().CreateConn())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void SeqNoCountsUpPerShift()
        {
            Dictionary<string, object> s1 = new Dictionary<string, object> { { "status", "STARTING" }, { "uploadStatus", 1 } };
            Dictionary<string, object> s2 = new Dictionary<string, object> { { "status", "STARTING" } };
            BaseDAO.insert(BaseDAO.OFFLINE_SESSION, s1);
            BaseDAO.insert(BaseDAO.OFFLINE_SESSION, s2);
            // Numbers are kept per shift: s1 gives 1 and then 2, while s2 starts again at 1.
            Assert.Equal(1, BaseDAO.getSeqNo((string)s1["_id"]));
            Assert.Equal(2, BaseDAO.getSeqNo((string)s1["_id"]));
            Assert.Equal(1, BaseDAO.getSeqNo((string)s2["_id"]));
            // a new number marks the shift for upload again
            Assert.Equal(0, BaseDAO.getById(BaseDAO.OFFLINE_SESSION, (string)s1["_id"])["uploadStatus"]);
        }
    }
}
