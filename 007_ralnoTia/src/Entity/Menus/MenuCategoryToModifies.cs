using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Link row joining a menu category to a modifier, one row per pair. Only members marked
    /// JsonProperty are serialized, so a new property stays out of exported JSON until it is marked
    /// too. The database column is spelled "seleted" while the property is Selected, so keep the
    /// Column name when renaming. CreatedAt is set from local server time on insert and is never
    /// written on update, while UpdatedAt is refreshed on each write. Modify and ModifyLists are keyed
    /// on ModifyId, Category on CategoryId.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_category_to_modifies")]
    public class MenuCategoryToModifies
    {
        /// <summary>
        /// 主键
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 菜单分类id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "category_id", DbType = "int unsigned")]
        public uint CategoryId { get; set; }

        /// <summary>
        /// 菜单配菜id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "modify_id", DbType = "int unsigned")]
        public uint ModifyId { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }

        /// <summary>
        /// 是否选中。0：没选中不显示。1：选中显示。
        /// </summary>
        [JsonProperty]
        [Column(Name = "seleted")]
        public sbyte? Selected { get; set; }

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
        [Navigate(nameof(ModifyId))]
        public ModifyItems Modify { get; set; }

        /// <summary>
        /// Belongs To 关系。
        /// </summary>
        [Navigate(nameof(CategoryId))]
        public MenuCategories Category { get; set; }


        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id), TempPrimary = nameof(ModifyId))]
        public List<ModifyItems> ModifyLists { get; set; }

    }
}
