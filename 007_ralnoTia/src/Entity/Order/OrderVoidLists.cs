/*
 * Maps a void record to the order_void_lists table for FreeSql and to JSON in Newtonsoft's opt-in
 * mode. Each row names an order, one of its item records and the item itself, together with a
 * signed quantity, an optional operator and notes. Type is an sbyte column with no explicit
 * DbType, so FreeSql uses its default mapping for that type.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 作废订单数据表
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn), Table(Name = "order_void_lists")]
    public class OrderVoidLists
    {
        /// <summary>
        /// Auto-increment primary key assigned by the database on insert.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 訂單作廢类型
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "type")]
        public sbyte Type { get; set; }

        /// <summary>
        /// 訂單號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }
        /// <summary>
        /// 訂單商品記錄號ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_item_id", DbType = "int unsigned")]
        public uint OrderItemId { get; set; }

        /// <summary>
        /// 菜品餐厅编号
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "operator_id", DbType = "int unsigned")]
        public uint? OperatorId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// Stamped with the server's local time on insert. CanUpdate = false keeps later updates
        /// from changing it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local , CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Stamped with local server time on insert and refreshed on each update.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

    }
}
