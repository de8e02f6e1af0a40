/*
 * Maps a row of system_role_users, which assigns one role to one user and can carry that role's
 * permission grants as a navigation list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// No column here is a primary key; role_id is a signed int while user_id is unsigned.
    /// </summary>
    [TableAttribute(Name = "system_role_users")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemRoleUsers
    {

        /// <summary>
        /// role_id
        /// </summary>
        [ColumnAttribute(Name = "role_id", DbType = "int"), JsonProperty]
        public Int32 RoleId { get; set; }

        /// <summary>
        /// user_id
        /// </summary>
        [ColumnAttribute(Name = "user_id", DbType = "int unsigned"), JsonProperty]
        public UInt32 UserId { get; set; }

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

        /// <summary>
        /// TempPrimary makes FreeSql match SystemRolePermissions.RoleId against this row's RoleId
        /// instead of a primary key, which this class lacks; the list is filled only when a query
        /// includes it.
        /// </summary>
        [Navigate(nameof(SystemRolePermissions.RoleId), TempPrimary = nameof(RoleId))]
        [JsonProperty]
        public List<SystemRolePermissions> Permissions { get; set; }
    }
}
