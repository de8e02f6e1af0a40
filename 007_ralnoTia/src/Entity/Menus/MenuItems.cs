/*
 * Maps one row of menu_items, the main record for a menu entry, to FreeSql and opt-in JSON. Flags
 * are stored as small signed or unsigned bytes, some nullable and some defaulted to 0. Display
 * settings such as colours and font values are kept as strings. Related data hangs off the item
 * through navigation members: join rows keyed by ItemId, its variants, its supplier and its
 * translations. None of these is a column, and each is filled only when a FreeSql query loads it.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Retail.Entity;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_items")]
    public class MenuItems
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }
        [JsonProperty]
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }
        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }
        /// <summary>
        /// Unlike most sbyte fields here, IsOnline is not nullable, so an item built in code
        /// carries 0 unless it is set.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_online")]
        public sbyte IsOnline { get; set; }
        [JsonProperty]
        [Column(Name = "is_discountable")]
        public sbyte? IsDiscountable { get; set; }
        [JsonProperty]
        [Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }
        [JsonProperty]
        [Column(Name = "font_size", DbType = "varchar(45)")]
        public string FontSize { get; set; }
        [JsonProperty]
        [Column(Name = "font_weight", DbType = "varchar(45)")]
        public string FontWeight { get; set; }
        [JsonProperty]
        [Column(Name = "has_variants", DbType = "tinyint(4)")]
        public sbyte? HasVariants { get; set; }
        [JsonProperty]
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }
        [JsonProperty]
        [Column(Name = "item_code", DbType = "varchar(45)")]
        public string ItemCode { get; set; }
        [JsonProperty]
        [Column(Name = "item_type")]
        public byte? ItemType { get; set; }
        [JsonProperty]
        [Column(Name = "is_modifiable")]
        public sbyte? Modifiable { get; set; }
        /// <summary>
        /// The column type makes the price unsigned with two decimals, while Cost below is declared
        /// without unsigned, so only Cost's column accepts negative values.
        /// </summary>
        [JsonProperty]
        [Column(Name = "price", DbType = "decimal(10,2) unsigned")]
        public decimal? Price { get; set; }
        [JsonProperty]    
        [Column(Name = "cost", DbType = "decimal(10,2)")]    
        public decimal? Cost { get; set; }  
        [JsonProperty]
        [Column(Name = "recommend")]
        public sbyte? Recommend { get; set; }
        [JsonProperty]
        [Column(Name = "short_words", DbType = "varchar(45)")]
        public string ShortWords { get; set; }
        /// <summary>
        /// The property is SupplierId but the column is named supplier; this is the key the
        /// Supplier navigation below follows into BoardSuppliers.
        /// </summary>
        [JsonProperty]
        [Column(Name = "supplier")]
        public int? SupplierId { get; set; }
        [JsonProperty]
        [Navigate(nameof(SupplierId))]
        public BoardSuppliers Supplier { get; set; }
        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
        [JsonProperty]
        [Column(Name = "spicy")]
        public sbyte? Spicy { get; set; }
        [JsonProperty]
        [Column(Name = "out_of_stock")]
        public sbyte? OutOfStock { get; set; }
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }
        [JsonProperty]
        [Column(Name = "tare")]
        public int? Tare { get; set; }
        /// <summary>
        /// Tax is kept as a string, separate from the byte fields Taxable and IsTaxFree below.
        /// </summary>
        [JsonProperty]
        [Column(Name = "tax")]
        public string Tax { get; set; }
        [JsonProperty]
        [Column(Name = "is_taxable")]
        public byte? Taxable { get; set; }
        /// <summary>
        /// Defaults to 0, so a new item is written with type 0 unless the caller sets it; ItemStyle
        /// below works the same way.
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "item_style")]
        public byte ItemStyle { get; set; } = 0;
        /// <summary>
        /// These three lists name Id, the item's own primary key, as their key, unlike the
        /// ItemId-keyed lists that follow.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<ModifyItems> Modifies { get; set; }
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<MenuSections> Sections { get; set; }
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<SettingPrinterLists> Printers { get; set; }
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToHappyHour> HappyHour { get; set; }
        /// <summary>
        /// Join rows from MenuCategoriesToItems whose ItemId equals this item's Id; ITP, ITM and
        /// ITS below work the same way for printers, modifies and sections.
        /// </summary>
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuCategoriesToItems> ITC { get; set; }
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToPrinters> ITP { get; set; }
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToModifies> ITM { get; set; }
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToSections> ITS { get; set; }
        /// <summary>
        /// Variants matched by MenuItemVariants.ItemId; HasVariants above is a separate stored
        /// column and is not derived from this list.
        /// </summary>
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemVariants> VariantLists { get; set; }
        /// <summary>
        /// Nullable but initialised to 0, so a new instance writes 0 rather than NULL unless it is
        /// explicitly set to null.
        /// </summary>
        [JsonProperty]
        [Column(Name = "menu_type", DbType = "int unsigned")]
        public uint? MenuType { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "is_inventory")]
        public sbyte Inventory { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "is_ebt")]
        public sbyte IsEBT { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "is_check_id")]
        public sbyte IsCheckId { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "quantity")]
        public int Quantity { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "force_modify")]
        public sbyte ForceModify { get; set; } = 0;
        [JsonProperty]
        [Column(Name = "is_tax_free")]
        public sbyte IsTaxFree { get; set; } = 0;
        /// <summary>
        /// Both timestamps here are non-nullable DateTime; FreeSql fills CreatedAt from local
        /// server time on insert, and CanUpdate = false keeps updates from changing it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Translations whose LanguageList.RefId equals this item's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
