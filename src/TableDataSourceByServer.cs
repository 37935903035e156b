/*
 * Implements the same data-source methods over HTTP. Each read makes a synchronous GET to a URL
 * from RT, formatted with its arguments, and converts the JSON result through BeanUtils into maps,
 * lists or DataTables. Writes serialize the map into a JSON string placed under a content key and
 * POST it. Before changing an existing order, its items or its table order, the class fetches the
 * owning order and throws UserOperationException while isPaying is true, so one write can cost
 * three requests.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace lanrinia
{
    public class TableDataSourceByServer :ITableDataSource
    {
        /// <summary>
        /// 检测是否正在买单
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public bool checkOrderIsPaying(String orderId)
        {
            // Each check is one GET; bool.Parse reads the text of isPaying, accepting True or
            // False in any case, and any other text throws.
            var orderInfo = getOrderInfo(orderId);
            if (bool.Parse(orderInfo["isPaying"].ToString()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// List endpoints put their rows under items in the result.
        /// </summary>
        public List<Dictionary<string, Object>> getAreaInfoList()
        {
             var r = Common.HttpTaskService.getDataSync(RT.get_area_info_url);
             return Common.BeanUtils.JArrayToList((JArray)r.result["items"]);
        }

        public Dictionary<string, Object> getMemberInfo(string memberId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_member_info_url, memberId));
            return Common.BeanUtils.Json2Dic(r.result);
        }

        public Dictionary<string, Object> getOrderInfo(string orderId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_order_info_url, orderId));
            return Common.BeanUtils.Json2Dic(r.result);
        }
       
        public Dictionary<string, Object> getTableOrder(string tableOrderId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_table_order_url, tableOrderId));
            return Common.BeanUtils.Json2Dic(r.result);
        }

        /// <summary>
        /// The tableInfoId is sent as a JSON string nested under content, the envelope every POST
        /// here uses. A 400 reply becomes a UserOperationException carrying the server's errMsg;
        /// any other status is converted as an order.
        /// </summary>
        public Dictionary<string, Object> startOrder(string tableInfoId)
        {
            var content = new JObject();
            var obj = new JObject();
            obj["tableInfoId"] = tableInfoId;
            content["content"] = obj.ToString();

            var r = Common.HttpTaskService.postDataSync(RT.start_order_url, content, HttpVerb.POST);
            if (r.code == System.Net.HttpStatusCode.BadRequest)
            {
                throw new UserOperationException((string)r.result["errMsg"]);
            }
            return Common.BeanUtils.Json2Dic(r.result);
        }

        public DataTable getOrderItems(string tableOrderId, string tableInfoId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_order_items_url, tableOrderId, tableInfoId));
            return Common.BeanUtils.JArrayToDataTable((JArray)r.result["items"]);
        }

        public DataTable getTableInfo(string areaId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_table_info_url, areaId));
            return Common.BeanUtils.JArrayToDataTable((JArray)r.result["items"]);
        }

        public Dictionary<string, Object> getOrderItem(string orderId, string productId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_order_item_by_orderid_productid_url, orderId, productId));
            // A reply without an _id property means no matching item, and null is returned.
            if (r.result.Property("_id") == null) return null;
            return r == null ? null : Common.BeanUtils.Json2Dic(r.result);
        }

        public Dictionary<string, Object> getTableOrderItem(string tableOrderId,string orderItemId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_table_order_item_by_tableorderid_orderitemid_url, tableOrderId, orderItemId));
            if (r.result.Property("_id") == null) return null;
            return Common.BeanUtils.Json2Dic(r.result);
        }

        /// <summary>
        /// The returned map is converted from the server's reply, whereas the local source returns
        /// the map it was given.
        /// </summary>
        public Dictionary<string, Object> saveOrderItem(Dictionary<string, Object> orderItem)
        {
            if (checkOrderIsPaying((String)orderItem["orderId"]))
            {
                throw new UserOperationException("此订单正在支付，不允许修改");
            }

            var content = new JObject();
            content["content"] = JObject.FromObject(orderItem).ToString();
            var r = Common.HttpTaskService.postDataSync(RT.save_orderitem, content, HttpVerb.POST);
            return Common.BeanUtils.Json2Dic(r.result);
        }

        /// <summary>
        /// Two GETs come before the POST: the table order to find its orderId, then the order to
        /// read isPaying.
        /// </summary>
        public Dictionary<string, Object> saveTableOrderItem(Dictionary<string, Object> tableOrderItem)
        {
            var tableOrderId = (String)tableOrderItem["tableOrderId"];
            var tableOrder = getTableOrder(tableOrderId);
            if (checkOrderIsPaying((String)tableOrder["orderId"]))
            {
                throw new UserOperationException("此订单正在支付，不允许修改");
            }

            var content = new JObject();
            content["content"] = JObject.FromObject(tableOrderItem).ToString();
            var r = Common.HttpTaskService.postDataSync(RT.save_table_orderitem, content, HttpVerb.POST);
            return Common.BeanUtils.Json2Dic(r.result);
        }

        public List<Dictionary<string, Object>> getValidTableOrderItemList(string tableOrderId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_valid_table_orderitem, tableOrderId));
            return Common.BeanUtils.JArrayToList((JArray)r.result["items"]);
        }

        public List<Dictionary<string, Object>> getOrderItemList(string orderId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_orderitem_list, orderId));
            return Common.BeanUtils.JArrayToList((JArray)r.result["items"]);
        }

        /// <summary>
        /// The item is fetched first only to learn its orderId for the paying check; the POST reply
        /// is not read.
        /// </summary>
        public void deleteOrderItem(string orderItemId)
        {
            var dic = getOrderItem(orderItemId);
            if (checkOrderIsPaying((String)dic["orderId"]))
            {
                throw new UserOperationException("此订单正在支付，不允许修改");
            }

            var content = new JObject();
            var obj = new JObject();
            obj["orderItemId"] = orderItemId;
            content["content"] = obj.ToString();
            var r = Common.HttpTaskService.postDataSync(RT.delete_orderitem, content, HttpVerb.POST);
        }

        public Dictionary<string, Object> getProductInfo(string productId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_product_info, productId));
            return Common.BeanUtils.Json2Dic(r.result);
        }

        /// <summary>
        /// Product saves skip the paying check, and unlike the local source, lastSaleTime is not
        /// stamped here.
        /// </summary>
        public void saveProductInfo(Dictionary<string, Object> productInfo)
        {
            var content = new JObject();
            content["content"] = JObject.FromObject(productInfo).ToString();
            var r = Common.HttpTaskService.postDataSync(RT.save_product_info, content, HttpVerb.POST);
        }

        public void saveOrderInfo(Dictionary<string, Object> orderInfo)
        {
            if (checkOrderIsPaying((String)orderInfo["_id"]))
            {
                throw new UserOperationException("此订单正在支付，不允许修改");
            }

            var content = new JObject();
            content["content"] = JObject.FromObject(orderInfo).ToString();
            var r = Common.HttpTaskService.postDataSync(RT.save_order_info, content, HttpVerb.POST);
        }

        public List<Dictionary<string, Object>> getProductTypeList()
        {
            var r = Common.HttpTaskService.getDataSync(RT.get_product_type_list);
            return Common.BeanUtils.JArrayToList((JArray)r.result["items"]);
        }

        /// <summary>
        /// The arguments go into the URL through string.Format as given, and count is cast directly
        /// to long from the JSON token.
        /// </summary>
        public long getProductInfoCount(string condition,string selectedType)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_product_info_count,condition,selectedType));
            return (long)r.result["count"];
        }

        public DataTable getProductInfoList(string condition,string selectedType,string limit)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_product_info_list,condition,selectedType,limit));
            return Common.BeanUtils.JArrayToDataTable((JArray)r.result["items"]);
        }

        public void deleteTableOrderItem(string tableOrderId, string orderItemId)
        {
            var tableOrder = getTableOrder(tableOrderId);
            if (checkOrderIsPaying((String)tableOrder["orderId"]))
            {
                throw new UserOperationException("此订单正在支付，不允许修改");
            }

            var content = new JObject();
            var obj = new JObject();
            obj["tableOrderId"] = tableOrderId;
            obj["orderItemId"] = orderItemId;
            content["content"] = obj.ToString();
            var r = Common.HttpTaskService.postDataSync(RT.delete_table_orderitem, content, HttpVerb.POST);
        }

        public void saveTableOrder(Dictionary<string, Object> tableOrder)
        {
            if (checkOrderIsPaying((String)tableOrder["orderId"]))
            {
                throw new UserOperationException("此订单正在支付，不允许修改");
            }

            var content = new JObject();
            content["content"] = JObject.FromObject(tableOrder).ToString();
            var r = Common.HttpTaskService.postDataSync(RT.save_table_order, content, HttpVerb.POST);
        }


        /// <summary>
        /// Here items are plain strings, while the local source reads a name column; both return
        /// tag names.
        /// </summary>
        public List<string> getTagList(String entityId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_tag_info_list, entityId));
            List<string> tags = new List<string>();
            foreach (var t in (JArray)r.result["items"])
            {
                tags.Add((string)t);
            }
            return tags;
        }

        /// <summary>
        /// Lookups by id convert the whole result without the _id check that the two-argument
        /// lookups make.
        /// </summary>
        public Dictionary<string, Object> getTableOrderItem(string tableOrderItemId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_table_order_item, tableOrderItemId));
            return Common.BeanUtils.Json2Dic(r.result);
        }

        public Dictionary<string, Object> getOrderItem(string orderItemId)
        {
            var r = Common.HttpTaskService.getDataSync(string.Format(RT.get_order_item, orderItemId));
            return Common.BeanUtils.Json2Dic(r.result);
        }
    }
}
