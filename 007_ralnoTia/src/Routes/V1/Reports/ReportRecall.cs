/*
 * Serves a GET endpoint that totals the orders created in a date window, optionally narrowed by
 * equality filters from the query string. The handler parses the query, loads the matching order
 * lists with their payments through FreeSql, sums order and payment figures into a report model
 * and returns it gzipped as JSON. Any exception becomes a 400 response carrying the message.
 */
using SimpleHttp;
using System;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using Newtonsoft.Json.Linq;
using ThirdPartyPayments;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;
using System.Web.Hosting;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Models.Report;

namespace ralnoTia.Routes.V1.Reports
{
    public partial class ReportRecall : BaseRoute
	{
        string route;
        public ReportRecall()
		{
            // The route is registered in the constructor, so the endpoint exists once an instance
            // is built.
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route + "/filter?{query}", HandleRecall, ApiMethods.Method.GET.ToString());
        }

        /// <summary>
        /// Totals of the orders a recall filter finds: startDate/endDate (default today), any other key is field = value on order_lists.
        /// </summary>
        private void HandleRecall(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                // The whole query, values included, is lowercased, so filter values reach the
                // database in lowercase; an empty query makes Remove throw, which the catch turns
                // into a 400.
                var dict = HttpUtility.ParseQueryString(myRequest.Url.Query.Remove(0, 1).ToLower());
                // With no dates given, the window is today from 00:00:00 through 23:59:59.
                DateTime startDate = DateTime.Now.Date;
                DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                var filters = new JArray();
                foreach (string key in dict)
                {
                    // An enddate at exactly midnight is stretched to 23:59:59 of that day; one
                    // with a time is used as given.
                    if (key == "startdate") startDate = DateTime.Parse(dict[key]);
                    else if (key == "enddate") endDate = DateTime.Parse(dict[key]).TimeOfDay == TimeSpan.Zero ? DateTime.Parse(dict[key]).AddDays(1).AddSeconds(-1) : DateTime.Parse(dict[key]);
                    else filters.Add(new JObject { { "Field", key.Trim() }, { "Operator", "EQ" }, { "Value", dict[key].Trim() } });
                }
                // Between bounds are inclusive, matching the end-of-day second set above.
                var query = DB.Select<OrderLists>().Where(o => o.CreatedAt.Between(startDate, endDate));
                // All remaining keys are joined with And, each as an EQ test on the column the key
                // names.
                if (filters.Count > 0) query.WhereDynamicFilter(JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(new JObject { { "Logic", "And" }, { "Filters", filters } }.ToString()));
                var orders = query.IncludeMany(o => o.Payments).ToList();
                // Orders without loaded payments count as having none, and voided payments are
                // dropped from every payment total.
                var payments = orders.SelectMany(o => o.Payments ?? new List<OrderPayments>()).Where(p => p.Status != (sbyte)OrderStatusCode.PaidVoided).ToList();
                // UnPaid covers only unpaid or partially paid orders, e.g. a total of 100 with
                // payments of 30 and 20 leaves 50.
                var report = new ReportRecallModel
                {
                    Count = orders.Count,
                    Total = orders.Sum(o => o.Total),
                    Paid = payments.Sum(gratuityForIndividual),
                    UnPaid = orders.Where(o => o.Status == (sbyte)OrderStatusCode.Unpaid || o.Status == (sbyte)OrderStatusCode.PartiallyPaid).Sum(o => o.Total - payments.Where(p => p.OrderId == o.Id).Sum(p => p.Paid)),
                    CDP = payments.Sum(p => p.Cdp),
                    Gratuity = orders.Sum(o => o.Gratuity),
                    PaymentTips = payments.Sum(p => p.Tips),
                    OrderDiscount = orders.Sum(o => o.OrderDiscount),
                    ItemDiscount = orders.Sum(o => o.ItemDiscount),
                    PaymentDiscount = payments.Sum(p => p.Discount)
                };
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                GZipResponse(SerializeData(report), myRequest, myResponse);
            }
            catch (Exception e)
            {
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }

		private decimal gratuityForIndividual(OrderPayments arg)
        {
            // The setting is looked up case-insensitively for each payment; if it is absent,
            // Status is null and the full Paid amount is used.
            var isSeparateGratituity = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());


            decimal total = 0;

            if (isSeparateGratituity?.Status == 1)
            {
                // With the setting on, Paid 50 and Gratuity 5 count as 45.
                total = arg.Paid - arg.Gratuity;
            }
            else
            {
                total = arg.Paid;
            }

            return total;
        }
    }
}
