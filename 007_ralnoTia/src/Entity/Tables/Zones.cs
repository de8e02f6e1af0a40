/*
 * Maps the zones table for FreeSql and Json.NET. It has columns for background, colors, height,
 * width, name, sort and status, plus creation and update times stamped from server time. Two
 * navigation properties tie a zone to ZoneTables rows: one single object and one list.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Tables
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "zones")]
    public class Zones
    {
		/// <summary>
		/// Identity primary key with no DbType given, so FreeSql derives the column type from uint.
		/// </summary>
		[JsonProperty]
		[Column(Name = "id", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		[JsonProperty]
		[Column(Name = "background", DbType = "varchar(45)")]
		public string Background { get; set; }

		[JsonProperty]
		[Column(Name = "bg_color", DbType = "varchar(45)")]
		public string BgColor { get; set; }

		[JsonProperty]
		[Column(Name = "font_color", DbType = "varchar(45)")]
		public string FontColor { get; set; }

		/// <summary>
		/// 高度
		/// </summary>
		[JsonProperty]
		[Column(Name = "height")]
		public float? Height { get; set; }
		[JsonProperty]
		[Column(Name = "name", DbType = "varchar(45)")]
		public string Name { get; set; }
		/// <summary>
		/// 排序
		/// </summary>
		[JsonProperty]
		[Column(Name = "sort")]
		public uint Sort { get; set; }
		/// <summary>
		/// 状态
		/// 获取或设置：0不可用，1可用，
		/// </summary>
		[JsonProperty]
		[Column(Name = "status")]
		public sbyte? Status { get; set; }
		/// <summary>
		/// 宽度
		/// </summary>
		[JsonProperty]
		[Column(Name = "width")]
		public float? Width { get; set; }
		/// <summary>
		/// 添加时间
		/// </summary>
		[JsonProperty]
		[Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
		public DateTime? CreatedAt { get; set; }
		/// <summary>
		/// 修改时间
		/// </summary>
		[JsonProperty]
		[Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
		public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Single-object navigation bound through this entity's Id property; FreeSql fills it when
        /// a query includes this navigation.
        /// </summary>
        [JsonProperty]
        [Navigate("Id")]
        public ZoneTables ZoneTable { get; set; }

        /// <summary>
        /// One-to-many navigation over the ZoneTables rows whose ZoneId equals this zone's Id. It
        /// has no initializer, so it stays null unless a query loads it.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ZoneTables.ZoneId))]
        public List<ZoneTables> ZoneTableLists { get; set; }
    }
}
