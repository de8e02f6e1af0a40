/*
 * Maps the setting_printer_templates table for FreeSql. Each template carries print settings with
 * defaults and two lists of SettingPrinterFormats, and only Formats is a FreeSql navigation keyed
 * by ParentId. Opt-in JSON writes every member marked JsonProperty, including both lists.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 打印机模板表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_printer_templates")]
    public class SettingPrinterTemplates
    {
        public SettingPrinterTemplates() { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true, DbType = "int unsigned")]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string? Title { get; set; }


        /// <summary>
        /// Type, Copies, CopiesStyle, Owner, Sort and Status all start at 1 in a new instance, so
        /// an insert that never sets them stores 1 rather than 0; Separate starts at 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; } = 1;


        /// <summary>
        /// Copies is an unsigned byte, so it ranges from 0 to 255.
        /// </summary>
        [JsonProperty]
        [Column(Name = "copies", DbType = "tinyint unsigned")]
        public byte Copies { get; set; } = 1;


        [JsonProperty]
        [Column(Name = "copies_style", DbType = "tinyint unsigned")]
        public byte CopiesStyle { get; set; } = 1;


        [JsonProperty]
        [Column(Name = "owner", DbType = "tinyint unsigned")]
        public byte Owner { get; set; } = 1;


        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int Sort { get; set; } = 1;


        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 1;


        [JsonProperty]
        [Column(Name = "language", DbType = "varchar(45)")]
        public string? Language { get; set; }


        [JsonProperty]
        [Column(Name = "separate", DbType = "tinyint")]
        public sbyte Separate { get; set; } = 0;


        /// <summary>
        /// CreatedAt and UpdatedAt are not nullable, so an unsaved instance holds DateTime.MinValue
        /// until the database clock fills them; created_at is skipped on update.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// FormatList has no Column or Navigate attribute. It is serialized to JSON but is not
        /// filled by the Formats navigation.
        /// </summary>
        [JsonProperty]
        public List<SettingPrinterFormats> FormatList { get; set; }


        /// <summary>
        /// When a query includes it, FreeSql fills this with SettingPrinterFormats rows whose
        /// ParentId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("ParentId")]
        public List<SettingPrinterFormats> Formats { get; set; }


    }
}
