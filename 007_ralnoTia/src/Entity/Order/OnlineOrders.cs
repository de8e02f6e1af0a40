/*
 * Maps a row of online_orders through FreeSql and serializes every mapped column to JSON. The row
 * holds an order's totals, tax, tips, shipping and discount as decimals, along with text fields
 * for order type, payment method, service and customer. Only the two audit timestamps are filled
 * by the database.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    //订单
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_orders")]
    public class OnlineOrders
    {
        /// <summary>
        /// This is the auto-increment key. Orderid further down is a separate text column, not this
        /// value.
        /// </summary>
        [Column(Name ="id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public uint Id { get; set; }
        /// <summary>
        /// Alltotal, Amount, Paid and TaxFees are nullable and can stay NULL. Subtotal, Tax, Tips,
        /// Total, Shipping, Discount and CdpTotal default to 0 when unset.
        /// </summary>
        [Column(Name = "alltotal")]
        [JsonProperty]
        public decimal? Alltotal { get; set; }
        [Column(Name = "amount")]
        [JsonProperty]
        public decimal? Amount { get; set; }
        /// <summary>
        /// Unlike the decimal Cdp on payments, this one is text of up to 245 characters.
        /// </summary>
        [Column(Name = "cdp", DbType = "varchar(245)")]
        [JsonProperty]
        public string Cdp { get; set; }
        [Column(Name = "cdp_total")]
        [JsonProperty]
        public decimal CdpTotal { get; set; }
        /// <summary>
        /// There is no ServerTime on this column, so the caller must set the value; the database
        /// does not fill it.
        /// </summary>
        [Column(Name = "order_date", DbType = "timestamp")]
        [JsonProperty]
        public DateTime OrderDate { get; set; }
        [Column(Name = "order_type", DbType = "varchar(45)")]
        [JsonProperty]
        public string OrderType { get; set; }
        [Column(Name = "orderid", DbType = "varchar(145)")]
        [JsonProperty]
        public string Orderid { get; set; }
        [Column(Name = "paid")]
        [JsonProperty]
        public decimal? Paid { get; set; }
        [Column(Name = "discount")]
        [JsonProperty]
        public decimal Discount { get; set; }
        [Column(Name = "payid")]
        [JsonProperty]
        public string Payid { get; set; }
        [Column(Name = "payment_method", DbType = "varchar(245)")]
        [JsonProperty]
        public string PaymentMethod { get; set; }
        [Column(Name = "service", DbType = "varchar(245)")]
        [JsonProperty]
        public string Service { get; set; }
        [Column(Name = "shipping")]
        [JsonProperty]
        public decimal Shipping { get; set; }
        [Column(Name = "subtotal")]
        [JsonProperty]
        public decimal Subtotal { get; set; }
        [Column(Name = "tax")]
        [JsonProperty]
        public decimal Tax { get; set; }
        [Column(Name = "tax_fees")]
        [JsonProperty]
        public decimal? TaxFees { get; set; }
        [Column(Name = "tips")]
        [JsonProperty]
        public decimal Tips { get; set; }
        [Column(Name = "total")]
        [JsonProperty]
        public decimal Total { get; set; }
        /// <summary>
        /// The explicit 0 matches the C# default, so new orders store 0 items unless a count is
        /// set.
        /// </summary>
        [Column(Name = "quantity", DbType = "smallint")]
        [JsonProperty]
        public short Quantity { get; set; } = 0;
        /// <summary>
        /// The tinytext column limits the stored customer text to 255 bytes.
        /// </summary>
        [Column(Name = "customer", DbType = "tinytext")]
        [JsonProperty]
        public string Customer { get; set; }
        /// <summary>
        /// Filled with the database time on insert and excluded from updates.
        /// </summary>
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        [JsonProperty]
        public DateTime CreatedAt { get; set; }
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        [JsonProperty]
        public DateTime UpdatedAt { get; set; }
    }
}
