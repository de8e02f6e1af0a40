/*
 * Maps order_scheduled rows, one per order id, each with a status. It can also load that order's
 * items through a navigation list.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    //订单计划
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_scheduled")]
    public class OrderScheduled
    {
        /// <summary>
        /// This is the primary key but not an identity, so the caller must supply the order id. A
        /// second row with the same id is rejected as a duplicate key.
        /// </summary>
        [Column(Name = "order_id", IsPrimary = true)]
        [JsonProperty]
        public uint OrderId { get; set; }
        [Column(Name = "status", DbType = "tinyint")]
        [JsonProperty]
        public sbyte? Status { get; set; }
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// FreeSql fills this with the OrderItems rows whose OrderId equals this row's OrderId, and
        /// only when the query loads it.
        /// </summary>
        [Navigate("OrderId")]
        [JsonProperty]
        public List<OrderItems> Items { get; set; }
    }
}
