/*
 * Maps order_item_taxs rows through FreeSql. Each row ties a tax entry to an item, a reference and
 * a tax id, and holds both the rate and the tax amount.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    //订单属性_税金
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_item_taxs")]
    public class OrderItemTaxs
    {
        /// <summary>
        /// This is a bigint identity, so the key is a ulong rather than the uint used by the other
        /// order tables.
        /// </summary>
        [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public ulong Id { get; set; }
        [Column(Name = "item_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint? ItemId { get; set; }
        [Column(Name = "ref_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint? RefId { get; set; }
        /// <summary>
        /// Tax and TaxRate keep five decimal places, so a rate such as 0.08875 is stored exactly.
        /// The precision of 10 allows up to five digits before the point.
        /// </summary>
        [Column(Name = "tax", DbType = "decimal(10,5)")]
        [JsonProperty]
        public decimal? Tax { get; set; }
        [Column(Name = "tax_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint? TaxId { get; set; }
        [Column(Name = "tax_rate", DbType = "decimal(10,5)")]
        [JsonProperty]
        public decimal? TaxRate { get; set; }
        /// <summary>
        /// Both timestamps are nullable in C#, but on insert and update the database supplies them
        /// through ServerTime.
        /// </summary>
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
