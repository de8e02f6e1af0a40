using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// CallHistory
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "call_history")]
    public class CallHistory
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// line
        /// </summary>
        [JsonProperty]
        [Column(Name = "line", DbType = "varchar(45)")]
        public string Line { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// number
        /// </summary>
        [JsonProperty]
        [Column(Name = "number", DbType = "varchar(45)")]
        public string Number { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 0;

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// ClockInOutList
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "clock_in_out")]
    public class ClockInOutList
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// clock_in
        /// </summary>
        [JsonProperty]
        [Column(Name = "clock_in", DbType = "timestamp")]
        public DateTime ClockIn { get; set; }

        /// <summary>
        /// clock_out
        /// </summary>
        [JsonProperty]
        [Column(Name = "clock_out", DbType = "timestamp")]
        public DateTime? ClockOut { get; set; }

        /// <summary>
        /// operator_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }

        /// <summary>
        /// operator_name
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_name", DbType = "varchar(45)")]
        public string OperatorName { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// operator barcode
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true, DbType = "varchar(45)")]
        public string Barcode { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 1;

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// GiftCardLists
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card_lists")]
    public class GiftCardLists
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// title
        /// </summary>
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// amount
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; } = 0;

        /// <summary>
        /// price
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; } = 0;

        /// <summary>
        /// operator_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int")]
        public int? OperatorId { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Languages
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "languages")]
    public class Languages
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// sort
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        /// <summary>
        /// title
        /// </summary>
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(245)")]
        public string Title { get; set; }

        /// <summary>
        /// default
        /// </summary>
        [JsonProperty]
        [Column(Name = "default")]
        public sbyte? Default { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }
    }

    /// <summary>
    /// LanguageSystemKeys
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "language_system_keys")]
    public class LanguageSystemKeys
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// title
        /// </summary>
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// group
        /// </summary>
        [JsonProperty]
        [Column(Name = "group", DbType = "varchar(45)")]
        public string Group { get; set; }

        /// <summary>
        /// type
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "varchar(45)")]
        public string Type { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }

    /// <summary>
    /// LanguageSystemLists
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "language_system_lists")]
    public class LanguageSystemLists
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// language
        /// </summary>
        [JsonProperty]
        [Column(Name = "language")]
        public uint Language { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// key_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "key_id")]
        public uint KeyId { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// key
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public string KeyTitle { get; set; }

        /// <summary>
        /// group
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public string Group { get; set; }

        /// <summary>
        /// sort
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public int? Sort { get; set; }
    }

    /// <summary>
    /// Reservation
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "reservation")]
    public class Reservation
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// adult
        /// </summary>
        [JsonProperty]
        [Column(Name = "adult", DbType = "smallint")]
        public short? Adult { get; set; }

        /// <summary>
        /// children
        /// </summary>
        [JsonProperty]
        [Column(Name = "children", DbType = "smallint")]
        public short? Children { get; set; }

        /// <summary>
        /// highchair
        /// </summary>
        [JsonProperty]
        [Column(Name = "highchair", DbType = "smallint")]
        public short? Highchair { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(100)")]
        public string Name { get; set; }

        /// <summary>
        /// notes
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// phone
        /// </summary>
        [JsonProperty]
        [Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        /// <summary>
        /// reserve_time
        /// </summary>
        [JsonProperty]
        [Column(Name = "reserve_time", DbType = "datetime")]
        public DateTime ReserveTime { get; set; }

        /// <summary>
        /// wheelchair
        /// </summary>
        [JsonProperty]
        [Column(Name = "wheelchair", DbType = "smallint")]
        public short? Wheelchair { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public short Status { get; set; } = 1;

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// GiftCards
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card")]
    public class GiftCards
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// amount
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// card
        /// </summary>
        [JsonProperty]
        [Column(Name = "card", DbType = "varchar(45)")]
        public string Card { get; set; }

        /// <summary>
        /// expired
        /// </summary>
        [JsonProperty]
        [Column(Name = "expired", DbType = "date")]
        public DateTime? Expired { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// phone
        /// </summary>
        [JsonProperty]
        [Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        /// <summary>
        /// pin
        /// </summary>
        [JsonProperty]
        [Column(Name = "pin", DbType = "varchar(45)")]
        public string Pin { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// type
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; } = 1;

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; } = 1;

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// GiftCardHistories
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card_history")]
    public class GiftCardHistories
    {
        public enum StatusCode { SUCCESS = 1 }
        public enum TypeCode { News = 0, Charge = 1, Add = 2 }

        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// amount
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; } = 0;

        /// <summary>
        /// price
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; } = 0;

        /// <summary>
        /// balance
        /// </summary>
        [JsonProperty]
        [Column(Name = "balance")]
        public decimal Balance { get; set; } = 0;

        /// <summary>
        /// card
        /// </summary>
        [JsonProperty]
        [Column(Name = "card", DbType = "varchar(45)")]
        public string Card { get; set; }

        /// <summary>
        /// card_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "card_id", DbType = "int unsigned")]
        public uint? CardId { get; set; }

        /// <summary>
        /// order_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint? OrderId { get; set; }

        /// <summary>
        /// payment_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "payment_id", DbType = "int unsigned")]
        public uint? PaymentId { get; set; }

        /// <summary>
        /// created_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// type
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; } = 1;

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; } = 1;

        /// <summary>
        /// updated_at
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
    }
}
