/*
 * Serves a GET report that sums orders, payments, gift card activity and refunds over a date range
 * into one flat JSON object of named numbers. The constructor registers the handler. On each
 * request, the handler turns the query string into a date range, an optional daily time window, an
 * operator list and equality filters, then loads the matching orders with their payments. Paid
 * orders feed the totals and the per-order-type and per-payment-method sums, while unpaid or
 * partially paid orders feed the unpaid figures. Payment amounts go through gratuityForIndividual,
 * which reads a cached setting to decide whether gratuity is subtracted, and any exception ends
 * the request with 400 and the exception message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Reports
{
    /// <summary>
    /// Report route whose work is all done by the handler registered in the constructor; its only
    /// instance state is the route prefix.
    /// </summary>
    public class ReportSummary : BaseRoute
    {
        private string route;

        public ReportSummary()
        {
            route = GetRoutePath(this);

            // {route}/filter?{DateTime:startDate,DateTime:endDate,TimeSpan:startTime,TimeSpan:endTime}
            SimpleHttp.Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string, decimal> spec = new Dictionary<string, decimal>();
                    // Remove(0, 1) drops the leading '?'. With no query at all, Url.Query is
                    // empty, Remove throws and the catch answers 400. ToLower applies to values as
                    // well as keys, so the values of dynamic filters reach the database
                    // lowercased.
                    string searchCondition = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(searchCondition);
                    // NameValueCollection already joins repeated keys with commas, so here only
                    // keys that differ just by surrounding spaces collide, and then ToDictionary
                    // throws.
                    Dictionary<string, string> props = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);//If not config, default 24-hour period.
                    TimeSpan startTime = TimeSpan.Parse("00:00:00");//from start
                    TimeSpan endTime = TimeSpan.Parse("23:59:59");//to end
                    List<uint> operatorId = null;
                    bool isRuntimeLimitation = false;

                    var searchFilter = new JObject
                    {
                        { "Logic", "And" }
                    };

                    JArray jFilters = new JArray();
                    foreach (KeyValuePair<string, string> item in props)
                    {
                        // Keys are already lowercase, so these tests match names such as startdate
                        // against the local variable names. For operatorId, a value like 3|7
                        // yields [3, 7], and any non-numeric part makes uint.Parse throw, which
                        // returns 400.
                        if (item.Key.ToLower() == nameof(operatorId).ToLower())
                        {
                            // filter by operatorId, if there are multiples, separate with |
                            operatorId = item.Value.Split('|').Select(n => uint.Parse(n)).ToList();
                        }
                        else if (item.Key.ToLower() == nameof(startDate).ToLower())
                        {
                            // filter by startDate
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == nameof(endDate).ToLower())
                        {
                            // filter by endDate,yyyy-MM-dd HH:mm:ss,
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                // A date given without a time parses at 00:00:00 and is stretched
                                // to 23:59:59 of that day so the whole day is included; a date
                                // with any other time is used as given.
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else if (item.Key.ToLower() == nameof(startTime).ToLower())
                        {
                            // Either time bound turns on the daily window, and the other bound
                            // keeps its default, so startTime=18:00 alone gives 18:00 to 23:59:59
                            // on every day of the range.
                            isRuntimeLimitation = true;
                            // filter by startTime
                            startTime = TimeSpan.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == nameof(endTime).ToLower())
                        {
                            isRuntimeLimitation = true;
                            // filter by endTime
                            endTime = TimeSpan.Parse(item.Value);
                        }
                        else
                        {
                            // set default filter,SELECT * FROM {tableName} WHERE {Field} = {Value}
                            JObject jFilter = new JObject
                            {
                                { "Field", item.Key},
                                { "Operator", "EQ"},
                                { "Value", item.Value}
                            };
                            // Every key that is not recognised above becomes an equality filter on
                            // a column of that name, using the lowercased key and value.
                            jFilters.Add(jFilter);
                        }
                    }
                    // Filters is always added, even when empty, so the deserialized object has a
                    // list whose Count can be checked before the filter is applied.
                    searchFilter.Add("Filters", jFilters);

                    // Converts a string containing JSON to a conditional query object
                    DynamicFilterInfo dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(searchFilter.ToString());

                    //default
                    int orderCount = 0;
                    int unpaidCount = 0;
                    decimal cashTotal = 0;
                    decimal creditCardTotal = 0;
                    decimal giftCardTotal = 0;
                    decimal pointTotal = 0;
                    decimal couponTotal = 0;
                    decimal virtualPaymentTotal = 0;
                    decimal QRCodePay = 0;
                    decimal EBT = 0;
                    decimal cdp = 0;
                    decimal sdp = 0;
                    decimal serviceFeeTotal = 0;
                    decimal deliveryFeeTotal = 0;
                    decimal subTotal = 0;
                    decimal orderDiscountTotal = 0;
                    decimal itemDiscountTotal = 0;
                    decimal taxTotal = 0;
                    decimal gratuityTotal = 0;
                    decimal paymentTipsTotal = 0;

                    var cdpConfig = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "CDP".ToLower());

                    var query = MySqlORM.DB.Select<OrderLists>();
                    // Between includes both ends, so the default range covers 00:00:00 to 23:59:59
                    // of today.
                    query.Where(d => d.CreatedAt.Between(startDate, endDate));
                    if (isRuntimeLimitation)
                    {
                        // The time-of-day test applies to each day on its own and does not wrap
                        // past midnight, so startTime 22:00 with endTime 02:00 matches no rows.
                        query.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                    }
                    if (operatorId != null && operatorId.Any())
                    {
                        // filter by operatorId array
                        query.Where(o => operatorId.Contains(o.OperatorId));
                    }

                    if (dynamicFilter.Filters.Count > 0)
                    {
                        query.WhereDynamicFilter(dynamicFilter);
                    }

                    // IncludeMany loads each order's Payments, so the payment sums below run in
                    // memory on this list.
                    var dataList = query.IncludeMany(a => a.Payments).ToList();
                    // Orders in any status other than Unpaid, PartiallyPaid or Paid fall into
                    // neither list and count nowhere in the report.
                    var unfinishedOrderList = dataList.Where(o => o.Status == (byte)OrderStatusCode.Unpaid || o.Status == (byte)OrderStatusCode.PartiallyPaid).ToList();
                    var orderList = dataList.Where(o => o.Status == (byte)OrderStatusCode.Paid).ToList();

                    // Item discounts are added back, so subTotal is the amount before item
                    // discounts; for example, Subtotal 90 with ItemDiscount 10 adds 100.
                    subTotal = orderList.Sum(t => t.Subtotal + t.ItemDiscount);
                    spec.Add("subTotal", subTotal);
                    orderCount = orderList.Count;
                    unpaidCount = unfinishedOrderList.Count;

                    gratuityTotal = orderList.Sum(t => t.Gratuity);
                    paymentTipsTotal = orderList.Sum(t => t.Tips);
                    spec.Add("gratuity", gratuityTotal);
                    spec.Add("paymentTips", paymentTipsTotal);

                    // AdjustFee is rounded to cents, with midpoints rounded away from zero, before
                    // it is subtracted: Tax 5.00 with AdjustFee 0.125 contributes 5.00 − 0.13 =
                    // 4.87.
                    taxTotal = orderList.Sum(t => t.Tax - Math.Round(t.AdjustFee, 2, MidpointRounding.AwayFromZero));
                    orderDiscountTotal = orderList.Sum(t => t.OrderDiscount);
                    itemDiscountTotal = orderList.Sum(t => t.ItemDiscount);
                    deliveryFeeTotal = orderList.Sum(t => t.DeliveryFee);
                    serviceFeeTotal = orderList.Sum(t => t.ServiceFee);

                    spec.Add("orderCount", orderCount);
                    spec.Add("unpaidOrderCount", unpaidCount);
                    spec.Add("taxTotal", taxTotal);
                    spec.Add("orderDiscountTotal", orderDiscountTotal);
                    spec.Add("itemDiscountTotal", itemDiscountTotal);
                    spec.Add("deliveryFeeTotal", deliveryFeeTotal);
                    spec.Add("serviceFeeTotal", serviceFeeTotal);

                    // Order Type
                    var orderTypeList = MySqlORM.DB.Select<SystemOrderType>().Where(t => t.Status == 1).ToList();
                    // Keyed by type slug. Each slug is later added to spec with Add, so two active
                    // types with the same slug, or a slug equal to a fixed key such as cashTotal,
                    // throws and the request returns 400.
                    Dictionary<string, List<OrderLists>> typeList = new Dictionary<string, List<OrderLists>>();
                    foreach (var orderType in orderTypeList)
                    {
                        // Orders whose OrderType matches no active type's Scope appear under no
                        // slug, and types that share a Scope each get the same orders.
                        var orders = orderList.Where(o => o.OrderType == orderType.Scope).Where(o => o.Status == (byte)OrderStatusCode.Paid).ToList();
                        typeList.Add(orderType.Slug, orders);
                    }
                    //all payments
                    List<OrderPayments> op = new List<OrderPayments>();
                    // Collects the payments that every per-type and per-method sum draws on;
                    // orders without payments add nothing.
                    foreach (var item in orderList)
                    {
                        if (item.Status != (byte)OrderStatusCode.Paid) continue;
                        if (item.Payments == null || !item.Payments.Any()) continue;

                        foreach (var payment in item.Payments)
                        {
                            //This payment is void, does not participate in summary
                            if (payment.Status == (sbyte)OrderStatusCode.PaidVoided) continue;

                            op.Add(payment);
                        }
                    }

                    foreach (var item in typeList)
                    {
                        decimal ItemGratuity = 0;
                        foreach (var order in item.Value)
                        {
                            // Each order's payments are summed through gratuityForIndividual, so
                            // the slug's value is a payment total, with or without gratuity
                            // depending on that setting.
                            ItemGratuity += op.Where(p => p.OrderId == order.Id).Sum(gratuityForIndividual);
                        }
                        spec.Add(item.Key, ItemGratuity);
                    }

                    foreach (var order in orderList)
                    {
                        // Each payment counts once, under its own order and its method; payments
                        // whose method is not listed in this loop are left out of every method
                        // total.
                        cashTotal += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.Cash).Sum(gratuityForIndividual);
                        creditCardTotal += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.CreditCard).Sum(gratuityForIndividual);
                        // A missing CDP setting counts as off.
                        if (cdpConfig != null && cdpConfig.Option == "true")
                        {
                            //CDP is already in DB
                            //Non-credit-card payments are summed directly from their CDP
                            decimal tmp = op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.CreditCard).Sum(p => p.Paid);
                            // The surcharge share below treats tmp as a base plus a percentage:
                            // with Value 3 and 103 paid by credit card, 103 / 1.03 = 100, so sdp
                            // gains 3. A Value that decimal.Parse rejects sends the request to
                            // 400.
                            cdp += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod != (byte)PaymentMethod.CreditCard).Sum(p => p.Cdp);

                            //sdp is the surcharge part (configured %) of the credit card payments
                            sdp += tmp - tmp / (1 + decimal.Parse(cdpConfig.Value) / 100);
                        }
                        else
                        {
                            // With the setting off or missing, cdp instead sums the Cdp column of
                            // credit-card payments, and sdp stays 0.
                            cdp += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.CreditCard).Sum(p => p.Cdp);
                        }
                        giftCardTotal += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.GiftCard).Sum(gratuityForIndividual);
                        pointTotal += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.Point).Sum(gratuityForIndividual);
                        couponTotal += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.Coupon).Sum(gratuityForIndividual);
                        virtualPaymentTotal += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.VirtualPayment).Sum(gratuityForIndividual);
                        QRCodePay += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.QRCode).Sum(gratuityForIndividual);
                        EBT += op.Where(p => p.OrderId == order.Id).Where(p => p.PaymentMethod == (byte)PaymentMethod.EBT).Sum(gratuityForIndividual);
                    }

                    spec.Add("cashTotal", cashTotal);
                    spec.Add("creditCardTotal", creditCardTotal);
                    spec.Add("cdp", cdp);
                    spec.Add("sdp", sdp);
                    spec.Add("giftCardTotal", giftCardTotal);
                    spec.Add("pointTotal", pointTotal);
                    spec.Add("couponTotal", couponTotal);
                    spec.Add("virtualPaymentTotal", virtualPaymentTotal);
                    spec.Add("QRCodePay", QRCodePay);
                    spec.Add("EBT", EBT);

                    //Gift card histories
                    var query2 = MySqlORM.DB.Select<GiftCardHistories>();
                    // Gift card history uses the same date range and daily window as the orders,
                    // but no operator or dynamic filters.
                    query2.Where(d => d.CreatedAt.Between(startDate, endDate));
                    if (isRuntimeLimitation)
                    {
                        query2.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                    }
                    query2.Where(o => o.Status == 1);
                    var giftCard = query2.ToList();
                    int newGiftCard = 0;
                    decimal addGiftCardValue = 0;
                    decimal chargeGiftCard = 0;
                    decimal salesTotal = 0;
                    // Type 0 rows are counted, while type 2 and type 1 rows are summed by Amount.
                    newGiftCard = giftCard.Where(g => g.Type == 0).Where(g => g.Status == 1).Count();
                    addGiftCardValue = giftCard.Where(g => g.Type == 2).Where(g => g.Status == 1).Sum(g => g.Amount);
                    chargeGiftCard = giftCard.Where(g => g.Type == 1).Where(g => g.Status == 1).Sum(g => g.Amount);

                    // salesTotal reads Price from the same type 2 rows whose Amount forms
                    // addGiftCardValue, so the two totals differ wherever a row's Price and Amount
                    // differ.
                    salesTotal = giftCard.Where(g => g.Type == 2).Where(g => g.Status == 1).Sum(g => g.Price);

                    spec.Add("newGiftCard", newGiftCard);
                    spec.Add("addGiftCardValue", addGiftCardValue);
                    spec.Add("chargeGiftCard", chargeGiftCard);
                    spec.Add("salesTotal", salesTotal);

                    var queryRefund = MySqlORM.DB.Select<PaymentRefundLists>();
                    queryRefund.Where(d => d.CreatedAt.Between(startDate, endDate));
                    if (isRuntimeLimitation)
                    {
                        queryRefund.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                    }
                    // Sum runs as one aggregate over every refund in the window; unlike the order
                    // query, no status, operator or dynamic filter applies.
                    decimal reTotal = queryRefund.Sum(p => p.ApprovedAmount);
                    spec.Add("refund", reTotal);

                    //unpaid
                    decimal unpaid = unfinishedOrderList.Sum(p => p.Total);
                    spec.Add("unpaid", unpaid);

                    // All values are decimals in one flat object, so counts such as orderCount are
                    // stored and serialized as decimals too.
                    string json = SerializeData(spec);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // Any failure, such as a bad date, a bad number, a bad filter field or a
                    // duplicate key, is reported as 400 with only the exception message as the
                    // body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }

        /// <summary>
        /// Payment amount, without gratuity when the gratuityForIndividual setting is available
        /// </summary>
        /// <returns></returns>
        private decimal gratuityForIndividual(OrderPayments arg)
        {
            // The setting is looked up in the cache on every call, so once per payment summed. A
            // missing setting makes item null, the comparison false, and the full Paid amount is
            // returned.
            var item = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == nameof(gratuityForIndividual).ToLower());
            decimal g = 0;
            if (item?.Status == (byte)SettingItemStatus.Available)
            {
                // For example, Paid 55 with Gratuity 5 counts as 50.
                g = arg.Paid - arg.Gratuity;
            }
            else
            {
                g = arg.Paid;
            }
            return g;
        }
    }
}
