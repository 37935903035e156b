using Common;
using lanrinia.DAO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace lanrinia
{
    /// <summary>
    /// Signs the cashier in (at the store's cloud, or on a table terminal at the cashier's LAN /Login),
    /// keeps the shift and pulls the master data.
    /// </summary>
    public class LoginService
    {
        private static SyncDataService[] syncServices;

        public void doLogin(string mobile, string password, LoginSuccess onSuccess, LoginError onError)
        {
            // activation (no posId yet) always signs in at the cloud; an activated terminal signs in at the cashier
            if (R.isClient && R.RegisterInfo != null && R.RegisterInfo.ContainsKey("posId") && R.RegisterInfo["posId"] != null)
            {
                // the LAN API takes its body as {"content":"<json>"}
                JObject login = new JObject { { "phone", mobile }, { "pwd", password } };
                HttpTaskService.postData(RT.login_url, new JObject { { "content", login.ToString() } }, HttpVerb.POST, resp =>
                {
                    if (resp.result == null || !(bool)resp.result["success"])
                    {
                        onError?.Invoke(HttpStatusCode.BadRequest, (string)resp.result?["msg"]);
                        return;
                    }
                    RT.token = (string)resp.result["token"];
                    RT.user = BeanUtils.Json2Dic((JObject)resp.result["user"]);
                    RT.user["password"] = password;
                    R.user = RT.user;
                    R.offlineSession = BeanUtils.Json2Dic((JObject)resp.result["offlineSession"]);
                    R.loginType = R.LOGIN_TYPE_ONLINE;
                    onSuccess?.Invoke(resp);
                }, (code, msg) => onError?.Invoke(code, msg));
                return;
            }
            JObject body = new JObject { { "mobile", mobile }, { "password", password } };
            // the merchant chosen at activation when the mobile belongs to several
            if (R.RegisterInfo != null && R.RegisterInfo.ContainsKey("sellerId") && R.RegisterInfo["sellerId"] != null)
                body["sellerId"] = (string)R.RegisterInfo["sellerId"];
            HttpTaskService.postData(R.login_url, body, HttpVerb.POST, resp =>
            {
                JObject user = (JObject)resp.result.DeepClone();
                user.Remove("$$storeList");
                R.user = BeanUtils.Json2Dic(user);
                // kept in plain text for the automatic re-login once the network is back
                R.user["password"] = password;
                R.loginType = R.LOGIN_TYPE_ONLINE;
                updateLastLoginTime((string)R.user["_id"]);
                StartSession();
                onSuccess?.Invoke(resp);
            }, (code, msg) => onError?.Invoke(code, msg));
        }

        /// <summary>
        /// Pulls the changes of every cloud table, one after the other, while signed in online once the first
        /// download (InitDataWin) is done.
        /// </summary>
        public static void SyncData()
        {
            if (R.networkType != R.NETWORK_TYPE_ONLINE || R.loginType != R.LOGIN_TYPE_ONLINE || R.RegisterInfo == null || !true.Equals(R.RegisterInfo["isSyncDone"]))
                return;
            if (syncServices == null)
            {
                syncServices = new SyncDataService[] { SyncManager.CreateSyncProductType(), SyncManager.CreateSyncProductInfo(),
                    SyncManager.CreateSyncMemberLevel(), SyncManager.CreateSyncMember(), SyncManager.CreateSyncUserInfo(),
                    SyncManager.CreateSyncAreaInfo(), SyncManager.CreateSyncTableInfo(), SyncManager.CreateSyncTagInfo(),
                    SyncManager.CreateSyncTagInfoLink() };
            }
            foreach (SyncDataService service in syncServices)
            {
                if (service.IsRuning)
                    continue;
                service.StartTask();
                while (service.IsRuning)
                    Thread.Sleep(200);
            }
        }

        public static void updateLastLoginTime(string userId)
        {
            BaseDAO.update(BaseDAO.USER, new Dictionary<string, object> { { "_id", userId }, { "lastLogin", DateUtils.ConvertDataTimeLong(DateTime.Now) } });
        }

        /// <summary>
        /// Resumes the cashier's open shift, or opens a new one, into R.offlineSession.
        /// </summary>
        public static void StartSession()
        {
            string userId = (string)R.user["_id"];
            Dictionary<string, object> session = BaseDAO.getListByWhere(BaseDAO.OFFLINE_SESSION, " status = '" + OfflineSessionStatus.STARTING + "' ", " createTime desc ")
                .FirstOrDefault(s => (string)s["creator"] == userId);
            if (session == null)
            {
                session = new Dictionary<string, object>();
                session["creator"] = userId;
                session["createTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);
                session["status"] = OfflineSessionStatus.STARTING.ToString();
                session["seqNo"] = 0;
                session["uploadStatus"] = 0;
                session["retryCount"] = 0;
                BaseDAO.insert(BaseDAO.OFFLINE_SESSION, session);
            }
            R.offlineSession = session;
        }
    }
}
