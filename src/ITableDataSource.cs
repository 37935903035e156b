/*
 * Declares data-access operations that parallel the IRestService operations. Rows come back as
 * string-keyed dictionaries, lists of them, or DataTables instead of typed objects. Callers read
 * fields by column key, so a misspelled key shows up as a lookup failure at runtime rather than as
 * a compile error.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace lanrinia
{
    public interface ITableDataSource
    {
        List<Dictionary<string, object>> getAreaInfoList();

        DataTable getTableInfo(string areaId);

        Dictionary<string, object> getOrderInfo(string orderId);

        Dictionary<string, object> getTableOrder(string tableOrderId);

        Dictionary<string, object> getMemberInfo(string memberId);

        DataTable getOrderItems(string tableOrderId, string tableInfoId);

        /// <summary>
        /// This overload takes an order id and a product id, while the next one takes only an order
        /// item id.
        /// </summary>
        Dictionary<string, object> getOrderItem(string orderId, string productId);

        Dictionary<string, object> getOrderItem(string orderItemId);

        Dictionary<string, object> getTableOrderItem(string tableOrderId, string orderItemId);

        Dictionary<string, object> saveOrderItem(Dictionary<string, object> orderItem);

        Dictionary<string, object> saveTableOrderItem(Dictionary<string, object> tableOrderItem);

        List<Dictionary<string, object>> getValidTableOrderItemList(string tableOrderId);

        List<Dictionary<string, object>> getOrderItemList(string orderId);

        void deleteOrderItem(string orderItemId);

        Dictionary<string, object> getProductInfo(string productId);

        List<Dictionary<string, object>> getProductTypeList();

        void saveProductInfo(Dictionary<string, object> productInfo);

        void saveOrderInfo(Dictionary<string, object> orderInfo);

        Dictionary<string, object> startOrder(String tableInfoId);

        /// <summary>
        /// Takes the same filters as getProductInfoList, which adds limit, and returns the count as
        /// a long.
        /// </summary>
        long getProductInfoCount(string condition, string selectedType);

        DataTable getProductInfoList(string condition, string selectedType, string limit);


        void deleteTableOrderItem(string tableOrderId, string orderItemId);

        void saveTableOrder(Dictionary<string, object> tableOrder);

        List<string> getTagList(string entityId);

        /// <summary>
        /// Overloads the getTableOrderItem above, which takes a table order id plus an order item
        /// id instead.
        /// </summary>
        Dictionary<string, object> getTableOrderItem(string tableOrderItemId);
    }


}
