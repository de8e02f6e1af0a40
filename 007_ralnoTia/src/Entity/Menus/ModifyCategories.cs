/*
 * Maps a row of modify_categories, a named, sortable group of ModifyItems with display colours,
 * font settings and a status, for FreeSql and opt-in JSON. ModifyItemLists gathers the ModifyItems
 * whose CategoryId equals this category's Id, and Language gathers translations by RefId.
 * ModifyItem is a single navigation that uses the category's own Id as its key.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "modify_categories")]
    public class ModifyCategories
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty]
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }
        [JsonProperty]
        [Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }
        [JsonProperty]
        [Column(Name = "font_size", DbType = "varchar(45)")]
        public string FontSize { get; set; }
        [JsonProperty]
        [Column(Name = "font_weight", DbType = "varchar(45)")]
        public string FontWeight { get; set; }
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }
        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
        /// <summary>
        /// Nullable with a tinyint(4) column, so it holds a small signed value or NULL.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint(4)")]
        public sbyte? Status { get; set; }
        /// <summary>
        /// FreeSql sets CreatedAt from local server time on insert and leaves it out of updates,
        /// while UpdatedAt below is refreshed from server time on each insert and update.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty]
        [Navigate(nameof(Id))]
        public ModifyItems ModifyItem { get; set; }
        [JsonProperty]
        [Navigate("CategoryId")]
        public List<ModifyItems> ModifyItemLists { get; set; }
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
