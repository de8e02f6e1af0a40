/*
 * Carries what the receipt and payment-void print templates read for one order: the order row, an
 * optional online order, item lists, payments with refunds and voids, gift card history, split
 * data, station and the raw request parameters. It is a plain bag of settable properties. Paid,
 * Change and the flags are not derived from the lists. ReceiptTemplate copies Order, Payments,
 * Paid and Change into a reduced model when it prints one receipt per item.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Drawing;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;

namespace ralnoTia.Models
{
    public class OrderListModel
    {

        public OrderLists Order
        {
            get; set;
        }

        /// <summary>
        /// Set alongside Order when the order also has an online counterpart; OnlineItems holds
        /// that side's items.
        /// </summary>
        public OnlineOrders OnlineOrder
        {
            get; set;
        }

        /// <summary>
        /// ReceiptTemplate compares this with the Cash payment type code: a non-cash order still
        /// gets one receipt when no copy count was configured.
        /// </summary>
        public sbyte PaymentType { get; set; }

        public List<OrderItems> Items
        {
            get; set;
        }
        public List<OrderItems> PackerItems
        {
            get; set;
        }
        public List<OnlineOrderItems> OnlineItems
        {
            get; set;
        }
        public List<OrderPayments> Payments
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

        public decimal Paid { get; set; }
        public decimal Change { get; set; }

        /// <summary>
        /// MultiPayment and IsQRCode start as false unless a caller sets them.
        /// </summary>
        public bool MultiPayment { get; set; } = false;
        
        public bool IsQRCode { get; set; } = false;
        /// <summary>
        /// QRPayAmount and QRCode are separate values and are not tied to IsQRCode here, so nothing
        /// clears them when the flag is false.
        /// </summary>
        public decimal QRPayAmount { get; set; }
        public Image QRCode { get; set; }

        public string VoidNote { get; set; }

        /// <summary>
        /// Marks one order out of a series; the two numbers below give its position and the series
        /// size.
        /// </summary>
        public bool IsSepareteOrder { get; set; }
        /// <summary>
        /// 当前订单
        /// </summary>
        public int SepareteOrderNumber { get; set; }
        /// <summary>
        /// 订单总数
        /// </summary>
        public int SepareteOrderTotal { get; set; }
    }
}
