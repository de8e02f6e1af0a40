using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Menu category within a group, with style, icon, ordering and online state. Only JsonProperty
    /// members are serialized. MenuCourses is ignored by the mapper and is never loaded from the
    /// database, but it is still written to JSON, so callers fill it by hand. Status and IsOnline
    /// are not nullable, so unset values are saved as zero, which the IsOnline comment reads as
    /// offline. The timestamps have no ServerTime and are never updated by the mapper. IFC returns
    /// the category-to-item link rows through their CategoryId; Items and Modifies go through the link
    /// tables. Language is matched by RefId alone.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_categories")]
    public class MenuCategories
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
        /// 菜单分组id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "group_id")]
        public uint? GroupId { get; set; }

        /// <summary>
        /// 配图
        /// </summary>
        [JsonProperty]
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte Status { get; set; }

        /// <summary>
        /// 是否上线。0：下线。1：上线。
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_online")]
        public sbyte IsOnline { get; set; }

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
        /// 分组
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public MenuCourse MenuCourses { get; set; }
        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate(ManyToMany = typeof(MenuCategoriesToItems))]
        public List<MenuItems> Items { get; set; }

        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate(ManyToMany = typeof(MenuCategoryToModifies))]
        public List<ModifyItems> Modifies { get; set; }

        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate("CategoryId")]
        public List<MenuCategoriesToItems> IFC { get; set; }

        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
         
    }
}
