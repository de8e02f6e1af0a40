/*
 * Serves payment-void records from the PaymentVoidLists table directly through MySqlORM, with no
 * cache in between. It offers a paged list, a filtered list, a single record, a create-or-update
 * and a delete. The filter endpoint turns query-string pairs into a date range on CreatedAt plus
 * equality conditions built as a FreeSql DynamicFilterInfo. Each handler sends its result through
 * GZipResponse with CORS headers, and any exception becomes a 400 whose body is the exception
 * message.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Orders {
    public class PaymentVoid : BaseRoute {
        private string route;

        public PaymentVoid() {
            route = GetRoutePath(this);
            // Returns one page ordered by descending Id. FreeSql pages count from 1, so page 3
            // with perpage 20 skips the first 40 rows. A non-numeric page or perpage makes
            // int.Parse throw and yields a 400.
            Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) => {
                try {
                    var q = MySqlORM.DB.Select<PaymentVoidLists>()
                        .Count(out var count)
                        .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                        .OrderByDescending(o => o.Id)
                        .ToList();

                    var json = SerializeData(q);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }

                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) => {
                try {
                    // The leading '?' is cut off and the whole string is lowercased, so both keys
                    // and values reach the filters in lower case.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = System.Web.HttpUtility.ParseQueryString(query);
                    var parameters = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Without startDate or endDate, the range defaults to today, from 00:00:00 to
                    // 23:59:59.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    var myFilter = new JObject();
                    myFilter.Add("Logic", "And");

                    var jArray = new JArray();
                    foreach (var item in parameters) {
                        if (item.Key.ToLower() == "startDate".ToLower()) {
                            startDate = DateTime.Parse(item.Value);
                        } else if (item.Key.ToLower() == "endDate".ToLower()) {
                            // An endDate with no time of day is widened to the last second of that
                            // day, so a value at 00:00:00 covers the whole day up to 23:59:59. An
                            // endDate that carries a time is used as given.
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00")) {
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            } else {
                                endDate = DateTime.Parse(item.Value);
                            }
                        } else {
                            // Every other pair becomes an equality condition on the field named by
                            // its key, and the "And" logic joins all of these conditions.
                            var filter = new JObject
                            {
                            { "Field", item.Key },
                            { "Operator", "EQ" },
                            { "Value", item.Value }
                             };
                            jArray.Add(filter);
                        }
                    }
                    myFilter.Add("Filters", jArray);
                    // The filter is built as JSON and then deserialized so that the Logic and
                    // Operator strings map onto the DynamicFilterInfo enum values.
                    var finder = JsonConvert.DeserializeObject<DynamicFilterInfo>(myFilter.ToString());


                    var q = MySqlORM.DB.Select<PaymentVoidLists>();
                    q.OrderByDescending(o => o.Id);
                    q.Where(d => d.CreatedAt.Between(startDate, endDate));
#pragma warning disable
                    // When only dates were given there are no conditions, so WhereDynamicFilter is
                    // skipped and only the CreatedAt range applies.
                    if (finder.Filters.Count > 0) {
                        q.WhereDynamicFilter(finder);
                    }
#pragma warning restore
                    var rows = q.ToList();
                    var json = SerializeData(rows);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }

                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Returns one record by id, read straight from the database. A non-numeric id makes
            // ulong.Parse throw and yields a 400.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try {
                    var q = MySqlORM.DB.Select<PaymentVoidLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    var json = SerializeData(q);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }

                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {


                try {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding)) {
                            var json = reader.ReadToEnd();
                            var order = JsonConvert.DeserializeObject<PaymentVoidLists>(json);
                            PaymentVoidLists myEntity = null;
                            // InsertOrUpdate runs inside a transaction. If it throws, the
                            // transaction is rolled back and the exception reaches the catch,
                            // which answers 400. myEntity is set inside the lambda and read after
                            // the lambda returns.
                            MySqlORM.DB.Transaction(() => {
                                myEntity = MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(order);


                            });

                            var str = SerializeData(myEntity);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(str, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            // Deletes by key using the {id} segment parsed as uint. The response body is the
            // affected-row count: 1 when the id existed and 0 otherwise.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding)) {

                            var order = new PaymentVoidLists();
                            order.Id = uint.Parse(data["id"]);
                            var myEntity = MySqlORM.DB.Delete<PaymentVoidLists>().Where(order).ExecuteAffrows();

                            var str = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(str, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());

        }

    }
}
