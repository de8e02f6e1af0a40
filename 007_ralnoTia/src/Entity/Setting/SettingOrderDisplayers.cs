/*
 * Maps a row of setting_order_displayers, a titled entry tied to an order type, with a sort
 * position and timestamps.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.Setting
{
    [TableAttribute(Name = "setting_order_displayers")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingOrderDisplayers
    {
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }

        /// <summary>
        /// The order type is held as text of up to 245 characters, not as a numeric id.
        /// </summary>
        [ColumnAttribute(Name = "order_type", DbType = "varchar(245)"), JsonProperty]
        public String OrderType { get; set; }

        [ColumnAttribute(Name = "sort", DbType = "int"), JsonProperty]
        public Int32? Sort { get; set; }

        [ColumnAttribute(Name = "title", DbType = "varchar(245)"), JsonProperty]
        public String Title { get; set; }

        /// <summary>
        /// CreatedAt is non-nullable while UpdatedAt is nullable; both come from database server
        /// time, and created_at is skipped on updates.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local), JsonProperty]
        public DateTime CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local), JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
