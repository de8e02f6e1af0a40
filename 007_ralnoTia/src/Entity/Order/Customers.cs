/*
 * Maps a delivery customer's contact and address details to the customers table through FreeSql,
 * and serializes them with Newtonsoft.Json in opt-in mode, where only JsonProperty members are
 * written. Most fields are nullable strings limited by their varchar length: 45 characters for
 * most, 145 for Email and 245 for Notes. Latitude and longitude are also stored as text, so
 * callers must parse them before doing any arithmetic. ExtraFee is the only money field, and as a
 * non-nullable decimal it reads 0 until it is set.
 */
using FreeSql.DataAnnotations;
using System;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 配送客戶信息
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn), Table(Name = "customers")]
    public class Customers
    {
        /// <summary>
        /// Auto-increment primary key filled by the database on insert. OrderSplitLists.CustomerId
        /// is a uint column of the same width, which can refer to this value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "city", DbType = "varchar(45)")]
        public string City { get; set; }

        /// <summary>
        /// 緯度
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "lat", DbType = "varchar(45)")]
        public string Lat { get; set; }

        /// <summary>
        /// 經度
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "lng", DbType = "varchar(45)")]
        public string Lng { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// EMAIL
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "email", DbType = "varchar(145)")]
        public string Email { get; set; }

        /// <summary>
        /// 门牌号/备注
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "optional", DbType = "varchar(45)")]
        public string Optional { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        /// <summary>
        /// 州
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "state", DbType = "varchar(45)")]
        public string State { get; set; }

        /// <summary>
        /// 街道
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "street", DbType = "varchar(45)")]
        public string Street { get; set; }

        /// <summary>
        /// 街区(zip code)
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "zip", DbType = "varchar(45)")]
        public string Zip { get; set; }

        /// <summary>
        /// 额外费用
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "extra_fee")]
        public decimal ExtraFee { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// Set to the server's local time by FreeSql on insert. CanUpdate = false excludes it from
        /// updates, so editing a customer's address later does not move this timestamp.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Refreshed with local server time on insert and on every update, so it shows the last
        /// time the customer row changed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

    }
}
