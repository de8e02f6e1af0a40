/*
 * Maps a row of system_permissions, a named permission with a slug, a category id, a group code,
 * an HTTP method and an HTTP path, plus a sort order and timestamps. Roles reach these rows
 * through system_role_permissions and users through system_user_permissions, both of which point
 * here by permission_id. HttpPath is a text column, so it can hold far longer data than the
 * 50-character Name and Slug.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// Group is a Byte over an unsigned tinyint, so it takes 0 to 255, while its note lists two
    /// values. The id is a signed Int32 identity, which matches the int PermissionId in the link
    /// tables.
    /// </summary>
    [TableAttribute(Name = "system_permissions")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemPermissions
    {
        /// <summary>
        /// ID
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int", IsIdentity = true, IsPrimary = true), JsonProperty]
        public Int32 Id { get; set; }

        /// <summary>
        /// 分类ID
        /// </summary>
        [ColumnAttribute(Name = "cid"), JsonProperty]
        public Int32 CId { get; set; }
        /// <summary>
        /// 1(admins) | 2(member)
        /// </summary>
        [ColumnAttribute(Name = "group", DbType = "tinyint unsigned"), JsonProperty]
        public Byte Group { get; set; }

        /// <summary>
        /// 请求方式
        /// </summary>
        [ColumnAttribute(Name = "http_method"), JsonProperty]
        public String HttpMethod { get; set; }
        
        /// <summary>
        /// 请求路径
        /// </summary>
        [ColumnAttribute(Name = "http_path", DbType = "text"), JsonProperty]
        public String HttpPath { get; set; }
        
        /// <summary>
        /// 名称
        /// </summary>
        [ColumnAttribute(Name = "name", DbType = "varchar(50)"), JsonProperty]
        public String Name { get; set; }
        
        /// <summary>
        /// Slug
        /// </summary>
        [ColumnAttribute(Name = "slug", DbType = "varchar(50)"), JsonProperty]
        public String Slug { get; set; }

        /// <summary>
        /// sort
        /// </summary>
        [ColumnAttribute(Name = "sort"), JsonProperty]
        public int? Sort { get; set; }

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
