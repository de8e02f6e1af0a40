/*
 * Maps a row of system_role_permissions, which grants one permission, by permission_id, to one
 * role, by role_id, and also stores an HTTP method with the grant. SystemRoles and SystemRoleUsers
 * both load lists of these rows through their RoleId.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// No column is marked primary key or identity, so a row is known only by its values, and both
    /// ids are signed ints.
    /// </summary>
    [TableAttribute(Name = "system_role_permissions")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemRolePermissions
    {
        /// <summary>
        /// role_id
        /// </summary>
        [ColumnAttribute(Name = "role_id", DbType = "int"), JsonProperty]
        public Int32 RoleId { get; set; }

        /// <summary>
        /// permission_id
        /// </summary>
        [ColumnAttribute(Name = "permission_id", DbType = "int"), JsonProperty]
        public Int32 PermissionId { get; set; }

        /// <summary>
        /// 请求方式
        /// </summary>
        [ColumnAttribute(Name = "http_method"), JsonProperty]
        public String HttpMethod { get; set; }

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
