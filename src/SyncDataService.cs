/*
 * Applies incremental changes for one table from the server to the local database on a background
 * task. StartTask reads the table's stored version, creating a record at 0 if none exists, then
 * requests pages of changes between that version as start and an end version. The first request
 * sends end 0, and each reply's __lastVersion is sent as end for later pages. Each item either
 * deletes the local row with its entityId or, when it carries an entityJson object, updates or
 * inserts it. After the last page the end version is stored as the next start. The returned
 * CancellationTokenSource stops a run without advancing the version.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using lanrinia.DAO;
using Newtonsoft.Json;

namespace lanrinia
{
    public class SyncDataService
    {

        //总记录数 当前起始 当前结束 总页数 当前页号
        public SyncDoneEvent syncDone = null;
        public SyncProgressPostEvent syncProgressPost = null;
        /// <summary>
        /// True from StartTask until the task returns on any path.
        /// </summary>
        public bool IsRuning = false;

        /// <summary>
        /// start is the stored version the window begins at; end stays null until the first request
        /// of a run, which sends 0.
        /// </summary>
        private long? start = 0;
        private long? end = null;
        private decimal pageNo = 1;
        private decimal totalPage = 1;
        private decimal totalNum = 0;
        private decimal startIndex = 0;
        /// <summary>
        /// Each page is applied row by row without a transaction, so a failure midway keeps the
        /// rows already applied.
        /// </summary>
        private decimal pageSize = 50;
        private string modelName;
        private string tableName;
        /// <summary>
        /// Builds the instance the same way as InitDataService.GetInstace: handlers are attached
        /// when given, and any exception is shown with App.showToast and yields null.
        /// </summary>
        public static SyncDataService GetInstace(string module, string entity, SyncDoneEvent sde = null, SyncProgressPostEvent syncProgressPost = null)
        {

            try
            {
                var cds = new SyncDataService();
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
        public CancellationTokenSource StartTask()
        {
            IsRuning = true;
            // the instances are kept and reused: every run starts at page 1 of the latest window
            pageNo = 1;
            end = null;
            var cts = new CancellationTokenSource();
            var taskMain = new Task(() =>
            {
                // Matched on tableName alone, unlike InitDataService, which also matches
                // moduleName. A new record starts at (long)0.
                var versionObj = BaseDAO.getOneByWhere(BaseDAO.DATA_TABLE_VERSION, string.Format("tableName = '{0}' ", tableName));
                if (versionObj == null)
                {
                    versionObj = new Dictionary<string, object>();
                    versionObj["moduleName"] = modelName;
                    versionObj["tableName"] = tableName;
                    versionObj["v"] = (long)0;
                    BaseDAO.insert(BaseDAO.DATA_TABLE_VERSION, versionObj);
                }

                start = (long)versionObj["v"];
                while (true)
                {
                    // Cancellation reports syncDone(null) exactly as success does, but the version
                    // is not updated, so the next run repeats the same window; rows already
                    // applied stay.
                    if (cts.IsCancellationRequested)
                    {
                        IsRuning = false;
                        if (syncDone != null)
                        {
                            syncDone.Invoke(null);
                        }
                        return;
                    }
                    try
                    {
                        var client = new RestClient();
                        if (end == null)
                        {
                            end = 0;
                        }
                        // Example: with stored version 120 the first request sends start 120, end
                        // 0 and page 1. If the reply carries __lastVersion 250, later pages ask
                        // for start 120 and end 250, and 250 is stored at the end.
                        client.EndPoint = string.Format(R.get_data_version, modelName, tableName, start, end, pageNo, pageSize);
                        client.Method = HttpVerb.GET;
                        client.MakeRequest();
                        var resp = client.Response;

                        if (resp.code == HttpStatusCode.OK)
                        {

                            decimal.TryParse(resp.result["totalPage"].ToString(), out totalPage);
                            decimal.TryParse(resp.result["pageNo"].ToString(), out pageNo);
                            decimal.TryParse(resp.result["totalNum"].ToString(), out totalNum);
                            decimal.TryParse(resp.result["startIndex"].ToString(), out startIndex);
                            end = (long)resp.result["__lastVersion"];
                            var lstItems = (JArray)resp.result["items"];


                            foreach (JObject dct in lstItems)
                            {

                                if (cts.IsCancellationRequested)
                                {
                                    IsRuning = false;
                                    if (syncDone != null)
                                    {
                                        syncDone.Invoke(null);
                                    }
                                    return;
                                }

                                var entityId = (string)dct["entityId"];

                                bool? isDel = false;
                                if (dct.Property("isDel") != null)
                                    isDel = (bool?)dct["isDel"];
                                else
                                    isDel = false;
                                // Deleted entities are removed by entityId and need no entityJson.
                                if (isDel == true)
                                {
                                    // 从本地数据库中删除 id =entityId的数据
                                    BaseDAO.delete(tableName, entityId);
                                    continue;
                                }
                                // Looked up by entityId: an existing row is updated and a missing
                                // one inserted, both from the entityJson dictionary. Items without
                                // a non-empty entityJson object change nothing.
                                var localData = BaseDAO.getById(tableName, entityId);

                                if (localData != null)
                                {
                                    if (dct.Property("entityJson") != null && dct["entityJson"].HasValues && dct["entityJson"].Type == JTokenType.Object)
                                    {
                                        var entityJson = BeanUtils.Json2Dic((JObject)dct["entityJson"]);
                                        BaseDAO.update(tableName, entityJson);
                                    }

                                }
                                else
                                {
                                    if (dct.Property("entityJson") != null && dct["entityJson"].HasValues && dct["entityJson"].Type == JTokenType.Object)
                                    {
                                        var entityJson = BeanUtils.Json2Dic((JObject)dct["entityJson"]);
                                        BaseDAO.insert(tableName, entityJson);
                                    }
                                }
                            }
                            // On the last page, or when no changes are reported, the window's end
                            // becomes the stored version and progress is reported as totalNum of
                            // totalNum. end goes to 0 here, and StartTask resets it to null, so
                            // the next run opens a fresh window.
                            if (pageNo == totalPage || totalNum == 0)
                            {
                                versionObj["v"] = end;
                                BaseDAO.update(BaseDAO.DATA_TABLE_VERSION, versionObj);
                                end = 0;
                                if (syncProgressPost != null)
                                {
                                    syncProgressPost.Invoke(totalNum, totalNum);
                                }
                                syncDone?.Invoke(null);
                                IsRuning = false;
                                return;
                            }
                            else
                            {
                                pageNo++;
                                if (syncProgressPost != null)
                                {
                                    // Progress after a middle page is the reply's startIndex plus
                                    // pageSize; for example, startIndex 50 reports 100 of
                                    // totalNum.
                                    syncProgressPost.Invoke(totalNum, this.startIndex + pageSize);
                                }

                            }
                        }
                        else
                        {
                            // Errors end the run without storing a version; items applied earlier
                            // stay and are fetched again by the next run from the same start.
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
            // The caller keeps this to stop the run; the token is checked before each request and
            // before each item.
            return cts;
        }
    }

}
