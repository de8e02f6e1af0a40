/*
 * Maps a row of setting_gratuity_fee to a FreeSql entity that Json.NET serializes: a named
 * gratuity option with a rate, a display order, a status and a Quantity number. Rate is held as a
 * string of up to 45 characters, so any arithmetic on it needs parsing by the caller. Quantity is
 * the only non-nullable value column and starts at 0, while Type, Sort and Status are nullable.
 * The timestamps come from database server time, and created_at is never rewritten by an update.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Only members tagged JsonProperty are serialized, and here that is every property.
    /// </summary>
    [TableAttribute(Name = "setting_gratuity_fee")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingGratuityFee
    {
        /// <summary>
        /// id
        /// </summary>
        [ColumnAttribute(Name = "id", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }
        
        /// <summary>
        /// type
        /// </summary>
        [ColumnAttribute(Name = "type", DbType = "tinytext"), JsonProperty]
        public Int32? Type { get; set; }
        
        /// <summary>
        /// name
        /// </summary>
        [ColumnAttribute(Name = "name", DbType = "varchar(45)"), JsonProperty]
        public String Name { get; set; }
        
        /// <summary>
        /// rate
        /// </summary>
        [ColumnAttribute(Name = "rate", DbType = "varchar(45)"), JsonProperty]
        public String Rate { get; set; }
        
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
        /// 默认下标
        /// </summary>
        [ColumnAttribute(Name = "quantity"), JsonProperty]
        public int Quantity { get; set; } = 0;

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
