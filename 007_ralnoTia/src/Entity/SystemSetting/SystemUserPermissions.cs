/*
 * Maps a row of system_user_permissions, which grants one permission directly to one user, beside
 * the grants a user gets through a role.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// No key or identity column is declared, so each row is only a permission_id and user_id pair
    /// with timestamps filled from server time.
    /// </summary>
    [TableAttribute(Name = "system_user_permissions")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemUserPermissions
    {
      
        /// <summary>
        /// permission_id
        /// </summary>
        [ColumnAttribute(Name = "permission_id", DbType = "int"), JsonProperty]
        public Int32 PermissionId { get; set; }

        /// <summary>
        /// user_id
        /// </summary>
        [ColumnAttribute(Name = "user_id", DbType = "int"), JsonProperty]
        public Int32 UserId { get; set; }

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
