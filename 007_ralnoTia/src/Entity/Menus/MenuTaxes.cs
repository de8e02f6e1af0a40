/*
 * Maps one row of the menu_taxes table for FreeSql. Opt-in JSON serialization means only
 * properties marked JsonProperty are read or written, and every property here is marked.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// A menu tax, written by the batch tax route.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_taxes")]
    public class MenuTaxes
    {
        /// <summary>
        /// IsIdentity lets the database assign the id on insert, so a new entity can leave it 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "type")]
        public uint Type { get; set; }

        [JsonProperty]
        [Column(Name = "method")]
        public uint Method { get; set; }

        /// <summary>
        /// Declared as uint, so it cannot hold a fraction or a negative number.
        /// </summary>
        [JsonProperty]
        [Column(Name = "value")]
        public uint Value { get; set; }

        [JsonProperty]
        [Column(Name = "is_global")]
        public int IsGlobal { get; set; }

        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public uint Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public int Status { get; set; }
    }
}
