using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models.Report;

namespace ralnoTia.Service.Reports
{
    public static class SummaryReport
    {
        /// <summary>
        /// Orders (with their items and payments), payments, gift card history and the refund
        /// total between StartDate and EndDate (both inclusive); with IsTimeFilter only the times
        /// of day between those two times. OperatorId and PaymentMethod narrow orders and payments
        /// when given. The item rows are only loaded when typeFilter asks for the item parts.
        /// </summary>
        public static ReportSummaryDataModel Get(ReportSummaryModel model, List<uint> typeFilter)
        {
            DateTime startDate = model.StartDate, endDate = model.EndDate;
            TimeSpan startTime = startDate.TimeOfDay, endTime = endDate.TimeOfDay;
            List<uint> operatorId = model.OperatorId ?? new List<uint>();
            short[] paymentMethod = model.PaymentMethod ?? new short[0];

            var select = MySqlORM.DB.Select<OrderLists>();
            select.Where(d => d.CreatedAt.Between(startDate, endDate));
            if (model.IsTimeFilter)
            {
                select.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
            }
            if (operatorId.Any())
            {
                select.Where(o => operatorId.Contains(o.OperatorId));
            }
            List<OrderLists> orders = select.IncludeMany(o => o.Items).IncludeMany(o => o.Payments).ToList();

            var payments = MySqlORM.DB.Select<OrderPayments>();
            payments.Where(d => d.CreatedAt.Between(startDate, endDate));
            if (model.IsTimeFilter)
            {
                payments.Where(o => o.CreatedAt.TimeOfDay >= startTime && o.CreatedAt.TimeOfDay <= endTime);
            }
            if (operatorId.Any())
            {
                payments.Where(p => operatorId.Contains((uint)p.OperatorId));
            }
            if (paymentMethod.Any())
            {
                payments.Where(p => paymentMethod.Contains(p.PaymentMethod));
            }

            ReportSummaryDataModel result = new ReportSummaryDataModel();
            result.OrderList = orders;
            result.OrderPayment = payments.ToList();
            result.OrderItem = typeFilter.Contains((uint)ReportSummaryTypeEnum.DiscountItem) ? orders.SelectMany(o => o.Items ?? new List<OrderItems>()).ToList() : new List<OrderItems>();
            result.GiftCardHistory = MySqlORM.DB.Select<GiftCardHistories>().Where(g => g.CreatedAt.Between(startDate, endDate)).ToList();
            result.Refund = MySqlORM.DB.Select<PaymentRefundLists>().Where(r => r.CreatedAt.Between(startDate, endDate)).ToList().Sum(r => r.ApprovedAmount);
            return result;
        }
    }
}
