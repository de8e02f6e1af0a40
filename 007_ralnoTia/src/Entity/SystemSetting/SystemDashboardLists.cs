/*
 * Maps rows of system_dashboard_lists for FreeSql and Newtonsoft.Json, with the same styling,
 * permission, slug, sort, url and status columns as the button tables. Id comes from the
 * database's auto-increment and the timestamps from server time.
 */
namespace ralnoTia.Entity.SystemSetting
{
  using System;
  using Newtonsoft.Json;
  using FreeSql.DataAnnotations;

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "system_dashboard_lists")]
  public class SystemDashboardLists
  {
    /// <summary>
    /// uint matches the int unsigned column, and the database generates the value.
    /// </summary>
    [JsonProperty]
    [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
    public uint Id { get; set; }

    [JsonProperty]
    [Column(Name = "background", DbType = "varchar(45)")]
    public string Background { get; set; }

    [JsonProperty]
    [Column(Name = "font_color", DbType = "varchar(45)")]
    public string FontColor { get; set; }

    /// <summary>
    /// smallint limits FontSize to -32768 through 32767, and null means no size is stored.
    /// </summary>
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

    /// <summary>
    /// No DbType is given, so FreeSql picks the column type from sbyte; because it is non-nullable,
    /// a new object carries 0 unless set.
    /// </summary>
    [JsonProperty]
    [Column(Name = "status")]
    public sbyte Status { get; set; }

    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }
  }
}
