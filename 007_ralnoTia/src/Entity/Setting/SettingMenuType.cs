/*
 * Maps a row of setting_menu_type, a titled menu type with a sort position, a status, and creation
 * and update times stamped by the database. Sort and Status are nullable, so any ordering by Sort
 * has to handle rows where it is null.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// The id column has no explicit DbType, so FreeSql derives its column type from UInt32 rather
    /// than from a spelled-out int unsigned.
    /// </summary>
    [TableAttribute(Name = "setting_menu_type")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingMenuType
    {
        /// <summary>
        /// id
        /// </summary>
        [ColumnAttribute(Name = "id", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }

        /// <summary>
        /// title
        /// </summary>
        [ColumnAttribute(Name = "title", DbType = "varchar(45)"), JsonProperty]
        public String Title { get; set; }

        /// <summary>
        /// sort
        /// </summary>
        [ColumnAttribute(Name = "sort"), JsonProperty]
        public UInt32? Sort { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [ColumnAttribute(Name = "status"), JsonProperty]
        public SByte? Status { get; set; }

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
