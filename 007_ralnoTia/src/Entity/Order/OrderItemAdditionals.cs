/*
 * Maps one row of order_items_additionals, a sub-line attached to an order line, for both FreeSql
 * persistence and Newtonsoft.Json output. Each row carries its own name, tag, price, quantity, tax
 * and total. It points back through ParentId to the owning OrderItems row, which loads it as a
 * child list, while ItemId and OrderId are stored as plain columns. The two language lists travel
 * in JSON but are not table columns.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Opt-in serialization means only members marked JsonProperty reach the JSON; every public
    /// property here carries the mark, while the private backing fields are never written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_items_additionals")]
    public class OrderItemAdditionals
    {
        /// <summary>
        /// Identity primary key: the database assigns the value on insert, so a new instance holds
        /// 0 until it is saved.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; } // int unsigned

        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; } // int unsigned

        [JsonProperty]
        [Column(Name = "extra_id", DbType = "int")]
        public int? ExtraId { get; set; } // int

        [JsonProperty]
        [Column(Name = "item_name", DbType = "varchar(145)")]
        public string ItemName { get; set; } // varchar(145)

        [JsonProperty]
        [Column(Name = "item_type", DbType = "tinyint")]
        public sbyte? ItemType { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "item_property", DbType = "tinyint")]
        public sbyte? ItemProperty { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "tag", DbType = "varchar(245)")]
        public string Tag { get; set; } // varchar(245)

        [JsonProperty]
        [Column(Name = "tag_method", DbType = "tinyint")]
        public sbyte? TagMethod { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "tag_price")]
        public decimal? TagPrice { get; set; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; } // varchar(245)

        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; } // int unsigned

        /// <summary>
        /// This is the key read by OrderItems.Additionals: an order line with Id 42 loads every row
        /// here whose parent_id is 42, and ItemId plays no part in that join.
        /// </summary>
        [JsonProperty]
        [Column(Name = "parent_id", DbType = "int unsigned")]
        public uint ParentId { get; set; } // int unsigned

        private decimal _Price;
        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get => _Price; set => _Price = value; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "regular_price")]
        public decimal? RegularPrice { get; set; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; } // int

        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint? Sort { get; set; } // int unsigned

        [JsonProperty]
        [Column(Name = "tax")]
        public decimal? Tax { get; set; } // decimal(10,2)

        private decimal _Total;
        [JsonProperty]
        [Column(Name = "total")]
        public decimal Total { get => _Total; set => _Total = value; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "printer", DbType = "varchar(45)")]
        public string Printer { get; set; } // varchar(45)

        [JsonProperty]
        [Column(Name = "underline", DbType = "tinyint unsigned")]
        public byte? Underline { get; set; } // tinyint unsigned

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; } // tinyint

        /// <summary>
        /// ServerTime makes FreeSql fill this from the database clock in local kind, and CanUpdate
        /// = false leaves it out of UPDATE statements so the first stamp survives later saves.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; } // timestamp

        /// <summary>
        /// Stamped from the database clock like CreatedAt, but without CanUpdate = false, so
        /// updates write it as well.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; } // timestamp

        /// <summary>
        /// IsIgnore keeps this list out of inserts, updates and selects, so it is null after a load
        /// unless other code fills it, yet it is still serialized when set.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// Handled the same way as Language: unmapped, and serialized only as whatever value other
        /// code assigns.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<LanguageList> TagLanguage { get; set; }
    }
}
