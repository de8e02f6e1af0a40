/*
 * Maps an in-store payment void to the payment_void_lists table for FreeSql and to JSON in
 * Newtonsoft's opt-in mode. Its columns have the same names and types as PaymentRefundLists, but
 * the rows go to their own table. OperatorId takes its Column and JsonProperty attributes on two
 * separate lines; it is still mapped and serialized like the other fields. Apart from
 * ApprovedAmount, Id and the timestamps, every field is nullable.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 店内支付作废记录
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn), Table(Name = "payment_void_lists")]
    public class PaymentVoidLists
    {

        /// <summary>
        /// Auto-increment primary key assigned by the database on insert. It is numbered
        /// independently of the refund table's ids.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 卡处理器返回数据
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "approved_amount", DbType = "varchar(45)")]
        public decimal ApprovedAmount { get; set; }

        /// <summary>
        /// 退款凭证
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "auth_code", DbType = "varchar(45)")]
        public string AuthCode { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "card_num", DbType = "varchar(45)")]
        public string CardNum { get; set; }

        /// <summary>
        /// 卡类型（1: Visa, 2: MasterCard, 3: AMEX, 4: Discover, 5: EBT）
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "card_type", DbType = "varchar(45)")]
        public string CardType { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        [Column(Name = "operator_id", DbType = "int unsigned")]
        [Newtonsoft.Json.JsonProperty]
        public uint? OperatorId { get; set; }

        /// <summary>
        /// 支付方式ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "payment_id", DbType = "int unsigned")]
        public uint? PaymentId { get; set; }

        /// <summary>
        /// 支付方式名称
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "payment_method", DbType = "smallint")]
        public short? PaymentMethod { get; set; }

        /// <summary>
        /// 卡退款参考编号
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "ref_num", DbType = "varchar(45)")]
        public string RefNum { get; set; }

        /// <summary>
        /// 站号
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "station", DbType = "int")]
        public int? Station { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 设备id
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "terminal", DbType = "int")]
        public int? Terminal { get; set; }

        /// <summary>
        /// Stamped with the server's local time on insert. CanUpdate = false excludes it from
        /// updates, so it keeps the moment the void was recorded.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Stamped with local server time on insert and refreshed whenever the row is updated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

    }
}
