// Stand-in for the store's cloud back end (not the real service): HTTP server, login, devices and data sync.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    /// <summary>An error answer: the HTTP status and {"errMsg": message}.</summary>
    public class ApiException : Exception
    {
        public int code;

        public ApiException(int code, string msg) : base(msg)
        {
            this.code = code;
        }
    }

    /// <summary>
    /// The cloud API the cashier calls (R.*_url) on HttpListener; each request runs under one lock on the store.
    /// Tests start it in-process and read its state through the public get* methods.
    /// </summary>
    public partial class Server
    {
        public string prefix;
        private readonly Store store;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;
        /// <summary>Login cookie "_session" → user id.</summary>
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        /// <summary>The tables the program downloads and syncs (InitDataWin, LoginWin, SyncManager).</summary>
        private static readonly HashSet<string> synced = new HashSet<string> { "account/User", "order/ProductType", "order/ProductInfo",
            "order/Member", "order/MemberLevel", "order/AreaInfo", "order/TableInfo", "order/TagInfo", "order/TagInfoLink" };

        /// <summary>The seed defaults to seed.json beside the assembly.</summary>
        public Server(string prefix, string seedPath = null)
        {
            this.prefix = prefix.TrimEnd('/') + "/";
            store = new Store(seedPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            listener.Prefixes.Add(this.prefix);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread?.Join(2000);
        }

        /// <summary>A copy of a record: uploads by entityName, and the server's own "OrderInfo" (paid online), "MemberCashLog", "Device", "Pos".</summary>
        public JObject getUpload(string entityName, string entityId)
        {
            lock (store) return (JObject)store.getRecord(entityName, entityId)?.DeepClone();
        }

        private void loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(o => handle(ctx));
            }
        }

        private void handle(HttpListenerContext ctx)
        {
            int code = 200;
            JObject result;
            try
            {
                string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject body = text.Trim().Length == 0 ? new JObject() : parse(text);
                lock (store)
                {
                    result = route(ctx, body);
                }
            }
            catch (ApiException ex)
            {
                code = ex.code;
                result = new JObject { ["errMsg"] = ex.Message };
            }
            catch (JsonException)
            {
                code = 400;
                result = new JObject { ["errMsg"] = "请求数据格式错误" };
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                code = 500;
                result = new JObject { ["errMsg"] = "服务器内部错误" };
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(result.ToString(Formatting.None));
                ctx.Response.StatusCode = code;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // the client has gone
            }
        }

        private JObject route(HttpListenerContext ctx, JObject body)
        {
            string method = ctx.Request.HttpMethod;
            string[] p = ctx.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            NameValueCollection query = ctx.Request.QueryString;
            switch (method + " " + string.Join("/", p))
            {
                case "POST api/login": return doLogin(ctx, body);
                case "PUT api/device": return saveDevice(body);
                case "PUT api/pos": return initPos(ctx, body);
                case "POST api/seller/byMobile": return getSellerByMobile(body);
                case "GET api/myinfo": return userInfo(sessionUser(ctx));
                case "POST api/member": return saveMember(body);
                case "POST api/sms/checkCode": return sendCheckCode(body);
                case "POST api/member/password": return setPayPassword(body);
                case "POST api/pay/order":
                case "POST api/pay/tableOrder": return payOrder(body);
                case "POST api/pay/pushCash": return pushCash(ctx, body);
                case "GET api/pickup": return getPickupOrders(query["phone"]);
                case "POST api/pickup/confirm": return confirmPickup(body);
                case "POST api/upload": return saveUpload(body);
            }
            if (method == "GET" && p.Length == 4 && p[0] == "api")
            {
                if (p[1] == "member" && p[3] == "account")
                    return getMemberAccount(p[2]);
                Table t;
                if (!synced.Contains(p[1] + "/" + p[2]) || !store.tables.TryGetValue(p[2], out t))
                    throw new ApiException(404, "数据表不存在");
                if (p[3] == "version")
                    return new JObject { ["version"] = t.version };
                if (p[3] == "init")
                    return page(t.items.Keys.OrderBy(id => t.versions[id]).Select(id => t.items[id].DeepClone()), query, 2000);
                if (p[3] == "sync")
                    return getSyncPage(t, query);
            }
            throw new ApiException(404, "接口不存在");
        }

        private JObject doLogin(HttpListenerContext ctx, JObject body)
        {
            string mobile = str(body, "mobile");
            string hash = sha1(str(body, "password") ?? "");
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(str(body, "password")))
                throw bad("请输入手机号码和密码");
            string sellerId = str(body, "sellerId");
            JObject user = store.find("User", u => (string)u["mobile"] == mobile && (string)u["password"] == hash
                && (sellerId == null || (string)u["sellerId"] == sellerId)).FirstOrDefault();
            if (user == null)
                throw bad("用户名或密码错误！");
            if (!isTrue(user["canUse"]))
                throw bad("该账号已停用");
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = (string)user["_id"];
            ctx.Response.SetCookie(new Cookie("_session", token, "/"));
            return userInfo(user);
        }

        /// <summary>The logged-in user of the request (cookie "_session"), or null.</summary>
        private JObject loggedIn(HttpListenerContext ctx)
        {
            Cookie cookie = ctx.Request.Cookies["_session"];
            string userId;
            return cookie != null && sessions.TryGetValue(cookie.Value, out userId) ? store.get("User", userId) : null;
        }

        private JObject sessionUser(HttpListenerContext ctx)
        {
            JObject user = loggedIn(ctx);
            if (user == null)
                throw new ApiException(403, "请先登录");
            return user;
        }

        /// <summary>User fields (no password) with its seller and its stores ($$storeList).</summary>
        private JObject userInfo(JObject user)
        {
            JObject info = (JObject)user.DeepClone();
            info.Remove("password");
            JObject seller = store.get("Seller", (string)user["sellerId"]);
            if (seller != null)
                info["seller"] = new JObject { ["_id"] = seller["_id"], ["name"] = seller["name"] };
            info["$$storeList"] = new JArray(((string)user["__storeList"] ?? "").Split(',').Select(id => store.get("Store", id)).Where(s => s != null)
                .Select(s => new JObject { ["_id"] = s["_id"], ["name"] = s["name"], ["canUse"] = isTrue(s["canUse"]) }));
            return info;
        }

        private JObject getSellerByMobile(JObject body)
        {
            string mobile = str(body, "loginName");
            if (string.IsNullOrEmpty(mobile))
                throw bad("请输入手机号码");
            IEnumerable<JObject> sellers = store.find("User", u => (string)u["mobile"] == mobile && isTrue(u["canUse"]))
                .Select(u => store.get("Seller", (string)u["sellerId"])).Where(s => s != null).Distinct();
            return new JObject { ["items"] = new JArray(sellers.Select(s => new JObject { ["sellerId"] = s["_id"], ["name"] = s["name"] })) };
        }

        private JObject saveDevice(JObject body)
        {
            JObject device = (JObject)body.DeepClone();
            device["_id"] = str(body, "_id") ?? Guid.NewGuid().ToString();
            device["createTime"] = now();
            store.records("Device")[(string)device["_id"]] = device;
            return (JObject)device.DeepClone();
        }

        /// <summary>Makes a registered device a POS of a store: an admin user of that store must be logged in.</summary>
        private JObject initPos(HttpListenerContext ctx, JObject body)
        {
            JObject user = sessionUser(ctx);
            string storeId = str(body, "storeId");
            string deviceId = str(body, "_id");
            JObject shop = store.get("Store", storeId);
            if (!isTrue(user["isAdmin"]))
                throw new ApiException(403, "请使用管理员账户激活");
            if (string.IsNullOrEmpty(str(body, "name")))
                throw bad("请填写收银机名称!");
            if (shop == null || !isTrue(shop["canUse"]))
                throw bad("门店不存在或已停用");
            if (!("," + (string)user["__storeList"] + ",").Contains("," + storeId + ","))
                throw new ApiException(403, "无权操作该门店");
            JObject old = store.records("Pos").Values.FirstOrDefault(r => (string)r["deviceId"] == deviceId);
            JObject pos = new JObject
            {
                ["_id"] = old != null ? old["_id"] : Guid.NewGuid().ToString("N"),
                ["name"] = str(body, "name"),
                ["type"] = "POS",
                ["storeId"] = storeId,
                ["sellerId"] = shop["sellerId"],
                ["deviceId"] = deviceId,
                ["creator"] = user["_id"],
                ["createTime"] = now()
            };
            store.records("Pos")[(string)pos["_id"]] = pos;
            return (JObject)pos.DeepClone();
        }

        /// <summary>Changes with version in (start, end], oldest first; end 0 means up to the latest.</summary>
        private JObject getSyncPage(Table t, NameValueCollection query)
        {
            long start = longArg(query, "start", 0);
            long end = longArg(query, "end", 0);
            end = end > 0 ? end : t.version;
            JObject result = page(t.items.Keys.Where(id => t.versions[id] > start && t.versions[id] <= end).OrderBy(id => t.versions[id])
                .Select(id => new JObject
                {
                    ["entityId"] = id,
                    ["isDel"] = false,
                    ["entityJson"] = t.items[id].DeepClone()
                }), query, 50);
            result["__lastVersion"] = end;
            return result;
        }

        /// <summary>One page of a list; a page number past the end gives the last page.</summary>
        private static JObject page(IEnumerable<JToken> all, NameValueCollection query, int defaultSize)
        {
            List<JToken> items = all.ToList();
            long pageSize = longArg(query, "pageSize", defaultSize);
            long pageNo = longArg(query, "pageNo", 1);
            if (pageSize < 1 || pageNo < 1)
                throw bad("分页参数错误");
            long totalPage = (items.Count + pageSize - 1) / pageSize;
            pageNo = Math.Min(pageNo, Math.Max(totalPage, 1));
            long startIndex = (pageNo - 1) * pageSize;
            return new JObject
            {
                ["totalPage"] = totalPage,
                ["pageNo"] = pageNo,
                ["pageSize"] = pageSize,
                ["totalNum"] = items.Count,
                ["startIndex"] = startIndex,
                ["items"] = new JArray(items.Skip((int)startIndex).Take((int)pageSize))
            };
        }

        /// <summary>Parses JSON keeping text dates as text and numbers with a point as decimal.</summary>
        public static JObject parse(string text)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(text));
            reader.DateParseHandling = DateParseHandling.None;
            reader.FloatParseHandling = FloatParseHandling.Decimal;
            return JObject.Load(reader);
        }

        private static ApiException bad(string msg)
        {
            return new ApiException(400, msg);
        }

        private static string str(JObject o, string key)
        {
            JToken t = o[key];
            return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        private static decimal dec(JToken t, string what)
        {
            try
            {
                return (decimal)t;
            }
            catch (Exception)
            {
                throw bad(what + "格式不正确");
            }
        }

        private static bool isTrue(JToken t)
        {
            return t != null && (t.Type == JTokenType.Boolean ? (bool)t : t.ToString() == "1" || t.ToString().ToLower() == "true");
        }

        private static long longArg(NameValueCollection query, string key, long value)
        {
            if (!string.IsNullOrEmpty(query[key]) && !long.TryParse(query[key], out value))
                throw bad("参数错误: " + key);
            return value;
        }

        private static long now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>Lower-case hex SHA1 of the UTF-8 text, as the program's MyEncrypt.EncryptToSHA1.</summary>
        public static string sha1(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
