/*
 * Maps rows of system_order_type and links each order type to its menu-category rows through a
 * FreeSql one-to-many navigation. The flags are stored as small signed integers, and the enum
 * gives a name to the active status value.
 */
namespace ralnoTia.Entity.SystemSetting
{
  using System;
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using FreeSql.DataAnnotations;

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "system_order_type")]
  public class SystemOrderType
  {
    /// <summary>
    /// Status is a nullable sbyte rather than this enum, so comparisons need a cast:
    /// (sbyte)StatusCode.Active is 1.
    /// </summary>
    public enum StatusCode { Active = 1 }

    [JsonProperty]
    [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
    public uint Id { get; set; }

    [JsonProperty]
    [Column(Name = "type", DbType = "tinyint")]
    public sbyte? Type { get; set; }

    [JsonProperty]
    [Column(Name = "duty_free", DbType = "tinyint")]
    public sbyte? DutyFree { get; set; }

    [JsonProperty]
    [Column(Name = "notes", DbType = "varchar(245)")]
    public string Notes { get; set; }

    [JsonProperty]
    [Column(Name = "scope", DbType = "varchar(145)")]
    public int Scope { get; set; }

    [JsonProperty]
    [Column(Name = "is_print", DbType = "tinyint")]
    public sbyte IsPrint { get; set; }

    [JsonProperty]
    [Column(Name = "slug", DbType = "varchar(45)")]
    public string Slug { get; set; }

    [JsonProperty]
    [Column(Name = "sort", DbType = "int")]
    public int? Sort { get; set; }

    [JsonProperty]
    [Column(Name = "status", DbType = "tinyint")]
    public sbyte? Status { get; set; }

    [JsonProperty]
    [Column(Name = "title", DbType = "varchar(45)")]
    public string Title { get; set; }

    /// <summary>
    /// Navigate names OrderTypeId on SystemOrderTypeToMenuCategory as the key matched against this
    /// Id. The list is filled only when a query includes it, for example with IncludeMany, and is
    /// otherwise null.
    /// </summary>
    [JsonProperty]
    [Navigate("OrderTypeId")]
    public List<SystemOrderTypeToMenuCategory> OrderTypeToMenuCategory { get; set; }
  }
}
