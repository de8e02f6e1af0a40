/*
 * Serves a GET listing of payment records in a time window, optionally narrowed to some payment
 * methods and to extra equality filters from the query. The query is parsed into a date range, a
 * payment method list and dynamic filters. These conditions are applied to one FreeSql query on
 * OrderPayments that also loads the void and refund lists. The rows come back as JSON, highest Id
 * first. Any exception becomes a 400 response carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;


namespace ralnoTia.Routes.V1.Reports
{
    public class ReportPayment : BaseRoute
    {
        string route;
        
        public ReportPayment()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Removes the '?' and lowercases keys and values; an empty query makes Remove
                    // throw into the 400 branch.
                    var q = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(q);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    // Stays null when the query has no paymentMethod key, which leaves both the
                    // method and the status conditions out.
                    short[] paymentMethod = null;
                    var filters = new JObject();

                    filters.Add("Logic", "And");
                    var paramsCondition = new JArray();
                    foreach (var item in queryParams)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            //如果小時分鐘秒等於0，自動修正成23,59,59
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                // A midnight endDate becomes 23:59:59 of the same day so that day
                                // is fully included.
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else if (item.Key.ToLower() == "paymentMethod".ToLower())
                        {
                            // Pipe-separated codes, e.g. "1|3" becomes {1, 3}; a piece that is not
                            // a 16-bit integer makes Int16.Parse throw and ends in the 400 branch.
                            paymentMethod = item.Value.Split('|').Select(n => Int16.Parse(n)).ToArray();
                        }
                        else
                        {
                            // Other keys become EQ conditions joined with And, applied only when
                            // at least one exists.
                            var append = new JObject
                            {
                                {"Field", item.Key},
                                {"Operator", "EQ"},
                                {"Value", item.Value}
                            };
                            paramsCondition.Add(append);
                        }
                    }
                    filters.Add("Filters", paramsCondition);
                    var result = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filters.ToString());
                    var payments = MySqlORM.DB.Select<OrderPayments>();
                    if (paymentMethod != null)
                        payments.Where(p => p.Status == 1 && paymentMethod.Contains(p.PaymentMethod));
                    // Between includes both bounds, defaulting to today 00:00:00 through 23:59:59.
                    payments.Where(d => FreeSqlGlobalExpressionCallExtensions.Between(d.CreatedAt, startDate, endDate));
                    if (result.Filters.Count > 0)
                    {
                        payments.WhereDynamicFilter(result);
                    }

                    // Each payment is loaded with its void and refund lists, sorted by Id
                    // descending.
                    payments
                        .IncludeMany(p => p.VoidLists)
                        .IncludeMany(p => p.RefundLists)
                        .OrderByDescending(p => p.Id);

                    var dtArray = payments.ToList();
                    // Entities are serialized as they are, so the response shape follows the
                    // OrderPayments fields and their included lists.
                    var jsonResult = SerializeData(dtArray);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResult, myRequest, myResponse);
                }
                catch (Exception e)
                {

                    // Parse or query failures reach the client as 400 with the exception message
                    // as body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
