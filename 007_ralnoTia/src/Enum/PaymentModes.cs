namespace ralnoTia.Enum
{
    /// <summary>
    /// Payment values used by the gift card void: PaymentMethod as in PaymentType.Types (a cash
    /// return is 2), Status -1 marks a voided payment or history, and a gift card refund history
    /// has Type -1 (amount added back). PaymentType.Return is the order_payments.type of a gift card
    /// deposit (2, SummaryReportPrintTemplate), whose void takes the loaded amount off the card.
    /// </summary>
    public static class PaymentModes
    {
        public enum PaymentMethod { Terminal = 1, Return = 2, Giftcard = 3 }
        public enum PaymentType { Return = 2 }
        public enum Status { Voided = -1 }
        public enum GiftcardAdjustmentType { Refund = -1 }
    }
}
