using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Section entry for a modifier. It has the same column layout as MenuSectionItems, but its
    /// navigations point at ModifyItems, and a change to one class usually belongs in both. Only
    /// JsonProperty members are serialized. Max and Min are nullable with no ordering check here.
    /// PriceActive is not nullable, so an unset value is stored as zero. The column is "item_id"
    /// even though the navigations go to modifiers; Modify is keyed on ItemId, Modifies on this
    /// row's Id. Language is joined by RefId alone, so ids shared with other tables can match the
    /// same translation rows. CreatedAt comes from local server time on insert only, and UpdatedAt
    /// on every write.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_section_modifies")]
    public class MenuSectionModifies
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
        public ModifyItems Modify { get; set; }


        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<ModifyItems> Modifies { get; set; }

        /// <summary>
        /// Has Many 关系。
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

    }
}
