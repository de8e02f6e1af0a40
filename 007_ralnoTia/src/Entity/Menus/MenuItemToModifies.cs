/*
 * Maps one row of the menu_item_to_modifies table through FreeSql, linking an item (ItemId) to a
 * ModifyItems entry (ModifyId) with a sort position and a nullable selected flag. Serialization is
 * opt-in, and every property carries JsonProperty, so both the columns and the navigation members
 * appear in JSON.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Retail.Entity;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_modifies")]
    public class MenuItemToModifies
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }
        [JsonProperty]
        [Column(Name = "modify_id", DbType = "int unsigned")]
        public uint ModifyId { get; set; }
        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }
        /// <summary>
        /// The value is stored in the column spelled "seleted"; FreeSql reads and writes the Column
        /// name, not the property name.
        /// </summary>
        [JsonProperty]
        [Column(Name = "seleted")]
        public sbyte? Selected { get; set; }
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty]
        [Navigate(nameof(ModifyId))]
        public ModifyItems Modify { get; set; }
        /// <summary>
        /// Holds the ModifyItems whose Id equals this row's ModifyId; TempPrimary makes ModifyId,
        /// not this row's own Id, the parent-side key.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id), TempPrimary = nameof(ModifyId))]
        public List<ModifyItems> ModifyLists { get; set; }

    }
}
