/*
 * Maps the setting_station_options table, where each row is one titled, typed value attached to a
 * station by StationId. It has the same shape as the config options but carries no option text, no
 * status and no navigation.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 站点选项表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_station_options")]
    public class SettingStationOptions
    {
        public SettingStationOptions() { }

        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "notes", DbType = "tinytext")]
        public string? Notes { get; set; }


        /// <summary>
        /// StationId is nullable and declares no navigation, so callers look up the station row
        /// themselves; it is not loaded with the option.
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint? StationId { get; set; }


        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string? Title { get; set; }


        [JsonProperty]
        [Column(Name = "type", DbType = "int")]
        public int? Type { get; set; }


        /// <summary>
        /// Value is text of up to 245 characters; Type is a plain int, and nothing here ties the
        /// two together.
        /// </summary>
        [JsonProperty]
        [Column(Name = "value", DbType = "varchar(245)")]
        public string? Value { get; set; }


        /// <summary>
        /// Sort is non-nullable, so a new option sorts as 0 unless it is set.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public int Sort { get; set; }


        /// <summary>
        /// created_at keeps its insert time because updates skip it, and the database clock fills
        /// both timestamps.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
