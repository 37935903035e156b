/*
 * Holds process-wide static state that the pages share: login and network mode, the current
 * session, the registered store, member, order, users and the union-table set. It also holds the
 * cloud API addresses, which are built once when the class is first used, from the cloudServer
 * setting with its trailing slashes removed. A missing setting leaves every address relative to an
 * empty base. Some addresses carry {0}-style placeholders for string.Format.
 */
using System.Collections.Generic;

namespace lanrinia
{
    /// <summary>
    /// Global state of the running program and the addresses of the store's cloud back end.
    /// The cloud base address comes from the "cloudServer" setting, terminal mode from "isClient".
    /// </summary>
    public static class R
    {
        public const string LOGIN_TYPE_ONLINE = "ONLINE";
        public const string LOGIN_TYPE_OFFLINE = "OFFLINE";
        public const string NETWORK_TYPE_ONLINE = "ONLINE";
        public const string NETWORK_TYPE_OFFLINE = "OFFLINE";
        public const string ORDER_TYPE_PRODUCT = "PRODUCT";
        public const string ORDER_TYPE_PUSH_CASH = "PUSH_CASH";

        public static bool isDefaultTheme = true;
        public static bool isTable;
        /// <summary>
        /// The comparison ignores case, so "True" also enables client mode, and a missing setting
        /// gives false.
        /// </summary>
        public static bool isClient = "true".Equals(Common.AppSettingsUtils.Get("isClient"), System.StringComparison.OrdinalIgnoreCase);
        public static bool isUnionPay;
        public static bool orderEndClear;
        public static string loginType;
        public static string networkType;
        public static string currentSessionId;

        public static Dictionary<string, object> RegisterInfo;
        public static Dictionary<string, object> member;
        /// <summary>
        /// PrintControl reads this to reprint a ticket, and null means there is no order to print.
        /// </summary>
        public static Dictionary<string, object> orderInfo;
        public static Dictionary<string, object> sellerUser;
        public static Dictionary<string, object> user;
        public static Dictionary<string, object> offlineSession;
        /// <summary>TableCellControl items joined for union checkout (object, so R loads without WPF).</summary>
        public static HashSet<object> unionTableCellSet = new HashSet<object>();

        /// <summary>
        /// All trailing slashes are trimmed, so a setting ending in "/" still joins "/api/login"
        /// without a double slash.
        /// </summary>
        public static string server = (Common.AppSettingsUtils.Get("cloudServer") ?? "").TrimEnd('/');
        public static string login_url = server + "/api/login";
        public static string device_url = server + "/api/device";
        public static string init_pos_url = server + "/api/pos";
        public static string get_seller_by_mobile = server + "/api/seller/byMobile";
        public static string myinfo_url = server + "/api/myinfo";
        /// <summary>
        /// The {0} and {1} segments are filled by string.Format before use.
        /// </summary>
        public static string get_entity_version = server + "/api/{0}/{1}/version";
        /// <summary>
        /// This needs four format arguments, with the page number third and the page size fourth.
        /// </summary>
        public static string get_init_data = server + "/api/{0}/{1}/init?pageNo={2}&pageSize={3}";
        /// <summary>
        /// This needs six format arguments: two path segments, the start and end of the range, then
        /// the page number and page size.
        /// </summary>
        public static string get_data_version = server + "/api/{0}/{1}/sync?start={2}&end={3}&pageNo={4}&pageSize={5}";
        public static string get_member_info = server + "/api/member/{0}/account";
        public static string save_member_info = server + "/api/member";
        public static string get_check_code_url = server + "/api/sms/checkCode";
        public static string set_password_url = server + "/api/member/password";
        public static string online_pay_url = server + "/api/pay/order";
        public static string online_pay_table_url = server + "/api/pay/tableOrder";
        public static string put_account_cash_url = server + "/api/pay/pushCash";
        public static string get_pickup_order_url = server + "/api/pickup?phone={0}";
        public static string pickup_order_url = server + "/api/pickup/confirm";
        public static string upload_data_url = server + "/api/upload";
    }
}
