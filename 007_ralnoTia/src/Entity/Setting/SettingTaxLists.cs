using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 税费列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "setting_tax_lists")]
    public class SettingTaxLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 税金百分比率
        /// </summary>
        [JsonProperty, Column(Name = "rate", DbType = "varchar(45)")]
        public string Rate { get; set; }

        /// <summary>
        /// 范围
        /// </summary>
        [JsonProperty, Column(Name = "scope", DbType = "varchar(145)")]
        public string Scope { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty, Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// 币值是否包含税金
        /// </summary>
        [JsonProperty, Column(Name = "tax_include")]
        public sbyte? TaxInclude { get; set; }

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
