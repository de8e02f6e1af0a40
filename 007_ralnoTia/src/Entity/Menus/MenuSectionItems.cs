using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Section entry for a menu item with its own display style, limits and optional price. Only
    /// JsonProperty members are serialized. Max and Min are nullable and no check here ties Min to
    /// be at most Max, so callers must keep that order. PriceActive is not nullable, so a missing
    /// value loads and saves as zero, which the comment on that property reads as price off. Repeat
    /// maps to the column "repeats". The Item navigation is keyed on ItemId and the Items navigation
    /// on this row's Id. Language rows are matched through their RefId, so a translation links by id alone
    /// and can match rows that belong to other tables sharing that id. CreatedAt is stamped once
    /// from local server time and UpdatedAt on every write.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_section_items")]
    public class MenuSectionItems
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
        /// 项目id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id")]
        public uint ItemId { get; set; }

        /// <summary>
        /// 最大数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "max")]
        public int? Max { get; set; }

        /// <summary>
        /// 最小数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "min")]
        public int? Min { get; set; }

        /// <summary>
        /// 多选。1：选择。0：非选择。
        /// </summary>
        [JsonProperty]
        [Column(Name = "multiple_select")]
        public byte? MultipleSelect { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// 是否开启价格。1：开启。0：不开启。
        /// </summary>
        [JsonProperty]
        [Column(Name = "price_active")]
        public sbyte PriceActive { get; set; }

        /// <summary>
        /// 重复。（应该只在菜单分类和菜单项目中使用。）
        /// </summary>
        [JsonProperty]
        [Column(Name = "repeats", DbType = "tinyint(4)")]
        public sbyte? Repeat { get; set; }

        /// <summary>
        /// 菜单类型id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "section_id")]
        public uint? SectionId { get; set; }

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
        [Navigate(nameof(ItemId))]
        public MenuItems Item { get; set; }


        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<MenuItems> Items { get; set; }

        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

    }
}
