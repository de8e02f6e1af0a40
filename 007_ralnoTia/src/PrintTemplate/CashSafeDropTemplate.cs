/*
 * Prints a "Safe Drop" slip for one cash history record when the object is constructed. The header
 * comes from StoreCache. An optional station name is looked up in
 * SettingListCache.SettingStationLists by the record's StationId. The body shows the record's Id
 * as a reference beside its amount.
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
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using static ralnoTia.GlobalCache.SettingListCache;

namespace ralnoTia.PrintTemplate
{
    public class CashSafeDropTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        private readonly string Operators = null;
        private readonly SettingCashHistory ReportData;
        /// <summary>
        /// The constructor prints at once; PrintReceipt is the last call because it needs printer,
        /// ReportData and Operators set first.
        /// </summary>
        public CashSafeDropTemplate(SettingCashHistory reportData, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            ReportData = reportData;
            Operators = operators;
            PrintReceipt();
        }
        private void PrintReceipt()
        {
            // A zero or negative paper size becomes 76 and is stored back into the passed printer
            // settings.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore myprinter = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            myprinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myprinter.NewRow();
            myprinter.NewRow(20);

            myprinter.PrintText("Safe Drop", FontSize.X20, StringAlignment.Center,1,0,FontStyle.Bold,null);
            myprinter.NewRow(50);
            myprinter.PrintText(string.Format("{0}",StoreCache.name), FontSize.X14, StringAlignment.Center, 1);
            myprinter.NewRow();
            myprinter.PrintText(string.Format("PH:{0}",StoreCache.telphone), FontSize.X14, StringAlignment.Center, 1);
            myprinter.NewRow();
            myprinter.PrintText(string.Format("{0}",StoreCache.address), FontSize.X14, StringAlignment.Center, 1);
            myprinter.NewRow();
            // The option line appears only when it holds text; the name, phone and address rows
            // always print, even when empty.
            if (!string.IsNullOrEmpty(StoreCache.option))
            {
                myprinter.PrintText(string.Format("{0}", StoreCache.option), FontSize.X14, StringAlignment.Center, 1);
                myprinter.NewRow();
            }
            
            // A StationId of 0 means no station row. A nonzero Id that is not in the cache also
            // prints no station row rather than failing.
            if (ReportData.StationId != 0)
            {
                if (SettingListCache.SettingStationLists.Find(p => p.Id == ReportData.StationId) != null)
                {
                    string stationName = SettingListCache.SettingStationLists.Find(p => p.Id == ReportData.StationId).Name;
                    myprinter.PrintText(string.Format("Station:{0}",stationName), FontSize.X14, StringAlignment.Near, 1);
                    myprinter.NewRow();
                }
            }
            // Null or empty operator text skips the operator row.
            if (Operators != null && Operators.Any())
            {
                myprinter.PrintText(string.Format("Operator:{0}",Operators), FontSize.X14, StringAlignment.Near, 1);
                myprinter.NewRow();
            }
            myprinter.PrintLine(FontSize.X10);
            myprinter.NewRow();
            myprinter.PrintTextNoWrap(string.Format("Cash:"), FontSize.X14, StringAlignment.Near, 1);
            // Three cells share one row, each passed 0.95: the "Cash:" label on the left, "Ref#"
            // plus the record Id in the centre, and the amount on the right, giving "Cash:  Ref#42
            // $100".
            myprinter.PrintText(string.Format("Ref#{0}",ReportData.Id), FontSize.X14, StringAlignment.Center, 0.95);
            myprinter.PrintText(string.Format("${0}",ReportData.Amount), FontSize.X14, StringAlignment.Far, 0.95);
            myprinter.NewRow();
            myprinter.PrintLine(FontSize.X10);
            myprinter.NewRow();
            // The time comes from the local clock when printing, not from the record.
            myprinter.PrintText(string.Format("{0}",DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), FontSize.X14, StringAlignment.Far, 0.95);
            myprinter.NewRow();
            myprinter.PrintTextNoWrap(string.Format("      "), FontSize.X14, StringAlignment.Near, 1);
            myprinter.NewRow(50);
            myprinter.Finish();
        }
    }
}
