/*
 * Maps a menu_spicy_levels row for FreeSql, with Id an auto-increment key, and for Json.NET in
 * opt-in mode, which writes all three marked properties.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// A spicy level, written by the batch spicy route.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_spicy_levels")]
    public class MenuSpicyLevels
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// Level is unsigned, so it never holds a negative value.
        /// </summary>
        [JsonProperty]
        [Column(Name = "level")]
        public uint Level { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public int Status { get; set; }
    }
}
