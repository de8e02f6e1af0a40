/*
 * Maps one menu response: OnlineMenuModel carries the success, code, locale and message envelope
 * and a Data object whose lists hold each kind of menu row. Entity rows (groups, categories,
 * items, variants, modifier categories and items, sections, printers, taxes) carry their own id
 * plus merchant_id, store_id and created_at/updated_at. Link rows hold pairs of ids, such as
 * category_id with item_id or item_id with section_id, plus sort and flag columns. Nothing here
 * resolves those ids, and the properties carry no attributes, so each binds under a key spelled
 * like its own name.
 */
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.JsonObject.MenuList
{
    /// <summary>
    /// One list per row kind. Nothing initialises them, so each stays null unless the payload sets
    /// it. Names mix camelCase (storeTaxList, storePrinterList, menuItemToPrinters) and PascalCase
    /// (MenuGroup onward), and renaming any of them changes the key it is read from.
    /// </summary>
    public class Data
    {
        public List<StoreTaxList> storeTaxList { get; set; }
        public List<StorePrinterList> storePrinterList { get; set; }
        public List<MenuItemToPrinter> menuItemToPrinters { get; set; }
        public List<MenuGroup> MenuGroup { get; set; }
        public List<MenuCategory> MenuCategory { get; set; }
        public List<MenuItem> MenuItem { get; set; }
        public List<MenuItemVariant> MenuItemVariants { get; set; }
        public List<MenuModifyCategory> MenuModifyCategory { get; set; }
        public List<MenuModifyItem> MenuModifyItem { get; set; }
        public List<MenuSection> MenuSection { get; set; }
        public List<MenuCategoryToItem> MenuCategoryToItem { get; set; }
        public List<MenuCategoryToModify> MenuCategoryToModify { get; set; }
        public List<MenuItemToModify> MenuItemToModify { get; set; }
        public List<MenuItemToSection> MenuItemToSection { get; set; }
        public List<MenuSectionItem> MenuSectionItem { get; set; }
        public List<MenuSectionModify> MenuSectionModify { get; set; }
    }

    public class MenuCategory
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int ref_id { get; set; }
        /// <summary>
        /// Unlike the signed int ids, group_id is a nullable uint, so it takes null but cannot hold
        /// a negative value.
        /// </summary>
        public uint? group_id { get; set; }
        public string name { get; set; }
        public int? sort { get; set; }
        public short? is_dining_time_display { get; set; }
        public string description { get; set; }
        /// <summary>
        /// A non-nullable sbyte, so it holds -128 to 127 and reads 0 when unset, whereas MenuGroup
        /// and MenuItem allow a null status.
        /// </summary>
        public sbyte status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuCategoryToItem
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int category_id { get; set; }
        public int item_id { get; set; }
        /// <summary>
        /// A plain int, so an unset sort reads as 0 and ties with an explicit 0.
        /// </summary>
        public int sort { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// Same pairing shape for category_id and modify_id, with an optional selected flag; sort is
    /// nullable here, so readers must tell null from 0.
    /// </summary>
    public class MenuCategoryToModify
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int category_id { get; set; }
        public int modify_id { get; set; }
        public short? selected { get; set; }
        public int? sort { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuGroup
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public string name { get; set; }
        public int? sort { get; set; }
        public short? is_dining_time_display { get; set; }
        public sbyte? status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuItem
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public int? menu_type { get; set; }
        /// <summary>
        /// item_type is a non-nullable byte (0 to 255), unlike the nullable flag columns around it.
        /// </summary>
        public byte item_type { get; set; }
        public int? sort { get; set; }
        /// <summary>
        /// tax is kept as a string and is_taxable as a separate nullable byte, so any rate
        /// arithmetic needs parsing first.
        /// </summary>
        public string tax { get; set; }
        public byte? is_taxable { get; set; }
        public sbyte? has_variants { get; set; }
        public short? spicy { get; set; }
        public short? is_recommend { get; set; }
        public string icon { get; set; }
        /// <summary>
        /// Typed object, so it receives whatever JSON value arrives rather than a fixed type.
        /// </summary>
        public object description { get; set; }
        public short? is_inventory { get; set; }
        public int? quantity { get; set; }
        public short? out_of_stock { get; set; }
        public sbyte? status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// Mirrors MenuCategoryToModify but is keyed by item_id instead of category_id.
    /// </summary>
    public class MenuItemToModify
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int item_id { get; set; }
        public int modify_id { get; set; }
        public short? selected { get; set; }
        public int? sort { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuItemToSection
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int item_id { get; set; }
        public int section_id { get; set; }
        /// <summary>
        /// Optional bounds; nothing in this class checks that min does not exceed max, so any range
        /// arrives as sent.
        /// </summary>
        public int? min { get; set; }
        public int? max { get; set; }
        public short? is_duplicate { get; set; }
        public short? is_multiple_select { get; set; }
        public int sort { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuItemVariant
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public int item_id { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public int sort { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuModifyCategory
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// sort is object here rather than int?, so it must be cast or converted before any
        /// ordering.
        /// </summary>
        public object sort { get; set; }
        public short status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuModifyItem
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        /// <summary>
        /// category_id is uint while the id fields are int, so matching it against an id needs a
        /// conversion.
        /// </summary>
        public uint category_id { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public int? sort { get; set; }
        public short? status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class MenuSection
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public string name { get; set; }
        public int sort { get; set; }
        public string notes { get; set; }
        public short status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// Same columns as MenuSectionModify: an item_id and section_id pair with a decimal price and a
    /// nullable price_active flag.
    /// </summary>
    public class MenuSectionItem
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int item_id { get; set; }
        public int section_id { get; set; }
        public decimal price { get; set; }
        public short? price_active { get; set; }
        public int sort { get; set; }
        public short? status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// Shaped exactly like MenuSectionItem, but a separate type, so a change to one does not carry
    /// over to the other.
    /// </summary>
    public class MenuSectionModify
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int item_id { get; set; }
        public int section_id { get; set; }
        public decimal price { get; set; }
        public short? price_active { get; set; }
        public int sort { get; set; }
        public short? status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }

    public class StorePrinterList
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public string name { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }
    /// <summary>
    /// Pairs item_id with printer_id, with its own ref_id and a non-null sort.
    /// </summary>
    public class MenuItemToPrinter
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public int item_id { get; set; }
        public int printer_id { get; set; }
        public int sort { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }
    public class StoreTaxList
    {
        public int id { get; set; }
        public int merchant_id { get; set; }
        public int store_id { get; set; }
        public int? ref_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// A string, as in MenuItem.tax, so numeric use needs parsing.
        /// </summary>
        public string tax { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
    }
    /// <summary>
    /// data holds the menu lists and stays null if the response sets none.
    /// </summary>
    public class OnlineMenuModel
    {
        public bool success { get; set; }
        public int code { get; set; }
        public string locale { get; set; }
        public string message { get; set; }
        public Data data { get; set; }
    }
}
