/*
 * Maps a row of menu_item_to_sections, tying an item (ItemId) to a menu section (SectionId) with
 * optional Max and Min bounds, a Repeat flag and a sort order. All four navigation members name
 * SectionId as their key. Section resolves a single MenuSections row, while the three lists reach
 * sections, section items and section modifies. None of them is a column, and each is filled only
 * when a FreeSql query loads it.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_sections")]
    public class MenuItemToSections
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }
        [JsonProperty]
        [Column(Name = "section_id", DbType = "int unsigned")]
        public uint SectionId { get; set; }
        /// <summary>
        /// Both bounds are nullable unsigned values, so either one may be absent, but neither can
        /// be negative.
        /// </summary>
        [JsonProperty]
        [Column(Name = "max")]
        public uint? Max { get; set; }
        [JsonProperty]
        [Column(Name = "min")]
        public uint? Min { get; set; }
        [JsonProperty]
        [Column(Name = "repeats")]
        public sbyte? Repeat { get; set; }
        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty]
        [Navigate(nameof(SectionId))]
        public MenuSections Section { get; set; }
        [JsonProperty]
        [Navigate(nameof(SectionId))]
        public List<MenuSections> SectionLists { get; set; }
        [JsonProperty]
        [Navigate(nameof(SectionId))]
        public List<MenuSectionItems> SectionItemLists { get; set; }
        [JsonProperty]
        [Navigate(nameof(SectionId))]
        public List<MenuSectionModifies> SectionModifyLists { get; set; }
    }
}
