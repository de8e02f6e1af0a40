/*
 * Aggregates one online order with its items, packer items, payments, refunds, voids, gift card
 * history, split data, station and the original request parameters. PaymentType is a signed byte
 * code. Paid and Change are plain decimals with no link to the payment lists, and nothing here
 * computes or checks them, so whoever fills the model keeps them consistent.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;

namespace ralnoTia.Models
{
    public class OnlineOrderListModel
    {

        public OnlineOrders Order
        {
            get; set;
        }

        public sbyte PaymentType { get; set; }

        public List<OnlineOrderItems> Items
        {
            get; set;
        }
        /// <summary>
        /// PackerItems uses the in-store OrderItems type, unlike Items, which holds
        /// OnlineOrderItems.
        /// </summary>
        public List<OrderItems> PackerItems
        {
            get; set;
        }
        public List<OnlineOrderPayments> Payments
        {
            get; set;
        }
        public List<PaymentRefundLists> PaymentRefunds
        {
            get; set;
        }
        public List<PaymentVoidLists> PaymentVoids
        {
            get; set;
        }

        public List<GiftCardHistories> GiftCardHistories
        {
            get; set;
        }
        public OrderSplitLists OrderSplit
        {
            get; set;
        }
        public List<OrderSplitItemLists> OrderSplitItems
        {
            get; set;
        }

        public SettingStationLists Station
        {
            get; set;
        }

        /// <summary>
        /// 订单请求原始携带参数
        /// </summary>
        public JObject RequestParams
        {
            get;
            set;
        }

        /// <summary>
        /// Set directly by callers rather than summed from Payments.
        /// </summary>
        public decimal Paid { get; set; }
        public decimal Change { get; set; }
    }
}
