/*
 * Maps the setting_config_options table, one option per row. Each row's ParentId points at a
 * SettingConfigLists row, which gathers its options in OptionList. Only properties marked
 * JsonProperty are serialized.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 配置选项表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_config_options")]
    public class SettingConfigOptions
    {
        public SettingConfigOptions() { }

        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "tinytext")]
        public string? Notes { get; set; }


        /// <summary>
        /// This links to SettingConfigLists.Id. A null here leaves the option out of every group's
        /// OptionList.
        /// </summary>
        [JsonProperty]
        [Column(Name = "parent_id", DbType = "int unsigned")]
        public uint? ParentId { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string? Title { get; set; }


        [JsonProperty]
        [Column(Name = "type", DbType = "int")]
        public int? Type { get; set; }

        /// <summary>
        /// The column type caps Value at 245 characters, while Option below uses text and has no
        /// such limit.
        /// </summary>
        [JsonProperty]
        [Column(Name = "value", DbType = "varchar(245)")]
        public string? Value { get; set; }

        [JsonProperty]
        [Column(Name = "option", DbType = "text")]
        public string? Option { get; set; }


        /// <summary>
        /// Sort is a non-nullable int, so a new option sorts as 0 unless it is set.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public int Sort { get; set; }

        /// <summary>
        /// Status is a nullable signed byte, so the column can hold -128 to 127 or no value.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// created_at is excluded from updates so it keeps its insert time; both timestamps are
        /// filled from the database clock.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

    }
}
