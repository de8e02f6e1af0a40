using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Summary report filters; dates, times and ids arrive as strings and are parsed elsewhere.
    /// </summary>
    public class ReportSummaryModel
    {

        public string startDate;
        public string endDate;
        public string startTime;
        public string endTime;
        public string OperatorId;
        public string typeFilter;
        public string blockFilter;
        public string paymentMethod;
        /// <summary>
        /// An int station id, while the other filters are strings.
        /// </summary>
        public int stationId;

    }


    /// <summary>
    /// Recall totals: order count, total, paid and unpaid amounts, gratuity, tips and discounts at
    /// order, item and payment level.
    /// </summary>
    public class ReportRecallModel
    {
        public int Count { get; set; }
        public decimal Total { get; set; }

        public decimal Paid { get; set; }
        public decimal UnPaid { get; set; }

        public decimal CDP { get; set; }

        public decimal Gratuity { get; set; }

        public decimal PaymentTips { get; set; }

        public decimal OrderDiscount { get; set; }

        public decimal ItemDiscount { get; set; }

        public decimal PaymentDiscount { get; set; }
    }

    /// <summary>
    /// The raw orders, gift card history, items and payments for a summary report, with the refund
    /// total.
    /// </summary>
    public class ReportSummaryDataModel
    {
        public List<OrderLists> OrderList { get; set; }
        public List<GiftCardHistories> GiftCardHistory { get; set; }
        public List<OrderItems> OrderItem { get; set; }
        public List<OrderPayments> OrderPayment { get; set; }
        public decimal Refund { get; set; }

    }



}
