using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 当班通知
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "batch_notifications")]
    public class BatchNotifications
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        /// <summary>
        /// 当班ID
        /// </summary>
        [JsonProperty, Column(Name = "batch_id", DbType = "int unsigned")]
        public uint? BatchId { get; set; }

        /// <summary>
        /// 类型
        /// </summary>           
        [JsonProperty, Column(Name = "code", DbType = "varchar(45)")]
        public string Code { get; set; }

        /// <summary>
        /// 是否已读
        /// </summary>           
        [JsonProperty, Column(Name = "is_read", DbType = "tinyint")]
        public sbyte? IsRead { get; set; }

        /// <summary>
        /// 消息
        /// </summary>           
        [JsonProperty, Column(Name = "message", DbType = "text")]
        public string Message { get; set; }

        /// <summary>
        /// 终端机
        /// </summary>           
        [JsonProperty, Column(Name = "Terminal_name", DbType = "varchar(45)")]
        public string TerminalName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }
    }
}
