/*
 * Maps a row of menu_groups, the top menu level, with display style, icon, ordering, and online
 * and enabled flags. CategoryLists loads every MenuCategories row whose GroupId equals this
 * group's Id, and that is how a group reaches its categories. Language loads translation rows by
 * RefId alone. Only JsonProperty members are serialized, so both navigations appear in the JSON
 * once they are loaded.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Category is a Belongs To keyed on this group's own Id, so it loads the category whose Id
    /// equals the group's Id. For example, group 3 loads category 3 whatever that category's
    /// GroupId is, so use CategoryLists to get the group's categories. IsOnline is not nullable, so
    /// an unset value is saved as 0, which its comment reads as offline, while an unset Status
    /// stays null. CreatedAt is set from local server time on insert only, and UpdatedAt on each
    /// write.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_groups")]
    public class MenuGroups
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
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 配图
        /// </summary>
        [JsonProperty]
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        /// <summary>
        /// 是否上线。0：下线。1：上线。
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_online")]
        public sbyte IsOnline { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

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
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Belongs To 关系。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuCategories Category { get; set; }


        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate("GroupId")]
        public List<MenuCategories> CategoryLists { get; set; }
        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
