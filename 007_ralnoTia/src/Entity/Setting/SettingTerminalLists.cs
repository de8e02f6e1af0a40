using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 终端机列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "setting_terminal_lists")]
    public class SettingTerminalLists
    {
        /// <summary>
        /// ID
        /// </summary>       
        [JsonProperty, Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public int Id { get; set; }

        /// <summary>
        /// 附加项
        /// </summary>       
        [JsonProperty, Column(Name = "additional", DbType = "varchar(45)")]
        public string Additional { get; set; }

        /// <summary>
        /// 通讯类型
        /// </summary>   
        [JsonProperty, Column(Name = "communication_type", DbType = "varchar(45)")]
        public string CommunicationType { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>      
        [JsonProperty, Column(Name = "ip", DbType = "varchar(45)")]
        public string Ip { get; set; }

        /// <summary>
        /// 串口
        /// </summary>      
        [JsonProperty, Column(Name = "serial_port", DbType = "varchar(45)")]
        public string SerialPort { get; set; }

        /// <summary>
        /// 波特率
        /// </summary>     
        [JsonProperty, Column(Name = "baud_rate", DbType = "varchar(45)")]
        public string BaudRate { get; set; }

        /// <summary>
        /// 请求超时
        /// </summary>     
        [JsonProperty, Column(Name = "time_out", DbType = "varchar(45)")]
        public string TimeOut { get; set; }

        /// <summary>
        /// 制造商
        /// </summary>     
        [JsonProperty, Column(Name = "manufacturer", DbType = "varchar(45)")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// 型号
        /// </summary>      
        [JsonProperty, Column(Name = "model", DbType = "varchar(45)")]
        public string Model { get; set; }

        /// <summary>
        /// 名称
        /// </summary>      
        [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 端末号
        /// </summary>      
        [JsonProperty, Column(Name = "mid", DbType = "varchar(100)")]
        public string MID { get; set; }

        /// <summary>
        /// 是否启用签名功能
        /// </summary>      
        [JsonProperty, Column(Name = "pinpad_signature", DbType = "tinyint(4)")]
        public sbyte? PinpadSignature { get; set; }

        /// <summary>
        /// 是否启用小费调整
        /// </summary>      
        [JsonProperty, Column(Name = "pinpad_tip_adjustment", DbType = "tinyint(4)")]
        public sbyte? PinpadTipAdjustment { get; set; }

        /// <summary>
        /// 端口
        /// </summary>      
        [JsonProperty, Column(Name = "port", DbType = "varchar(45)")]
        public string Port { get; set; }

        /// <summary>
        /// 报表格式
        /// </summary>           
        [JsonProperty, Column(Name = "format_id")]
        public uint? FormatId { get; set; }

        /// <summary>
        /// 排序
        /// </summary>           
        [JsonProperty, Column(Name = "sort")]
        public int? Sort { get; set; }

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
