/*
 * Maps a row of setting_kiosk_images, a titled image entry with a type, a sort position and a
 * status. Image holds text of up to 245 characters, not binary data. Type, Sort and Status are
 * nullable, so a row can exist without them. Both timestamps are filled from database server time,
 * with created_at excluded from updates.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// OptIn serialization: a property added without JsonProperty stays out of JSON output and is
    /// not read from JSON input.
    /// </summary>
    [TableAttribute(Name = "setting_kiosk_images")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingKioskImages
    {
        /// <summary>
        /// id
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }
        
        /// <summary>
        /// type
        /// </summary>
        [ColumnAttribute(Name = "type"), JsonProperty]
        public SByte? Type { get; set; }
   
        /// <summary>
        /// title
        /// </summary>
        [ColumnAttribute(Name = "title", DbType = "varchar(45)"), JsonProperty]
        public String Title { get; set; }
   
        /// <summary>
        /// image
        /// </summary>
        [ColumnAttribute(Name = "image", DbType = "varchar(245)"), JsonProperty]
        public String Image { get; set; }
     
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
