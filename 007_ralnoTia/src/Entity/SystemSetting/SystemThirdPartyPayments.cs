/*
 * Maps a row of system_third_party_payments, a titled payment provider entry with an api string,
 * short notes, a parameters text and a status. Unlike most tables here, it has no timestamp
 * columns.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// Parameters uses a text column, so its settings are stored as one unparsed string and any
    /// structure inside it is up to the code that reads it; Notes is limited to 45 characters.
    /// </summary>
    [TableAttribute(Name = "system_third_party_payments")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemThirdPartyPayments
    {
        /// <summary>
        /// id
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }
       
        /// <summary>
        /// api
        /// </summary>
        [ColumnAttribute(Name = "api", DbType = "varchar(245)"), JsonProperty]
        public String Api { get; set; }
        
        /// <summary>
        /// 简介
        /// </summary>
        [ColumnAttribute(Name = "notes", DbType = "varchar(45)"), JsonProperty]
        public String Notes { get; set; }
        
        /// <summary>
        /// 设置参数
        /// </summary>
        [ColumnAttribute(Name = "parameters", DbType = "text"), JsonProperty]
        public String Parameters { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [ColumnAttribute(Name = "status", DbType = "tinyint"), JsonProperty]
        public SByte? Status { get; set; }
        
        /// <summary>
        /// title
        /// </summary>
        [ColumnAttribute(Name = "title", DbType = "varchar(45)"), JsonProperty]
        public String Title { get; set; }
    }
}
