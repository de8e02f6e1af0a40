/*
 * Maps one row of the order_lists table to an object that FreeSql reads and writes and
 * Newtonsoft.Json serializes, with each column bound to a property by attribute. The row holds
 * money amounts, flags, timestamps and references to a customer, table and station. The three
 * navigation properties at the end let FreeSql load the order's payments and items from their own
 * tables by matching their OrderId to this Id. They are not virtual, so FreeSql cannot lazy-load
 * them; they stay null unless a query includes them.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// OptIn serializes only members marked [JsonProperty]. Every member here carries it, so the
    /// whole row goes into JSON, along with any navigations that were loaded.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_lists")]
    public class OrderLists
    {
        /// <summary>
        /// The database assigns this identity key on insert, so it is 0 on a new object until the
        /// row is saved. OrderPayment, Payments and Items all join on it.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        /// <summary>
        /// Decimal columns that give no DbType take FreeSql's default decimal mapping for the
        /// database in use.
        /// </summary>
        [JsonProperty, Column(Name = "cdp")]
        public decimal Cdp { get; set; } = 0;
        /// <summary>
        /// Both times are nullable, so a NULL column reads back as null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty, Column(Name = "check_in", DbType = "datetime")]
        public DateTime? CheckIn { get; set; }
        [JsonProperty, Column(Name = "check_out", DbType = "datetime")]
        public DateTime? CheckOut { get; set; }
        /// <summary>
        /// Nullable, so an order can exist without a customer id. The tag and address are stored on
        /// this row beside it rather than read through it.
        /// </summary>
        [JsonProperty, Column(Name = "customer_id", DbType = "int unsigned")]
        public uint? CustomerId { get; set; }
        [JsonProperty, Column(Name = "customer_tag", DbType = "varchar(45)")]
        public string? CustomerTag { get; set; }
        [JsonProperty, Column(Name = "customer_address", DbType = "varchar(245)")]
        public string? CustomerAddress { get; set; }
        [JsonProperty, Column(Name = "notes")]
        public string Notes { get; set; }
        [JsonProperty, Column(Name = "private_notes")]
        public string? PrivateNotes { get; set; }
        [JsonProperty, Column(Name = "estimate", DbType = "varchar(245)")]
        public string? Estimate { get; set; }
        [JsonProperty, Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }
        [JsonProperty, Column(Name = "driver", DbType = "int")]
        public UInt64 Driver { get; set; }
        [JsonProperty, Column(Name = "order_type", DbType = "smallint")]
        public short OrderType { get; set; }
        [JsonProperty, Column(Name = "order_type_with_tax", DbType = "tinyint")]
        public sbyte OrderTypeWithTax { get; set; } = 0;
        [JsonProperty, Column(Name = "platform", DbType = "int unsigned")]
        public uint? Platform { get; set; }
        [JsonProperty, Column(Name = "seats", DbType = "smallint")]
        public short? Seats { get; set; }
        [JsonProperty, Column(Name = "server_tag", DbType = "varchar(45)")]
        public string? ServerTag { get; set; }
        [JsonProperty, Column(Name = "delivery_fee")]
        public decimal DeliveryFee { get; set; } = 0;
        [JsonProperty, Column(Name = "service_fee")]
        public decimal ServiceFee { get; set; } = 0;
        /// <summary>
        /// The tinyint columns map to sbyte, so each of these values must fit in -128 to 127.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 0;
        [JsonProperty, Column(Name = "send_status", DbType = "tinyint")]
        public sbyte SendStatus { get; set; } = 0;
        [JsonProperty, Column(Name = "payment_status", DbType = "tinyint")]
        public sbyte PaymentStatus { get; set; } = 0;
        [JsonProperty, Column(Name = "ebt_item_total")]
        public decimal EbtItemTotal { get; set; } = 0;
        [JsonProperty, Column(Name = "ebt_paid")]
        public decimal EbtPaid { get; set; } = 0;
        [JsonProperty, Column(Name = "duty_free", DbType = "tinyint")]
        public sbyte DutyFree { get; set; } = 0;
        [JsonProperty, Column(Name = "ebt_total")]
        public decimal EbtTotal { get; set; } = 0;
        [JsonProperty, Column(Name = "subtotal")]
        public decimal Subtotal { get; set; } = 0;
        [JsonProperty, Column(Name = "table_id", DbType = "int unsigned")]
        public uint? TableId { get; set; }
        [JsonProperty, Column(Name = "table_tag", DbType = "varchar(45)")]
        public string? TableTag { get; set; }
        [JsonProperty, Column(Name = "zone", DbType = "int")]
        public int? Zone { get; set; }
        [JsonProperty, Column(Name = "tax")]
        public decimal Tax { get; set; } = 0;
        [JsonProperty, Column(Name = "adjust_fee")]
        public decimal AdjustFee { get; set; }
        [JsonProperty, Column(Name = "ticket_num", DbType = "varchar(245)")]
        public string? TicketNum { get; set; }
        [JsonProperty, Column(Name = "tips")]
        public decimal Tips { get; set; } = 0;
        [JsonProperty, Column(Name = "gratuity")]
        public decimal Gratuity { get; set; } = 0;
        [JsonProperty, Column(Name = "is_manual_gratuity", DbType = "tinyint")]
        public sbyte IsManualGratuity { get; set; } = 0;
        [JsonProperty, Column(Name = "total")]
        public decimal Total { get; set; } = 0;
        [JsonProperty, Column(Name = "order_discount")]
        public decimal OrderDiscount { get; set; } = 0;
        [JsonProperty, Column(Name = "order_discount_tag", DbType = "varchar(245)")]
        public string? OrderDiscountTag { get; set; }
        [JsonProperty, Column(Name = "item_discount")]
        public decimal ItemDiscount { get; set; } = 0;
        [JsonProperty, Column(Name = "station", DbType = "varchar(45)")]
        public string? Station { get; set; }
        [JsonProperty, Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; }
        [JsonProperty, Column(Name = "is_split", DbType = "tinyint")]
        public sbyte IsSplit { get; set; } = 0;
        [JsonProperty, Column(Name = "print", DbType = "tinyint")]
        public sbyte Print { get; set; } = 0;
        [JsonProperty, Column(Name = "checklist", DbType = "tinyint")]
        public sbyte Checklist { get; set; }
        [JsonProperty, Column(Name = "packer", DbType = "tinyint")]
        public sbyte Packer { get; set; } = 0;
        /// <summary>
        /// FreeSql fills this with local server time on insert. CanUpdate = false leaves it out of
        /// UPDATE statements, so FreeSql updates keep the first value.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// FreeSql stamps local server time here on insert and again on each update.
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Stored as text of up to 20 characters, and new orders start with the string "0". Code
        /// testing it must therefore compare strings, not numbers.
        /// </summary>
        [JsonProperty, Column(Name = "locked", DbType = "varchar(20)")]
        public string Locked { get; set; } = "0";

        [JsonProperty, Column(Name = "payment_method", DbType = "smallint")]
        public short PaymentMethod { get; set; } = 0;

        [JsonProperty, Column(Name = "card_number", DbType = "varchar(45)")]
        public string? CardNumber { get; set; }
    
        /// <summary>
        /// TempPrimary makes this one-to-one navigation match this order's Id against
        /// OrderPayments.OrderId instead of the payment's primary key. It describes a single
        /// payment, while Payments holds every payment with that OrderId.
        /// </summary>
        [JsonProperty, Navigate(nameof(Id), TempPrimary = nameof(OrderPayments.OrderId))]
        public OrderPayments OrderPayment { get; set; }
        /// <summary>
        /// One-to-many: when a query includes it, FreeSql fills the list with every order_payments
        /// row whose OrderId equals this Id.
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderPayments.OrderId))]
        public List<OrderPayments> Payments { get; set; }
        /// <summary>
        /// Filled the same way from OrderItems rows whose OrderId equals this Id.
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderItems.OrderId))]
        public List<OrderItems> Items { get; set; }
    }
}
