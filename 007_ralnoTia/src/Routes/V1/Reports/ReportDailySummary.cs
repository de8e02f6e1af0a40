/*
 * Serves a GET endpoint that returns a day-by-day sales summary for a date range. The handler
 * reads the query string, takes the start and end dates from it and turns every other parameter
 * into an equality filter. For each day it loads completed orders with their payments and totals
 * the order amounts. It then splits paid amounts by active order type, sums non-void payments by
 * payment method and counts successful gift-card activity. The per-day results are serialized and
 * sent through GZipResponse, and any exception becomes a 400 response carrying the exception
 * message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Helper;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportDailySummary : BaseRoute
    {
        /// <summary>
        /// Route prefix taken from GetRoutePath(this) in the constructor; the filter endpoint is
        /// registered under it.
        /// </summary>
        private string route;

        public ReportDailySummary()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var result = new Dictionary<string, Dictionary<string, decimal>>();

                    // Drops the leading '?' from the query; an empty query string makes Remove
                    // throw, which the catch turns into a 400 response.
                    var query = myRequest.Url.Query.Remove(0, 1);

                    query = query.ToLower();

                    NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(query);

                    // ParseQueryString already merges repeated keys into one comma-joined value,
                    // but two keys that differ only by surrounding spaces become equal after Trim,
                    // and ToDictionary then throws.
                    Dictionary<string, string> prams = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    // With no startDate or endDate parameter, the range defaults to today from
                    // 00:00:00 to 23:59:59.
                    DateTime startTime = DateTime.Now.Date;

                    DateTime endTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    JObject json = new JObject();

                    json.Add("Logic", "And");

                    var filters = new JArray();

                    foreach (var item in prams)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startTime = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            // A value with no time part parses to midnight and is stretched to
                            // 23:59:59 of that day, so the end day counts in full; a value with a
                            // time, such as 18:30, is used exactly as given.
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endTime = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endTime = DateTime.Parse(item.Value);
                            }
                        }
                        else
                        {
                            // Every parameter other than the two dates becomes an EQ condition on
                            // the field of that name, and the conditions are joined with "And".
                            JObject temp = new JObject() { { "Field", item.Key }, { "Operator", "EQ" }, { "Value", item.Value } };
                            filters.Add(temp);
                        }
                    }

                    DateTime[] dates = DateHelper.GetAllDays(startTime, endTime);

                    json.Add("Filters", filters);

                    // The JObject is serialized and read back so FreeSql receives a typed
                    // DynamicFilterInfo.
                    DynamicFilterInfo filterInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DynamicFilterInfo>(json.ToString());

                    foreach (var date in dates)
                    {
                        var ret = new Dictionary<string, decimal>();

                        var startDate = date;
                        // Each day's window runs from midnight to 23:59:59 of that day, whatever
                        // time parts the range bounds carry.
                        var endDate = date.AddDays(1).AddSeconds(-1);

                        var orderCount = 0;

                        var cashTotal = 0.0M;
                        var creditCardTotal = 0.0M;
                        var giftCardTotal = 0.0M;
                        var pointTotal = 0.0M;
                        var couponTotal = 0.0M;
                        var otherTotal = 0.0M;
                        var cdpTotal = 0.0M;
                        var virtualPaymentTotal = 0.0M;

                        var subTotal = 0.0M;
                        var taxTotal = 0.0M;
                        var orderDiscountTotal = 0.0M;
                        var itemDiscountTotal = 0.0M;
                        var deliveryFeeTotal = 0.0M;
                        var serviceFeeTotal = 0.0M;
                        var gratuity = 0.0M;
                        var tipsTotal = 0.0M;

                        var orderSelect = MySqlORM.DB.Select<OrderLists>();

                        orderSelect.Where(d => d.CreatedAt.Between(startDate, endDate));

                        // The dynamic filter is applied only when at least one non-date parameter
                        // was given.
                        if (filterInfo.Filters.Count > 0)
                        {
                            orderSelect.WhereDynamicFilter(filterInfo);
                        }

                        orderSelect.Where(o => o.Status == (int)OrderStatus.StatusCode.Completed);

                        // IncludeMany loads each order's Payments together with the order, so the
                        // payment loops below need no further queries.
                        var orders = orderSelect.IncludeMany(a => a.Payments).ToList();

                        subTotal = orders.Sum(t => t.Subtotal);

                        ret.Add("subTotal", subTotal);

                        // The count is stored as a decimal because every value in the per-day
                        // dictionary is decimal.
                        orderCount = orders.Count();

                        gratuity = orders.Sum(t => t.Gratuity);

                        tipsTotal = orders.Sum(t => t.Tips);

                        ret.Add("gratuity", gratuity);
                        ret.Add("paymentTips", tipsTotal);

                        taxTotal = orders.Sum(t => t.Tax);
                        orderDiscountTotal = orders.Sum(t => t.OrderDiscount);
                        itemDiscountTotal = orders.Sum(t => t.ItemDiscount);
                        deliveryFeeTotal = orders.Sum(t => t.DeliveryFee);
                        serviceFeeTotal = orders.Sum(t => t.ServiceFee);

                        ret.Add("orderCount", orderCount);

                        ret.Add("taxTotal", taxTotal);
                        ret.Add("orderDiscountTotal", orderDiscountTotal);
                        ret.Add("itemDiscountTotal", itemDiscountTotal);
                        ret.Add("deliveryFeeTotal", deliveryFeeTotal);
                        ret.Add("serviceFeeTotal", serviceFeeTotal);

                        List<OrderPayments> payments = new List<OrderPayments>();

                        foreach (var order in orders)
                        {
                            if (order.Status != (int)OrderStatus.StatusCode.Completed)
                            {
                                continue;
                            }
                            // Orders without payments add nothing to the payment totals.
                            if (order.Payments == null || !order.Payments.Any())
                            {
                                continue;
                            }

                            foreach (var item in order.Payments)
                            {
                                // Void payments are left out of both the order-type totals and the
                                // per-method totals.
                                if (item.Status == (int)OrderPaymentStatus.StatusCode.Void)
                                {
                                    continue;
                                }
                                payments.Add(item);
                            }
                        }

                        var orderTypes = MySqlORM.DB.Select<SystemOrderType>().Where(t => t.Status == (int)SystemOrderType.StatusCode.Active).ToList();

                        Dictionary<string, List<OrderLists>> ordersByType = new Dictionary<string, List<OrderLists>>();

                        foreach (var orderType in orderTypes)
                        {
                            // Orders are matched to a type by comparing OrderType with the type's
                            // Scope, and the result is keyed by Slug. A repeated slug, or a slug
                            // equal to an existing key such as "subTotal", makes Add throw.
                            var typeOrders = orders.Where(o => o.OrderType == orderType.Scope).ToList();

                            ordersByType.Add(orderType.Slug, typeOrders);
                        }

                        foreach (var item in ordersByType)
                        {
                            var paidTotal = 0.0M;
                            foreach (var order in item.Value)
                            {
                                // Each order's non-void payments are summed through
                                // gratuityForIndividual, so the type total may leave out gratuity,
                                // depending on a setting.
                                paidTotal += payments.Where(p => p.OrderId == order.Id).Sum(gratuityForIndividual);
                            }

                            ret.Add(item.Key, paidTotal);
                        }

                        foreach (var order in orders)
                        {
                            // Each method total is the payments' Paid plus Tips; for example, a
                            // cash payment with Paid 20 and Tips 3 adds 23 to cashTotal.
                            cashTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.Cash).Sum(p => p.Paid + p.Tips);
                            creditCardTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.CreditCard).Sum(p => p.Paid + p.Tips);
                            // cdp is summed separately from credit-card payments only and is not
                            // part of creditCardTotal.
                            cdpTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.CreditCard).Sum(p => p.Cdp);
                            giftCardTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.GiftCard).Sum(p => p.Paid + p.Tips);
                            pointTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.Point).Sum(p => p.Paid + p.Tips);
                            couponTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.Coupon).Sum(p => p.Paid + p.Tips);
                            // PAYPAL payments are reported under virtualPaymentTotal.
                            virtualPaymentTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.PAYPAL).Sum(p => p.Paid + p.Tips);
                            otherTotal += payments.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (int)OrderPaymentStatus.PaymentMethod.Other).Sum(p => p.Paid + p.Tips);
                        }

                        ret.Add("cashTotal", cashTotal);
                        ret.Add("creditCardTotal", creditCardTotal);
                        ret.Add("cdp", cdpTotal);
                        ret.Add("giftCardTotal", giftCardTotal);
                        ret.Add("pointTotal", pointTotal);
                        ret.Add("couponTotal", couponTotal);
                        ret.Add("virtualPaymentTotal", virtualPaymentTotal);
                        ret.Add("otherTotal", otherTotal);

                        // Gift-card activity uses the same day window but not the query's dynamic
                        // filters.
                        var giftCardHistoriesSelect = MySqlORM.DB.Select<GiftCardHistories>();

                        giftCardHistoriesSelect.Where(d => d.CreatedAt.Between(startDate, endDate));

                        giftCardHistoriesSelect.Where(o => o.Status == (int)GiftCardHistories.StatusCode.SUCCESS);

                        var giftCards = giftCardHistoriesSelect.ToList();

                        //新建礼品卡数量
                        var newGiftCard = 0;
                        //追加礼品卡金额
                        var addGiftCardValue = 0.0M;
                        //消费礼品卡金额
                        var chargeGiftCard = 0.0M;

                        // New cards are counted, Add entries are totalled by Price and Charge
                        // entries by Amount.
                        newGiftCard = giftCards.Where(g => g.Type == (int)GiftCardHistories.TypeCode.News && g.Status == (int)GiftCardHistories.StatusCode.SUCCESS).Count();
                        addGiftCardValue = giftCards.Where(g => g.Type == (int)GiftCardHistories.TypeCode.Add && g.Status == (int)GiftCardHistories.StatusCode.SUCCESS).Sum(g => g.Price);
                        chargeGiftCard = giftCards.Where(g => g.Type == (int)GiftCardHistories.TypeCode.Charge && g.Status == (int)GiftCardHistories.StatusCode.SUCCESS).Sum(g => g.Amount);

                        ret.Add("newGiftCard", newGiftCard);
                        ret.Add("addGiftCardValue", addGiftCardValue);
                        ret.Add("chargeGiftCard", chargeGiftCard);

                        // Each day's totals are keyed by the date formatted as MM/dd/yyyy.
                        result.Add(date.ToString("MM/dd/yyyy"), ret);
                    }

                    string responseString = SerializeData(result);

                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);

                    // The response is sent through GZipResponse after the content type, CORS and
                    // status have been set.
                    GZipResponse(responseString, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unparsable date or a duplicate dictionary key,
                    // returns 400 with the exception message as the body.
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }

        /// <summary>
        /// Gives the amount one payment adds to its order-type total. If a cached setting titled
        /// gratuityForIndividual (matched case-insensitively) exists and is Active, it returns Paid
        /// minus Gratuity; otherwise it returns Paid. For example, Paid 50 and Gratuity 8 give 42
        /// when the setting is active and 50 when it is not. The cached list is searched again on
        /// every call, that is, once per payment.
        /// </summary>
        private decimal gratuityForIndividual(OrderPayments arg)
        {
            var setting = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == ("gratuityForIndividual").ToLower());

            var myGratuity = 0.0M;

            if (setting != null && setting.Status == (int)GenericStatus.Active)
            {
                myGratuity = (arg.Paid - arg.Gratuity);
            }
            else
            {
                myGratuity = arg.Paid;
            }

            return myGratuity;
        }
    }
}
