/*
 * Maps a row of setting_distance_fee, a price for a distance band bounded by Start and End. Every
 * value column is nullable, so a band may be stored with a bound, the price or the status missing.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;
namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Start and End use the float column type and Single, so band bounds are approximate binary
    /// values, while Price is exact Decimal.
    /// </summary>
    [TableAttribute(Name = "setting_distance_fee")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingDistanceFee
    {
        /// <summary>
        /// id
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int", IsIdentity = true, IsPrimary = true), JsonProperty]
        public Int32 Id { get; set; }
      
        /// <summary>
        /// start
        /// </summary>
        [ColumnAttribute(Name = "start", DbType = "float"), JsonProperty]
        public Single? Start { get; set; }

        /// <summary>
        /// end
        /// </summary>
        [ColumnAttribute(Name = "end", DbType = "float"), JsonProperty]
        public Single? End { get; set; }
       
        /// <summary>
        /// price
        /// </summary>
        [ColumnAttribute(Name = "price"), JsonProperty]
        public Decimal? Price { get; set; }
        
        /// <summary>
        /// status
        /// </summary>
        [ColumnAttribute(Name = "status"), JsonProperty]
        public SByte? Status { get; set; }
    }
}
