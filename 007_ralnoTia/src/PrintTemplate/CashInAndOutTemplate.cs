/*
 * Prints a "Payout" slip for one cash history record as soon as the object is built. The
 * constructor stores the record, the printer settings and an optional operator name, then calls
 * PrintReceipt. PrintReceipt lays the slip out row by row on a new PrinterCore and ends the job
 * with Finish. The fields are read only during that one call.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class CashInAndOutTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        private readonly string Operators = null;
        private readonly SettingCashHistory ReportData;
        /// <summary>
        /// Building the object is the print action, so nothing needs to be called afterwards;
        /// PrintReceipt is called last because it reads all three fields.
        /// </summary>
        public CashInAndOutTemplate(SettingCashHistory reportData, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            ReportData = reportData;
            Operators = operators;
            PrintReceipt();
        }
        private void PrintReceipt()
        {
            // A zero or negative paper size falls back to 76, and that value is written back into
            // the passed settings object, so its other users see 76 too.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore myprinter = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            // bool.Parse throws unless the customFont app setting reads "true" or "false" (in any
            // case), so if the setting is missing the slip stops before anything prints.
            myprinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myprinter.NewRow();
            myprinter.NewRow(20);

            myprinter.PrintText("Payout", FontSize.X20, StringAlignment.Center,1,0,FontStyle.Bold,null);
            myprinter.NewRow(50);
            // On a string, Any() is true when it has at least one character, so a null or empty
            // operator name leaves out the operator row.
            if (Operators != null && Operators.Any())
            {
                myprinter.PrintText(string.Format("Operator:{0}",Operators), FontSize.X14, StringAlignment.Near, 1);
                myprinter.NewRow();
            }
            myprinter.PrintLine(FontSize.X10);
            myprinter.NewRow();
            // Each label and its value share one row: the label goes out with PrintTextNoWrap, the
            // value right-aligned with PrintText, and only then does NewRow advance.
            myprinter.PrintTextNoWrap(string.Format("Pay To:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",ReportData.PayTo), FontSize.X14, StringAlignment.Far, 0.8);
            myprinter.NewRow();
            myprinter.PrintTextNoWrap(string.Format("Amount:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("${0}",ReportData.Amount), FontSize.X14, StringAlignment.Far, 0.8);
            myprinter.NewRow();
            myprinter.PrintTextNoWrap(string.Format("Note:"), FontSize.X14, StringAlignment.Near, 1);
            myprinter.PrintText(string.Format("{0}",ReportData.Notes), FontSize.X14, StringAlignment.Far, 0.8);
            myprinter.NewRow();
            myprinter.PrintText(string.Format("{0}",DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), FontSize.X14, StringAlignment.Far, 0.8);
            myprinter.NewRow();
            // A blank text cell and a 50-unit row close the slip before Finish.
            myprinter.PrintTextNoWrap(string.Format("      "), FontSize.X14, StringAlignment.Near, 1);
            myprinter.NewRow(50);
            myprinter.Finish();
        }
    }
}
