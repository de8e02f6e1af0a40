/*
 * Pairs one batch history row with the order payments listed under it.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class PaymentBatchModel
    {
        public BatchHistories Batch { get; set; }
        public List<OrderPayments> PaymentList { get; set; }
    }
}
