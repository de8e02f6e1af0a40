/*
 * Maps one split of an order, a sub-bill with its own money breakdown, to the order_splits table
 * for FreeSql and to JSON through Newtonsoft's opt-in mode. OrderId points back to the parent
 * order, and SplitItemLists gathers the item rows whose SplitId matches this split. Every money
 * column is a non-nullable decimal that starts at 0, so a newly built split shows zero amounts
 * rather than nulls. The class only holds these figures: Total is not computed here from Subtotal,
 * tax, fees, tips or discounts. Status and OrderTypeWithTax also start at 0, which is the "no tax"
 * type described on that field.
 */
using FreeSql.DataAnnotations;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 子訂單拆分記錄
    /// </summary>
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn), Table(Name = "order_splits")]
    public class OrderSplitLists
    {
        /// <summary>
        /// Auto-increment primary key assigned on insert. It is also the value that SplitItemLists
        /// matches against the child rows' SplitId.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 訂單號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; } = 0;

        /// <summary>
        /// 訂單類型
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_type", DbType = "smallint")]
        public short OrderType { get; set; }

        /// <summary>
        /// 訂單狀態
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 0;

        /// <summary>
        /// 訂單金額(子訂單時使用)
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// 顧客
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "customer_id", DbType = "int unsigned")]
        public uint? CustomerId { get; set; }
        /// <summary>
        /// 車單號
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "customer_tag", DbType = "varchar(45)")]
        public string CustomerTag { get; set; }
        /// <summary>
        /// 送達地址
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "customer_address", DbType = "varchar(245)")]
        public string CustomerAddress { get; set; }
        /// <summary>
        /// 小計
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "subtotal")]
        public decimal Subtotal { get; set; } = 0;
        /// <summary>
        /// 調整金額
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "adjust_fee")]
        public decimal AdjustFee { get; set; } = 0;
        /// <summary>
        /// 帳單總額
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "total")]
        public decimal Total { get; set; } = 0;
        /// <summary>
        /// 帳單來源
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "platform", DbType = "int unsigned")]
        public uint? Platform { get; set; }

        /// <summary>
        /// 帳單折扣
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_discount")]
        public decimal OrderDiscount { get; set; } = 0;

        /// <summary>
        /// 帳單折扣備注
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_discount_tag", DbType = "varchar(245)")]
        public string OrderDiscountTag { get; set; }

        /// <summary>
        /// 菜品折扣
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "item_discount")]
        public decimal ItemDiscount { get; set; } = 0;

        /// <summary>
        /// 子訂單
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "item_split", DbType = "int unsigned")]
        public uint? ItemSplit { get; set; }

        /// <summary>
        /// 稅收
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "tax")]
        public decimal Tax { get; set; } = 0;

        /// <summary>
        /// 調整稅
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "tax_adjust")]
        public decimal TaxAdjust { get; set; } = 0;

        /// <summary>
        /// 配送費
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "delivery_fee")]
        public decimal DeliveryFee { get; set; } = 0;

        /// <summary>
        /// 服務費
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "service_fee")]
        public decimal ServiceFee { get; set; } = 0;

        /// <summary>
        /// 小費
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "tips")]
        public decimal Tips { get; set; } = 0;

        /// <summary>
        /// CDP
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "cdp")]
        public decimal Cdp { get; set; } = 0;

        /// <summary>
        /// 小費
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "gratuity")]
        public decimal Gratuity { get; set; } = 0;

        /// <summary>
        /// 訂單備注
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 拆分小票時產生的小票號(拆分小票時為父訂單訂單號，拆分品項時為預結帳 sn)
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "splited_ticket", DbType = "varchar(45)")]
        public string SplitedTicket { get; set; }

        /// <summary>
        /// 帳單類型 : 沒有稅(0), 有稅(1), 不計算稅(2)
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "order_type_with_tax", DbType = "tinyint")]
        public sbyte OrderTypeWithTax { get; set; } = 0;

        /// <summary>
        /// Filled with the server's local time on insert. CanUpdate = false leaves it untouched by
        /// later updates to the split.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Refreshed with local server time on insert and on each update.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many navigation. FreeSql pairs this split's Id with the SplitId property of
        /// OrderSplitItemLists. It is not a column of order_splits and stays null unless the query
        /// includes it, for example with IncludeMany. Because it carries JsonProperty, a loaded
        /// list is serialized together with the split.
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Navigate("SplitId")]
        public List<OrderSplitItemLists> SplitItemLists { get; set; }

    }
}
