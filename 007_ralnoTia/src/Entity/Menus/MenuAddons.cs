/*
 * Maps one row of menu_addons, a styled and priced add-on with a name, sort order and enabled
 * status, to the database through FreeSql attributes and to JSON through Newtonsoft.Json. Method
 * and Operation are stored as raw tinyint codes, with no enum or check behind them here. Language
 * loads the translation rows whose RefId equals this add-on's Id, so a translation is matched by
 * id alone.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// OptIn means only members marked JsonProperty reach the JSON, so a new property stays out of
    /// exported output until it is marked. Neither timestamp has ServerTime, and both have
    /// CanUpdate false, so they are written only on insert and only when the caller sets them.
    /// Later updates leave UpdatedAt as first stored. Price has no DbType, so its column type is
    /// left to the mapper's default for decimal. Sort is unsigned here, while groups and categories
    /// use a signed sort.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_addons")]
    public class MenuAddons
    {
        /// <summary>
        /// 主键
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 背景色
        /// </summary>
        [JsonProperty]
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }

        /// <summary>
        /// 字体颜色
        /// </summary>
        [JsonProperty]
        [Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        [JsonProperty]
        [Column(Name = "font_size", DbType = "varchar(45)")]
        public string FontSize { get; set; }

        /// <summary>
        /// 字体粗细
        /// </summary>
        [JsonProperty]
        [Column(Name = "font_weight", DbType = "varchar(45)")]
        public string FontWeight { get; set; }

        /// <summary>
        /// 选项或杂项是否必填
        /// </summary>
        [JsonProperty]
        [Column(Name = "method", DbType = "tinyint(4)")]
        public sbyte? Method { get; set; }

        /// <summary>
        /// 操作选项。1：选项。2：杂项。
        /// </summary>
        [JsonProperty]
        [Column(Name = "operation", DbType = "tinyint(4)")]
        public sbyte? Operation { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint(4)")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

    }
}
