/*
 * Maps one order line in order_items for FreeSql and Newtonsoft.Json, holding the ordered item's
 * name, type, pricing, tax, discount, kitchen, printer and scheduling fields. Three navigation
 * properties let FreeSql load related rows. Additionals are keyed by their ParentId against this
 * Id, and printer assignments are keyed by the menu item id rather than the line id. The third
 * navigation is a split-item record. Timestamps come from the database clock, and the language
 * list is carried only in JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Opt-in serialization: only JsonProperty members are written, which here covers every public
    /// property, including the three navigation lists and objects when they have been loaded.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_items")]
    public class OrderItems
    {
        /// <summary>
        /// Identity key assigned by the database on insert; additional rows refer to it through
        /// their parent_id, so a line needs its saved Id before children can point at it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; } // int unsigned

        [JsonProperty]
        [Column(Name = "course")]
        public int Course { get; set; } // tinyint(4)

        [JsonProperty]
        [Column(Name = "is_discountable")]
        public sbyte? IsDiscountable { get; set; } // tinyint

        private decimal _Discount;
        [JsonProperty]
        [Column(Name = "discount")]
        public decimal Discount { get => _Discount; set => _Discount = value; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "discount_tag", DbType = "varchar(245)")]
        public string DiscountTag { get; set; } // varchar(245)

        /// <summary>
        /// Menu item reference, distinct from Id: several order lines for the same dish share this
        /// value, and the ITP navigation joins on it, so those lines load the same printer rows.
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; } // int unsigned

        [JsonProperty]
        [Column(Name = "item_name", DbType = "varchar(145)")]
        public string ItemName { get; set; } // varchar(145)

        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "item_type", DbType = "tinyint")]
        public sbyte? ItemType { get; set; } // tinyint

        /// <summary>
        /// 1=> grid,2=> list
        /// </summary>        
        [JsonProperty]
        [Column(Name = "item_style")]
        public byte ItemStyle { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "menu_type", DbType = "int unsigned")]
        public uint? MenuType { get; set; } // int unsigned

        [JsonProperty]
        [Column(Name = "kds_status", DbType = "tinyint")]
        public byte? KdsStatus { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "printer", DbType = "varchar(45)")]
        public string Printer { get; set; } // varchar(45)

        [JsonProperty]
        [Column(Name = "togo", DbType = "tinyint")]
        public byte? Togo { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; } // varchar(245)

        /// <summary>
        /// Owning order's id, kept as a plain column; no navigation to the order is declared on
        /// this class.
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; } // int unsigned

        private decimal _Price;
        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get => _Price; set => _Price = value; } // decimal(10,2)

        private decimal _UnitPrice;
        [JsonProperty]
        [Column(Name = "unit_price")]
        public decimal UnitPrice { get => _UnitPrice; set => _UnitPrice = value; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "regular_price")]
        public decimal? RegularPrice { get; set; } // decimal(10,2)

        private decimal _Tax;
        [JsonProperty]
        [Column(Name = "tax")]
        public decimal Tax { get => _Tax; set => _Tax = value; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "tax_rate")]
        public decimal? TaxRate { get; set; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; } // int

        [JsonProperty]
        [Column(Name = "scheduled_send", DbType = "tinyint")]
        public sbyte ScheduledSend { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "scheduled_time", DbType = "timestamp")]
        public DateTime? ScheduledTime { get; set; } // timestamp

        [JsonProperty]
        [Column(Name = "seat", DbType = "int")]
        public int? Seat { get; set; } // int

        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint?  Sort { get; set; } // int unsigned

        private decimal _Total;
        [JsonProperty]
        [Column(Name = "total")]
        public decimal Total { get => _Total; set => _Total = value; } // decimal(10,2)

        [JsonProperty]
        [Column(Name = "underline", DbType = "tinyint")]
        public byte? Underline { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "tax_include")]
        public sbyte? TaxInclude { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "force_modify")]
        public sbyte ForceModify { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "is_ebt")]
        public sbyte IsEBT { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "is_tax_free")]
        public sbyte IsTaxFree { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } // tinyint

        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; } // int unsigned,标识出餐站点

        [JsonProperty]
        [Column(Name = "transaction_group_id", DbType = "bigint unsigned")]
        public ulong TransactionGroupId { get; set; } // bigint unsigned

        /// <summary>
        /// Unlike the additionals table, this is a non-nullable DateTime, so an unsaved instance
        /// holds DateTime.MinValue rather than null. ServerTime and CanUpdate = false make the
        /// database stamp it on insert and keep it out of updates.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; } // timestamp

        /// <summary>
        /// Also non-nullable and stamped from the database clock, with updates allowed to rewrite
        /// it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; } // timestamp

        /// <summary>
        /// IsIgnore keeps this out of every SQL statement; it stays null after a query unless other
        /// code assigns it, but it is serialized when present.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// One-to-many navigation: nameof passes just "ParentId", which FreeSql resolves on
        /// OrderItemAdditionals and matches to this Id. For a line with Id 42, a query that
        /// includes this navigation fills the list with all additional rows whose parent_id is 42.
        /// Without that include, the list stays null.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(OrderItemAdditionals.ParentId))]
        public List<OrderItemAdditionals> Additionals { get; set; }

        /// <summary>
        /// The join key is MenuItemToPrinters.ItemId, matched against this line's ItemId.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(MenuItemToPrinters.ItemId), TempPrimary = nameof(ItemId))]
        public List<MenuItemToPrinters> ITP { get; set; }


        /// <summary>
        /// spilt
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(OrderSplitItemLists.OrderItemId))]
        public OrderSplitItemLists OrderSplitItemList { get; set; }
    }
}
