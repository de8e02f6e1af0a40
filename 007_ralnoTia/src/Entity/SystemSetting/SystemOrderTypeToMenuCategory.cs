/*
 * Maps a row of system_order_type_to_menu_category, a link table that pairs one menu category id
 * with one order type id. Each pair is its own row with an identity id, so a category can be
 * linked to several order types and the reverse. Nothing in these attributes stops the same pair
 * from being stored twice.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// Both link ids are non-nullable UInt32 values, so an unset one is stored as 0.
    /// </summary>
    [TableAttribute(Name = "system_order_type_to_menu_category")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemOrderTypeToMenuCategory
    {
        /// <summary>
        /// id
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }
       
        /// <summary>
        /// category_id
        /// </summary>
        [ColumnAttribute(Name = "category_id", DbType = "int unsigned"), JsonProperty]
        public UInt32 CategoryId { get; set; }
       
        /// <summary>
        /// order_type_id
        /// </summary>
        [ColumnAttribute(Name = "order_type_id", DbType = "int unsigned"), JsonProperty]
        public UInt32 OrderTypeId { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local), JsonProperty]
        public DateTime? CreatedAt { get; set; }
    
        /// <summary>
        /// updated_at
        /// </summary>
        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local), JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
