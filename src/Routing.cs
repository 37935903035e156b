/*
 * Holds the URI templates used by IRestService as const strings, because WebGet and WebInvoke
 * attribute arguments must be compile-time constants. Each {name} in a query string binds to the
 * operation parameter with that name. Renaming one side without the other makes WCF reject the
 * contract when the service starts.
 */
namespace lanrinia
{
    public static class Routing
    {
        #region 接口地址

        //登录
        public const string Login = "/Login";
        //服务器状态
        public const string Check = "/Check";
        //区域信息
        public const string GetAreaInfo = "/GetAreaInfo";
        //桌台信息
        public const string GetTableInfo = "/GetTableInfo?areaId={areaId}";
        //员工信息
        public const string GetMemberInfo = "/GetMemberInfo?memberId={memberId}";
        //获取订单信息
        public const string GetOrderInfo = "/GetOrderInfo?orderId={orderId}";
        //根据桌台订单ID获取桌台订单信息
        public const string GetTableOrder = "/GetTableOrder?tableOrderId={tableOrderId}";
        //根据桌台订单ID获取菜品信息
        public const string GetOrderItems = "/GetOrderItems?tableOrderId={tableOrderId}&tableInfoId={tableInfoId}";
        //开始下单
        public const string StartOrder = "/StartOrder";
        //根据桌台订单ID和菜ID信息获取可用的菜
        public const string GetTableOrderItemsByTableOrderIdAndOrderItemId = "/GetTableOrderItemsByTableOrderIdAndOrderItemId?tableOrderId={tableOrderId}&orderItemId={orderItemId}";
        //根据订单ID和菜ID信息获取联台桌台可用的菜
        public const string GetOrderItemsByOrderIdAndProductId = "/GetOrderItemsByOrderIdAndProductId?orderId={orderId}&productId={productId}";

        //根据产品ID获取产品信息
        public const string GetProductInfo = "/GetProductInfo?productId={productId}";
        //根据桌台订单ID获取可用菜品列表
        public const string GetValidTableOrderItems = "/GetValidTableOrderItems?tableOrderId={tableOrderId}";
        //保存菜信息
        public const string SaveOrderItem = "/SaveOrderItem";
        //保存桌台菜信息
        public const string SaveTableOrderItem = "/SaveTableOrderItem";
        //保存产品信息
        public const string SaveProductInfo = "/SaveProductInfo";

        /// <summary>
        /// No placeholders here, because the POST operation reads its input from the JSON body.
        /// </summary>
        public const string DeleteOrderItem = "/DeleteOrderItem";
        /// <summary>
        /// The orderId placeholder must match the parameter name of IRestService.GetOrderItemList.
        /// </summary>
        public const string GetOrderItemList = "/GetOrderItemList?orderId={orderId}";

        //获取商品类型列表
        public const string GetProductTypeList = "/GetProductTypeList";
        //获取菜品数量
        public const string GetProductInfoCount = "/GetProductInfoCount?condition={condition}&selectedType={selectedType}";
        //获取菜品列表
        public const string GetProductInfoList = "/GetProductInfoList?condition={condition}&selectedType={selectedType}&limit={limit}";

        public const string SaveOrderInfo = "/SaveOrderInfo";

        /// <summary>
        /// entityId binds to the single parameter of GetTagInfoList.
        /// </summary>
        public const string GetTagInfoList = "/GetTagInfoList?entityId={entityId}";

        /// <summary>
        /// This delete route is used with POST, so its identifiers come from the request body.
        /// </summary>
        public const string DeleteTableOrderItem = "/DeleteTableOrderItem";

        public const string SaveTableOrder = "/SaveTableOrder";

        /// <summary>
        /// The singular form takes one table order item id, unlike
        /// GetTableOrderItemsByTableOrderIdAndOrderItemId, which needs two ids.
        /// </summary>
        public const string GetTableOrderItem = "/GetTableOrderItem?tableOrderItemId={tableOrderItemId}";

        /// <summary>
        /// Takes the order item id alone, whereas GetOrderItemsByOrderIdAndProductId takes an order
        /// id and a product id.
        /// </summary>
        public const string GetOrderItemById = "/GetOrderItemById?orderItemId={orderItemId}";
        #endregion
    }
}
