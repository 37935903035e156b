// Stand-in for the store's cloud back end (not the real service): members, SMS codes, payments, top-ups, pickup, uploads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class Server
    {
        // pay type codes of the program's PayType
        private const int PAY_TYPE_CASH = 3;
        private const int PAY_TYPE_POS = 5;
        private const int PAY_TYPE_GET_CASH = 6;
        private const int PAY_TYPE_GUAZHANG = 30;
        /// <summary>Scan codes (Alipay, WeChat, Saobei WeChat/Alipay/QQ/JD): no payment provider here, so they are never paid.</summary>
        private static readonly int[] scanCodeTypes = { 4, 10, 13, 14, 15, 16 };

        /// <summary>payId → {payId, kind "order"/"pushCash", status NEW/WAITING/PAID, payType, totalFee, memberId, ...}.</summary>
        private readonly Dictionary<string, JObject> payments = new Dictionary<string, JObject>();
        /// <summary>"type:phone" → {code, expire}.</summary>
        private readonly Dictionary<string, JObject> smsCodes = new Dictionary<string, JObject>();
        private readonly Random random = new Random();

        private JObject getMemberAccount(string memberId)
        {
            JObject member = store.get("Member", memberId);
            JObject account = store.get("MemberAccount", memberId);
            if (member == null || account == null)
                throw new ApiException(404, "会员不存在");
            JObject result = (JObject)account.DeepClone();
            result["name"] = member["name"];
            result["memberNo"] = member["memberNo"];
            result["scoreRule"] = levelOf(memberId)["scoreRule"];
            // tells only whether a pay password is set
            result["password"] = string.IsNullOrEmpty((string)account["password"]) ? "" : "******";
            return result;
        }

        /// <summary>The member's level, else the default level.</summary>
        private JObject levelOf(string memberId)
        {
            List<JObject> levels = store.find("MemberLevel", l => true);
            return store.get("MemberLevel", (string)store.get("Member", memberId)?["levelId"])
                ?? levels.FirstOrDefault(l => isTrue(l["isDefault"])) ?? levels.First();
        }

        /// <summary>Registers a member at the default level, with an empty account.</summary>
        private JObject saveMember(JObject body)
        {
            string name = str(body, "name");
            string phone = str(body, "loginName");
            string id = str(body, "_id") ?? Guid.NewGuid().ToString("N");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(phone))
                throw bad("请输入会员姓名和手机号码");
            if (!Regex.IsMatch(phone, "^1\\d{10}$"))
                throw bad("手机号码格式不正确");
            if (store.find("Member", m => (string)m["loginName"] == phone).Count > 0)
                throw bad("该手机号已注册会员");
            if (store.get("Member", id) != null)
                throw bad("会员编号已存在");
            long no;
            long memberNo = store.find("Member", m => true).Select(m => long.TryParse((string)m["memberNo"], out no) ? no : 0).DefaultIfEmpty(10000).Max() + 1;
            JObject member = new JObject
            {
                ["_id"] = id,
                ["name"] = name,
                ["memberNo"] = memberNo.ToString(),
                ["loginName"] = phone,
                ["nickName"] = "",
                ["namePinyin"] = "",
                ["levelId"] = levelOf(null)["_id"],
                ["canUse"] = true,
                ["createTime"] = now()
            };
            store.put("Member", member);
            store.put("MemberAccount", new JObject
            {
                ["_id"] = id,
                ["memberId"] = id,
                ["cashCount"] = 0m,
                ["scoreCount"] = 0,
                ["canMonthPay"] = false,
                ["monthPayLimit"] = 0m,
                ["monthPayUsed"] = 0m,
                ["password"] = ""
            });
            return member;
        }

        /// <summary>
        /// Sends an SMS code (printed on the console), valid 10 minutes. The sign c is t%5 t%7 t%9 t s%5 s%7 s%9,
        /// t the epoch milliseconds (within 10 minutes of now) and s its second.
        /// </summary>
        private JObject sendCheckCode(JObject body)
        {
            string phone = str(body, "phone");
            string type = str(body, "type") ?? "";
            string c = str(body, "c") ?? "";
            long t;
            if (string.IsNullOrEmpty(phone))
                throw bad("请输入手机号码");
            if (c.Length < 7 || !long.TryParse(c.Substring(3, c.Length - 6), out t) || Math.Abs(now() - t) > 600000
                || c != "" + t % 5 + t % 7 + t % 9 + t + t / 1000 % 60 % 5 + t / 1000 % 60 % 7 + t / 1000 % 60 % 9)
                throw bad("请求签名错误");
            if (type == "change_password" && store.find("Member", m => (string)m["loginName"] == phone).Count == 0)
                throw bad("该手机号未注册会员");
            string code = random.Next(1000000).ToString("000000");
            smsCodes.Remove(type + ":" + phone);
            smsCodes[type + ":" + phone] = new JObject { ["code"] = code, ["expire"] = now() + 600000 };
            Console.WriteLine("[SMS] to " + phone + " (" + type + "): code " + code);
            return new JObject { ["isSuccess"] = true };
        }

        /// <summary>Sets the member's 6-digit pay password; needs the SMS code last sent to the member's phone.</summary>
        private JObject setPayPassword(JObject body)
        {
            string memberId = str(body, "memberId");
            string password = str(body, "password") ?? "";
            string key = (str(body, "smsCodeType") ?? "change_password") + ":" + str(body, "phone");
            JObject account = store.get("MemberAccount", memberId);
            JObject sms;
            if (account == null)
                throw bad("会员不存在");
            if ((string)store.get("Member", memberId)["loginName"] != str(body, "phone"))
                throw bad("手机号码与会员不符");
            if (!smsCodes.TryGetValue(key, out sms) || (string)sms["code"] != str(body, "smsCode") || (long)sms["expire"] < now())
                throw bad("验证码错误或已过期");
            if (!Regex.IsMatch(password, "^\\d{6}$"))
                throw bad("密码请输入6位数字");
            smsCodes.Remove(key);
            account["password"] = sha1(password);
            store.put("MemberAccount", account);
            return new JObject { ["isSuccess"] = true };
        }

        /// <summary>
        /// Pays an order. Member account (3) and credit (30) check the pay password (authCode) and the funds;
        /// cash (6) and card (5) were taken at the till and come here to use points; scan codes stay "not paid yet".
        /// A request with payId asks for the state of that payment.
        /// </summary>
        private JObject payOrder(JObject body)
        {
            if (str(body, "payId") != null)
                return poll(str(body, "payId"));
            string orderId = str(body, "_id");
            if (string.IsNullOrEmpty(orderId))
                throw bad("订单编号不能为空");
            if ((string)store.getRecord("OrderInfo", orderId)?["payId"] != null)
                throw bad("订单已支付");
            JObject payment = newPayment(body, "order");
            int payType = (int)payment["payType"];
            JObject account = store.get("MemberAccount", (string)payment["memberId"]);
            JObject order = (JObject)body.DeepClone();
            order.Remove("authCode");
            payment["orderId"] = orderId;
            payment["useScore"] = body["useScore"] == null || body["useScore"].Type == JTokenType.Null ? 0 : (int)dec(body["useScore"], "积分");
            payment["order"] = order;
            if ((int)payment["useScore"] < 0 || (decimal)payment["totalFee"] < 0)
                throw bad("支付金额不正确");
            if (payType == PAY_TYPE_CASH || payType == PAY_TYPE_GUAZHANG)
            {
                if (account == null)
                    throw bad("请先选择会员");
                if (string.IsNullOrEmpty((string)account["password"]))
                    throw bad("请先设置支付密码");
                if (sha1(str(body, "authCode") ?? "") != (string)account["password"])
                    throw bad("支付密码错误");
            }
            else if (payType != PAY_TYPE_GET_CASH && payType != PAY_TYPE_POS && !scanCodeTypes.Contains(payType))
                throw bad("不支持的支付方式");
            checkFunds(payment, account);
            if (scanCodeTypes.Contains(payType))
                return waitFor(payments.Values.FirstOrDefault(x => (string)x["orderId"] == orderId && (string)x["status"] == "WAITING") ?? payment, body);
            complete(payment);
            return poll((string)payment["payId"]);
        }

        /// <summary>Tops up a member's balance: cash (6) and card (5) at once; scan codes stay "not paid yet".</summary>
        private JObject pushCash(HttpListenerContext ctx, JObject body)
        {
            if (str(body, "payId") != null)
                return poll(str(body, "payId"));
            JObject payment = newPayment(body, "pushCash");
            int payType = (int)payment["payType"];
            if (payment["memberId"].Type == JTokenType.Null)
                throw bad("请先选择会员");
            if ((decimal)payment["totalFee"] <= 0)
                throw bad("充值金额必须大于0");
            payment["offlineSessionId"] = str(body, "offlineSessionId");
            // the cashier: the logged-in user, else the creator of the uploaded shift
            JObject user = loggedIn(ctx);
            payment["creator"] = user != null ? user["_id"] : store.getRecord("OfflineSession", str(body, "offlineSessionId"))?["creator"];
            if (scanCodeTypes.Contains(payType))
                return waitFor(payment, body);
            if (payType != PAY_TYPE_GET_CASH && payType != PAY_TYPE_POS)
                throw bad("不支持的充值方式");
            complete(payment);
            return poll((string)payment["payId"]);
        }

        private JObject newPayment(JObject body, string kind)
        {
            int payType;
            string memberId = str(body, "memberId");
            if (!int.TryParse(str(body, "payType"), out payType))
                throw bad("支付方式不正确");
            if (memberId == "-1")
                memberId = null;
            if (memberId != null && store.get("MemberAccount", memberId) == null)
                throw bad("会员不存在");
            return new JObject
            {
                ["payId"] = Guid.NewGuid().ToString("N"),
                ["kind"] = kind,
                ["status"] = "NEW",
                ["payType"] = payType,
                ["totalFee"] = decimal.Round(dec(body["totalFee"], "金额"), 2),
                ["memberId"] = memberId,
                ["createTime"] = now()
            };
        }

        /// <summary>A scan-code payment waits for a payment provider that the stand-in does not have: the answer stays "not paid yet".</summary>
        private JObject waitFor(JObject payment, JObject body)
        {
            if (string.IsNullOrEmpty(str(body, "authCode")))
                throw bad("请扫码");
            if ((decimal)payment["totalFee"] <= 0)
                throw bad("支付金额必须大于0");
            if ((string)payment["status"] == "NEW")
            {
                payment["status"] = "WAITING";
                payments[(string)payment["payId"]] = payment;
                Console.WriteLine("[PAY] waiting for the customer: payId " + payment["payId"] + ", " + payment["totalFee"]);
            }
            return poll((string)payment["payId"]);
        }

        /// <summary>The state of a payment: {isSuccess, payId, orderId}; a top-up answers its cash log too.</summary>
        private JObject poll(string payId)
        {
            JObject payment;
            if (!payments.TryGetValue(payId, out payment))
                throw bad("支付单不存在");
            JObject result = payment["log"] != null ? (JObject)payment["log"].DeepClone() : new JObject();
            result["isSuccess"] = (string)payment["status"] == "PAID";
            result["payId"] = payId;
            if (payment["orderId"] != null)
                result["orderId"] = payment["orderId"];
            return result;
        }

        /// <summary>Refuses what the member's points, balance or credit cannot cover.</summary>
        private void checkFunds(JObject payment, JObject account)
        {
            decimal fee = (decimal)payment["totalFee"];
            int payType = (int)payment["payType"];
            if ((int?)payment["useScore"] > 0 && (account == null || (int)account["scoreCount"] < (int)payment["useScore"]))
                throw bad("积分不足");
            if ((string)payment["kind"] != "order")
                return;
            if (payType == PAY_TYPE_CASH && (decimal)account["cashCount"] < fee)
                throw bad("余额不足，请充值");
            if (payType == PAY_TYPE_GUAZHANG && !isTrue(account["canMonthPay"]))
                throw bad("该会员未开通信用支付");
            if (payType == PAY_TYPE_GUAZHANG && (decimal)account["monthPayLimit"] < fee)
                throw bad("信用额度不足");
        }

        /// <summary>
        /// Books a payment. An order charges the balance or the credit (monthPayLimit is the credit left), takes the
        /// points used, adds fee × the level's scorePerYuan points and is kept as record "OrderInfo". A top-up adds
        /// to the balance and is kept as record "MemberCashLog".
        /// </summary>
        private void complete(JObject payment)
        {
            string memberId = (string)payment["memberId"];
            JObject account = store.get("MemberAccount", memberId);
            decimal fee = (decimal)payment["totalFee"];
            int payType = (int)payment["payType"];
            payments[(string)payment["payId"]] = payment;
            payment["status"] = "PAID";
            payment["paidTime"] = now();
            if ((string)payment["kind"] == "pushCash")
            {
                account["cashCount"] = (decimal)account["cashCount"] + fee;
                JObject log = new JObject
                {
                    ["_id"] = Guid.NewGuid().ToString("N"),
                    ["memberId"] = memberId,
                    ["offlineSessionId"] = payment["offlineSessionId"],
                    ["creator"] = payment["creator"],
                    ["count"] = fee,
                    ["afterBalance"] = account["cashCount"],
                    ["payType"] = payType,
                    ["createTime"] = payment["paidTime"]
                };
                store.records("MemberCashLog")[(string)log["_id"]] = log;
                payment["log"] = log;
            }
            else
            {
                if (account != null && payType == PAY_TYPE_CASH)
                    account["cashCount"] = (decimal)account["cashCount"] - fee;
                if (account != null && payType == PAY_TYPE_GUAZHANG)
                {
                    account["monthPayLimit"] = (decimal)account["monthPayLimit"] - fee;
                    account["monthPayUsed"] = (decimal)account["monthPayUsed"] + fee;
                }
                if (account != null)
                    account["scoreCount"] = (int)account["scoreCount"] - (int)payment["useScore"] + (int)(fee * ((decimal?)levelOf(memberId)["scorePerYuan"] ?? 0));
                JObject order = (JObject)payment["order"].DeepClone();
                order["payType"] = payType;
                order["payMoney"] = fee;
                order["status"] = 5;
                order["payId"] = payment["payId"];
                order["payTime"] = payment["paidTime"];
                store.records("OrderInfo")[(string)payment["orderId"]] = order;
            }
            if (account != null)
                store.put("MemberAccount", account);
        }

        private JObject getPickupOrders(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                throw bad("请输入手机号码");
            IEnumerable<JObject> orders = store.find("PickupOrder", o => (string)o["memberPhone"] == phone && !isTrue(o["pickedUp"])).OrderBy(o => (long)o["createTime"]);
            return new JObject { ["items"] = new JArray(orders.Select(o => o.DeepClone())) };
        }

        /// <summary>Marks a pickup order of that phone picked up; it is then no longer listed.</summary>
        private JObject confirmPickup(JObject body)
        {
            JObject order = store.get("PickupOrder", str(body, "_id"));
            if (order == null || (string)order["memberPhone"] != str(body, "phone"))
                throw bad("提货订单不存在");
            if (isTrue(order["pickedUp"]))
                throw bad("该订单已提货");
            order["pickedUp"] = true;
            order["pickupTime"] = now();
            store.put("PickupOrder", order);
            return new JObject { ["isSuccess"] = true };
        }

        /// <summary>Keeps an upload {entityName, entityId, entityJSON}; a later upload of the same entity replaces it.</summary>
        private JObject saveUpload(JObject body)
        {
            string name = str(body, "entityName");
            string id = str(body, "entityId");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(id) || !(body["entityJSON"] is JObject))
                throw bad("上传数据不完整");
            store.records(name)[id] = (JObject)body["entityJSON"].DeepClone();
            return new JObject { ["isSuccess"] = true };
        }
    }
}
