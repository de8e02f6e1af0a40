/*
 * Maps one row of online_order_payments through FreeSql and serializes the same members to JSON.
 * Scalar columns hold the payment's amounts, card details and status codes. Navigation properties
 * link it to gift card history, refund and void rows without adding columns of their own. The two
 * timestamps are filled by the database. Amounts declared as non-nullable decimals read back as 0
 * rather than null, and a new object writes 0 for any of them left unset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    //订单支付
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_order_payments")]
    public class OnlineOrderPayments
    {
        /// <summary>
        /// This is an identity column, so FreeSql lets the database generate the value on insert.
        /// </summary>
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public uint Id { get; set; }
        /// <summary>
        /// Hidden from the debugger so that only the Cdp property shows, not both the property and
        /// its field. The same pattern is repeated for discount, tax, tips, total, paid and change.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal cdp;
        [Column(Name = "cdp")]
        [JsonProperty]
        public decimal Cdp { get => cdp; set => cdp = value; }
        /// <summary>
        /// Nullable, unlike Cdp and Discount, so a row can keep NULL here when there is no delivery
        /// fee value.
        /// </summary>
        [Column(Name = "delivery_fee")]
        [JsonProperty]
        public decimal? DeliveryFee { get; set; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal discount;
        [Column(Name = "discount")]
        [JsonProperty]
        public decimal Discount { get => discount; set => discount = value; }
        [Column(Name = "discount_tag", DbType = "varchar(45)")]
        [JsonProperty]
        public string DiscountTag { get; set; }
        [Column(Name = "notes", DbType = "varchar(245)")]
        [JsonProperty]
        public string Notes { get; set; }
        [Column(Name = "operator_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint? OperatorId { get; set; }
        [Column(Name = "station", DbType = "int")]
        [JsonProperty]
        public int? Station { get; set; }
        /// <summary>
        /// Terminal, OrderId, TableId and SplitId are non-nullable, so a payment built without them
        /// is stored with 0 in those columns.
        /// </summary>
        [Column(Name = "terminal", DbType = "int")]
        [JsonProperty]
        public int Terminal { get; set; }
        [Column(Name = "order_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint OrderId { get; set; }
        [Column(Name = "table_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint TableId { get; set; }        
        [Column(Name = "split_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint SplitId { get; set; }
        [Column(Name = "payment_method", DbType = "smallint")]
        [JsonProperty]
        public short PaymentMethod { get; set; }
        [Column(Name = "extral_type", DbType = "smallint")]
        [JsonProperty]
        public short ExtralType { get; set; }
        [Column(Name = "service_fee")]
        [JsonProperty]
        public decimal? ServiceFee { get; set; }
        [Column(Name = "type", DbType = "tinyint unsigned")]
        [JsonProperty]
        public byte Type { get; set; }
        [Column(Name = "status", DbType = "tinyint")]
        [JsonProperty]
        public sbyte Status { get; set; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal tax;
        [Column(Name = "tax")]
        [JsonProperty]
        public decimal Tax { get => tax; set => tax = value; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal tips;
        [Column(Name = "tips")]
        [JsonProperty]
        public decimal Tips { get => tips; set => tips = value; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal total;
        [Column(Name = "total")]
        [JsonProperty]
        public decimal Total { get => total; set => total = value; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal paid;
        [Column(Name = "paid")]
        [JsonProperty]
        public decimal Paid { get => paid; set => paid = value; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        decimal change;
        [Column(Name = "change")]
        [JsonProperty]
        public decimal Change { get => change; set => change = value; }
        [Column(Name = "batch_id")]
        [JsonProperty]
        public uint BatchId { get; set; }
        [Column(Name = "auth_code", DbType = "varchar(45)")]
        [JsonProperty]
        public string AuthCode { get; set; }
        [Column(Name = "ref_num", DbType = "varchar(45)")]
        [JsonProperty]
        public string RefNum { get; set; }
        [Column(Name = "card_num", DbType = "varchar(45)")]
        [JsonProperty]
        public string CardNum { get; set; }
        [Column(Name = "card_type", DbType = "varchar(45)")]
        [JsonProperty]
        public string CardType { get; set; }
        [Column(Name = "card_tag", DbType = "text")]
        [JsonProperty]
        public string CardTag { get; set; }
        /// <summary>
        /// The decimal columns without a DbType, this one included, take FreeSql's default decimal
        /// mapping rather than a declared precision.
        /// </summary>
        [Column(Name = "approved_amount")]
        [JsonProperty]
        public decimal ApprovedAmount { get; set; }
        [Column(Name = "signature", DbType = "varchar(245)")]
        [JsonProperty]
        public string Signature { get; set; }
        /// <summary>
        /// ServerTime makes the database supply the current time, and CanUpdate false leaves the
        /// column out of UPDATE statements, so the insert time is kept.
        /// </summary>
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        [JsonProperty]
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// This column has no CanUpdate restriction, so every update rewrites it with the
        /// database's current time.
        /// </summary>
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        [JsonProperty]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Navigation properties are not columns. They stay null unless the query loads them, and
        /// they are still serialized because they carry JsonProperty.
        /// </summary>
        [Navigate("Id")]
        [JsonProperty]
        public GiftCardHistories GiftCardHistory { get; set; }
        [Navigate("Id")]
        [JsonProperty]
        public List<GiftCardHistories> GiftCardHistoryLists { get; set; }
        /// <summary>
        /// FreeSql fills each of these lists with the child rows whose PaymentId equals this
        /// payment's Id.
        /// </summary>
        [Navigate("PaymentId")]
        [JsonProperty]
        public List<PaymentRefundLists> RefundLists { get; set; }
        [Navigate("PaymentId")]
        [JsonProperty]
        public List<PaymentVoidLists> VoidLists { get; set; }
    }
}
