namespace ralnoTia.Common
{
    /// <summary>
    /// order_payments.payment_method. 1, 2, 3, 6 and 8 are Enum.PaymentType.Types (6 is the custom
    /// "virtual" payment, ExtralType naming its SettingVirtualCredit row); nothing in the code fixes
    /// Point, Coupon and QRCode, so they take the free codes 4, 5 and 7.
    /// </summary>
    public enum PaymentMethod
    {
        CreditCard = 1, CREDIT_CARD = 1, Cash = 2, GiftCard = 3, GIFT_CARD = 3, Point = 4, Coupon = 5,
        VirtualPayment = 6, CUSTOM_PAYMENT = 6, QRCode = 7, EBT = 8
    }

    /// <summary>
    /// Methods a void records. OFFLINE covers payments voided without the terminal; the refund route
    /// records such a return as cash (RefundPayment: PaymentMethod = 2), as PaymentModes.Return does.
    /// </summary>
    public enum OrderPaymentMethod { CARD = 1, CASH = 2, GIFTCARD = 3, OFFLINE = 2 }

    /// <summary>
    /// order_payments.status: 1 a valid payment (batches, reports and receipts read 1 as paid), -1
    /// voided (VoidPayment). PAYPAL is the online "virtual" method 6; Other has no code in the code,
    /// so 0, the unset method.
    /// </summary>
    public static class OrderPaymentStatus
    {
        public const short UNVOID = 1;
        public enum StatusCode { Void = -1 }
        public enum PaymentMethod { Other = 0, CreditCard = 1, Cash = 2, GiftCard = 3, Point = 4, Coupon = 5, PAYPAL = 6 }
    }

    /// <summary>
    /// payment_void_lists.status (VOID once voided, APPROVE while the payment stands) and
    /// order_payments.status (Paid)
    /// </summary>
    public enum PaymentStatus { VOID = -1, APPROVE = 1, Paid = 1 }

    /// <summary>
    /// order_payments.type: 1 a sale (2 is a gift card deposit, SummaryReportPrintTemplate)
    /// </summary>
    public enum PaymentTypeEnum { Payment = 1 }

    public enum PaymentEnum { Credit = (int)PaymentMethod.CreditCard }

    /// <summary>
    /// online_order_payments.payment_method asked for by the online payment receipt: card, cash and a
    /// manually entered custom payment
    /// </summary>
    public enum PayMethod { EVLCard = (int)PaymentMethod.CreditCard, Cash = (int)PaymentMethod.Cash, Manual = (int)PaymentMethod.CUSTOM_PAYMENT }

    /// <summary>
    /// order_thirdparty_payments.status: rows start at 0, the poller sets Success; online payment
    /// rows read 1 as paid
    /// </summary>
    public enum PayStatus { Pending = 0, Success = 1 }

    /// <summary>
    /// gift_card_history.status (default 1; reports count 1 as successful) and type (1 deducts,
    /// VoidPayment: "1: deduce, -1: add amount"; ReportSummary sums type 1 as charges)
    /// </summary>
    public enum GiftCardHistoryStatus { APPROVED = 1 }
    public enum WalletActionType { PURCHASE = 1 }
}
