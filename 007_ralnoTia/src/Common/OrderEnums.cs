namespace ralnoTia.Common
{
    /// <summary>
    /// order_lists.status as the routes write it: 0 open, 1 paid (SettleUnpaidPayment, the online
    /// sync's IsPaid), -1 voided or merged away (OrderMerge); a voided payment row is -1 too.
    /// Nothing writes a partly paid order, so PartiallyPaid takes the next free code.
    /// </summary>
    public enum OrderStatusCode { PaidVoided = -1, Unpaid = 0, Paid = 1, PartiallyPaid = 2 }

    /// <summary>
    /// The same codes under other names: Order/Submitted an open order, Served/Completed/PAID a paid
    /// one (a table lists it until ClearTable detaches it; payment rows read 1 as paid as well).
    /// PAID is also the socket code of the payment notice: 1, the order update code the relay
    /// forwards (SocketService: 1, 3, 9).
    /// </summary>
    public static class OrderStatus
    {
        public const int Order = (int)OrderStatusCode.Unpaid, Submitted = Order, Served = (int)OrderStatusCode.Paid, Completed = Served, PAID = Served;
        public enum StatusCode { Completed = OrderStatus.Completed }
    }

    public static class OrderStatusEnum
    {
        public enum OrderStatus { Open = ralnoTia.Common.OrderStatus.Order }
    }

    /// <summary>
    /// Socket codes: 1 is the order update the other order routes send
    /// </summary>
    public static class OrderUpdateEnum
    {
        public enum OrderUpdate { Basic = 1 }
    }

    public enum BroadCastMode { Split = (int)OrderUpdateEnum.OrderUpdate.Basic }

    /// <summary>
    /// order_items.status: -1 deleted, 0 not yet sent to the kitchen, 1 sent (PrintKitchen,
    /// ItemScheduleService)
    /// </summary>
    public enum OrderItemStatus { Deleted = -1, Submitted = 0, Fired = 1 }

    public static class OrderItemStatusEnum
    {
        public enum OrderItemStatus { Pending = 0, Ready = 1 }
    }

    /// <summary>
    /// order_lists.send_status as PrintKitchen and ItemScheduleService set it: 0 nothing sent, 1 all
    /// sent, 3 some sent
    /// </summary>
    public static class OrderSendStatusEnum
    {
        public enum OrderSendStatus { NotSent = 0, AllReady = 1, PartialReady = 3 }
    }

    /// <summary>
    /// order_splits.status: 1 once the split is paid (TerminalPayment, SettleUnpaidPayment)
    /// </summary>
    public enum OrderSplittlistStatus { COMPLETE = 1 }

    /// <summary>
    /// online_order_payments.status of a voided payment; the reads take 1 as paid, -1 is the void
    /// mark used on the other payment tables
    /// </summary>
    public enum OnlineOrderStatus { HOLDON = -1 }
}
