using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Modifier Items
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "modify_items")]
    public class ModifyItems
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// bg_color
        /// </summary>
        [JsonProperty]
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }

        /// <summary>
        /// category_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "category_id")]
        public uint? CategoryId { get; set; }

        /// <summary>
        /// description
        /// </summary>
        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }

        /// <summary>
        /// item_type
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_type")]
        public sbyte? ItemType { get; set; }

        /// <summary>
        /// discountable
        /// </summary>
        [JsonProperty]
        [Column(Name = "discountable", DbType = "tinyint(4)")]
        public sbyte? Discountable { get; set; }

        /// <summary>
        /// font_color
        /// </summary>
        [JsonProperty]
        [Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }

        /// <summary>
        /// font_size
        /// </summary>
        [JsonProperty]
        [Column(Name = "font_size", DbType = "varchar(45)")]
        public string FontSize { get; set; }

        /// <summary>
        /// font_weight
        /// </summary>
        [JsonProperty]
        [Column(Name = "font_weight", DbType = "varchar(45)")]
        public string FontWeight { get; set; }

        /// <summary>
        /// icon
        /// </summary>
        [JsonProperty]
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// price
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// print
        /// </summary>
        [JsonProperty]
        [Column(Name = "print", DbType = "tinyint(4)")]
        public sbyte? Print { get; set; }

        /// <summary>
        /// sort
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint? Sort { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// taxable
        /// </summary>
        [JsonProperty]
        [Column(Name = "taxable", DbType = "tinyint(4)")]
        public sbyte? Taxable { get; set; }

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
        /// 方便打印机，不需要转换直接封包,Obj Object Of Printer CutPaper
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public object ItemToPrinter { get; set; } = null;

        /// <summary>
        /// 状态，标记选中
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public sbyte? Selected { get; set; }

        /// <summary>
        /// 多語言merge後的sort
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public uint? MSort { get; set; }

        /// <summary>
        /// 打印列表
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<SettingPrinterLists> Printers { get; set; }

        /// <summary>
        /// item to printer
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ModifyItemToPrinters.ItemId))]
        public List<ModifyItemToPrinters> ITP { get; set; }

        /// <summary>
        /// language
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(LanguageList.RefId))]
        public List<LanguageList> Language { get; set; }
    }

    /// <summary>
    /// modify_item_to_printers
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "modify_item_to_printers")]
    public class ModifyItemToPrinters
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// item_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id")]
        public uint ItemId { get; set; }

        /// <summary>
        /// printer_id
        /// </summary>
        [JsonProperty]
        [Column(Name = "printer_id")]
        public uint PrinterId { get; set; }

        /// <summary>
        /// sort
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public uint Sort { get; set; }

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
        /// printer
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(PrinterId))]
        public SettingPrinterLists Printer { get; set; }

        /// <summary>
        /// printers
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(PrinterId))]
        public List<SettingPrinterLists> PrinterLists { get; set; }
    }
}
