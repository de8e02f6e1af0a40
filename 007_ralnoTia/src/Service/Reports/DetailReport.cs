using FreeSql.Internal.Model;
using System;
using System.Collections.Generic;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Service.Reports
{
    public static class DetailReport
    {
        /// <summary>
        /// The payments (voided ones left out) between startDate and endDate, both inclusive; with
        /// timeSearch only the times of day between startTime and endTime. Every other filter is a
        /// comma list of values of a payment column (PaymentMethod=1,2 or OperatorId=3).
        /// </summary>
        public static List<OrderPayments> Get(DynamicFilterInfo dyfilter, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime, bool timeSearch)
        {
            var select = MySqlORM.DB.Select<OrderPayments>();
            select.Where(d => d.CreatedAt.Between(startDate, endDate));
            if (timeSearch)
            {
                select.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
            }
            select.Where(p => p.Status != -1);
            if (dyfilter.Filters.Count > 0)
            {
                dyfilter.Filters.ForEach(f => f.Operator = DynamicFilterOperator.In);
                select = select.WhereDynamicFilter(dyfilter);
            }
            return select.OrderBy(p => p.CreatedAt).ToList();
        }
    }
}
