/*
 * Maps one platform_lists row for FreeSql, with Id an auto-increment key, and for Json.NET in
 * opt-in mode, which writes only members marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// An ordering platform; OrderLists.Platform holds its Id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "platform_lists")]
    public class PlatformLists
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }
    }
}
