/*
 * Maps a row of menu_item_to_printers, a link between an item (ItemId) and a printer setting
 * (PrinterId) with its own sort value, for FreeSql and opt-in JSON. Printer and PrinterLists are
 * navigation members, not columns, and are filled only when a FreeSql query loads them.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_printers")]
    public class MenuItemToPrinters
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        [JsonProperty]
        [Column(Name = "item_id")]
        public uint ItemId { get; set; }
        [JsonProperty]
        [Column(Name = "printer_id")]
        public uint PrinterId { get; set; }
        [JsonProperty]
        [Column(Name = "sort")]
        public uint Sort { get; set; }
        /// <summary>
        /// FreeSql sets this from local server time on insert, and CanUpdate = false leaves it out
        /// of updates, so the creation time is kept.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty]
        [Navigate(nameof(PrinterId))]
        public SettingPrinterLists Printer { get; set; }
        [JsonProperty]
        [Navigate(nameof(PrinterId))]
        public List<SettingPrinterLists> PrinterLists { get; set; }
    }
}
