/*
 * Maps one row of order_payments, a single payment against an order: amounts, card and
 * authorization details, batch and transaction grouping, and timestamps. OrderId ties the payment
 * to its OrderLists row, which lists its payments through the same column. The navigation lists at
 * the end pull gift card history, refunds, third-party payments and voids whose PaymentId points
 * at this payment's Id. Two properties are marked IsIgnore, so they exist only on the object and
 * in its JSON, not in the table.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Under OptIn, Order is the only member without [JsonProperty], so it is skipped. This means
    /// serializing an order together with its Payments does not recurse back into the order.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_payments")]
    public class OrderPayments
    {
        /// <summary>
        /// Identity key assigned on insert. Every PaymentId-based navigation below matches against
        /// it.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty, Column(Name = "cdp")]
        public decimal Cdp { get; set; } = 0;
        [JsonProperty, Column(Name = "delivery_fee")]
        public decimal DeliveryFee { get; set; } = 0;
        [JsonProperty, Column(Name = "discount")]
        public decimal Discount { get; set; } = 0;
        [JsonProperty, Column(Name = "discount_tag", DbType = "varchar(45)")]
        public string? DiscountTag { get; set; }
        [JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string? Notes { get; set; }
        [JsonProperty, Column(Name = "operator_id", DbType = "int unsigned")]
        public uint? OperatorId { get; set; }
        /// <summary>
        /// Here the station is an int column, whereas OrderLists stores station as text plus a
        /// separate StationId.
        /// </summary>
        [JsonProperty, Column(Name = "station", DbType = "int")]
        public int? Station { get; set; }
        [JsonProperty, Column(Name = "terminal", DbType = "int")]
        public int Terminal { get; set; }
        /// <summary>
        /// Both OrderLists navigations match this column. It is non-nullable, so a payment whose
        /// order was never set saves as order 0.
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }
        /// <summary>
        /// The bigint unsigned column maps to UInt64, so it covers the full unsigned 64-bit range.
        /// </summary>
        [JsonProperty, Column(Name = "transaction_group_id", DbType = "bigint unsigned")]
        public UInt64 TransactionGroupId { get; set; }
        [JsonProperty, Column(Name = "table_id", DbType = "int unsigned")]
        public uint TableId { get; set; }
        [JsonProperty, Column(Name = "split_id", DbType = "int unsigned")]
        public uint SplitId { get; set; }
        [JsonProperty, Column(Name = "payment_method", DbType = "smallint")]
        public short PaymentMethod { get; set; } = 0;
        [JsonProperty, Column(Name = "extral_type", DbType = "smallint")]
        public short ExtralType { get; set; } = 0;
        /// <summary>
        /// Unlike the other amounts this one is nullable. It can read back as null from a NULL
        /// column, even though new objects start at 0.
        /// </summary>
        [JsonProperty, Column(Name = "service_fee")]
        public decimal? ServiceFee { get; set; } = 0;
        [JsonProperty, Column(Name = "type", DbType = "tinyint unsigned")]
        public byte Type { get; set; } = 0;
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 0;
        [JsonProperty, Column(Name = "tax")]
        public decimal Tax { get; set; } = 0;
        [JsonProperty, Column(Name = "tips")]
        public decimal Tips { get; set; } = 0;
        [JsonProperty, Column(Name = "gratuity")]
        public decimal Gratuity { get; set; } = 0;
        [JsonProperty, Column(Name = "total")]
        public decimal Total { get; set; } = 0;
        [JsonProperty, Column(Name = "paid")]
        public decimal Paid { get; set; } = 0;
        [JsonProperty, Column(Name = "change")]
        public decimal Change { get; set; } = 0;
        [JsonProperty, Column(Name = "batch_id")]
        public uint BatchId { get; set; }
        [JsonProperty, Column(Name="auth_code", DbType = "varchar(45)")]
        public string? AuthCode { get; set; }
        [JsonProperty, Column(Name = "ref_num", DbType = "varchar(45)")]
        public string? RefNum { get; set; }
        [JsonProperty, Column(Name = "card_num", DbType = "varchar(45)")]
        public string? CardNum { get; set; }
        [JsonProperty, Column(Name = "card_type", DbType = "varchar(45)")]
        public string? CardType { get; set; }
        [JsonProperty, Column(Name = "card_holder", DbType = "varchar(45)")]
        public string? CardHolder { get; set; }
        [JsonProperty, Column(Name = "card_tag", DbType = "text")]
        public string? CardTag { get; set; }
        [JsonProperty, Column(Name = "approved_amount")]
        public decimal ApprovedAmount { get; set; } = 0;
        [JsonProperty, Column(Name = "balance")]
        public decimal Balance { get; set; } = 0;
        [JsonProperty, Column(Name = "signature", DbType = "varchar(245)")]
        public string? Signature { get; set; }
        /// <summary>
        /// FreeSql sets this to local server time on insert, and CanUpdate = false keeps it out of
        /// later updates.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Refreshed with local server time on insert and on each FreeSql update. Unlike
        /// OrderLists.UpdatedAt it is not nullable.
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// IsIgnore keeps FreeSql from mapping this property to any column, while [JsonProperty]
        /// still carries it in JSON. Its value is therefore lost whenever the payment is saved and
        /// read back.
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public sbyte? IsForceDuplicate { get; set; }
        [JsonProperty, Column(Name = "adjust_fee")]
        public decimal AdjustFee { get; set; }
        /// <summary>
        /// Like IsForceDuplicate, this exists only on the object and in JSON and is never written
        /// to the table.
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public string? EBT { get; set; }

        /// <summary>
        /// GiftCardHistory navigates on this payment's own Id rather than on a foreign key in the
        /// history table, so which history it loads depends on how FreeSql resolves that key;
        /// GiftCardHistoryLists joins on the history's PaymentId.
        /// </summary>
        [JsonProperty, Navigate(nameof(Id))]
        public GiftCardHistories GiftCardHistory { get; set; }
        /// <summary>
        /// One-to-many: when included, it holds every GiftCardHistories row whose PaymentId equals
        /// this payment's Id.
        /// </summary>
        [JsonProperty, Navigate(nameof(GiftCardHistories.PaymentId))]
        public List<GiftCardHistories> GiftCardHistoryLists { get; set; }
        /// <summary>
        /// Filled from PaymentRefundLists rows whose PaymentId equals this Id, once a query
        /// includes it.
        /// </summary>
        [JsonProperty, Navigate(nameof(PaymentRefundLists.PaymentId))]
        public List<PaymentRefundLists> RefundLists { get; set; }
        /// <summary>
        /// Filled from OrderThirdpartyPayments rows whose PaymentId equals this Id, once a query
        /// includes it.
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderThirdpartyPayments.PaymentId))]
        public List<OrderThirdpartyPayments> ThirdpartyPayments { get; set; }
        /// <summary>
        /// Filled from PaymentVoidLists rows whose PaymentId equals this Id, once a query includes
        /// it.
        /// </summary>
        [JsonProperty, Navigate(nameof(PaymentVoidLists.PaymentId))]
        public List<PaymentVoidLists> VoidLists { get; set; }
        /// <summary>
        /// The order of this payment, through OrderId; not serialized.
        /// </summary>
        [Navigate(nameof(OrderId))]
        public OrderLists Order { get; set; }
    }
}
