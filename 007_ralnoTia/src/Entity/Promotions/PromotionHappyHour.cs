using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Promotions
{        /// <summary>
    /// 优惠列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "promotion_happy_hour_list")]
    public class PromotionHappyHour
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        /// <summary>
        /// 优惠类型
        /// </summary>
        [JsonProperty, Column(Name = "type")]
        public sbyte Type { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        [JsonProperty, Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 商品关系
        /// </summary>
        [JsonProperty, Column(Name = "options", DbType = "varchar(45)")]
        public string Options { get; set; }

        /// <summary>
        /// 折扣率/金额
        /// </summary>
        [JsonProperty, Column(Name = "rate", DbType = "varchar(45)")]
        public string Rate { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonProperty, Column(Name = "start_time")]
        public TimeSpan? StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonProperty, Column(Name = "end_time")]
        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty, Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty, Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
