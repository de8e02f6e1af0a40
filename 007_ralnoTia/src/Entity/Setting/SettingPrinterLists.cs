using FreeSql.DataAnnotations;
using System;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 打印机列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "setting_printer_lists")]
    public class SettingPrinterLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 打印格式
        /// </summary>
        [JsonProperty, Column(Name = "format_id")]
        public uint? FormatId { get; set; }

        /// <summary>
        /// ip地址
        /// </summary>
        [JsonProperty, Column(Name = "ip", DbType = "varchar(45)")]
        public string Ip { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        [JsonProperty, Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 打印名称
        /// </summary>
        [JsonProperty, Column(Name = "printer_name", DbType = "varchar(45)")]
        public string PrinterName { get; set; }

        /// <summary>
        /// 型号
        /// </summary>
        [JsonProperty, Column(Name = "model", DbType = "varchar(45)")]
        public string Model { get; set; }

        /// <summary>
        /// 纸张大小
        /// </summary>
        [JsonProperty, Column(Name = "paper_size")]
        public double PaperSize { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty, Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        [JsonProperty, Column(Name = "type")]
        public byte Type { get; set; }

        /// <summary>
        /// COM类型
        /// </summary>
        [JsonProperty, Column(Name = "com_type")]
        public byte? COMType { get; set; }

        /// <summary>
        /// windows打印机名称
        /// </summary>
        [JsonProperty, Column(Name = "package", DbType = "varchar(45)")]
        public string Package { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }
}
