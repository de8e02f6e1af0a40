using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Driver report filters, all as strings except StationId and PaymentMethodType (not read).
    /// PaymentMethod and OperatorId (driver ids) are ';'-separated lists.
    /// </summary>
    public class ReportDriverModel
    {

        public string StartDate;
        public string EndDate;
        public string startTime;
        public string endTime;
        public string DriverId;
        public string PaymentMethod;
        public string OperatorId;
        public bool PaymentMethodType;
        public int StationId;

    }



}
