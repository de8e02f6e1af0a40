/*
 * Maps the setting_service_fee table for FreeSql, one named fee rate per row. Only members marked
 * JsonProperty go into JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 服务费表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_service_fee")]
    public class SettingServiceFee
    {



        public SettingServiceFee()
        { }

        /// <summary>
        /// Id has no DbType, so FreeSql derives the column type from uint, and the database assigns
        /// the value on insert.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }


        /// <summary>
        /// The fee rate is free text of up to 45 characters; any number in it must be parsed by
        /// callers.
        /// </summary>
        [JsonProperty]
        [Column(Name = "rate", DbType = "varchar(45)")]
        public string? Rate { get; set; }


        /// <summary>
        /// Sort is unsigned and nullable: it cannot be negative and may be unset.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }


        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }


        /// <summary>
        /// Updates leave created_at untouched, and both timestamps are written with the database
        /// server time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
