/*
 * Serializable holder for one session: its id and creation time, member, order and waiter records
 * as loose string-keyed maps, and the product list as a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace lanrinia
{
    [Serializable]
    public class SessionEntity
    {
        public string id { get; set; }


        public DateTime createTime { get; set; }

        /// <summary>
        /// 会员信息
        /// </summary>
        public Dictionary<String, Object> memberInfo { get; set; }

        /// <summary>
        /// 订单信息
        /// </summary>
        public Dictionary<String, Object> orderInfo { get; set; }

        /// <summary>
        /// 服务员信息
        /// </summary>
        public Dictionary<string, Object> sellerInfo { get; set; }

        /// <summary>
        /// 商品列表
        /// </summary>
        public DataTable productList { get; set; }
    }
}
