using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 网络订单商品
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "online_order_items")]
    public class OnlineOrderItems
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>           
        [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>           
        [JsonProperty, Column(Name = "notes", DbType = "varchar(145)")]
        public string Notes { get; set; }

        /// <summary>
        /// 订单ID
        /// </summary>           
        [JsonProperty, Column(Name = "order_id", DbType = "int unsigned")]
        public uint? OrderId { get; set; }

        /// <summary>
        /// 价格
        /// </summary>           
        [JsonProperty, Column(Name = "price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// 采购量
        /// </summary>           
        [JsonProperty, Column(Name = "quantity", DbType = "smallint")]
        public short? Quantity { get; set; }

        /// <summary>
        /// 缩写
        /// </summary>           
        [JsonProperty, Column(Name = "se_name", DbType = "varchar(45)")]
        public string SeName { get; set; }

        /// <summary>
        /// 订单明细
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public List<OnlineOrderModifies> Additionals { get; set; }

    }

}
