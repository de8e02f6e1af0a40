/*
 * Serves online order payment records over HTTP. There is a GET listing every payment whose Status
 * is not -1, a GET filtered by query string, a GET by order id, a POST and a PUT that both upsert
 * from a JSON body, and a DELETE by payment id. Each handler is registered in the constructor on
 * the path from GetRoutePath, and the HTTP method passed last tells apart handlers that share a
 * path. Reads load each payment's RefundLists with it through IncludeMany. Every handler catches
 * any exception and replies 400 with the exception message as the body, so parse errors and
 * database errors surface the same way.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;
using static ralnoTia.Enum.ApiMethods;

namespace ralnoTia.Routes.V1.Orders
{
    public class OnlineOrderPayment : BaseRoute
    {
        /// <summary>
        /// Base path shared by every handler below. It is set once in the constructor before any
        /// route is added.
        /// </summary>
        private string route;

        public OnlineOrderPayment()
        {
            route = GetRoutePath(this);

            // GET on the bare path returns all payments except those with Status -1, each with its
            // RefundLists filled in.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<OnlineOrderPayments> _query = MySqlORM.DB.Select<OnlineOrderPayments>().Where(p => p.Status != -1).IncludeMany(p => p.RefundLists).ToList();

                    var myResponseBody = SerializeData(_query);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    // SerializeData turns the list into the response body, which goes out through
                    // GZipResponse after the content type, CORS headers and 200 status are set.
                    GZipResponse(myResponseBody, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any failure, whether from the database or from serializing, lands here and
                    // returns 400 with only the exception message.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            // GET with a query string. BatchId is pulled out as a typed condition, and every other
            // key becomes an equality condition joined with And. For example, ?batchid=7&status=1
            // gives BatchId == 7 plus a dynamic filter of status Eq 1.
            SimpleHttp.Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Remove(0, 1) drops the leading '?', and an empty query string makes Remove
                    // throw, which ends in the 400 reply. The whole string is lowercased, so keys
                    // and values both reach the filters in lower case.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    // ParseQueryString decodes the pairs. A key repeated in the URL comes back as
                    // one entry with its values joined by commas.
                    var dict = HttpUtility.ParseQueryString(query);
                    var outDict = new Dictionary<string, string>();

                    foreach (string k in dict)
                        outDict.Add(k, dict[k]);

                    // Stays null unless BatchId is present, so by default no batch condition is
                    // added.
                    uint? batchID = null;


                    //組合查詢
                    JObject jfilter = new JObject();
                    jfilter.Add("Logic", "And");
                    JArray jarray = new JArray();
                    foreach (KeyValuePair<string, string> entry in outDict)
                    {
                        // Both sides are lowercased to match the key, which was already lowercased
                        // with the whole query.
                        if (entry.Key.ToLower() == "BatchId".ToLower())
                        {
                            // A non-numeric or negative value makes uint.Parse throw, giving a
                            // 400.
                            batchID = uint.Parse(entry.Value);
                        }
                        else
                        {
                            JObject jKey = new JObject { { "Field", entry.Key }, { "Operator", "Eq" }, { "Value", entry.Value } };
                            jarray.Add(jKey);
                        }
                    }
                    jfilter.Add("Filters", jarray);
                    // The JObject has the shape {Logic, Filters:[{Field, Operator, Value}]} and is
                    // deserialized into FreeSql's DynamicFilterInfo.
                    DynamicFilterInfo filters = JsonConvert.DeserializeObject<DynamicFilterInfo>(jfilter.ToString());

                    var select = MySqlORM.DB.Select<OnlineOrderPayments>();

                    if (batchID.HasValue)
                    {
                        select.Where(o => o.BatchId == batchID);
                    }

                    // Applied only when at least one key other than BatchId was given, so a query
                    // with only BatchId adds no dynamic filter.
                    if (filters.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(filters);
                    }

                    // No Status condition is added on this path, so matching payments with Status
                    // -1 are returned as well.
                    select.IncludeMany(p => p.RefundLists);

                    var _query = select.ToList();

                    var myResponseBody = SerializeData(_query);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myResponseBody, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            // GET by order. The {id} segment is compared with OrderId, not the payment Id, and
            // only payments with Status 1 are returned. The result is a list that may be empty or
            // hold several payments.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse throws on a non-numeric id, which leads to the 400 reply.
                    List < OnlineOrderPayments > _query = MySqlORM.DB.Select<OnlineOrderPayments> ().Where(ul => ul.OrderId == ulong.Parse(data["id"])).Where(p => p.Status == 1).IncludeMany(p => p.RefundLists).ToList();
                    var myResponseBody = SerializeData(_query);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(myResponseBody, myRequest,myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            // POST on the bare path. The body is a JSON payment, and the repository's
            // InsertOrUpdate either inserts it or updates the row with the same primary key.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    //Json data
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        // The body is decoded with the encoding the request declares.
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            // Pares Json
                            var jsonData = readStream.ReadToEnd();
                            var mydata = JsonConvert.DeserializeObject<OnlineOrderPayments>(jsonData);

                            var id = MySqlORM.DB.GetGuidRepository<OnlineOrderPayments>().InsertOrUpdate(mydata);
                   
                            // Whatever InsertOrUpdate returns is serialized back to the caller.
                            var myResponseBody = SerializeData(id);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(myResponseBody, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());

            // PUT on /{id} runs the same upsert as POST. This handler does not read data["id"], so
            // the row that gets written is chosen by the key inside the body.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            // Pares Json
                            var jsonData = readStream.ReadToEnd();
                            var mydata = JsonConvert.DeserializeObject<OnlineOrderPayments>(jsonData);
                            var id = MySqlORM.DB.GetGuidRepository<OnlineOrderPayments>().InsertOrUpdate(mydata);

                            var myResponseBody = SerializeData(id);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(myResponseBody, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());

            // DELETE on /{id} removes the payment whose primary key equals {id}.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            // A fresh entity that carries only the Id, from which Where(dataObj)
                            // builds its condition on the primary key.
                            OnlineOrderPayments dataObj = new OnlineOrderPayments();
                            // uint.Parse throws on a non-numeric or negative id, giving a 400.
                            dataObj.Id = uint.Parse(data["id"]);

                            // ExecuteAffrows returns how many rows were removed, which is 0 when
                            // no payment has that id. That count becomes the response body.
                            var delAction = MySqlORM.DB.Delete<OnlineOrderPayments>().Where(dataObj).ExecuteAffrows();

                            var myResponseBody = SerializeData(delAction);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(myResponseBody, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.DELETE.ToString());
        }
    }
}
