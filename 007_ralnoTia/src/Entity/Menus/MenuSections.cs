/*
 * Maps a row of menu_sections, a named, sortable group with its own colours, font settings, notes
 * and status, for FreeSql and opt-in JSON. Its navigation members reach the item-to-section link,
 * the section's items and modifies, and its translations. They are not columns and are filled only
 * when a FreeSql query loads them.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_sections")]
    public class MenuSections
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
        /// <summary>
        /// The varchar(45) column limits the name to 45 characters, while Notes below allows up to
        /// 245.
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }
        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// The single-object navigations ITS, SectionItem and SectionModify use this section's own
        /// Id as the key into the related table, whereas the list navigations below match the
        /// related rows' SectionId.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuItemToSections ITS { get; set; }
        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuSectionItems SectionItem { get; set; }
        [JsonProperty]
        [Navigate("SectionId")]
        public List<MenuSectionItems> SectionItemLists { get; set; }
        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuSectionModifies SectionModify { get; set; }
        [JsonProperty]
        [Navigate("SectionId")]
        public List<MenuSectionModifies> SectionModifyLists { get; set; }
        /// <summary>
        /// Translation rows matched by LanguageList.RefId against this section's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
