/*
 * Prints a card batch settlement report as soon as the template is constructed. InitialOrder calls
 * PrintReceipt inside a catch-all. PrintReceipt prints the terminal, settlement date and operator
 * headers, then filters the batch's PaymentList by PaymentMethod to count transactions and sum
 * amounts per method. Method 1 is printed under Credit Card and method 8 under EBT. The CDP figure
 * comes either from a configured percentage or from stored per-payment values, and everything is
 * drawn through one PrinterCore closed with Finish.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using System.Configuration;

namespace ralnoTia.PrintTemplate
{
    public class CloseBatchTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        public CloseBatchTemplate(Models.PaymentBatchModel batch, SettingPrinterLists _printer)
        {
            this.printer = _printer;
            InitialOrder(batch);
        }

        /// <summary>
        /// Any exception in PrintReceipt is caught and discarded, so a failure partway through
        /// skips the remaining lines and the Finish call.
        /// </summary>
        private void InitialOrder(Models.PaymentBatchModel batch)
        {
            try
            {
                PrintReceipt(batch);
            }
            catch
            {
                
            }
        }

        private void PrintReceipt(Models.PaymentBatchModel batch)
        {
            if (printer.PaperSize <= 0)
            {
                // 76 is the fallback width handed to PrinterCore and written back into the printer
                // settings when none is configured.
                printer.PaperSize = 76;
            }
            PrinterCore printHelper = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            printHelper.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printHelper.PrintText("Batch Report",FontSize.LargeFont, StringAlignment.Center,1F, 0, FontStyle.Bold, null);
            printHelper.NewRow(50);
            // A positive TerminalId is expected to exist in SettingTerminalLists. If Find returns
            // null, reading Name throws and the report stops here through the catch in
            // InitialOrder.
            if (batch.Batch.TerminalId > 0)
            {
                printHelper.PrintText(String.Format("Terminal:{0}", SettingListCache.SettingTerminalLists.Find(t => t.Id == batch.Batch.TerminalId).Name), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            printHelper.PrintTextNoWrap(String.Format("Settlement Date:{0}", batch.Batch.CreatedAt.ToString("MM/dd/yyyy hh:mm tt")), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            if (OperatorCache.Operator.Find(o => o.Id == batch.Batch.OperatorId) != null)
            {
                printHelper.PrintText(String.Format("Operator:{0}", OperatorCache.Operator.Find(o => o.Id == batch.Batch.OperatorId).Name), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            // Counts the payments of methods 1 and 8 together in one number.
            printHelper.PrintText(String.Format("Transactions:{0}", batch.PaymentList.Where(p => p.PaymentMethod == 1 || p.PaymentMethod == 8).Count()), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            // The printed Total sums ApprovedAmount over both methods, while the Credit Card and
            // EBT lines sum Paid. The total therefore need not equal those two lines added
            // together.
            var cardSales = batch.PaymentList.Where(p => p.PaymentMethod == 1 || p.PaymentMethod== 8).Sum(payment => payment.ApprovedAmount);
            // Sum of Paid for method 1 only. It is the base for the configured CDP calculation
            // below.
            var cardChange = batch.PaymentList.Where(p => p.PaymentMethod == 1).Sum(payment => payment.Paid);
            
            // Find returns null when there is no option titled CDP, case-insensitively, and
            // that case is treated as the option being off.
            var isCDP = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "CDP".ToLower());
            decimal cardCDP = 0;
            if (isCDP != null && isCDP.Option == "true")
            {
                // Treats Value as a percentage already included in the paid amount and takes that
                // share out. Example: a Value of "3" and a cardChange of 103 give 103 - 103 / 1.03
                // = 3. A Value that decimal.Parse rejects throws and ends the report.
                cardCDP = cardChange - cardChange / (1 + decimal.Parse(isCDP.Value) / 100);
            }
            else
            {
                // When the option is missing or not "true", CDP is the sum of the stored Cdp
                // values of the method 1 payments.
                cardCDP = batch.PaymentList.Where(p => p.PaymentMethod == 1).Sum(payment => payment.Cdp);
            }
            // Rounds to cents with halves going away from zero, so 2.345 becomes 2.35.
            cardCDP=Math.Round(cardCDP, 2, MidpointRounding.AwayFromZero);

            printHelper.NewRow();
            printHelper.PrintText(String.Format("Credit Card:"), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            // Amounts are printed with default decimal formatting after a dollar sign, so the
            // digits shown follow the stored scale of the sum.
            printHelper.PrintText(String.Format("${0}", batch.PaymentList.Where(p => p.PaymentMethod == 1).Sum(payment => payment.Paid)), FontSize.NormalFont, StringAlignment.Far,1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintText(String.Format("EBT:"), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.PrintText(String.Format("${0}", batch.PaymentList.Where(p => p.PaymentMethod == 8).Sum(payment => payment.Paid)), FontSize.NormalFont, StringAlignment.Far, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintText(String.Format("CDP:"), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
            printHelper.PrintText(String.Format("${0}", cardCDP), FontSize.NormalFont, StringAlignment.Far,1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintText(String.Format("Total:"), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
            printHelper.PrintText(String.Format("${0}", cardSales), FontSize.NormalFont, StringAlignment.Far, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.Finish();
        }
    }
}
