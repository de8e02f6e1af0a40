/*
 * Maps one row of the system_button_custom_action table through FreeSql column attributes and
 * exposes the same fields to Newtonsoft.Json. The database assigns Id on insert and FreeSql stamps
 * the two timestamps from server time, while the caller fills the styling, permission, slug, sort,
 * url and status fields.
 */
namespace ralnoTia.Entity.SystemSetting
{
  using System;
  using Newtonsoft.Json;
  using FreeSql.DataAnnotations;

  /// <summary>
  /// OptIn means only members marked JsonProperty are serialized, so a new property stays out of
  /// JSON until it gets that attribute.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "system_button_custom_action")]
  public class SystemButtonCustomActionLists
  {
    [JsonProperty]
    [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
    public uint Id { get; set; }

    [JsonProperty]
    [Column(Name = "background", DbType = "varchar(45)")]
    public string Background { get; set; }

    [JsonProperty]
    [Column(Name = "font_color", DbType = "varchar(45)")]
    public string FontColor { get; set; }

    [JsonProperty]
    [Column(Name = "font_size", DbType = "smallint")]
    public Int16? FontSize { get; set; }

    [JsonProperty]
    [Column(Name = "icon", DbType = "varchar(145)")]
    public string Icon { get; set; }

    [JsonProperty]
    [Column(Name = "permission", DbType = "varchar(45)")]
    public string Permission { get; set; }

    [JsonProperty]
    [Column(Name = "slug_key", DbType = "varchar(45)")]
    public string SlugKey { get; set; }

    [JsonProperty]
    [Column(Name = "sort", DbType = "int")]
    public int? Sort { get; set; }

    [JsonProperty]
    [Column(Name = "url", DbType = "varchar(145)")]
    public string Url { get; set; }

    [JsonProperty]
    [Column(Name = "status")]
    public sbyte Status { get; set; }

    /// <summary>
    /// CanUpdate = false keeps created_at out of UPDATE statements, so it keeps its insert-time
    /// value.
    /// </summary>
    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }
  }
}
