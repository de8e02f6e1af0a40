/*
 * Maps a row of setting_lottery_history, a ledger holding the amount moved, the balance after it,
 * the payee, notes, status, direction, operator, station and order id. Amount and Balance are
 * Decimal and start at 0. Status starts at 1 and Type at null, so a row saved without Type has no
 * stored direction. Unlike the cash ledger, both timestamps here are nullable DateTime values.
 */
using Newtonsoft.Json;
using System;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Its columns match SettingCashHistory one for one, yet the two classes share no base type, so
    /// a column added to one is not present in the other.
    /// </summary>
    [TableAttribute(Name = "setting_lottery_history")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingLotteryHistory
    {
        /// <summary>
        /// Identity primary key generated by the database; the unsigned int column matches UInt32,
        /// so ids above Int32.MaxValue still fit.
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsIdentity = true, IsPrimary = true), JsonProperty]
        public UInt32 Id { get; set; }

        /// <summary>
        /// 流水额
        /// </summary>
        [ColumnAttribute(Name = "amount"), JsonProperty]
        public Decimal Amount { get; set; } = 0m;

        /// <summary>
        /// 结余金额
        /// </summary>
        [ColumnAttribute(Name = "balance"), JsonProperty]
        public Decimal Balance { get; set; } = 0m;

        /// <summary>
        /// 付给谁
        /// </summary>
        [ColumnAttribute(Name = "payto", DbType = "varchar(245)"), JsonProperty]
        public String PayTo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [ColumnAttribute(Name = "notes", DbType = "varchar(245)"), JsonProperty]
        public String Notes { get; set; }

        /// <summary>
        /// 0(暂存) | 1(完成) 
        /// </summary>
        [ColumnAttribute(Name = "status", DbType = "tinyint"), JsonProperty]
        public SByte Status { get; set; } = 1;

        /// <summary>
        /// 0(存入) | 1(支出) 
        /// </summary>
        [ColumnAttribute(Name = "type", DbType = "tinyint"), JsonProperty]
        public SByte? Type { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        [ColumnAttribute(Name = "operator_id", DbType = "int unsigned"), JsonProperty]
        public UInt32 OperatorId { get; set; } = 0;

        /// <summary>
        /// 工作站
        /// </summary>
        [ColumnAttribute(Name = "station_id", DbType = "int unsigned"), JsonProperty]
        public UInt32 StationId { get; set; } = 0;

        /// <summary>
        /// 订单号
        /// </summary>
        [ColumnAttribute(Name = "transaction_group_id", DbType = "bigint unsigned"), JsonProperty]
        public UInt64 TransactionGroupId { get; set; } = 0;

        /// <summary>
        /// created_at
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local), JsonProperty]
        public DateTime? CreatedAt { get; set; }
    
        /// <summary>
        /// updated_at
        /// </summary>
        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local), JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
