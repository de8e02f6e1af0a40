/*
 * Maps a menu_recommends row for FreeSql, with Id an auto-increment key, and for Json.NET in
 * opt-in mode, where every property is marked and so serialized.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// A recommended item of a category, written by the batch recommend route.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_recommends")]
    public class MenuRecommends
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// The varchar(100) column caps Name at 100 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(100)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "category_id")]
        public uint CategoryId { get; set; }

        [JsonProperty]
        [Column(Name = "item_id")]
        public uint ItemId { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public int Status { get; set; }
    }
}
