namespace ralnoTia.Models
{
    /// <summary>
    /// Identifies an order for a socket update; TableId and PaymentId are nullable because not
    /// every order has them.
    /// </summary>
    public class WebSocketOrder
    {
        /// <summary>
        /// 订单桌台ID
        /// </summary>
        public uint? TableId { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public ulong OrderId { get; set; }
        /// <summary>
        /// 操作人ID
        /// </summary>
        public uint OperatorId { get; set; }
        /// <summary>
        /// 订单支付ID
        /// </summary>
        public uint? PaymentId { get; set; }
    }
}
