/*
 * Maps one row of the setting_printer_formats table through FreeSql and serializes it with
 * Newtonsoft.Json under opt-in rules, where every property carries JsonProperty. Of the numeric
 * columns, only Fontstyle is nullable. Offset and Width are floats and can hold fractions, unlike
 * the integer Height. Property initializers set starting values only for instances built in code:
 * Fontsize and FontsizeExtra start at 10, Width at 1.0, and Owner, Sort and Status at 1. Rows read
 * from the table replace these with stored values. Both timestamps are ServerTime-marked with
 * local kind, and CanUpdate = false leaves CreatedAt out of UPDATE statements, so it keeps its
 * value after later saves.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 列表项
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "setting_printer_formats")]
    public class SettingPrinterFormats
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        [JsonProperty, Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 数据关联
        /// </summary>
        [JsonProperty, Column(Name = "key", DbType = "tinytext")]
        public string Key { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty, Column(Name = "notes", DbType = "tinytext")]
        public string Notes { get; set; }

        /// <summary>
        /// 嵌套赋值
        /// </summary>
        [JsonProperty, Column(Name = "parent_id", DbType = "int unsigned")]
        public uint ParentId { get; set; }

        /// <summary>
        /// 类型
        /// </summary>           
        [JsonProperty, Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; } = 0;

        /// <summary>
        /// 对齐
        /// </summary>           
        [JsonProperty, Column(Name = "alignment", DbType = "tinyint unsigned")]
        public byte Alignment { get; set; } = 0;

        /// <summary>
        /// 字大小
        /// </summary>           
        [JsonProperty, Column(Name = "fontsize", DbType = "int")]
        public int Fontsize { get; set; } = 10;

        /// <summary>
        /// 额外字体大小
        /// </summary>           
        [JsonProperty, Column(Name = "fontsize_extra", DbType = "int")]
        public int FontsizeExtra { get; set; } = 10;

        /// <summary>
        /// 字样式
        /// </summary>           
        [JsonProperty, Column(Name = "fontstyle", DbType = "tinyint unsigned")]
        public byte? Fontstyle { get; set; } = 0;

        /// <summary>
        /// 高度
        /// </summary>           
        [JsonProperty, Column(Name = "height", DbType = "int")]
        public int Height { get; set; } = 0;

        /// <summary>
        /// 偏移
        /// </summary>           
        [JsonProperty, Column(Name = "offset")]
        public float Offset { get; set; } = 0;

        /// <summary>
        /// 宽度
        /// </summary>           
        [JsonProperty, Column(Name = "width")]
        public float Width { get; set; } = 1;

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

        /// <summary>
        /// 所属组
        /// </summary>           
        [JsonProperty, Column(Name = "owner", DbType = "tinyint")]
        public sbyte Owner { get; set; } = 1;

        /// <summary>
        /// 排序
        /// </summary>           
        [JsonProperty, Column(Name = "sort", DbType = "int")]
        public int Sort { get; set; } = 1;

        /// <summary>
        /// 状态
        /// </summary>           
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 1;

        /// <summary>
        /// 分组显示大小
        /// </summary>
        [JsonProperty, Column(Name = "group_height")]
        public int GroupHeight { get; set; } = 0;
        /// <summary>
        /// GroupLine sets no DbType, so FreeSql derives the column type from sbyte, with a signed
        /// range of -128 to 127. Its initializer of 0 matches GroupHeight above, so a format
        /// created in code starts with both fields at zero. It is JsonProperty-marked like its
        /// neighbours, so it appears in serialized output.
        /// </summary>
        [JsonProperty, Column(Name = "group_line")]
        public sbyte GroupLine { get; set; } = 0;
        /// <summary>
        /// 长度补位
        /// </summary>
        [JsonProperty, Column(Name = "padfix", DbType = "int")]
        public int PadFix { get; set; } = 0;

        /// <summary>
        /// 内容项是否收缩补位
        /// </summary>
        [JsonProperty, Column(Name = "content_warp_fix", DbType = "int")]
        public int ContentWarpFix { get; set; } = 0;

    }
}
