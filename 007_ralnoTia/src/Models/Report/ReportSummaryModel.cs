using ralnoTia.Entity.Order;

namespace ralnoTia.Models.Report
{
    /// <summary>
    /// Filter parameters for the summary report. Every field is an optional string; null or empty
    /// means that filter is not applied.
    /// </summary>
    public class ReportSummaryModel
    {
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        /// <summary>
        /// Pipe-separated list of order type ids, for example "1|3". Every part must parse as uint
        /// or printing throws.
        /// </summary>
        public string typeFilter { get; set; }
        /// <summary>
        /// Pipe-separated block names. When set, only the blocks named "cash_on_hand",
        /// "product_type" and "gift_card" print; the other sections always print.
        /// </summary>
        public string blockFilter { get; set; }
    }
}
