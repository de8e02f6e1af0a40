/*
 * Plain data holders for the summary report. ReportSummaryModel carries filters, ReportRecallModel
 * carries counts and money totals, and ReportSummaryDataModel bundles order, item, payment and
 * gift-card lists with a refund amount that SummaryReportPrintTemplate reads in its constructor.
 */
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Filter parameters for the summary report. The lower-case members are optional strings for the
    /// print template (null or empty means that filter is not applied); the summary report route
    /// sets the others.
    /// </summary>
    public class ReportSummaryModel
    {
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        /// <summary>
        /// Pipe-separated unsigned order type ids, such as "2|5"; each piece must parse as a uint.
        /// </summary>
        public string typeFilter { get; set; }
        /// <summary>
        /// Pipe-separated block names; the print template looks for cash_on_hand, product_type and
        /// gift_card.
        /// </summary>
        public string blockFilter { get; set; }

        public List<uint> OperatorId;
        public string paymentMethod;
        public int stationId;

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public uint AmountFilter { get; set; }
        public uint ItemFilter { get; set; }
        public short[] PaymentMethod { get; set; }
        public bool IsTimeFilter { get; set; }
    }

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
    /// The print template runs LINQ on these lists without null checks, so set them before use;
    /// empty lists give zero totals.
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
