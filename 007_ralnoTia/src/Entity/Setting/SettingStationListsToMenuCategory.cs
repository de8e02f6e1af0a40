/*
 * Maps a link table for FreeSql in which each row ties one CategoryId to one StationId. A station
 * can reach many categories, and a category many stations, through several rows.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 站点与分类关联表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_station_lists_to_menu_category")]
    public class SettingStationListsToMenuCategory
    {

        public SettingStationListsToMenuCategory() { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true, DbType = "int unsigned")]
        public uint Id { get; set; }


        /// <summary>
        /// Both ids are plain non-nullable uint columns with no navigation, so a link that was
        /// never set is written as 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "category_id", DbType = "int unsigned")]
        public uint CategoryId { get; set; }


        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; }


        /// <summary>
        /// created_at is excluded from updates, and both timestamps come from the database clock.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
