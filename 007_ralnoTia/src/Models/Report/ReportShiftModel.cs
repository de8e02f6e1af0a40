using System.Collections.Generic;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Shift summary filters (operator, station, transaction group; 0 means not filtered) and the
    /// rows the shift report reads for them.
    /// </summary>
    public class ReportShiftModel
    {
        public uint OperatorId { get; set; }
        public uint StationId { get; set; }
        public ulong TransactionGroupId { get; set; }
        public List<SettingCashHistory> CashHistory { get; set; }
        public List<SettingLotteryHistory> LotteryOut { get; set; }
        public List<OrderItems> LotteryIn { get; set; }
        public List<OrderPayments> OrderPayments { get; set; }
    }
}
