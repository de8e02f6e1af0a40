using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.MarketCategories
{
    /// <summary>
    /// The discountable flag of a goods index, set by the batch discountable route.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "market_category_goods")]
    public class MarketCategoryGoods
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint id { get; set; }

        [JsonProperty]
        [Column(Name = "index")]
        public uint index { get; set; }

        [JsonProperty]
        [Column(Name = "discountable", DbType = "tinyint(1)")]
        public bool discountable { get; set; }
    }
}
