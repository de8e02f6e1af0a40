/*
 * Maps the setting_discount_lists table for FreeSql. Opt-in JSON serialization writes each mapped
 * column that carries JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 折扣表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_discount_lists")]
    public class SettingDiscountLists
    {



        /// <summary>
        /// FreeSql and Json.NET use this empty constructor to build instances before filling them.
        /// </summary>
        public SettingDiscountLists()
        { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }


        /// <summary>
        /// The rate is kept as text of up to 45 characters; callers must parse it, and nothing here
        /// checks its format.
        /// </summary>
        [JsonProperty]
        [Column(Name = "rate", DbType = "varchar(45)")]
        public string? Rate { get; set; }


        /// <summary>
        /// Sort is unsigned and nullable, so it cannot be negative and may be absent.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }


        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }


        /// <summary>
        /// Both timestamps are filled from the database clock on write, and created_at is excluded
        /// from updates so it keeps its insert time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
