/*
 * Prints an end-of-shift cash summary when the object is constructed. The constructor takes four
 * lists from the report model: cash history, order payments, lottery history and lottery sale
 * items. PrintReceipt totals them by numeric type or payment method into labelled rows, ending
 * with an expected cash figure and a signature line. Every list is read with FindAll or Sum, so
 * each must be non-null; empty lists simply give zero totals.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using ralnoTia.Models.Report;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class SummaryReportForShiftPrintTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        private readonly string Operators = null;
        private readonly List<OrderPayments> paymentList;
        private readonly List<SettingCashHistory> orderList;
        private readonly List<SettingLotteryHistory> lotteryOutList;
        private readonly List<OrderItems> lotteryInList;
        /// <summary>
        /// All four lists and the operator name are set before PrintReceipt runs, because it reads
        /// them directly.
        /// </summary>
        public SummaryReportForShiftPrintTemplate(ReportShiftModel reportData, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            orderList = reportData.CashHistory;
            paymentList = reportData.OrderPayments;
            lotteryOutList = reportData.LotteryOut;
            lotteryInList = reportData.LotteryIn;
            Operators = operators;
            PrintReceipt();
        }
        private void PrintReceipt()
        {
            // A zero or negative paper size defaults to 76 and is written back into the passed
            // printer settings.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore myprinter = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            myprinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myprinter.NewRow();
            myprinter.NewRow(20);
            myprinter.PrintText("Shift Report", FontSize.X20, StringAlignment.Center,1,0,FontStyle.Bold,null);
            myprinter.NewRow(50);
            // The operator row appears only for non-empty text and is printed at X10, while the
            // rows below use X14.
            if (Operators != null && Operators.Any())
            {
                myprinter.PrintText(string.Format("Operator:{0}",Operators), FontSize.X10, StringAlignment.Near, 1);
                myprinter.NewRow();
            }
            myprinter.PrintLine(FontSize.X10);
            myprinter.NewRow();

            // Cash history entries with Type 1 count as starting cash. The row is left out when
            // there are none, and their sum, then zero, still enters Cash Expected.
            var startAmount = orderList.FindAll(p => p.Type == 1);
            if (startAmount.Any())
            {
                myprinter.PrintTextNoWrap(string.Format("Start Amount In Cash:"), FontSize.X14, StringAlignment.Near, 1);
                myprinter.PrintText(string.Format("${0}",startAmount.Sum(a=>a.Amount)), FontSize.X14, StringAlignment.Far, 1);
                myprinter.NewRow();
            }
            // Total sales adds Paid from every payment whatever its method, so it exceeds Cash
            // plus Credit plus EBT when other methods are present.
            var saleNum = paymentList.Sum(p => p.Paid);
            myprinter.PrintTextNoWrap(string.Format("Total sales:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",saleNum), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            // Payment methods 2, 1 and 8 are summed under the Cash, Credit and EBT labels
            // respectively.
            var cashSales = paymentList.FindAll(p => p.PaymentMethod == 2).Sum(p => p.Paid);
            myprinter.PrintTextNoWrap(string.Format("Cash:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",cashSales), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            var creditSales = paymentList.FindAll(p => p.PaymentMethod == 1).Sum(p => p.Paid);
            myprinter.PrintTextNoWrap(string.Format("Credit:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",creditSales), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            var ebtSales = paymentList.FindAll(p => p.PaymentMethod == 8).Sum(p => p.Paid);
            myprinter.PrintTextNoWrap(string.Format("EBT:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",ebtSales), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            // Lotto In sums Total over the lottery sale items; it is only shown and takes no part
            // in Cash Expected.
            var lottoInDecimal = lotteryInList.Sum(p => p.Total);
            myprinter.PrintTextNoWrap(string.Format("Lotto In:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",lottoInDecimal), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            // Only lottery history entries with Type 2 count toward Lotto Out.
            var lottoOutDecimal = lotteryOutList.FindAll(p => p.Type == 2).Sum(p => p.Amount);
            myprinter.PrintTextNoWrap(string.Format("Lotto Out:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",lottoOutDecimal), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            // Cash history Type 3 gives the payout total and Type 4 the safe drop total.
            var cashReturnDecimal = orderList.FindAll(p => p.Type == 3).Sum(p => p.Amount);
            myprinter.PrintTextNoWrap(string.Format("Cash Payout:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",cashReturnDecimal), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            var cashSafeDecimal = orderList.FindAll(p => p.Type == 4).Sum(p => p.Amount);
            myprinter.PrintTextNoWrap(string.Format("Cash Safe Drop:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",cashSafeDecimal), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            // Expected cash is cash payments plus start amount, minus payouts, safe drops and
            // lotto out. For example, 200 + 100 − 20 − 50 − 10 = 220. The cash payments are summed
            // again here rather than reusing cashSales, with the same result.
            var cashExpectedCount = paymentList.FindAll(p => p.PaymentMethod == 2).Sum(p => p.Paid);
            cashExpectedCount += startAmount.Sum(c => c.Amount);
            cashExpectedCount -= cashReturnDecimal;
            cashExpectedCount -= cashSafeDecimal;
            cashExpectedCount -= lottoOutDecimal;
            myprinter.PrintTextNoWrap(string.Format("Cash Expected:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",cashExpectedCount), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            myprinter.PrintLine(FontSize.X10);
            myprinter.NewRow(50);
            // A signature line and the print time close the report, followed by a blank cell and a
            // 50-unit row before Finish.
            myprinter.PrintText(string.Format("{0}","Sign:_____________________"), FontSize.X14, StringAlignment.Far, 1, 0, FontStyle.Regular);
            myprinter.NewRow();
            myprinter.PrintText(string.Format("{0}",DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), FontSize.X14, StringAlignment.Far, 1);
            myprinter.NewRow();
            myprinter.PrintTextNoWrap(string.Format("      "), FontSize.X14, StringAlignment.Near, 1);
            myprinter.NewRow(50);
            myprinter.Finish();
        }
    }
}
