/*
 * Maps the setting_tickets row, which holds an unsigned current number and starting number, two
 * timestamps and a crossing flag. No column is ServerTime-marked or nullable, so callers must set
 * ResetTime and BatchTime themselves; an unset DateTime is DateTime.MinValue.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// All six properties carry JsonProperty, so opt-in serialization emits every one of them.
    /// IsCrossing starts at 0 for tickets created in code.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "setting_tickets")]
    public class SettingTickets
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 当前号码
        /// </summary>
        [JsonProperty, Column(Name = "current_number", DbType = "int unsigned")]
        public uint CurrentNumber { get; set; }

        /// <summary>
        /// 起始号码
        /// </summary>
        [JsonProperty, Column(Name = "init_number", DbType = "int unsigned")]
        public uint InitNumber { get; set; }
        /// <summary>
        /// 清零时间
        /// </summary>
        [JsonProperty, Column(Name = "reset_time", DbType = "timestamp")]
        public DateTime ResetTime { get; set; }

        /// <summary>
        /// 当班开始时间
        /// </summary>
        [JsonProperty, Column(Name = "batch_time", DbType = "timestamp")]
        public DateTime BatchTime { get; set; }

        /// <summary>
        /// 跨天清日
        /// </summary>
        [JsonProperty, Column(Name = "is_crossing", DbType = "tinyint")]
        public sbyte IsCrossing { get; set; } = 0;
    }
}
