/*
 * Maps a row of system_roles, a named role with a slug and times stamped by the database, together
 * with the permission grants that reference it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// Id is a signed int identity, which lines up with the int role_id columns in
    /// system_role_permissions and system_role_users.
    /// </summary>
    [TableAttribute(Name = "system_roles")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemRoles
    {
        /// <summary>
        /// ID
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int", IsIdentity = true, IsPrimary = true), JsonProperty]
        public Int32 Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [ColumnAttribute(Name = "name", DbType = "varchar(50)"), JsonProperty]
        public String Name { get; set; }

        /// <summary>
        /// slug
        /// </summary>
        [ColumnAttribute(Name = "slug", DbType = "varchar(50)"), JsonProperty]
        public String Slug { get; set; }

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
        /// One-to-many navigation: FreeSql fills this list with the SystemRolePermissions rows
        /// whose RoleId equals this role's Id, and it stays null unless a query includes it.
        /// </summary>
        [Navigate(nameof(SystemRolePermissions.RoleId))]
        [JsonProperty]
        public List<SystemRolePermissions> Permissions { get; set; }
    }
}
