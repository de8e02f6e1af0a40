/*
 * Maps a row of menu_course, a named course under a category, with priority and sort values and
 * translations matched by RefId. MenuCategories holds one of these in a column the mapper ignores,
 * so callers fill that pairing themselves instead of having it loaded.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// CategoryId is not nullable, so an unset value is saved as 0. CreatedAt is stamped from local
    /// server time on insert only. UpdatedAt has both CanInsert and CanUpdate set to false, so the
    /// mapper never writes it and it only holds what the database already has when a row is read.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_course")]
    public class MenuCourse
    {
        /// <summary>
        /// 主键
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 分类Id
        /// </summary>
        [JsonProperty]
        [Column(Name = "category_id")]
        public uint CategoryId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        [JsonProperty]
        [Column(Name = "priority")]
        public uint? Priority { get; set; }

        /// <summary>
        /// 排序值
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? UpdatedAt { get; set; }


        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
