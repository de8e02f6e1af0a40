/*
 * Maps a row of system_void_notes, a stored note text with an identity id and times stamped by the
 * database.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_void_notes")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemVoidNotes
    {
        /// <summary>
        /// Identity key generated by the database on insert.
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }

        /// <summary>
        /// Note holds up to 245 characters of text; no attribute here requires it, so a row may be
        /// saved without it.
        /// </summary>
        [ColumnAttribute(Name = "note", DbType = "varchar(245)"), JsonProperty]
        public String Note { get; set; }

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
