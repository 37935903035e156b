/*
 * Holds shared static state: the token, the logged-in user, and the full URL of each server API
 * endpoint.
 */
using System.Collections.Generic;

namespace lanrinia
{
    /// <summary>
    /// Every member is static, so a single set of values serves the whole program, and any code can
    /// read or replace it.
    /// </summary>
    public sealed class RT
    {
        public static string token;
        public static string login_url;
        public static string get_area_info_url;
        public static string get_table_info_url;
        public static string get_member_info_url;
        public static string get_order_info_url;
        public static string get_table_order_url;
        public static string start_order_url;
        public static string get_order_items_url;
        public static string get_order_item_by_orderid_productid_url;
        public static string get_table_order_item_by_tableorderid_orderitemid_url;
        public static string save_orderitem;
        public static string save_table_orderitem;
        public static string get_product_info;
        public static string get_valid_table_orderitem;
        public static string get_orderitem_list;
        public static string save_product_info;
        public static string delete_orderitem;
        internal static string get_product_type_list;
        internal static string get_product_info_count;
        internal static string get_product_info_list;
        internal static string save_order_info;
        internal static string delete_table_orderitem;
        internal static string save_table_order;
        internal static string get_tag_info_list;
        internal static string get_table_order_item;
        internal static string get_order_item;

        /// <summary>
        /// Holds the user as a dictionary of fields; this class itself never sets it.
        /// </summary>
        public static Dictionary<string, object> user { get; set; }

        /// <summary>
        /// Rebuilds every endpoint URL from the server setting in app settings, always over http on
        /// port 8000 under /api. Because each line reads the setting again, calling this after the
        /// setting changes points all endpoints at the new server. A setting of host1 gives host
        /// host1, port 8000 and path /api/Login for the login URL.
        /// </summary>
        public static void ReloadUrl()
        {
            login_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/Login";
            get_area_info_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetAreaInfo";
            // {0} and {1} are composite-format placeholders and are left unfilled here; the query
            // values are put in wherever the URL is used.
            get_table_info_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetTableInfo?areaId={0}";
            get_member_info_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetMemberInfo?memberId={0}";
            get_order_info_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetOrderInfo?orderId={0}";
            get_table_order_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetTableOrder?tableOrderId={0}";
            start_order_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/StartOrder";
            get_order_items_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetOrderItems?tableOrderId={0}&tableInfoId={1}";
            get_order_item_by_orderid_productid_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetOrderItemsByOrderIdAndProductId?orderId={0}&productId={1}";
            get_table_order_item_by_tableorderid_orderitemid_url = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetTableOrderItemsByTableOrderIdAndOrderItemId?tableOrderId={0}&orderItemId={1}";
            save_orderitem = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/SaveOrderItem";
            save_table_orderitem = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/SaveTableOrderItem";
            get_product_info = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetProductInfo?productId={0}";
            get_valid_table_orderitem = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetValidTableOrderItems?tableOrderId={0}";
            get_orderitem_list = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetOrderItemList?orderId={0}";
            save_product_info = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/SaveProductInfo";
            delete_orderitem = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/DeleteOrderItem";
            get_product_type_list = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetProductTypeList";
            get_product_info_count = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetProductInfoCount?condition={0}&selectedType={1}";
            // This URL has three placeholders, {0}, {1} and {2}, for condition, selectedType and
            // limit, in that order.
            get_product_info_list = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetProductInfoList?condition={0}&selectedType={1}&limit={2}";
            save_order_info = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/SaveOrderInfo";
            delete_table_orderitem = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/DeleteTableOrderItem";
            save_table_order = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/SaveTableOrder";
            get_tag_info_list = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetTagInfoList?entityId={0}";
            get_table_order_item = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetTableOrderItem?tableOrderItemId={0}";
            get_order_item = "http://" + Common.AppSettingsUtils.Get("server") + ":8000/api/GetOrderItemById?orderItemId={0}";
        }

        /// <summary>
        /// The static constructor runs before the first use of any member, so the URLs are set
        /// before they are read.
        /// </summary>
        static RT()
        {
            // Until ReloadUrl is called again, the URLs keep the server value that was read at
            // this moment.
            ReloadUrl();
        }
    }
}
