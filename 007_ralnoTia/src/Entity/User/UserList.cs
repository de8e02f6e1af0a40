/*
 * Maps five FreeSql tables for accounts and their tokens. Driver, admin and users rows carry
 * email, name, password, salt and status; admin and users add pin, icon and remember_token, and
 * users adds barcode, sort, punch and role links. The two token tables share one shape: an owner
 * id and type, a token string, abilities text and a last-used time. Every class serializes only
 * its JsonProperty members, gets its Id from the database and has created_at and updated_at
 * stamped by FreeSql from server time.
 */
namespace ralnoTia.Entity.User
{
  using System;
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using FreeSql.DataAnnotations;
  using ralnoTia.Entity.Tables;
  using ralnoTia.Entity.Order;
  using ralnoTia.Entity.SystemSetting;

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "driver")]
  public class DriverList
  {
    /// <summary>
    /// UInt64 matches bigint unsigned; DriverList, AdminList and both token tables use this width,
    /// while UserList uses a 32-bit uint.
    /// </summary>
    [JsonProperty]
    [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
    public UInt64 Id { get; set; }

    /// <summary>
    /// Email, Name and Password have no DbType, so FreeSql applies its default string mapping to
    /// their columns.
    /// </summary>
    [JsonProperty]
    [Column(Name = "email")]
    public string Email { get; set; }

    /// <summary>
    /// This column has no ServerTime, so FreeSql leaves it null until the application sets it.
    /// </summary>
    [JsonProperty]
    [Column(Name = "email_verified_at", DbType = "timestamp")]
    public DateTime? EmailVerifiedAt { get; set; }

    [JsonProperty]
    [Column(Name = "name")]
    public string Name { get; set; }

    [JsonProperty]
    [Column(Name = "password")]
    public string Password { get; set; }

    [JsonProperty]
    [Column(Name = "phone", DbType = "varchar(45)")]
    public string Phone { get; set; }

    [JsonProperty]
    [Column(Name = "salt", DbType = "varchar(45)")]
    public string Salt { get; set; }

    /// <summary>
    /// Non-nullable sbyte, so a new DriverList carries 0 until assigned, unlike UserList, whose
    /// initializer starts Status at 1.
    /// </summary>
    [JsonProperty]
    [Column(Name = "status", DbType = "tinyint")]
    public sbyte Status { get; set; }

    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }
  }

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "admin")]
  public class AdminList
  {
    [JsonProperty]
    [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
    public UInt64 Id { get; set; }

    [JsonProperty]
    [Column(Name = "email")]
    public string Email { get; set; }

    [JsonProperty]
    [Column(Name = "email_verified_at", DbType = "timestamp")]
    public DateTime? EmailVerifiedAt { get; set; }

    [JsonProperty]
    [Column(Name = "name")]
    public string Name { get; set; }

    [JsonProperty]
    [Column(Name = "password")]
    public string Password { get; set; }

    [JsonProperty]
    [Column(Name = "pin", DbType = "varchar(45)")]
    public string Pin { get; set; }

    [JsonProperty]
    [Column(Name = "icon", DbType = "varchar(245)")]
    public string Icon { get; set; }

    /// <summary>
    /// remember_token is capped at 100 characters by its column type.
    /// </summary>
    [JsonProperty]
    [Column(Name = "remember_token", DbType = "varchar(100)")]
    public string RememberToken { get; set; }

    [JsonProperty]
    [Column(Name = "salt", DbType = "varchar(45)")]
    public string Salt { get; set; }

    [JsonProperty]
    [Column(Name = "status", DbType = "tinyint")]
    public sbyte Status { get; set; }

    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }
  }

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "admin_access_tokens")]
  public class AdminAccessToken
  {
    [JsonProperty]
    [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
    public UInt64 Id { get; set; }

    /// <summary>
    /// The text column gives Abilities no varchar length cap, unlike Token at 200 characters.
    /// </summary>
    [JsonProperty]
    [Column(Name = "abilities", DbType = "text")]
    public string Abilities { get; set; }

    [JsonProperty]
    [Column(Name = "name")]
    public string Name { get; set; }

    [JsonProperty]
    [Column(Name = "token", DbType = "varchar(200)")]
    public string Token { get; set; }

    /// <summary>
    /// Stored as bigint unsigned, wide enough for the UInt64 ids of DriverList and AdminList and
    /// the uint ids of UserList.
    /// </summary>
    [JsonProperty]
    [Column(Name = "tokenable_id", DbType = "bigint unsigned")]
    public UInt64 TokenableId { get; set; }

    [JsonProperty]
    [Column(Name = "tokenable_type")]
    public string TokenableType { get; set; }

    /// <summary>
    /// Like the email verification time, LastUsedAt has no ServerTime, so it changes only when code
    /// writes it.
    /// </summary>
    [JsonProperty]
    [Column(Name = "last_used_at", DbType = "timestamp")]
    public DateTime? LastUsedAt { get; set; }

    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }
  }

  /// <summary>
  /// Same columns and types as AdminAccessToken, but mapped to personal_access_tokens instead.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "personal_access_tokens")]
  public class PersonalAccessToken
  {
    [JsonProperty]
    [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
    public UInt64 Id { get; set; }

    [JsonProperty]
    [Column(Name = "abilities", DbType = "text")]
    public string Abilities { get; set; }

    [JsonProperty]
    [Column(Name = "name")]
    public string Name { get; set; }

    [JsonProperty]
    [Column(Name = "token", DbType = "varchar(200)")]
    public string Token { get; set; }

    [JsonProperty]
    [Column(Name = "tokenable_id", DbType = "bigint unsigned")]
    public UInt64 TokenableId { get; set; }

    [JsonProperty]
    [Column(Name = "tokenable_type")]
    public string TokenableType { get; set; }

    [JsonProperty]
    [Column(Name = "last_used_at", DbType = "timestamp")]
    public DateTime? LastUsedAt { get; set; }

    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }
  }

  [JsonObject(MemberSerialization.OptIn)]
  [FreeSql.DataAnnotations.Table(Name = "users")]
  public class UserList
  {
    [JsonProperty]
    [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
    public uint Id { get; set; }

    [JsonProperty]
    [Column(Name = "email")]
    public string Email { get; set; }

    [JsonProperty]
    [Column(Name = "email_verified_at", DbType = "timestamp")]
    public DateTime? EmailVerifiedAt { get; set; }

    [JsonProperty]
    [Column(Name = "name")]
    public string Name { get; set; }

    [JsonProperty]
    [Column(Name = "password")]
    public string Password { get; set; }

    [JsonProperty]
    [Column(Name = "pin", DbType = "varchar(45)")]
    public string Pin { get; set; }

    [JsonProperty]
    [Column(Name = "icon", DbType = "varchar(245)")]
    public string Icon { get; set; }

    [JsonProperty]
    [Column(Name = "remember_token", DbType = "varchar(100)")]
    public string RememberToken { get; set; }

    /// <summary>
    /// barcode is a varchar(45) column that only UserList has among the account classes.
    /// </summary>
    [JsonProperty]
    [Column(Name = "barcode", DbType = "varchar(45)")]
    public string Barcode { get; set; }

    [JsonProperty]
    [Column(Name = "salt", DbType = "varchar(45)")]
    public string Salt { get; set; }

    /// <summary>
    /// Nullable uint, so a user can have no sort value; negative values do not fit the C# type.
    /// </summary>
    [JsonProperty]
    [Column(Name = "sort", DbType = "int unsigned")]
    public uint? Sort { get; set; }

    /// <summary>
    /// The = 0 initializer matches the uint default; the column is int unsigned, so the value stays
    /// within 0 to 4294967295.
    /// </summary>
    [JsonProperty]
    [Column(Name = "punch", DbType = "int unsigned")]
    public uint Punch { get; set; } = 0;

    /// <summary>
    /// A new UserList starts with Status 1 from this initializer, so inserting one without setting
    /// Status stores 1.
    /// </summary>
    [JsonProperty]
    [Column(Name = "status", DbType = "tinyint")]
    public sbyte Status { get; set; } = 1;

    /// <summary>
    /// CanUpdate = false keeps created_at fixed after insert, while updated_at takes server time on
    /// each update.
    /// </summary>
    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Navigate names UserId on SystemRoleUsers as the key matched against this Id; the list holds
    /// the user's role links only when a query includes it.
    /// </summary>
    [JsonProperty]
    [Navigate("UserId")]
    public List<SystemRoleUsers> RoleUser { get; set; }
  }
}
