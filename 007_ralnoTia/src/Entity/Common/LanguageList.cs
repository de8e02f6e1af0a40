using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// A translation of one menu object: RefId is the object's id and FormSlug its kind
    /// (FormSlug.Types / LangGroupType), Language the language and Value the translated text.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "language_lists")]
    public class LanguageList
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "ref_id")]
        public uint RefId { get; set; }

        [JsonProperty]
        [Column(Name = "form_slug", DbType = "tinyint unsigned")]
        public byte FormSlug { get; set; }

        [JsonProperty]
        [Column(Name = "language", DbType = "varchar(45)")]
        public string Language { get; set; }

        [JsonProperty]
        [Column(Name = "value", DbType = "varchar(245)")]
        public string Value { get; set; }
    }
}
