/*
 * Implements the table-service data source on a local SQLite database, mostly through BaseDAO
 * table helpers plus a few hand-built joins run on SQLiteConn. Records travel as dictionaries, and
 * a save updates when the map has an _id key and inserts otherwise. Ids and search text go into
 * SQL literals after escapeSql doubles their quotes. startOrder writes the order, its session link
 * and its table link in that order, and getTableInfo then reports each table with its latest order
 * or with none.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lanrinia.DAO;

namespace lanrinia
{
    public class TableDataSourceByDB : ITableDataSource
    {

        /// <summary>
        /// Doubling each single quote keeps a value inside its quoted literal, e.g. O'Brien becomes
        /// O''Brien; null stays null, and concatenation then writes it as nothing between the
        /// quotes.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public List<Dictionary<string, Object>> getAreaInfoList()
        {
            return BaseDAO.getListByWhere(BaseDAO.AREA_INFO, null, "sortNo asc", null);
        }

        public Dictionary<string, Object> getMemberInfo(string memberId)
        {
            return BaseDAO.getById(BaseDAO.MEMBER, memberId);
        }

        public Dictionary<string, Object> getOrderInfo(string orderId)
        {
            return BaseDAO.getById(BaseDAO.ORDER_INFO, orderId);
        }

        public Dictionary<string, Object> getTableOrder(string tableOrderId)
        {
            return BaseDAO.getById(BaseDAO.TABLE_ORDER, tableOrderId);
        }

        /// <summary>
        /// Builds a display table of one table order's dishes: the join keeps OrderItem rows linked
        /// through TableOrderItem to a TableOrder matching both ids, then each row is filled from
        /// its product record with one getById per row. Columns added by name alone are
        /// string-typed, so every value, the isNeedMake flag included, is stored as text.
        /// </summary>
        public DataTable getOrderItems(string tableOrderId, string tableInfoId)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("productNo");
            dt.Columns.Add("name");
            dt.Columns.Add("count");
            dt.Columns.Add("sellPrice");
            dt.Columns.Add("_id");
            dt.Columns.Add("isDiscountStr");
            dt.Columns.Add("makeStatus");
            dt.Columns.Add("tableOrderItemId");
            dt.Columns.Add("isNeedMake");
            dt.Columns.Add("tagInfo");

            // Both ids sit in the join condition, so a tableOrderId belonging to another table
            // yields no rows. The aliases keep the count, make status and id from TableOrderItem
            // apart from the columns that item.* brings in.
            string sql = @"select item.*,toi.count as itemCount,toi.makeStatus as mStatus,toi._id as tableOrderItemId from OrderItem item inner join TableOrderItem toi on toi.itemId = item._id
                            inner join TableOrder to1 on to1._id = toi.tableOrderId and to1._id = '" + escapeSql(tableOrderId) + "' and to1.tableInfoId = '" + escapeSql(tableInfoId) + @"'";

            DataTable items = SQLiteConn.GetInstance().getDataTable(sql);

            foreach (DataRow row in items.Rows)
            {
                DataRow r = dt.NewRow();
                // _id here holds the product id; the link row's own id goes into tableOrderItemId.
                r["_id"] = row["productId"];

                Dictionary<string, object> product = BaseDAO.getById(BaseDAO.PRODUCT_INFO, (string)row["productId"]);

                r["count"] = row["itemCount"];
                r["tableOrderItemId"] = row["tableOrderItemId"];
                // The stored status text is parsed into MakeStatus and kept as the member name; a
                // number with no matching member stays a number, and text that is neither throws.
                r["makeStatus"] = Enum.Parse(typeof(MakeStatus), row["mStatus"].ToString()).ToString();
                // Null, DBNull and empty all end up as the empty string here, since DBNull prints
                // as empty, and are shown with the no-number placeholder.
                string productNo = product["productNo"] == null ? string.Empty : product["productNo"].ToString();
                r["productNo"] = productNo == string.Empty ? "无编号" : productNo;
                r["name"] = product["name"];
                r["sellPrice"] = product["sellPrice"];
                // A DBNull flag counts as false; otherwise the text must parse as a boolean, e.g.
                // True gives the yes label.
                bool isDiscount = product["isDiscount"] != DBNull.Value ? bool.Parse(product["isDiscount"].ToString()) : false;
                r["isDiscountStr"] = isDiscount ? "是" : "否";
                bool isNeedMake = product["isNeedMake"] != DBNull.Value ? bool.Parse(product["isNeedMake"].ToString()) : false;
                r["isNeedMake"] = isNeedMake;

                r["tagInfo"] = row["tagInfo"];

                dt.Rows.Add(r);
            }
            return dt;
        }

        /// <summary>
        /// Returns one row per table. The first branch joins each table to the order whose
        /// createTime equals the latest createTime among that table's orders; the union all branch
        /// adds tables with no order, with null order columns. Both branches start from areaInfo,
        /// so a table whose area row is missing appears in neither.
        /// </summary>
        public DataTable getTableInfo(string areaId)
        {
            string sql = @" select a.areaName as areaName, a.tableName as tableName, a.areaInfoId as areaInfoId, a.tableInfoId as tableInfoId, a.tNo as tNo,a.cancelStatus as cancelStatus,
                                    a.aNo as aNo , a.status as status, a.tableOrderId as tableOrderId, a.orderId as orderId,a.totalPrice as totalPrice from (
select ai.name as areaName,ti.name as tableName,ai._id as areaInfoId,ti._id as tableInfoId,ti.sortNo as tNo,ai.sortNo as aNo
                                        ,oi.status,to1._id as tableOrderId,oi._id as orderId,oi.totalPrice as totalPrice,oi.cancelStatus as cancelStatus 
                                        from areaInfo ai inner join TableInfo ti on ai._id = ti.areaInfoId
                                        inner join TableOrder to1 on ti._id = to1.tableInfoId
                                        inner join OrderInfo oi on  to1.orderId = oi._id
                                        inner join (select to1.tableInfoId as tableInfoId, max(oi.createTime) as orderCreateTime from OrderInfo oi 
                                        inner join TableOrder to1 on oi._id = to1.orderId group by to1.tableInfoId ) as maxOrder
                                        on maxOrder.orderCreateTime = oi.createTime and maxOrder.tableInfoId = ti._id
                                        union all
select ai.name as areaName,ti.name as tableName,ai._id as areaInfoId,ti._id as tableInfoId,ti.sortNo as tNo,ai.sortNo as aNo
                                        ,oi.status,to1._id as tableOrderId,oi._id as orderId,oi.totalPrice as totalPrice,oi.cancelStatus as cancelStatus 
                                        from areaInfo ai left join TableInfo ti on ai._id = ti.areaInfoId
                                        left join TableOrder to1 on ti._id = to1.tableInfoId
                                        left join OrderInfo oi on  to1.orderId = oi._id 
                                        where oi._id is null and ti._id is not null
                                        ) a   ";


            // The filter applies to the outer alias after the union, so it narrows both branches;
            // a null or empty areaId lists every area.
            if (!string.IsNullOrEmpty(areaId))
            {
                sql = sql + string.Format(" where a.areaInfoId = '{0}'", escapeSql(areaId));
            }
            // Area sortNo then table sortNo keeps tables grouped under their area in display
            // order.
            sql = sql + " order by a.aNo,a.tNo ";

            return SQLiteConn.GetInstance().getDataTable(sql);

        }


        public Dictionary<string, Object> getTableOrderItem(string tableOrderId, string orderItemId)
        {
            return BaseDAO.getOneByWhere(BaseDAO.TABLE_ORDER_ITEM, string.Format("tableOrderId = '{0}' and itemId = '{1}' ", escapeSql(tableOrderId), escapeSql(orderItemId)));
        }

        public Dictionary<string, Object> getOrderItem(string orderId, string productId)
        {
            return BaseDAO.getOneByWhere(BaseDAO.ORDER_ITEM, string.Format("orderId = '{0}' and productId = '{1}'", escapeSql(orderId), escapeSql(productId)));
        }

        /// <summary>
        /// An _id key, even with a null value, sends the map to update; the same map instance is
        /// returned in both cases.
        /// </summary>
        public Dictionary<string, Object> saveOrderItem(Dictionary<string, Object> orderItem)
        {
            if (orderItem.ContainsKey("_id"))
            {
                BaseDAO.update(BaseDAO.ORDER_ITEM, orderItem);
            }
            else
            {
                BaseDAO.insert(BaseDAO.ORDER_ITEM, orderItem);
            }
            return orderItem;
        }


        public Dictionary<string, Object> saveTableOrderItem(Dictionary<string, Object> tableOrderItem)
        {

            if (tableOrderItem.ContainsKey("_id"))
            {
                BaseDAO.update(BaseDAO.TABLE_ORDER_ITEM, tableOrderItem);
            }
            else
            {
                BaseDAO.insert(BaseDAO.TABLE_ORDER_ITEM, tableOrderItem);
            }
            return tableOrderItem;

        }

        /// <summary>
        /// A SQL comparison with null is not true, so rows with a null makeStatus are dropped along
        /// with those equal to 3.
        /// </summary>
        public List<Dictionary<string, Object>> getValidTableOrderItemList(string tableOrderId)
        {
            return BaseDAO.getListByWhere(BaseDAO.TABLE_ORDER_ITEM, string.Format("tableOrderId = '{0}' and makeStatus != 3 ", escapeSql(tableOrderId)), null, null);
        }

        public List<Dictionary<string, Object>> getOrderItemList(string orderId)
        {
            return BaseDAO.getListByWhere(BaseDAO.ORDER_ITEM, string.Format("orderId = '{0}' ", escapeSql(orderId)), null, null);
        }

        public void deleteOrderItem(string orderItemId)
        {
            BaseDAO.delete(BaseDAO.ORDER_ITEM, orderItemId);
        }

        public Dictionary<string, Object> getProductInfo(string productId)
        {
           return BaseDAO.getById(BaseDAO.PRODUCT_INFO, productId);
        }

        /// <summary>
        /// The current time is stamped before every update; the HOT ordering in getProductInfoList
        /// sorts on this column first.
        /// </summary>
        public void saveProductInfo(Dictionary<string, Object> productInfo)
        {
            productInfo["lastSaleTime"] = DateTime.Now;
            BaseDAO.update(BaseDAO.PRODUCT_INFO, productInfo);
        }

        public void saveOrderInfo(Dictionary<string, Object> orderInfo)
        {
             if (orderInfo.ContainsKey("_id"))
             {
                 BaseDAO.update(BaseDAO.ORDER_INFO, orderInfo);
             }
             else
             {
                 BaseDAO.insert(BaseDAO.ORDER_INFO, orderInfo);
             }
        }

        /// <summary>
        /// Opens a table: throws a user-facing occupied error when a confirmed order is already
        /// linked to the table, otherwise inserts the order, links it to the current offline
        /// session and to the table, and returns the order map.
        /// </summary>
        public Dictionary<string, Object> startOrder(string tableInfoId)
        {
            // Both ids are read before any write, so a missing key fails before anything is
            // inserted.
            string creator = (string)R.user["_id"];
            string sessionId = (string)R.offlineSession["_id"];

            //判断是否已经开台
            string sql = @" select to1._id  from TableOrder  to1  
                                    inner join OrderInfo oi on oi._id = to1.orderId where oi.status = "+OrderStatus.ORDER_TYPE_CONFIRM+" " +
                                    " and to1.tableInfoId = '"+ escapeSql(tableInfoId)+"' " ;
            // Only a confirmed order counts as occupying the table; booked or ended orders do not
            // block a new one.
            DataTable dt = SQLiteConn.GetInstance().getDataTable(sql);
            if (dt.Rows.Count != 0)
            {
                throw new Common.UserOperationException("此桌台已占用");
            }

            Dictionary<string, Object> orderInfo = new Dictionary<string, object>();
            // createTime is stored in the long form from DateUtils, the same column getTableInfo
            // compares through max(createTime) to pick a table's current order.
            orderInfo["createTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);
            orderInfo["creator"] = creator;
            orderInfo["isTableOrder"] = true;
            orderInfo["status"] = OrderStatus.ORDER_TYPE_CONFIRM;
           

            BaseDAO.insert(BaseDAO.ORDER_INFO, orderInfo);

            // The cast relies on insert having put the new _id into orderInfo; both link rows
            // below store that id, which is why the order is inserted first.
            string orderId = (string)orderInfo["_id"];

            Dictionary<string, Object> sessionOrder = new Dictionary<string, object>();
            sessionOrder["orderId"] = orderId;
            sessionOrder["sessionId"] = sessionId;
            sessionOrder["createTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);

            BaseDAO.insert(BaseDAO.OFFLINE_SESSION_ORDER, sessionOrder);

            Dictionary<string, Object> tableOrder = new Dictionary<string, object>();
            tableOrder["tableInfoId"] = tableInfoId;
            tableOrder["orderId"] = orderId;

            BaseDAO.insert(BaseDAO.TABLE_ORDER, tableOrder);

            return orderInfo;

        }

        public List<Dictionary<string, Object>> getProductTypeList()
        {
            return BaseDAO.getListByWhere(BaseDAO.PRODUCT_TYPE, null, "sortNo asc", null);
        }

        /// <summary>
        /// Counts listed products with the same filter as getProductInfoList, so both agree for the
        /// same arguments. Non-empty search text ignores selectedType; otherwise ALL and HOT add no
        /// type filter, -1 selects products with no type, and any other value is taken as a typeId.
        /// </summary>
        public long getProductInfoCount(string condition, string selectedType)
        {

            string where = " isDeploy = 1 ";//只显示上架商品
            // Escaping comes before the emptiness check, and a null condition stays null and takes
            // the type branch.
            condition = escapeSql(condition);

            // desc is wrapped in backticks because DESC is an SQL keyword. Example: condition tea
            // adds four like '%tea%' tests joined by or.
            if (!string.IsNullOrEmpty(condition))
            {
                where = where + "and (namePinyin like '%" + condition + "%'  or name like '%" + condition + "%' or productNo like '%" + condition + "%'  or `desc` like '%" + condition + "%' )";
            }
            else
            {
                if (selectedType != "ALL" && selectedType != "HOT")
                {
                    if (selectedType == "-1")
                    {
                        where += " and typeId is null ";
                    }
                    else
                    {
                        where = where + " and typeId = '" + escapeSql(selectedType) + "' ";
                    }
                }
            }


            return BaseDAO.getCountByWhere(BaseDAO.PRODUCT_INFO, where);
        }

        public DataTable getProductInfoList(string condition, string selectedType, string limit)
        {
            string where = " isDeploy = 1 ";//只显示上架商品
            condition = escapeSql(condition);

            if (!string.IsNullOrEmpty(condition))
            {
                where = where + "and (namePinyin like '%" + condition + "%'  or name like '%" + condition + "%' or productNo like '%" + condition + "%'  or `desc` like '%" + condition + "%' )";
            }
            else
            {
                if (selectedType != "ALL" && selectedType != "HOT")
                {
                    if (selectedType == "-1")
                    {
                        where += " and typeId is null ";
                    }
                    else
                    {
                        where = where + " and typeId = '" + escapeSql(selectedType) + "' ";
                    }
                }
            }

            string order = " createTime asc ";
            // HOT changes only the order, not the filter: most recently sold first, ties broken by
            // saleCount, and this holds with search text too; every other type lists the oldest
            // createTime first.
            if (selectedType == "HOT")
            {
                order = " lastSaleTime desc, saleCount desc ";
            }

            return BaseDAO.getDataTableByWhere(BaseDAO.PRODUCT_INFO, where, order, limit);

        }

        /// <summary>
        /// Finds the link row by order item id, then deletes only that row by its own _id.
        /// </summary>
        public void deleteTableOrderItem(string tableOrderId, string orderItemId)
        {
            Dictionary<string,Object> tableOrderItem = BaseDAO.getOneByWhere(BaseDAO.TABLE_ORDER_ITEM,string.Format("tableOrderId = '{0}' and itemId = '{1}' ",escapeSql(tableOrderId),escapeSql(orderItemId)));
            BaseDAO.delete(BaseDAO.TABLE_ORDER_ITEM, (string)tableOrderItem["_id"]);
        }

        public void saveTableOrder(Dictionary<string, Object> tableOrder)
        {
            BaseDAO.update(BaseDAO.TABLE_ORDER, tableOrder);
        }


        /// <summary>
        /// Collects the names of tags linked to the entity through TagInfoLink; an entity with no
        /// links yields an empty list.
        /// </summary>
        public List<string> getTagList(string entityId)
        {
            string sql = @"select name from TagInfo ti
                 inner join TagInfoLink til on ti._id = til.tagId
                 where til.entityId = '"+escapeSql(entityId)+"'; ";

            DataTable dt = Common.SQLiteConn.GetInstance().getDataTable(sql);

            List<string> tags = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                tags.Add(dr["name"].ToString());
            }

            return tags;
        }

        /// <summary>
        /// Unlike the two-argument overload, this looks the link row up by its own _id.
        /// </summary>
        public Dictionary<string, Object> getTableOrderItem(string tableOrderItemId)
        {
            return BaseDAO.getById(BaseDAO.TABLE_ORDER_ITEM, tableOrderItemId);
        }

        public Dictionary<string, Object> getOrderItem(string orderItemId)
        {
            return BaseDAO.getById(BaseDAO.ORDER_ITEM, orderItemId);
        }
    }
}
