/*
 * Maps the setting_tips_lists table for FreeSql, one named tip rate per row, with opt-in JSON
 * output of each JsonProperty member.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 小费表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_tips_lists")]
    public class SettingTipsLists
    {



        /// <summary>
        /// This empty constructor lets FreeSql and Json.NET create instances before they set
        /// properties.
        /// </summary>
        public SettingTipsLists()
        { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }


        /// <summary>
        /// The tip rate is stored as text of up to 45 characters; nothing here parses or validates
        /// it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "rate", DbType = "varchar(45)")]
        public string? Rate { get; set; }


        /// <summary>
        /// Sort is an unsigned nullable int, so negative values cannot be stored.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }


        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }


        /// <summary>
        /// The database clock supplies both timestamps, and created_at is never included in an
        /// update.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
