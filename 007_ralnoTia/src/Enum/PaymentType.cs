using System;

namespace ralnoTia.Enum
{
    public static class PaymentType
    {
        /// <summary>
        /// Values are not consecutive; the BLL terminal batch filter uses 1 and 8 directly.
        /// </summary>
        public enum Types
        {
            // Credit Card Value = 1
            Credit_Card = 1,
            // Cash Value = 2
            Cash = 2,
            // Gift Card Value = 3
            Gift_Card= 3,
            // Virtual Credit Value = 6
            Virtual_Credit = 6,
            // EBT Value = 8
            EBT = 8
        }
        // Flat names of the summary report (payment methods, as in Types) and PAYMENT, the
        // order_payments.type of a sale (2 is a gift card deposit, SummaryReportPrintTemplate)
        public const int Cash = (int)Types.Cash, CreditCard = (int)Types.Credit_Card, GiftCard = (int)Types.Gift_Card, PAYMENT = 1;
    }
}
