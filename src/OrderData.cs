/*
 * Loads one stored order from the local database: its item rows through a SQL join, the order
 * record with its creator, sale user and member, and the table linked to it. The constructor runs
 * the three loaders in turn, and each fills its own properties, so saleUser, memberInfo,
 * memberLevel and tableInfo stay null for orders that lack them.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.Windows.Xps;
using lanrinia.DAO;
using DateUtils = Common.DateUtils;

namespace lanrinia
{
    public class OrderData
    {
        public DataTable productInfoDetails { get; set; }

        public Dictionary<string, object> orderInfo { get; set; }
        public Dictionary<string, object> memberInfo { get; set; }
        public Dictionary<string, object> memberLevel { get; set; }
        public Dictionary<string, object> creatorUser { get; set; }
        public Dictionary<string, object> saleUser { get; set; }
        public Dictionary<string, object> tableInfo { get; set; }

        public OrderData(string orderId)
        {
            setProductInfoData(orderId);
            setOrderInfoData(orderId);
            setTableInfo(orderId);
        }

        private static string escapeSql(string value)
        {
            // Doubles single quotes so the value can sit inside a single-quoted SQL literal, e.g.
            // a'b becomes a''b; a null id concatenates as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        private void setTableInfo(string orderId)
        {
            // Only orders with a row in the table-order table get tableInfo.
            var tableOrder = BaseDAO.getOneByWhere(BaseDAO.TABLE_ORDER, "orderId = '" + escapeSql(orderId) + "'");
            if (tableOrder != null)
            {
                tableInfo = BaseDAO.getById(BaseDAO.TABLE_INFO, (string)tableOrder["tableInfoId"]);
            }
        }

        private void setOrderInfoData(string orderId)
        {
            orderInfo = BaseDAO.getById(BaseDAO.ORDER_INFO, orderId);
            string salerUserId = (string)orderInfo["saleUserId"];
            if (!String.IsNullOrEmpty(salerUserId))
            {
                saleUser = BaseDAO.getById(BaseDAO.USER, salerUserId);
            }
            var creator = (string)orderInfo["creator"];
            creatorUser = BaseDAO.getById(BaseDAO.USER, creator);
            // Member id "-1" means no member, so memberInfo and memberLevel stay null for such
            // orders.
            if (orderInfo["memberId"] != null && !orderInfo["memberId"].Equals("-1"))
            {
                memberInfo = BaseDAO.getById(BaseDAO.MEMBER, orderInfo["memberId"].ToString());
                memberLevel = BaseDAO.getById(BaseDAO.MEMBER_LEVEL, memberInfo["levelId"].ToString());
            }
        }

        private void setProductInfoData(string orderId)
        {
            // count is net of returns, e.g. 3 sold with 1 returned gives 2; the three-table join
            // keeps only items whose product row exists.
            string sql = @"SELECT p.name,(item.`count`-item.`returnCount`) AS count,item.`price`,item.sellPrice,item.itemPrice,item.discount,
                           p.isWeighing,item.tagInfo FROM 
                        orderInfo oi,productInfo p,orderitem item WHERE item.`orderId` = oi.`_id` 
                        AND p.`_id` = item.`productId` AND oi.`_id` = '" + escapeSql(orderId) + "'  ";
            this.productInfoDetails = SQLiteConn.GetInstance().getDataTable(sql);
        }
    }
}
