/*
 * Maps the setting_config_lists table as a FreeSql entity. Each row groups config option rows,
 * which are reached through OptionList.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// 配置分类表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_config_lists")]
    public class SettingConfigLists
    {



        public SettingConfigLists() { }

        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true, DbType = "int unsigned")]
        public uint Id { get; set; }


        [JsonProperty]
        [Column(Name = "section", DbType = "varchar(45)")]
        public string? Section { get; set; }


        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string? Title { get; set; }


        [JsonProperty]
        [Column(Name = "sort")]
        public int Sort { get; set; }


        /// <summary>
        /// This is a one-to-many navigation with no column of its own: FreeSql fills it with
        /// SettingConfigOptions rows whose ParentId equals this Id, and only when a query loads it,
        /// for example with IncludeMany.
        /// </summary>
        [JsonProperty]
        [Navigate("ParentId")]
        public List<SettingConfigOptions> OptionList { get; set; }


    }
}
