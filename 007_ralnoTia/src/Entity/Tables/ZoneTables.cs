/*
 * Maps rows of zone_tables, each holding a table's colors, shape, size, position, seat count and
 * zone, plus two status bytes. FreeSql binds the columns, the database generates Id, and the
 * timestamps come from server time. A navigation property links each row to its orders through
 * their TableId.
 */
namespace ralnoTia.Entity.Tables
{
  using System;
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using FreeSql.DataAnnotations;
  using ralnoTia.Entity.Order;

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "zone_tables")]
  public class ZoneTables
  {
    [JsonProperty]
    [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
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
    /// float unsigned column; null stands for no stored size, the same as Width below.
    /// </summary>
    [JsonProperty]
    [Column(Name = "height", DbType = "float unsigned")]
    public float? Height { get; set; }

    [JsonProperty]
    [Column(Name = "is_decoration", DbType = "tinyint unsigned")]
    public byte? IsDecoration { get; set; }

    [JsonProperty]
    [Column(Name = "name", DbType = "varchar(45)")]
    public string Name { get; set; }

    /// <summary>
    /// PositionX and PositionY have no DbType, so FreeSql derives both column types from double?,
    /// and null means no stored coordinate.
    /// </summary>
    [JsonProperty]
    [Column(Name = "position_x")]
    public double? PositionX { get; set; }

    [JsonProperty]
    [Column(Name = "position_y")]
    public double? PositionY { get; set; }

    /// <summary>
    /// tinyint unsigned holds 0 to 255 seats in the column, matching the byte range.
    /// </summary>
    [JsonProperty]
    [Column(Name = "seats", DbType = "tinyint unsigned")]
    public byte? Seats { get; set; }

    [JsonProperty]
    [Column(Name = "shape", DbType = "varchar(45)")]
    public string Shape { get; set; }

    [JsonProperty]
    [Column(Name = "width", DbType = "float unsigned")]
    public float? Width { get; set; }

    /// <summary>
    /// Nullable, so a row can exist with no zone assigned.
    /// </summary>
    [JsonProperty]
    [Column(Name = "zone_id", DbType = "int unsigned")]
    public uint? ZoneId { get; set; }

    [JsonProperty]
    [Column(Name = "table_status", DbType = "tinyint unsigned")]
    public sbyte TableStatus { get; set; }

    [JsonProperty]
    [Column(Name = "status", DbType = "tinyint unsigned")]
    public sbyte Status { get; set; }

    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Navigate names TableId on OrderLists as the key compared with this Id; the list is only
    /// filled when a query includes it.
    /// </summary>
    [JsonProperty]
    [Navigate("TableId")]
    public List<OrderLists> OrderList { get; set; }
  }
}
