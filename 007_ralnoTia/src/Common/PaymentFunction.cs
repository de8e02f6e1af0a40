using ralnoTia.Entity.Order;

namespace ralnoTia.Common
{
    /// <summary>
    /// Run after a payment is saved or voided. A saved payment (status 0) becomes a valid payment
    /// (1), a QR-code payment only once its third-party payment reports Success. The order is then
    /// paid while its valid payments, less change, cover its total, and open again when a void
    /// leaves it short.
    /// </summary>
    public static class PaymentFunction
    {
        public static void CheckPayment(OrderPayments payment)
        {
            if (payment.PaymentMethod != (short)PaymentMethod.QRCode
                || MySqlORM.DB.Select<OrderThirdpartyPayments>().Where(t => t.PaymentId == payment.Id && t.Status == (sbyte)PayStatus.Success).Any())
            {
                MySqlORM.DB.Update<OrderPayments>(payment.Id).Set(p => p.Status, (sbyte)PaymentStatus.Paid).Where(p => p.Status == 0).ExecuteAffrows();
            }
            OrderLists order = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == payment.OrderId).ToOne();
            if (order == null || order.Status < 0) return;
            decimal paid = MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == order.Id && p.Status == (sbyte)PaymentStatus.Paid).Sum(p => p.Paid - p.Change);
            MySqlORM.DB.Update<OrderLists>(order.Id).Set(o => o.Status, (sbyte)(paid >= order.Total ? OrderStatusCode.Paid : OrderStatusCode.Unpaid)).ExecuteAffrows();
        }
    }
}
