using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Driver report filters, all as strings except stationId.
    /// </summary>
    public class ReportDriverModel
    {

        public string startDate;
        public string endDate;
        public string startTime;
        public string endTime;
        public string DriverId;
        public string paymentMethod;
        public int stationId;

    }



}
