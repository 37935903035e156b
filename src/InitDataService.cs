/*
 * Rebuilds one local table from scratch. StartTask asks the server for the entity's current
 * version, resets the stored version record for this module and table to 0, empties the table, and
 * then calls StartSyncData. StartSyncData runs a background task that requests the full data page
 * by page, leaves out rows flagged isDel, and inserts the rest in batches of branchSize inside one
 * transaction per page. Only after the last page, or an empty page, is the server version written
 * to the record. Completion and errors go to syncDone, with null on success and an Exception
 * otherwise, and progress goes to syncProgressPost.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using lanrinia.DAO;

namespace lanrinia
{
    public class InitDataService
    {

        /// <summary>
        /// syncDone receives null after the last page and an Exception on failure; syncProgressPost
        /// receives totalNum and a running count of executed insert statements.
        /// </summary>
        public SyncDoneEvent syncDone = null;
        public SyncProgressPostEvent syncProgressPost = null;
        /// <summary>
        /// Set to true just before the paging task is created and back to false on each path where
        /// the task returns; it stays false during the version request in StartTask.
        /// </summary>
        public bool IsRuning = false;

        /// <summary>
        /// Paging state, overwritten from every reply. pageNo and totalPage decide when to stop,
        /// totalNum is the progress total, and startIndex is the reply's offset for the current
        /// page. decimal.TryParse leaves 0 when a value does not parse, so an unparseable totalNum
        /// ends the run after that page.
        /// </summary>
        private decimal pageNo = 1;
        private decimal totalPage = 1;
        private decimal totalNum = 0;
        private decimal startIndex = 0;
        /// <summary>
        /// pageSize goes into the request URL; each page that comes back is split into inserts of
        /// at most branchSize rows.
        /// </summary>
        private decimal pageSize = 2000;
        private int branchSize = 500;

        private string modelName;
        private string tableName;
        /// <summary>
        /// Loaded in StartTask and reused by the task to store the final version; version holds the
        /// server's version until then.
        /// </summary>
        private Dictionary<string, object> versionObj;
        private int version;
        /// <summary>
        /// The += on the null delegate fields just stores the given handlers. If anything throws,
        /// the stack trace is shown with App.showToast and null is returned, so callers must check
        /// for null.
        /// </summary>
        public static InitDataService GetInstace(string module, string entity, SyncDoneEvent sde = null, SyncProgressPostEvent syncProgressPost = null)
        {
            try
            {
                var cds = new InitDataService();
                cds.modelName = module;
                cds.tableName = entity;
                if (sde != null)
                {
                    cds.syncDone += sde;
                }
                if (syncProgressPost != null)
                {
                    cds.syncProgressPost += syncProgressPost;
                }
                return cds;
            }
            catch (Exception ex)
            {
                App.showToast(ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// Nothing is deleted until the version request succeeds; on failure syncDone gets an
        /// Exception carrying the server's message, and the table and its record stay unchanged.
        /// </summary>
        public void StartTask()
        {
            HttpTaskService.getData(
                string.Format(R.get_entity_version, modelName, tableName)
                , (resp) =>
                {
                    // Matched on both moduleName and tableName. A new dictionary has no _id, which
                    // sends it to insert below rather than update.
                    versionObj = BaseDAO.getOneByWhere(BaseDAO.DATA_TABLE_VERSION, "moduleName = '" + modelName + "' and tableName = '" + tableName + "'");
                    if (versionObj == null)
                    {
                        versionObj = new Dictionary<string, object>();
                    }
                    versionObj["moduleName"] = modelName;
                    versionObj["tableName"] = tableName;
                    // the table is emptied below: its version stays 0 (a sync brings it whole) until every page is in
                    version = int.Parse(resp.result["version"].ToString());
                    versionObj["v"] = 0;
                    if (versionObj.ContainsKey("_id"))
                        BaseDAO.update(BaseDAO.DATA_TABLE_VERSION, versionObj);
                    else
                        BaseDAO.insert(BaseDAO.DATA_TABLE_VERSION, versionObj);

                    using (var conn = SQLiteConn.GetInstance().CreateConn())
                    using (var cmd = conn.CreateCommand())
                    {
                        // The delete runs on its own connection before any page is fetched, so
                        // during the run the table holds only the pages committed so far.
                        cmd.CommandText = "delete from " + tableName;
                        cmd.ExecuteNonQuery();
                    }
                    StartSyncData();
                }
            , (code, msg) =>
            {
                syncDone?.Invoke(new Exception(msg));
            });
        }
        private void StartSyncData()
        {
            IsRuning = true;
            var cts = new CancellationTokenSource();
            var taskMain = new Task(() =>
            {

                while (true)
                {
                    if (cts.IsCancellationRequested)
                    {
                        IsRuning = false;
                        return;
                    }
                    try
                    {
                        var client = new RestClient();
                        client.EndPoint = string.Format(R.get_init_data, modelName, tableName, pageNo, pageSize);
                        client.Method = HttpVerb.GET;
                        client.MakeRequest();
                        var resp = client.Response;

                        if (resp.code == HttpStatusCode.OK)
                        {

                            decimal.TryParse(resp.result["totalPage"].ToString(), out totalPage);
                            decimal.TryParse(resp.result["pageNo"].ToString(), out pageNo);
                            decimal.TryParse(resp.result["totalNum"].ToString(), out totalNum);
                            decimal.TryParse(resp.result["startIndex"].ToString(), out startIndex);
                            var lstItems = (JArray)resp.result["items"];
                            // An empty item list is treated as the end, and the version is stored
                            // just as it is after the last page.
                            if (lstItems.Count == 0)
                            {
                                versionObj["v"] = version;
                                BaseDAO.update(BaseDAO.DATA_TABLE_VERSION, versionObj);
                                IsRuning = false;
                                syncDone(null);
                                return;
                            }
                            var ojListAfterFormat = new List<JObject>();

                            // Rows flagged isDel true are skipped because the table was emptied; a
                            // missing isDel or a JSON null counts as not deleted.
                            foreach (JObject dct in lstItems)
                            {
                                if (cts.IsCancellationRequested)
                                {
                                    break;
                                }
                                var entityId = (string)dct["entityId"];
                                bool? isDel = false;
                                if (dct.Property("isDel") != null)
                                    isDel = (bool?)dct["isDel"];
                                else
                                    isDel = false;
                                if (isDel == true)
                                {
                                    continue;
                                }
                                else
                                {
                                    ojListAfterFormat.Add(dct);
                                }
                            }

                            var numOfData = ojListAfterFormat.Count;
                            int repetNum = 0;
                            // Number of batches, rounded up. 1200 rows give 1200 % 500 = 200, so
                            // 1200 / 500 + 1 = 3 batches. Fewer than 500 rows, including 0, give
                            // one batch.
                            if (numOfData < branchSize)
                            {
                                repetNum = 1;
                            }
                            else
                            {
                                repetNum = numOfData % branchSize == 0 ? numOfData / branchSize : numOfData / branchSize + 1;
                            }

                            using (var transConn = SQLiteConn.GetInstance().CreateConn())
                            using (var transCMD = transConn.CreateCommand())
                            {
                                // One transaction per page, committed only after all batches of
                                // the page have run; an exception jumps to the catch below and
                                // skips the Commit.
                                IDbTransaction myTrans = transConn.BeginTransaction();
                                for (int i = 1; i <= repetNum; i++)
                                {
                                    // This local startIndex is the offset inside the page and
                                    // shadows the field, which is read as this.startIndex. For the
                                    // third batch of 1200 rows the offset is 1000, and range 500
                                    // is cut to 200.
                                    var startIndex = (i - 1) * branchSize;
                                    var range = branchSize;
                                    if (startIndex + range > numOfData)
                                    {
                                        range = numOfData - startIndex;
                                    }
                                    var sqlList = BaseDAO.genInsertSql(tableName, ojListAfterFormat.GetRange(startIndex, range));
                                    for (int j = 0; j < sqlList.Count; j++)
                                    {
                                        transCMD.CommandText = sqlList[j];
                                        transCMD.ExecuteNonQuery();
                                        // Adds the page offset from the reply, the batch offset
                                        // and the statements done. With this.startIndex 2000, the
                                        // second batch (offset 500) and j 0, it reports 2501 of
                                        // totalNum.
                                        syncProgressPost?.Invoke(totalNum, this.startIndex + startIndex + j + 1);
                                    }
                                }
                                myTrans.Commit();
                            }
                            // Ends on the last page or when the reply reports no rows; otherwise
                            // pageNo, just taken from the reply, is advanced. With totalPage 3 the
                            // version is written only after page 3 commits.
                            if (pageNo == totalPage || totalNum == 0)
                            {
                                versionObj["v"] = version;
                                BaseDAO.update(BaseDAO.DATA_TABLE_VERSION, versionObj);
                                syncDone?.Invoke(null);
                                IsRuning = false;
                                return;
                            }
                            else
                            {
                                pageNo++;
                            }
                        }
                        else
                        {
                            // A non-OK reply ends the run with the server's errMsg. Pages already
                            // committed stay, and the record keeps version 0.
                            syncDone?.Invoke(new Exception((string)resp.result["errMsg"]));
                            IsRuning = false;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        syncDone?.Invoke(ex);
                        IsRuning = false;
                        return;
                    }

                }

            });
            taskMain.Start();
        }
    }
}
