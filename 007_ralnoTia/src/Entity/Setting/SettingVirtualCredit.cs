/*
 * Maps the setting_virtual_credit table for FreeSql. Each row is a titled entry with a sort order,
 * a status and timestamps, and opt-in JSON writes each member marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 虚拟积分表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_virtual_credit")]
    public class SettingVirtualCredit
    {
        public SettingVirtualCredit() { }

        /// <summary>
        /// Id has no DbType, so FreeSql picks the column type from uint, and the database assigns
        /// the value on insert.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string? Title { get; set; }


        /// <summary>
        /// Sort is unsigned and Status is a signed byte; both may be null.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }


        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }


        /// <summary>
        /// created_at keeps its insert time because updates skip it, and both timestamps are filled
        /// from the database clock.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }


    }
}
