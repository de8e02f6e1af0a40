/*
 * Maps an orders response with Newtonsoft.Json, binding each public field to the key named in its
 * JsonProperty attribute. The nesting runs from Orders to Data, whose Values list holds one Value
 * per entry. A Value holds the amount breakdown, the Store, OrderParams, DeliveryInfo and the
 * Order. The Order holds its Item list, and each Item holds its Option list. Value-type fields
 * cannot take JSON null, while nullable and reference fields can.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Models.JsonObject.MenuList;

namespace ralnoTia.Models.JsonObject
{
    /// <summary>
    /// In List&lt;List&gt;, the generic name resolves by argument count to
    /// System.Collections.Generic.List, with this class as the element type.
    /// </summary>
    public class List
    {
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// As object, this holds a JSON string, number or boolean as a boxed primitive and an
        /// object or array as a JObject or JArray.
        /// </summary>
        [JsonProperty("value")]
        public object Value;
    }

    public class CustomFees
    {
        [JsonProperty("total")]
        public decimal Total;

        /// <summary>
        /// Total sits beside these entries and is not computed from them here.
        /// </summary>
        [JsonProperty("list")]
        public List<List> List;
    }

    public class CdpFees
    {
        [JsonProperty("total")]
        public decimal Total;

        /// <summary>
        /// Unlike CustomFees.List this is untyped, so entries arrive as primitives or JTokens.
        /// </summary>
        [JsonProperty("list")]
        public List<object> List;
    }

    public class Store
    {
        [JsonProperty("id")]
        public int Id;

        [JsonProperty("store_name")]
        public string StoreName;

        [JsonProperty("address")]
        public string Address;

        [JsonProperty("optional")]
        public string Optional;

        [JsonProperty("city")]
        public string City;

        [JsonProperty("state")]
        public string State;

        /// <summary>
        /// An int, so the value must be a whole number or numeric string, and leading zeros are
        /// lost.
        /// </summary>
        [JsonProperty("zipcode")]
        public int Zipcode;

        [JsonProperty("phone")]
        public string Phone;
    }

    public class OrderParams
    {
        [JsonProperty("storeId")]
        public string StoreId;

        [JsonProperty("userId")]
        public string UserId;

        [JsonProperty("orderType")]
        public string OrderType;
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("paymentType")]
        public string PaymentType;

        /// <summary>
        /// Zone, Table and Seat are nullable, so null or a missing key leaves them null rather than
        /// 0.
        /// </summary>
        [JsonProperty("zone")]
        public int? Zone;

        [JsonProperty("table")]
        public int? Table;

        [JsonProperty("seat")]
        public short? Seat;

        /// <summary>
        /// A long, so a phone written with spaces or dashes fails conversion.
        /// </summary>
        [JsonProperty("phone")]
        public long Phone;

        /// <summary>
        /// Both schedule times stay strings and are not parsed here.
        /// </summary>
        [JsonProperty("scheduleTime")]
        public string ScheduleTime;

        [JsonProperty("scheduleTimeTZ")]
        public string ScheduleTimeTZ;

        [JsonProperty("notes")]
        public string Notes;

        [JsonProperty("estimate")]
        public string Estimate;
    }

    public class Distance
    {
        [JsonProperty("text")]
        public string Text;

        [JsonProperty("value")]
        public int Value;
    }

    public class Duration
    {
        [JsonProperty("text")]
        public string Text;

        [JsonProperty("value")]
        public int Value;
    }

    public class DeliveryInfo
    {
        [JsonProperty("phone")]
        public string Phone;

        [JsonProperty("user_address")]
        public string UserAddress;

        [JsonProperty("user_address_id")]
        public int UserAddressId;

        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("store_id")]
        public int StoreId;

        [JsonProperty("destination_addresses")]
        public List<string> DestinationAddresses;

        [JsonProperty("origin_addresses")]
        public List<string> OriginAddresses;

        /// <summary>
        /// Distance and Duration each pair a text string with an int value.
        /// </summary>
        [JsonProperty("distance")]
        public Distance Distance;

        [JsonProperty("duration")]
        public Duration Duration;

        [JsonProperty("value")]
        public int Value;

        [JsonProperty("delivery_fee")]
        public decimal DeliveryFee;
    }

    /// <summary>
    /// Shares Item's identity and price fields but adds ParentId and has no tax, notes, status or
    /// nested list, so options go no deeper.
    /// </summary>
    public class Option
    {
        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("store_id")]
        public string StoreId;

        [JsonProperty("parent_id")]
        public int ParentId;

        [JsonProperty("order_id")]
        public int OrderId;

        [JsonProperty("item_id")]
        public int ItemId;

        /// <summary>
        /// An sbyte, so only -128 to 127 fits.
        /// </summary>
        [JsonProperty("item_type")]
        public sbyte ItemType;

        [JsonProperty("item_name")]
        public string ItemName;

        [JsonProperty("price")]
        public decimal Price;

        [JsonProperty("quantity")]
        public int Quantity;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        /// <summary>
        /// A non-nullable DateTime, so a JSON null here fails deserialization.
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("id")]
        public int Id;

        /// <summary>
        /// Nullable and unsigned, unlike the signed Id above.
        /// </summary>
        [JsonProperty("ref_id")]
        public uint? RefId;
    }

    public class Item
    {
        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("store_id")]
        public string StoreId;

        [JsonProperty("order_id")]
        public int OrderId;

        [JsonProperty("item_id")]
        public int ItemId;

        [JsonProperty("item_name")]
        public string ItemName;

        [JsonProperty("price")]
        public decimal Price;

        [JsonProperty("item_type")]
        public sbyte ItemType;

        [JsonProperty("quantity")]
        public int Quantity;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        [JsonProperty("tax")]
        public decimal Tax;

        [JsonProperty("tax_rates")]
        public decimal TaxRates;

        [JsonProperty("total")]
        public decimal Total;

        [JsonProperty("notes")]
        public string Notes;

        [JsonProperty("status")]
        public int Status;

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("id")]
        public int Id;

        [JsonProperty("ref_id")]
        public uint? RefId;

        [JsonProperty("options")]
        public List<Option> Options;
    }

    public class Order
    {
        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("store_id")]
        public string StoreId;

        [JsonProperty("order_number")]
        public string OrderNumber;

        [JsonProperty("ticket_number")]
        public string TicketNumber;

        [JsonProperty("order_type")]
        public sbyte OrderType;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        /// <summary>
        /// A double while the other Order amounts are decimal, so combining them needs an explicit
        /// cast.
        /// </summary>
        [JsonProperty("fees")]
        public double Fees;

        [JsonProperty("tax")]
        public decimal Tax;

        [JsonProperty("tips")]
        public decimal Tips;

        [JsonProperty("cdp")]
        public decimal Cdp;

        [JsonProperty("total")]
        public decimal Total;

        [JsonProperty("discount")]
        public decimal Discount;

        /// <summary>
        /// Same long typing as OrderParams.Phone.
        /// </summary>
        [JsonProperty("phone")]
        public long Phone;

        [JsonProperty("delivery_fee")]
        public decimal DeliveryFee;

        [JsonProperty("delivery_address")]
        public string DeliveryAddress;

        [JsonProperty("notes")]
        public string Notes;

        [JsonProperty("payment_type")]
        public short PaymentType;

        [JsonProperty("is_paid")]
        public sbyte IsPaid;

        [JsonProperty("transaction_id")]
        public string TransactionId;

        [JsonProperty("details")]
        public string Details;

        [JsonProperty("status")]
        public sbyte Status;

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("id")]
        public int Id;

        /// <summary>
        /// Holds every item, despite the singular name.
        /// </summary>
        [JsonProperty("item")]
        public List<Item> Item;
    }

    /// <summary>
    /// Nothing here checks that Subtotal, Fees, Tips, Cdp and Tax add up to Total.
    /// </summary>
    public class Value
    {
        [JsonProperty("tax")]
        public decimal Tax;

        [JsonProperty("taxRates")]
        public decimal TaxRates;

        /// <summary>
        /// Untyped; CouponsAmount is held separately, not summed from these entries.
        /// </summary>
        [JsonProperty("coupons")]
        public List<object> Coupons;

        [JsonProperty("couponsAmount")]
        public decimal CouponsAmount;

        [JsonProperty("customFees")]
        public CustomFees CustomFees;

        [JsonProperty("cdpFees")]
        public CdpFees CdpFees;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        [JsonProperty("total")]
        public decimal Total;

        [JsonProperty("store")]
        public Store Store;

        [JsonProperty("orderParams")]
        public OrderParams OrderParams;

        [JsonProperty("deliveryInfo")]
        public DeliveryInfo DeliveryInfo;

        [JsonProperty("deliveryFees")]
        public decimal DeliveryFees;

        [JsonProperty("cdp")]
        public decimal Cdp;

        [JsonProperty("tips")]
        public decimal Tips;

        [JsonProperty("fees")]
        public decimal Fees;

        [JsonProperty("feesAmount")]
        public decimal FeesAmount;

        [JsonProperty("amount")]
        public decimal Amount;

        [JsonProperty("orderId")]
        public int OrderId;

        [JsonProperty("order")]
        public Order Order;
    }

    /// <summary>
    /// Orders.Data means this class, not MenuList.Data, because types in the enclosing namespace
    /// are found before the file's using directives.
    /// </summary>
    public class Data
    {
        [JsonProperty("values")]
        public List<Value> Values;
    }

    public class Orders
    {
        [JsonProperty("success")]
        public bool Success;

        [JsonProperty("code")]
        public int Code;

        [JsonProperty("locale")]
        public string Locale;

        [JsonProperty("message")]
        public string Message;

        [JsonProperty("data")]
        public Data Data;
    }

}
