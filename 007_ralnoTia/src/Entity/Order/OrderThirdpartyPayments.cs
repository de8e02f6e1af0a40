/*
 * Maps a payment made through an outside provider to the order_thirdparty_payments table for
 * FreeSql and to JSON in Newtonsoft's opt-in mode. OrderId links the payment to an order, and the
 * optional SplitId links it to one split of that order. ReferenceId and the raw ResponseData text
 * keep what the provider returned. Id and OrderId are 64-bit here, unlike the 32-bit ids of the
 * other order tables.
 */
using FreeSql.DataAnnotations;
using System;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 訂單第三方支付記錄
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn), Table(Name = "order_thirdparty_payments")]
    public class OrderThirdpartyPayments
    {
        /// <summary>
        /// 64-bit auto-increment primary key, assigned by the database on insert.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        /// <summary>
        /// 支付金額
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "amount")]
        public decimal? Amount { get; set; }

        /// <summary>
        /// 訂單號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_id", DbType = "bigint unsigned")]
        public ulong OrderId { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "payment_id", DbType = "int unsigned")]
        public uint PaymentId { get; set; }

        /// <summary>
        /// 參考號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "reference_id", DbType = "varchar(100)")]
        public string ReferenceId { get; set; }

        /// <summary>
        /// 返回數據
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "response_data", DbType = "text")]
        public string ResponseData { get; set; }

        /// <summary>
        /// 子訂單編號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "split_id", DbType = "int unsigned")]
        public uint? SplitId { get; set; }

        /// <summary>
        /// 狀態
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 0;

        /// <summary>
        /// Set to the server's local time on insert and excluded from updates by CanUpdate = false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Set to local server time on insert and again on every update.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

    }
}
