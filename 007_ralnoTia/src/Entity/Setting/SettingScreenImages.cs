/*
 * Maps the setting_screen_images table, one image entry per row, for FreeSql storage and for
 * opt-in JSON output of its JsonProperty members.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 屏保图片表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_screen_images")]
    public class SettingScreenImages
    {

        public SettingScreenImages() { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true, DbType = "int unsigned")]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "type")]
        public sbyte? Type { get; set; }


        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string? Title { get; set; }


        /// <summary>
        /// Image is stored as a string of up to 245 characters; the entity holds no image bytes
        /// itself.
        /// </summary>
        [JsonProperty]
        [Column(Name = "image", DbType = "varchar(245)")]
        public string? Image { get; set; }


        /// <summary>
        /// Sort is an unsigned nullable int, so it cannot be negative and may be missing.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }


        /// <summary>
        /// Status and Type are nullable signed bytes, so an unset value is stored as null rather
        /// than 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }


        /// <summary>
        /// created_at is skipped on update, and both timestamps take the database time when
        /// written.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
