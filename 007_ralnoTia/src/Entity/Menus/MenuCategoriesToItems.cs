using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Link row placing a menu item in a category, ordered by Sort within that category. Only
    /// JsonProperty members are serialized. Both timestamps lack ServerTime and have CanUpdate
    /// false, so they are written only when the row is inserted and only if the caller sets them.
    /// The category and Categories navigations are keyed on CategoryId, while Item and Items are
    /// keyed on ItemId. The lowercase name "category" is also the serialized
    /// JSON key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_categories_to_items")]
    public class MenuCategoriesToItems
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
        /// 菜单项目id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }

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
        /// Belongs To 关系。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(CategoryId))]
        public MenuCategories category { get; set; }

        /// <summary>
        /// Belongs To 关系。
        /// </summary>
        [Navigate(nameof(ItemId))]
        public MenuItems Item { get; set; }

        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id), TempPrimary = nameof(CategoryId))]
        public List<MenuCategories> Categories { get; set; }

        /// <summary>
        /// Has One 关系。开启 IEntityGenerator.CodeFirst.IsGenerateNavigateOneToOne 功能时生成代码。
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id), TempPrimary = nameof(ItemId))]
        public List<MenuItems> Items { get; set; }
    }
}
