/*
 * Maps one row of the batch_histories table to FreeSql and lets Newtonsoft.Json serialize the same
 * object. The class opts in to serialization, so only properties tagged with JsonProperty are
 * written, and here every property carries that tag. Apart from Id and the two timestamps, every
 * column is nullable, so a row can be stored with only some of Amount, CreditCard, Tips and Total
 * filled.
 */
using FreeSql.DataAnnotations;
using System;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 拆單每單批次確認支付記錄
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn), Table(Name = "batch_histories")]
    public class BatchHistories
    {
        /// <summary>
        /// Auto-increment primary key. The database assigns it on insert, so new objects can leave
        /// it at its default of 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 金額
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "amount")]
        public decimal? Amount { get; set; }

        /// <summary>
        /// 信用卡支付金額
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "creditcard")]
        public decimal? CreditCard { get; set; }

        /// <summary>
        /// 操作員ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "operator_id", DbType = "int unsigned")]
        public uint? OperatorId { get; set; }

        /// <summary>
        /// 站號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "station_id", DbType = "int unsigned")]
        public uint? StationId { get; set; }

        /// <summary>
        /// 設備id
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "terminal_id", DbType = "int unsigned")]
        public int? TerminalId { get; set; }

        /// <summary>
        /// 不會改變的小費
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "tips")]
        public decimal? Tips { get; set; }

        /// <summary>
        /// 总金額
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "total")]
        public decimal? Total { get; set; }

        /// <summary>
        /// 訂單
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "transaction", DbType = "int")]
        public int? Transaction { get; set; }

        /// <summary>
        /// FreeSql stamps this with the server's local time when the row is inserted. CanUpdate =
        /// false keeps it out of every update, so it keeps the creation moment.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Also stamped with local server time, but unlike CreatedAt it is written again on each
        /// update.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

    }
}
