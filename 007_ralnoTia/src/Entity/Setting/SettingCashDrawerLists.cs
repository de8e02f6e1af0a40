/*
 * Maps one row of the setting_cash_drawer_lists table for FreeSql and shapes its JSON through
 * Newtonsoft. With opt-in serialization, only properties marked JsonProperty are written, and here
 * that is every mapped column.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 钱箱表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_cash_drawer_lists")]
    public class SettingCashDrawerLists
    {

        /// <summary>
        /// The parameterless constructor lets FreeSql and Json.NET create an empty instance before
        /// they fill its properties.
        /// </summary>
        public SettingCashDrawerLists() { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "device_model", DbType = "varchar(45)")]
        public string? DeviceModel { get; set; }


        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }


        /// <summary>
        /// The column's database type is json, but the entity keeps it as raw text; nothing here
        /// parses or checks it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "permission", DbType = "json")]
        public string? Permission { get; set; }


        /// <summary>
        /// This is a plain nullable unsigned integer column with no navigation, so no related
        /// object is loaded with the drawer.
        /// </summary>
        [JsonProperty]
        [Column(Name = "printer")]
        public uint? Printer { get; set; }


        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }


        /// <summary>
        /// CanUpdate false leaves created_at out of updates, and ServerTime fills both timestamps
        /// from the database clock.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }



    }
}
