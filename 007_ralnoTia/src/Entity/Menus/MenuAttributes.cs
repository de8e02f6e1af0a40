using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// The out-of-stock flag of a menu value, set by the batch out-of-stock route.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_attributes")]
    public class MenuAttributes
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint id { get; set; }

        [JsonProperty]
        [Column(Name = "value")]
        public uint value { get; set; }

        [JsonProperty]
        [Column(Name = "out_of_stock", DbType = "tinyint(1)")]
        public bool outOfStock { get; set; }
    }
}
