/*
 * Runs five endless maintenance loops, each on its own thread started by StartAllTask: uploading
 * data, pulling remote data, checking network and login state, deleting order data older than one
 * month, and forcing garbage collection. Every loop runs its work inside try/catch, writes the
 * stack trace of any exception to the log, and sleeps for its interval in a finally block, so a
 * failure never ends a loop. The loops share no state with each other, apart from the login fields
 * on R that the login check reads and writes. The cleanup loop deletes child rows before their
 * parents, using a helper that rebinds positional parameters on one reused command.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

namespace lanrinia
{
    public class BackgroundTask
    {

        /// <summary>
        /// Intervals are in milliseconds and are read again before every sleep, so a new value
        /// takes effect after the current sleep ends; 10 * 60 * 1000 = 600,000 ms, or 10 minutes.
        /// </summary>
        public static int garbageCollectionTaskInterval = 10 * 60 * 1000; //后台垃圾回收任务间隔时间
        /// <summary>
        /// 12 * 60 * 60 * 1000 = 43,200,000 ms, or 12 hours, which still fits in an int.
        /// </summary>
        public static int clearLastMonthDataTaskInterval = 12 * 60 * 60 * 1000;//清除一月前订单数据的间隔时间
        /// <summary>
        /// 5 * 1000 = 5,000 ms, so network and login state are checked every 5 seconds.
        /// </summary>
        public static int checkLoginStatusTaskInterval = 5 * 1000; //检查登录状态的任务间隔时间
        /// <summary>
        /// 30 * 1000 = 30,000 ms between pulls of remote data.
        /// </summary>
        public static int syncDataTaskInterval = 30 * 1000;  //同步远程数据的任务间隔时间
        /// <summary>
        /// 5,000 ms between upload passes.
        /// </summary>
        public static int uploadDataTaskInterval = 5 * 1000;  //上传数据的任务间隔时间

        /// <summary>
        /// 开启所有线程任务
        /// </summary>
        public static void StartAllTask()
        {
            // Each call starts five new threads and keeps no handle to them, so calling this twice
            // would run every loop twice.
            StartUploadDataTask();
            StartSyncDataTask();
            StartCheckLoginStatusTask();
            StartClearLastMonthDataTask();
            StartGarbageCollectionTask();
        }

        /// <summary>
        /// 开启垃圾回收任务
        /// </summary>
        private static void StartGarbageCollectionTask()
        {
            new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    try
                    {
                        // Collect, wait for finalizers, then collect again, so objects freed only
                        // when their finalizers ran are reclaimed in the same pass.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        FileWrite.writeLog("StartGarbageCollectionTask =====" + ex.StackTrace);
                    }
                    finally
                    {
                        // Sleeping in finally means the loop also pauses after an exception
                        // instead of retrying at once.
                        Thread.Sleep(garbageCollectionTaskInterval);
                    }
                }
            })).Start();
        }

        /// <summary>
        /// 开启清除1个月前的订单数据的任务
        /// </summary>
        private static void StartClearLastMonthDataTask()
        {
            new Thread(new ThreadStart(() =>
            {
                while(true)
                {
                    try
                    {
                        // Runs once right after the thread starts, then every 12 hours.
                        ClearEarlyOrderInfo();
                    }
                    catch (Exception ex)
                    {
                        FileWrite.writeLog("StartClearLastMonthDataTask =====" + ex.StackTrace);
                    }
                    finally
                    {
                        Thread.Sleep(clearLastMonthDataTaskInterval);
                    }
                }
            })).Start();
        }

        private static void ClearEarlyOrderInfo()
        {
            // AddMonths keeps the day of the month and clamps it when needed, so on 31 March the
            // cutoff falls on the last day of February.
            DateTime nowDateTime = DateTime.Now;
            DateTime lastMonthDateTime = nowDateTime.AddMonths(-1);
            // One connection and one command are reused for every statement below, with no
            // transaction, so each delete stands on its own if a later one fails.
            using (var conn = SQLiteConn.GetInstance().CreateConn())
            {
                using (var command = conn.CreateCommand())
                {
                    string sql = "select _id from OrderInfo where createTime <= @p0";
                    command.CommandText = sql;
                    // The cutoff is converted with DateUtils.ConvertDataTimeLong so it matches how
                    // createTime is stored, and rows exactly at the cutoff are included.
                    SetParameters(command, DateUtils.ConvertDataTimeLong(lastMonthDateTime));
                    HashSet<string> orderIdList = new HashSet<string>();
                    using (var r = command.ExecuteReader())
                    {
                        while(r.Read())
                        {
                            orderIdList.Add(r.GetString(0));
                        }
                    }

                    HashSet<string> tableOrderIdList = new HashSet<string>();
                    // With no old orders the TableOrder lookup is skipped, and the loops below
                    // have nothing to do.
                    if (orderIdList.Count > 0)
                    {
                        // The IDs are written into the SQL instead of being bound, and each single
                        // quote is doubled, so an ID a'b becomes 'a''b' inside the IN list.
                        sql = "select _id from TableOrder where orderId in ('"+string.Join("','", orderIdList.Select(id => id.Replace("'", "''")))+"')";
                        command.CommandText = sql;
                        // Called with no values, so the @p0 from the first query is removed before
                        // the inline statement runs.
                        SetParameters(command);
                        using (var r = command.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                tableOrderIdList.Add(r.GetString(0));
                            }
                        }
                    }

                    HashSet<string> sessionOrderIdList = new HashSet<string>();
                    // For each order, its items go before the order row, and its session IDs are
                    // read before the link rows that hold them are deleted.
                    foreach (var orderId in orderIdList)
                    {
                        sql = "delete from OrderItem where orderId = @p0";
                        command.CommandText = sql;
                        SetParameters(command, orderId);
                        command.ExecuteNonQuery();
                        sql = "delete from OrderInfo where _id = @p0";
                        command.CommandText = sql;
                        SetParameters(command, orderId);
                        command.ExecuteNonQuery();

                        sql = "select sessionId from OfflineSessionOrder where orderId = @p0";
                        command.CommandText = sql;
                        SetParameters(command, orderId);
                        // Each reader is disposed before the same command is given new text and
                        // run again.
                        using (var r = command.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                sessionOrderIdList.Add(r.GetString(0));
                            }
                        }
                        sql = "delete from OfflineSessionOrder where orderId = @p0";
                        command.CommandText = sql;
                        SetParameters(command, orderId);
                        command.ExecuteNonQuery();
                    }

                    // Sessions are deleted after all orders, and the set means a session linked to
                    // several old orders is deleted once.
                    foreach (var sessionId in sessionOrderIdList)
                    {
                        sql = "delete from OfflineSession where _id = @p0";
                        command.CommandText = sql;
                        SetParameters(command, sessionId);
                        command.ExecuteNonQuery();
                    }

                    // Items are deleted before their table order, keeping the same
                    // child-before-parent order as above.
                    foreach (var tableOrderId in tableOrderIdList)
                    {
                        sql = "delete from TableOrderItem where tableOrderId = @p0";
                        command.CommandText = sql;
                        SetParameters(command, tableOrderId);
                        command.ExecuteNonQuery();

                        sql = "delete from TableOrder where _id = @p0";
                        command.CommandText = sql;
                        SetParameters(command, tableOrderId);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static void SetParameters(IDbCommand command, params object[] values)
        {
            command.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i];
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// 开启检查登录状态的任务
        /// </summary>
        private static void StartCheckLoginStatusTask()
        {
            new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    try
                    {
                        // The network type is refreshed on every cycle, whether or not anyone is
                        // logged in.
                        R.networkType = RestClient.IsConnectInternet() ? R.NETWORK_TYPE_ONLINE : R.NETWORK_TYPE_OFFLINE;
                        if (R.loginType != null)
                        {
                            // Only an offline login with the network back tries to log in again.
                            // If R.user is null, continue still runs the finally block, so the
                            // 5-second sleep applies.
                            if (R.loginType == R.LOGIN_TYPE_OFFLINE && R.networkType == R.NETWORK_TYPE_ONLINE)
                            {                         
                                //当有网络时，离线登录的账户尝试重新登录
                                if (R.user == null) continue;
                                LoginService loginService = new LoginService();
                                var account = R.user;
                                var mobile = account["mobile"].ToString();
                                var password = account["password"].ToString();
                                // The stored mobile and password are sent again, and status is
                                // reported only from the callback. This repeats on every cycle
                                // while the offline login and online network persist.
                                loginService.doLogin(mobile, password, (Response resp) =>
                                {
                                    App.notificationStatusChange();
                                }, null);

                            }
                            else
                            {
                                // Any other logged-in state is reported on every cycle.
                                App.notificationStatusChange();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the stack trace is logged, and the loop carries on after the sleep.
                        FileWrite.writeLog("StartCheckLoginStatusTask =====" + ex.StackTrace); 
                    }
                    finally
                    {
                        Thread.Sleep(checkLoginStatusTaskInterval);
                    }
                }
            })).Start();
        }

        /// <summary>
        /// 开启定时从远程数据库拉取数据的任务
        /// </summary>
        private static void StartSyncDataTask()
        {
            new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    try
                    {
                        // Pulls remote data every 30 seconds; a failure only waits for the next
                        // pass.
                        LoginService.SyncData();
                    }
                    catch (Exception ex)
                    {
                        FileWrite.writeLog("StartSyncDataTask =====" + ex.StackTrace); 
                    }
                    finally
                    {
                        Thread.Sleep(syncDataTaskInterval);
                    }
                }
            })).Start();
        }

        /// <summary>
        /// 开启上传数据的任务
        /// </summary>
        private static void StartUploadDataTask()
        {
            new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    try
                    {
                        // Uploads run every 5 seconds; a failed pass is logged and tried again on
                        // the next cycle.
                        UploadDataService.StartUploadData();
                    }
                    catch (Exception ex)
                    {
                        FileWrite.writeLog("StartUploadDataTask =====" + ex.StackTrace);
                    }
                    finally
                    {
                        Thread.Sleep(uploadDataTaskInterval);
                    }
                }
            })).Start();
        }
    }
}
