/*
 * Defines the WCF REST contract that maps each HTTP route to a method returning an
 * HttpResponseData serialized as JSON. Reads use WebGet and take their arguments from query-string
 * placeholders. Writes use WebInvoke with POST and take a single HttpRequestData deserialized from
 * the JSON body. Every route string comes from a Routing constant, and WCF binds each
 * {placeholder} in it to the method parameter of the same name. Template text and parameter names
 * therefore have to change together.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;

namespace lanrinia
{
    /// <summary>
    /// WCF publishes this contract under the name RestServices in metadata, not under the interface
    /// name.
    /// </summary>
    [ServiceContract(Name = "RestServices")]
    public interface IRestService
    {

        /// <summary>
        /// Bare style means the JSON response is the HttpResponseData object itself, with no
        /// wrapper element. RequestFormat has no effect on a GET, because a GET carries no body.
        /// </summary>
        [WebGet(UriTemplate = Routing.Check,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData doCheckServerStatus();

        /// <summary>
        /// With POST and Bare body style, the whole JSON body deserializes into requestData. Bare
        /// allows only one body parameter, so adding a second would make WCF reject the operation
        /// when the service opens unless the body style is changed to a wrapped one.
        /// </summary>
        [WebInvoke(UriTemplate = Routing.Login,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData doLogin(HttpRequestData requestData);

        [WebGet(UriTemplate = Routing.GetAreaInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData getAreaInfo();

        /// <summary>
        /// areaId is filled from the {areaId} query placeholder in Routing.GetTableInfo. If the
        /// query omits it, the string parameter receives null rather than the request failing to
        /// match.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetTableInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData getTableInfo(string areaId);

        [WebGet(UriTemplate = Routing.GetMemberInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData getMemberInfo(string memberId);

        [WebGet(UriTemplate = Routing.GetOrderInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetOrderInfo(string orderId);

        [WebGet(UriTemplate = Routing.GetTableOrder,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetTableOrder(string tableOrderId);

        /// <summary>
        /// Both query placeholders bind by name, so their order in the query string does not
        /// matter. Renaming either parameter without changing Routing.GetOrderItems breaks the
        /// binding at startup.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetOrderItems,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetOrderItems(string tableOrderId, string tableInfoId);

        /// <summary>
        /// Like the other POST operations, its route has no placeholders, so every input must
        /// travel inside requestData.
        /// </summary>
        [WebInvoke(UriTemplate = Routing.StartOrder,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData StartOrder(HttpRequestData requestData);

        [WebGet(UriTemplate = Routing.GetOrderItemsByOrderIdAndProductId,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetOrderItemsByOrderIdAndProductId(string orderId, string productId);

        [WebGet(UriTemplate = Routing.GetTableOrderItemsByTableOrderIdAndOrderItemId,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetTableOrderItemsByTableOrderIdAndOrderItemId(string tableOrderId, string orderItemId);

        [WebGet(UriTemplate = Routing.GetProductInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetProductInfo(string productId);

        [WebGet(UriTemplate = Routing.GetValidTableOrderItems,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetValidTableOrderItems(string tableOrderId);

        [WebGet(UriTemplate = Routing.GetOrderItemList,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetOrderItemList(string orderId);

        [WebInvoke(UriTemplate = Routing.SaveOrderItem,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData SaveOrderItem(HttpRequestData requestData);

        [WebInvoke(UriTemplate = Routing.SaveTableOrderItem,
           BodyStyle = WebMessageBodyStyle.Bare,
           Method = "POST",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData SaveTableOrderItem(HttpRequestData requestData);

        [WebInvoke(UriTemplate = Routing.SaveProductInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData SaveProductInfo(HttpRequestData requestData);

        [WebInvoke(UriTemplate = Routing.DeleteOrderItem,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData DeleteOrderItem(HttpRequestData requestData);

        /// <summary>
        /// Takes no arguments, so its route is a bare path with no query string.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetProductTypeList,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetProductTypeList();

        /// <summary>
        /// Takes the same condition and selectedType filters as GetProductInfoList, but returns a
        /// count instead of rows.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetProductInfoCount,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetProductInfoCount(string condition, string selectedType);

        /// <summary>
        /// limit is declared as a string, so WCF does no numeric conversion or validation on it
        /// before the call.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetProductInfoList,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetProductInfoList(string condition, string selectedType, string limit);



        [WebInvoke(UriTemplate = Routing.SaveOrderInfo,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData SaveOrderInfo(HttpRequestData requestData);

        /// <summary>
        /// entityId is the only query placeholder, and the reply comes wrapped in HttpResponseData
        /// like every other operation.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetTagInfoList,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetTagInfoList(string entityId);

        /// <summary>
        /// Deletion goes through POST rather than HTTP DELETE, so any identifiers travel in the
        /// JSON body of requestData.
        /// </summary>
        [WebInvoke(UriTemplate = Routing.DeleteTableOrderItem,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData DeleteTableOrderItem(HttpRequestData requestData);

        [WebInvoke(UriTemplate = Routing.SaveTableOrder,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData SaveTableOrder(HttpRequestData requestData);

        [WebGet(UriTemplate = Routing.GetTableOrderItem,
           BodyStyle = WebMessageBodyStyle.Bare,
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetTableOrderItem(string tableOrderItemId);

        /// <summary>
        /// Takes only the order item's own id, unlike GetOrderItemsByOrderIdAndProductId, which
        /// takes an order id and a product id.
        /// </summary>
        [WebGet(UriTemplate = Routing.GetOrderItemById,
           BodyStyle = WebMessageBodyStyle.Bare,
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        HttpResponseData GetOrderItemById(string orderItemId);
    }
}
