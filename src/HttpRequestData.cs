/*
 * Serves the REST endpoints that table terminals call. Each RestService method takes its inputs
 * from URI arguments or from the JSON text in HttpRequestData.content, calls the table data source
 * (or BaseDAO for login), and wraps a JObject answer in HttpResponseData. Lists come back under an
 * "items" key, and single records come back as the record's own JSON object. doLogin works only
 * once R.offlineSession is set, and it hands out GUID tokens kept in a static set. One service
 * instance, with one shared data source, serves every call.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using lanrinia.DAO;

namespace lanrinia
{
    // The namespace is the default one, written out: Mono would look it up in the assembly's attributes, which name WPF.
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/lanrinia")]
    public class HttpRequestData
    {
        /// <summary>
        /// Holds the request body's JSON as a string. The handlers that take HttpRequestData parse
        /// it with JObject.Parse, so malformed text throws and reaches the caller as an error
        /// reply.
        /// </summary>
        [DataMember]
        public String content { get; set; }

    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/lanrinia")]
    public class HttpResponseData
    {
        /// <summary>
        /// Serializes the answer once, without indentation. A reply of success=true is therefore
        /// sent as the string {"success":true} inside content, not as nested JSON.
        /// </summary>
        public HttpResponseData(JObject data)
        {
            content = data.ToString(Newtonsoft.Json.Formatting.None);
        }
        [DataMember]
        public String content { get; set; }

    }



    /// <summary>
    /// InstanceContextMode.Single keeps one RestService for the life of the host, so all callers
    /// share dataSource and tokens. ConcurrencyMode.Single lets only one call run inside it at a
    /// time. Exception details are returned to the client with error replies.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class RestService : IRestService
    {
        /// <summary>
        /// Created once with the service instance; every data handler below goes through it.
        /// doLogin is the exception and queries BaseDAO directly.
        /// </summary>
        private ITableDataSource dataSource = new TableDataSourceByDB();

        /// <summary>
        /// Static, so it is not tied to any instance. doLogin adds one fresh GUID for each
        /// successful login, and nothing in this class removes entries.
        /// </summary>
        public static HashSet<string> tokens = new HashSet<string>();

        public HttpResponseData doLogin(HttpRequestData requestData)
        {
            JObject responseData = new JObject();
            // Terminals cannot log in until the local cash register has its own session, because a
            // successful reply hands that session to the terminal. Without it the call answers
            // success=false with a message.
            if (R.offlineSession == null)
            {
                responseData["success"] = false;
                responseData["msg"] = "服务器收银机必须先登录后桌台终端才可以使用";
            }
            else
            {
                var inObj = JObject.Parse(requestData.content);
                String phone = (String)inObj["phone"];
                // Single quotes are doubled, so a phone such as 13'8 becomes 13''8 and stays
                // inside the quoted mobile literal of the where clause. A missing phone becomes an
                // empty string.
                String safePhone = (phone ?? "").Replace("'", "''");

                // The pwd value is passed through EncryptToSHA1 before the comparison, so the row
                // is matched on mobile plus the stored hash. No row means either the phone or the
                // password did not match.
                var user = BaseDAO.getOneByWhere(BaseDAO.USER, string.Format("mobile = '{0}' and password = '{1}' ", safePhone, Common.MyEncrypt.EncryptToSHA1((string)inObj["pwd"])));
                if (user != null)
                {
                    String token = Guid.NewGuid().ToString();
                    RestService.tokens.Add(token);
                    responseData["success"] = true;
                    responseData["token"] = token;
                    // A successful reply carries the token, the user record and the cash
                    // register's offline session, each serialized with JObject.FromObject.
                    responseData["user"] = JObject.FromObject(user);
                    responseData["offlineSession"] = JObject.FromObject(R.offlineSession);
                }
                else
                {
                    responseData["msg"] = "用户名或密码错误";
                    responseData["success"] = false;
                }
            }
            return new HttpResponseData(responseData);
        }

        /// <summary>
        /// Lets a terminal check that the server is reachable; it reads no data and always answers
        /// success=true.
        /// </summary>
        public HttpResponseData doCheckServerStatus()
        {
            JObject responseData = new JObject();
            responseData["success"] = true;
            return new HttpResponseData(responseData);
        }

        public HttpResponseData getAreaInfo()
        {
            JObject responseData = new JObject();
            var dtSourceList = dataSource.getAreaInfoList();
            responseData["items"] = JArray.FromObject(dtSourceList);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData getTableInfo(string areaId)
        {
            JObject responseData = new JObject();
            var dtSource = dataSource.getTableInfo(areaId);
            responseData["items"] = JArray.FromObject(dtSource);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData getMemberInfo(string memberId)
        {
            var member = dataSource.getMemberInfo(memberId);
            return new HttpResponseData(JObject.FromObject(member));
        }

        public HttpResponseData GetOrderInfo(string orderId)
        {
            var order = dataSource.getOrderInfo(orderId);
            return new HttpResponseData(JObject.FromObject(order));
        }

        public HttpResponseData GetTableOrder(string tableOrderId)
        {
            var order = dataSource.getTableOrder(tableOrderId);
            return new HttpResponseData(JObject.FromObject(order));
        }

        public HttpResponseData GetOrderItems(string tableOrderId, string tableInfoId)
        {
            var responseData = new JObject();
            var list = dataSource.getOrderItems(tableOrderId, tableInfoId);
            responseData["items"] = JArray.FromObject(list);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData StartOrder(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            // Only UserOperationException from startOrder is mapped below. Other exceptions from
            // startOrder leave the method, and so does a parse failure on the line above, which
            // sits outside the try.
            try
            {
                var item = dataSource.startOrder((String)inObj["tableInfoId"]);
                return new HttpResponseData(JObject.FromObject(item));
            }
            catch (Common.UserOperationException e)
            {
                // 此桌台已占用: the terminal gets the message as 400 {errMsg}
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                var responseData = new JObject();
                responseData["errMsg"] = e.Message;
                return new HttpResponseData(responseData);
            }
        }

        public HttpResponseData GetOrderItemsByOrderIdAndProductId(string orderId, string productId)
        {
            var item = dataSource.getOrderItem(orderId, productId);
            // A missing item is answered as an empty object {} rather than being passed to
            // JObject.FromObject.
            if (item == null)
            {
                item = new Dictionary<String, Object>();
            }
            return new HttpResponseData(JObject.FromObject(item));
        }

        public HttpResponseData GetTableOrderItemsByTableOrderIdAndOrderItemId(string tableOrderId, string orderItemId)
        {
            // Uses the two-argument getTableOrderItem, which looks up by table order and order
            // item. GetTableOrderItem below uses the one-argument form, without the {} fallback.
            var item = dataSource.getTableOrderItem(tableOrderId, orderItemId);
            if (item == null)
            {
                item = new Dictionary<String, Object>();
            }
            return new HttpResponseData(JObject.FromObject(item));
        }

        public HttpResponseData GetProductInfo(String productId)
        {
            var productInfo = dataSource.getProductInfo(productId);
            return new HttpResponseData(JObject.FromObject(productInfo));
        }

        public HttpResponseData GetValidTableOrderItems(string tableOrderId)
        {
            var responseData = new JObject();
            var list = dataSource.getValidTableOrderItemList(tableOrderId);
            responseData["items"] = JArray.FromObject(list);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData GetOrderItemList(string orderId)
        {
            var responseData = new JObject();
            var list = dataSource.getOrderItemList(orderId);
            responseData["items"] = JArray.FromObject(list);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData SaveOrderItem(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            // Json2Dic turns the body into a dictionary for the data source. The reply is built
            // from the object saveOrderItem returns, not from the request.
            var item = dataSource.saveOrderItem(Common.BeanUtils.Json2Dic(inObj));
            return new HttpResponseData(JObject.FromObject(item));
        }

        public HttpResponseData SaveTableOrderItem(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            var item = dataSource.saveTableOrderItem(Common.BeanUtils.Json2Dic(inObj));
            return new HttpResponseData(JObject.FromObject(item));
        }

        public HttpResponseData SaveProductInfo(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            dataSource.saveProductInfo(Common.BeanUtils.Json2Dic(inObj));
            // Unlike SaveOrderItem, this echoes the parsed request unchanged, so nothing the data
            // source stores is read back.
            return new HttpResponseData(inObj);
        }

        public HttpResponseData DeleteOrderItem(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            var orderItemId = (String)inObj["orderItemId"];
            dataSource.deleteOrderItem(orderItemId);
            return new HttpResponseData(inObj);
        }

        public HttpResponseData GetProductTypeList()
        {
            var responseData = new JObject();
            var productTypeList = dataSource.getProductTypeList();
            responseData["items"] = JArray.FromObject(productTypeList);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData GetProductInfoCount(string condition, string selectedType)
        {
            var responseData = new JObject();
            // The Int64 count is written as a JSON number under "count". The call takes the same
            // condition and selectedType arguments as GetProductInfoList.
            Int64 count = dataSource.getProductInfoCount(condition, selectedType);
            responseData["count"] = count;
            return new HttpResponseData(responseData);
        }

        public HttpResponseData GetProductInfoList(string condition, string selectedType, string limit)
        {
            var responseData = new JObject();
            // limit is handed to the data source as the raw string from the request, without being
            // parsed here.
            var list = dataSource.getProductInfoList(condition, selectedType, limit);
            responseData["items"] = JArray.FromObject(list);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData SaveOrderInfo(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            dataSource.saveOrderInfo(Common.BeanUtils.Json2Dic(inObj));
            return new HttpResponseData(inObj);
        }

        public HttpResponseData DeleteTableOrderItem(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            // The table order item id is read from the orderItemId key, the same key
            // DeleteOrderItem uses. Both ids are null when their keys are absent.
            var tableOrderItemId = (String)inObj["orderItemId"];
            var tableOrderId = (String)inObj["tableOrderId"];
            dataSource.deleteTableOrderItem(tableOrderId, tableOrderItemId);
            // Replies with an empty object {} rather than echoing the request.
            return new HttpResponseData(new JObject());
        }

        public HttpResponseData SaveTableOrder(HttpRequestData requestData)
        {
            var inObj = JObject.Parse(requestData.content);
            dataSource.saveTableOrder(Common.BeanUtils.Json2Dic(inObj));
            return new HttpResponseData(inObj);
        }

        public HttpResponseData GetTagInfoList(string entityId)
        {
            var responseData = new JObject();
            var list = dataSource.getTagList(entityId);
            responseData["items"] = JArray.FromObject(list);
            return new HttpResponseData(responseData);
        }

        public HttpResponseData GetTableOrderItem(string tableOrderItemId)
        {
            var item = dataSource.getTableOrderItem(tableOrderItemId);
            return new HttpResponseData(JObject.FromObject(item));
        }

        public HttpResponseData GetOrderItemById(string orderItemId)
        {
            var item = dataSource.getOrderItem(orderItemId);
            return new HttpResponseData(JObject.FromObject(item));
        }
    }
}
