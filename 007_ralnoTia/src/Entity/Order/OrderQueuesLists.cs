/*
 * Maps order_queues rows, which link an order id and a displayer id to a ticket number and a
 * status. FreeSql supplies the timestamps.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_queues")]
    public class OrderQueuesLists
    {
        /// <summary>
        /// Generated by the database on insert because the column is an identity.
        /// </summary>
        [Column(Name = "id", DbType = "bigint unsigned",IsPrimary = true,IsIdentity = true)]
        [JsonProperty]
        public uint Id { get; set; }
        /// <summary>
        /// This is declared as a ulong, unlike the uint order ids in the other tables here.
        /// </summary>
        [Column(Name = "order_id", DbType = "bigint unsigned")]
        [JsonProperty]
        public ulong OrderId { get; set; }
        [Column(Name = "displayer_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint DisplayerId { get; set; }
        [Column(Name = "ticket_num", DbType = "varchar(45)")]
        [JsonProperty]
        public string TicketNum { get; set; }
        /// <summary>
        /// No DbType is given, so FreeSql picks the column type from sbyte. The value is nullable,
        /// so a queue entry can have no status.
        /// </summary>
        [Column(Name = "status")]
        [JsonProperty]
        public sbyte? Status { get; set; }
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local,CanUpdate = false)]
        [JsonProperty]
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable in C#, but the database fills it on every insert and update.
        /// </summary>
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
