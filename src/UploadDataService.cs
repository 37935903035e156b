/*
 * Pushes locally recorded data to the upload endpoint, but only when the network type and the
 * login type are both set and not offline. The two offline session tables go first and orders
 * last; each pass selects rows with uploadStatus 0 and retryCount below 5 and posts them one at a
 * time as entityName, entityId and entityJSON. An OK reply marks a row uploaded, while any other
 * reply or an exception adds one to retryCount, and the row is written back either way, so after
 * five failures it is no longer selected. Orders carry their items or table-order data, and their
 * write-backs share one transaction.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using lanrinia.DAO;

namespace lanrinia
{
    public class UploadDataService
    {

        public static void StartUploadData()
        {
            // Returns before any work when either type is null or offline; the rows stay pending
            // for a later call.
            if (R.networkType == null || R.networkType == R.NETWORK_TYPE_OFFLINE || R.loginType == null || R.loginType == R.LOGIN_TYPE_OFFLINE)
            {
                return;
            }
            uploadData(BaseDAO.OFFLINE_SESSION);
            uploadData(BaseDAO.OFFLINE_SESSION_ORDER);
            // Sessions are uploaded before orders, and exceptions thrown by any of the three calls
            // reach the caller.
            uploadOrder();
        }

        private static void uploadOrder()
        {
            // 取出 订单表中的数据
            using (var conn = SQLiteConn.GetInstance().CreateConn())
            {
                // The transaction covers reading the batch and every write-back. When there are no
                // pending rows, the return below leaves it uncommitted with nothing written.
                IDbTransaction myTrans = conn.BeginTransaction();
                try
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        var da = new System.Data.SQLite.SQLiteDataAdapter();
                        da.SelectCommand = cmd;
                        da.SelectCommand.CommandText = "select * from OrderInfo where uploadStatus = 0 and retryCount < 5 limit 100";
                        var dt = new DataTable();
                        da.Fill(dt);
                        if (dt.Rows.Count == 0)
                        {
                            return;
                        }
                        var lstData = new List<Dictionary<string, object>>();
                        // Rows are copied into dictionaries keyed by column name so they can be
                        // changed, serialized with JObject.FromObject and turned back into an
                        // update statement.
                        foreach (DataRow dr in dt.Rows)
                        {
                            var newData = new Dictionary<string, object>();
                            foreach (DataColumn colNam in dt.Columns)
                            {
                                newData[colNam.ColumnName] = dr[colNam.ColumnName];
                            }
                            lstData.Add(newData);
                        }
                        foreach (var needUploadData in lstData)
                        {
                            try
                            {
                                var isTableOrder = (bool)needUploadData["isTableOrder"];
                                var data = new JObject();
                                var client = new RestClient();
                                client.EndPoint = R.upload_data_url;
                                client.Method = HttpVerb.POST;
                                client.PostData = data;

                                var orderInfoId = (string)needUploadData["_id"];
                                // The uploaded JSON also carries the status under orderStatus; its
                                // int value decides payMoney below.
                                needUploadData["orderStatus"] = needUploadData["status"];
                                var orderStatus = (int)needUploadData["orderStatus"];
                                data["entityName"] = BaseDAO.ORDER_INFO;
                                data["entityId"] = orderInfoId;
                                var orderItems = BaseDAO.getListByWhere(BaseDAO.ORDER_ITEM, " orderId = '" + orderInfoId + "'", null, null);

                                // Table orders keep their items as stored and get tableOrderList
                                // and tableOrderItemList added to the row; other orders send their
                                // items merged by reBuildItems.
                                if (isTableOrder == true)
                                {
                                    addTableOrderData(needUploadData, orderItems);
                                }
                                else
                                {
                                    orderItems = reBuildItems(orderItems);
                                }
                                var json = JObject.FromObject(needUploadData);
                                // only the upload shows no pay amount for an unpaid order: the row written back below keeps it
                                if (orderStatus != OrderStatus.ORDER_TYPE_END)
                                {
                                    json["payMoney"] = 0;
                                }
                                json["orderItems"] = JArray.FromObject(orderItems);
                                data["entityJSON"] = json;

                                client.MakeRequest();
                                var resp = client.Response;

                                if (resp.code == HttpStatusCode.OK)
                                {
                                    // Example: a row at retryCount 4 whose upload fails is written
                                    // back with 5 and is no longer selected by retryCount < 5.
                                    needUploadData["uploadStatus"] = 1;
                                }
                                else
                                {
                                    var retryCount = (int)needUploadData["retryCount"];
                                    needUploadData["retryCount"] = retryCount + 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                var retryCount = (int)needUploadData["retryCount"];
                                needUploadData["retryCount"] = retryCount + 1;
                            }
                            needUploadData.Remove("orderItems");
                            // Each row's new uploadStatus or retryCount is written through the
                            // connection that holds the open transaction, which the Commit after
                            // the loop ends.
                            var sql = BaseDAO.genUpdateSql(BaseDAO.ORDER_INFO, needUploadData);
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    myTrans.Commit();
                }
                catch (Exception)
                {
                    // A failure outside the per-row try rolls back every write-back of the batch,
                    // including rows the server already accepted, which are then sent again next
                    // time; the exception then reaches StartUploadData's caller.
                    myTrans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 需要对订单相关的数据 和台位信息一起上传。
        /// </summary>
        /// <param name="needUploadData"></param>
        /// <param name="orderItems"></param>
        private static void addTableOrderData(Dictionary<string, object> needUploadData, List<Dictionary<string, object>> orderItems)
        {
            var tableOrderItemList = new List<Dictionary<string, object>>();
            var tableOrderList = BaseDAO.getListByWhere(BaseDAO.TABLE_ORDER, string.Format("orderId = '{0}'", needUploadData["_id"]), null, null);
            foreach (var tableOrder in tableOrderList)
            {
                var tableOrderItems = BaseDAO.getListByWhere(BaseDAO.TABLE_ORDER_ITEM, string.Format("tableOrderId = '{0}'", tableOrder["_id"]), null, null);
                tableOrderItemList.AddRange(tableOrderItems);
            }

            needUploadData["tableOrderList"] = tableOrderList;
            needUploadData["tableOrderItemList"] = tableOrderItemList;
        }

        /// <summary>
        /// Works on copies from cloneObj. Items whose productNo has 13 characters and starts with
        /// 99 or 22 are merged per productId: the first one kept adds up the count and returnCount
        /// of later ones, each passed through MyMath.Round with 3 digits. For example, counts 0.5
        /// and 1.25 give one item with 1.75. Every other item gets a fresh Guid key and so is never
        /// merged.
        /// </summary>
        public static List<Dictionary<string, object>> reBuildItems(List<Dictionary<string, object>> orderItemsParam)
        {

            var copyOrderItems = cloneObj(orderItemsParam);

            var tempSamePlu = new Dictionary<string, Dictionary<string, Object>>();

            foreach (var orderItem in copyOrderItems)
            {
                var productNo = (string)orderItem["productNo"];
                if ((productNo.StartsWith( "99") || productNo.StartsWith( "22") ) && productNo.Length == 13)
                {
                    // productId  相同的并到一起
                    var productId = (string)orderItem["productId"];

                    if (!tempSamePlu.ContainsKey(productId))
                    {
                        tempSamePlu[productId] = orderItem;
                    }
                    else
                    {
                        // 将orderItem  添加到 已有的中。
                        var tempTarget = tempSamePlu[productId];
                        tempTarget["count"] = MyMath.Round(tempTarget["count"].ToString(), 3) + MyMath.Round(orderItem["count"].ToString(), 3);
                        tempTarget["returnCount"] = MyMath.Round(tempTarget["returnCount"].ToString(), 3) + MyMath.Round(orderItem["returnCount"].ToString(), 3);
                    }
                }
                else
                {
                    //  直接放到 集合中去 (每行单独保留：收银的行还没有 _id，以新的键放入)
                    tempSamePlu[Guid.NewGuid().ToString("N")] = orderItem;
                }
            }
            return tempSamePlu.Values.ToList();
        }

        /// <summary>
        /// Builds a new list of BeanUtils.CloneDictionary results in the same order; reBuildItems
        /// changes and returns these dictionaries.
        /// </summary>
        private static List<Dictionary<string, object>> cloneObj(List<Dictionary<string, object>> orderItemsParam)
        {
            var copyOrderItems = new List<Dictionary<string, object>>();
            foreach (var item in orderItemsParam)
            {
                copyOrderItems.Add(BeanUtils.CloneDictionary(item));
            }
            return copyOrderItems;
        }

        //上传离线 OfflineSession表
        // OfflineSessionOrder表

        private static void uploadData(string entityName)
        {
            //查询所有需要上传的离线流水
            //获取没有上传的流水，和上传次数小于5次的流水（尽量保证已登入没有网络时的流水可以同步上传）
            var needUploadDatas = BaseDAO.getListByWhere(entityName, " uploadStatus = 0 and retryCount < 5", null, " 0,100 ");
            if (needUploadDatas.Count == 0)
            {
                return;
            }


            foreach (var needUploadData in needUploadDatas)
            {
                try
                {
                    var data = new JObject();
                    var client = new RestClient();
                    client.EndPoint = R.upload_data_url;
                    client.Method = HttpVerb.POST;
                    client.PostData = data;
                    data["entityName"] = entityName;
                    data["entityId"] = (string)needUploadData["_id"];
                    // The whole row, including uploadStatus and retryCount, is sent as the entity
                    // JSON.
                    data["entityJSON"] = JObject.FromObject(needUploadData);
                    client.MakeRequest();
                    var resp = client.Response;

                    if (resp.code == HttpStatusCode.OK)
                    {
                        needUploadData["uploadStatus"] = 1;
                    }
                    else
                    {
                        var retryCount = (int)needUploadData["retryCount"];
                        needUploadData["retryCount"] = retryCount + 1;
                    }
                }
                catch (Exception ex)
                {
                    var retryCount = (int)needUploadData["retryCount"];
                    needUploadData["retryCount"] = retryCount + 1;
                }
                // Each row is saved right after its request, without a transaction. An exception
                // from this update is not caught here, so it ends the pass and StartUploadData.
                BaseDAO.update(entityName, needUploadData);
            }
        }
    }
}
