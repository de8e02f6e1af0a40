/*
 * Builds per-platform sales totals for a date range. Each platform row gets its own order query,
 * filtered by date, optional time of day, platform id, Status 1 and an optional dynamic filter.
 * The loaded orders are summed in memory and stored under the platform's name.
 */
using FreeSql.Internal.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Service.Reports
{
    public static class PlatformReport
    {
        public static Dictionary<string, object> SummaryReport(DynamicFilterInfo dyfilter, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime, bool timeSearch)
        {
            var summaryList = MySqlORM.DB.Select<ralnoTia.Entity.Common.PlatformLists>().ToList();

            var result = new Dictionary<string, object>();

            foreach (var platform in summaryList)
            {
                var summaryReport = new Dictionary<string, decimal>();
                var select = MySqlORM.DB.Select<OrderLists>();
                // Between includes both endpoints; with timeSearch, the time-of-day window applies
                // separately to each day.
                select.Where(d => d.CreatedAt.Between(startDate, endDate));
                if (timeSearch)
                {
                    select.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
                }
                select.Where(o => o.Platform == platform.Id);
                select.Where(o => o.Status == 1);

                if (dyfilter.Filters.Count > 0)
                {
                    select = select.WhereDynamicFilter(dyfilter);
                }

                var orders = select.ToList();

                decimal subTotal = orders.Sum(t => t.Subtotal);
                int count = orders.Count();
                decimal gratuity = orders.Sum(t => t.Gratuity);
                decimal paymentTips = orders.Sum(t => t.Tips);
                // Tax is net of AdjustFee rounded to cents away from zero: Tax 5.00 with AdjustFee
                // 0.125 adds 5.00 - 0.13 = 4.87.
                decimal tax = orders.Sum(t => t.Tax - Math.Round(t.AdjustFee, 2, MidpointRounding.AwayFromZero));
                decimal orderDiscount = orders.Sum(t => t.OrderDiscount);
                decimal itemDiscount = orders.Sum(t => t.ItemDiscount);
                decimal deliveryFee = orders.Sum(t => t.DeliveryFee);
                decimal serviceFee = orders.Sum(t => t.ServiceFee);

                summaryReport.Add("subTotal", subTotal);
                summaryReport.Add("gratuity", gratuity);
                summaryReport.Add("paymentTips", paymentTips);
                // The count is stored as a decimal because the inner dictionary holds decimals;
                // with no matching orders, every value is 0.
                summaryReport.Add("orderCount", count);
                summaryReport.Add("taxTotal", tax);
                summaryReport.Add("orderDiscountTotal", orderDiscount);
                summaryReport.Add("itemDiscountTotal", itemDiscount);
                summaryReport.Add("deliveryFeeTotal", deliveryFee);
                summaryReport.Add("serviceFeeTotal", serviceFee);

                // Dictionary.Add throws ArgumentException if two platforms share a name.
                result.Add(platform.Name, summaryReport);
            }



            return result;
        }

    }
}
