using System;

namespace ralnoTia.Enum
{
    public static class OrderType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid order type.
        /// </summary>
        public enum Types
        {
            // Dine in
            Dine_In = 1,
            // Cashier
            Cashier = 2
        }
        // Compared with online_order_payments.type, which takes the order_payments.type codes:
        // 1 is a sale (PaymentType.PAYMENT), the rows an online payment receipt lists
        public const int OnlineOrder = PaymentType.PAYMENT;
    }
}
