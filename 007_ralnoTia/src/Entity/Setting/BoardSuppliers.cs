/*
 * Maps a board_suppliers row for FreeSql: an identity id and a name of up to 100 characters, both
 * serialized to JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace Retail.Entity
{
    /// <summary>
    /// A supplier; MenuItems.SupplierId holds its Id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "board_suppliers")]
    public class BoardSuppliers
    {
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(100)")]
        public string Name { get; set; }
    }
}
