/*
 * One top-selling report row: a name, a quantity sold and an amount.
 */
namespace ralnoTia.Models.Report
{

    public class ReportTopSellModel
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal Amount { get; set; }

    }

}
