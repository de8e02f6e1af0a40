/*
 * Maps the setting_warehouse_lists table for FreeSql. Each row is one stock entry that records an
 * item by id, name and code, along with a quantity, a status and a type.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 仓位表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_warehouse_lists")]
    public class SettingWarehouseLists
    {
        public SettingWarehouseLists() { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true, DbType = "int unsigned")]
        public uint Id { get; set; }


        /// <summary>
        /// ItemId is a bare id with no navigation, and ItemName and ItemCode are stored beside it,
        /// so these copies change only when this row itself is updated.
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint? ItemId { get; set; }


        [JsonProperty]
        [Column(Name = "item_name", DbType = "varchar(45)")]
        public string? ItemName { get; set; }


        [JsonProperty]
        [Column(Name = "item_code", DbType = "varchar(45)")]
        public string? ItemCode { get; set; }


        /// <summary>
        /// Notes are limited to 245 characters by the column type.
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string? Notes { get; set; }


        /// <summary>
        /// Quantity is a signed nullable int, so the column allows negative and missing values.
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int? Quantity { get; set; }


        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }


        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; }


        /// <summary>
        /// These timestamps are non-nullable and default to DateTime.MinValue in new objects; the
        /// database clock fills them on write, and created_at is excluded from updates.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }


    }
}
