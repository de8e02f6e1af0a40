/*
 * Maps rows of the online_order_modifies table through FreeSql and shapes their JSON; with opt-in
 * serialization only members marked JsonProperty are written, and here that is every mapped
 * column.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    //订单修饰
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_order_modifies")]
    public class OnlineOrderModifies
    {
        /// <summary>
        /// The database assigns this key on insert because the column is an identity.
        /// </summary>
        [Column(Name = "id", DbType = "int unsigned",IsPrimary = true,IsIdentity = true)]
        [JsonProperty]
        public uint Id { get; set; }
        [Column(Name = "item_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint? ItemId { get; set; }
        [Column(Name = "name", DbType = "varchar(45)")]
        [JsonProperty]
        public string Name { get; set; }
        [Column(Name = "price")]
        [JsonProperty]
        public decimal? Price { get; set; }
        [Column(Name = "quantity", DbType = "smallint")]
        [JsonProperty]
        public short? Quantity { get; set; }
        [Column(Name = "se_name", DbType = "varchar(45)")]
        [JsonProperty]
        public string SeName { get; set; }
    }
}
