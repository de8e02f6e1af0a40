/*
 * Maps one row of the zone_table_reserve table to FreeSql. It holds nullable start and end
 * timestamps, notes up to 245 characters, a tinyint status and an unsigned table id. It also has
 * created and updated stamps that FreeSql fills from local server time, and CanUpdate false keeps
 * the created stamp out of later updates.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Tables
{
    /// <summary>
    /// Opt-in mode means Json.NET writes only members tagged JsonProperty, and every column in this
    /// class carries that tag.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "zone_table_reserve")]
    public class ZoneTableReserve
    {
		/// <summary>
		/// Unsigned identity primary key, so the database assigns its value on insert.
		/// </summary>
		[JsonProperty]
		[Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
		public uint Id { get; set; }

		/// <summary>
		/// 起始时间
		/// </summary>
		[JsonProperty]
		[Column(Name = "start_time", DbType = "timestamp")]
		public DateTime? StartTime { get; set; }
		/// <summary>
		/// 结束时间
		/// </summary>
		[JsonProperty]
		[Column(Name = "end_time", DbType = "timestamp")]
		public DateTime? EndTime { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		[JsonProperty]
		[Column(Name = "notes", DbType = "varchar(245)")]
		public string Notes { get; set; }
		/// <summary>
		/// 状态
		/// </summary>
		[JsonProperty]
		[Column(Name = "status", DbType = "tinyint")]
		public sbyte? Status { get; set; }
		/// <summary>
		/// 桌子ID
		/// </summary>
		[JsonProperty]
		[Column(Name = "table_id", DbType = "int unsigned")]
		public uint? TableId { get; set; }
		/// <summary>
		/// 创建时间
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
	}
}
