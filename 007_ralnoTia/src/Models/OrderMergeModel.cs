/*
 * Names a master order id and a slave order id, plus the master order row itself.
 */
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class OrderMergeModel
    {
        public uint MasterID { get; set; }
        public uint SlaveID { get; set; }
        public OrderLists MasterOrder { get; set; }
    }
}
