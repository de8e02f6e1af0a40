/*
 * Maps a row of menu_item_to_happy_hour, which links a menu item to a discount period with a sort
 * value. It declares no navigations, so callers load either side by its id.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Id and ItemId are both marked primary, so the mapper treats the key as that pair, and
    /// lookups or updates by primary key need both values. Id is still the identity, filled by the
    /// database on insert. CreatedAt comes from local server time on insert only, and UpdatedAt on
    /// every write.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_happy_hour")]
    public class MenuItemToHappyHour
    {
        /// <summary>
        /// 主键
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 菜单项目id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned", IsPrimary = true)]
        public uint ItemId { get; set; }

        /// <summary>
        /// 优惠时段id。
        /// </summary>
        [JsonProperty]
        [Column(Name = "happy_hour_id", DbType = "int unsigned")]
        public uint HappyHourId { get; set; }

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
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
