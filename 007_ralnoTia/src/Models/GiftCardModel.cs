/*
 * Groups an order payment, a gift card and a gift card history entry into one object, each
 * settable on its own.
 */
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class GiftCardModel
    {
        public OrderPayments OrderPayment
        {
            get; set;
        }

        public GiftCards GiftCard
        {
            get; set;
        }

        public GiftCardHistories GiftCardHistory
        {
            get; set;
        }
    }

}
