/*
 * Maps a row of menu_item_variants: a named variant with an optional price and sort value,
 * belonging to one item through ItemId, with opt-in JSON covering every property.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_variants")]
    public class MenuItemVariants
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty]
        [Column(Name = "item_id")]
        public uint ItemId { get; set; }
        /// <summary>
        /// The varchar(45) column type limits the name to 45 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a variant can be stored with no price of its own.
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal? Price { get; set; }
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Translation rows loaded by FreeSql, matching LanguageList.RefId against this variant's
        /// Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
