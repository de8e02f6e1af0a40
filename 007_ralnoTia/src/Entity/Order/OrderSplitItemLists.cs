/*
 * Maps order_split_items rows, which record how much of one order item falls into one split of an
 * order. The key is composite, made of order, item and split. Item navigation and an unmapped
 * language list ride along for JSON output.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_split_items")]
    public class OrderSplitItemLists
    {
        /// <summary>
        /// OrderId, OrderItemId and SplitId together form the primary key, so one item can have one
        /// row per split. Repeating the same triple is a duplicate key.
        /// </summary>
        [Column(Name = "order_id", DbType = "int unsigned",IsPrimary = true)]
        [JsonProperty]
        public uint? OrderId { get; set; }
        [Column(Name = "order_item_id", DbType = "int unsigned",IsPrimary = true)]
        [JsonProperty]
        public uint OrderItemId { get; set; }
        [Column(Name = "split_id", DbType = "int unsigned",IsPrimary = true)]
        [JsonProperty]
        public uint? SplitId { get; set; }
        /// <summary>
        /// SplitTotal, Amount, Type, Splits and Status are nullable and may be stored as NULL.
        /// </summary>
        [Column(Name = "split_total", DbType = "int unsigned")]
        [JsonProperty]
        public uint? SplitTotal { get; set; }
        //以拆分出的该量
        [Column(Name = "quantity", DbType = "int")]
        [JsonProperty]
        public uint Quantity { get; set; }
        [Column(Name = "amount")]
        [JsonProperty]
        public decimal? Amount { get; set; }
        [Column(Name = "type", DbType = "tinyint")]
        [JsonProperty]
        public sbyte? Type { get; set; }
        //拆单数
        [Column(Name = "splits", DbType = "int unsigned")]
        [JsonProperty]
        public uint? Splits { get; set; }
        [Column(Name = "status", DbType = "tinyint")]
        [JsonProperty]
        public sbyte? Status { get; set; }
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local,CanUpdate = false)]
        [JsonProperty]
        public DateTime CreatedAt { get; set; }
         [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        [JsonProperty]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// IsIgnore keeps this list out of every query and write, but JsonProperty still serializes
        /// it, so it holds only data the caller attaches.
        /// </summary>
        [Column(IsIgnore = true)]
        [JsonProperty]
        public List<LanguageList> Language {get;set;}
        /// <summary>
        /// Both properties resolve through OrderItemId, one as a single item and one as a list.
        /// Each stays null unless the query loads it.
        /// </summary>
        [Navigate("OrderItemId")]
        [JsonProperty]
        public OrderItems Item { get; set; }
        [Navigate("OrderItemId")]
        [JsonProperty]
        public List<OrderItems> Items { get; set; }
    }
}
