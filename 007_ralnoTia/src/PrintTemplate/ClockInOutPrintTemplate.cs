/*
 * Prints a time clock report on a receipt printer as soon as the template is constructed. The
 * constructor looks up the optional operator id in OperatorCache. InitialOrder then runs
 * PrintReceipt, which lays out a title, header dates, a five-column table with one row per clock
 * record, and an hours total. All output goes through one PrinterCore that is closed with Finish.
 * Any exception during printing is caught and discarded, so a print error does not escape the
 * constructor.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Drawing;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Extensions;
using ralnoTia.Models.Report;
using ralnoTia.GlobalCache;
using System.Configuration;

namespace ralnoTia.PrintTemplate
{
    public class ClockInOutPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// Printer settings. PrintReceipt writes a default paper size into this object when the
        /// stored one is zero or negative.
        /// </summary>
        public readonly SettingPrinterLists printer;

        private readonly string operators = null;

        private readonly uint? operatorId = null;

        /// <summary>
        /// Printing happens inside the constructor, so creating the object is the print call. When
        /// no cached operator has the given id, operators stays null, and the report then leaves
        /// out both the Operator line and the Total Hrs line.
        /// </summary>
        public ClockInOutPrintTemplate(ReportClockInOutModel clockList, SettingPrinterLists _printer, uint? operatorId = null)
        {
            if (OperatorCache.Operator.Find(o => o.Id == operatorId) != null)
            {
                this.operatorId = operatorId;
                operators = OperatorCache.Operator.Find(o => o.Id == operatorId).Name;
            }
            this.printer = _printer;
            InitialOrder(clockList);
        }

        /// <summary>
        /// Wraps PrintReceipt so that any exception ends printing silently instead of leaving the
        /// constructor. One example is a customFont app setting that bool.Parse cannot read as true
        /// or false.
        /// </summary>
        private void InitialOrder(ReportClockInOutModel clockList)
        {
            try
            {
                PrintReceipt(clockList);
            }
            catch
            {
                
            }
        }

        private void PrintReceipt(ReportClockInOutModel clockList)
        {
            if (clockList == null)
                return;
            // 76 is the fallback width passed to PrinterCore when no positive paper size is
            // configured.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            // Adds up hours from completed records only. It is printed only when an operator was
            // found.
            double totalTime = 0;
            PrinterCore printHelper = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            printHelper.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printHelper.PrintText("Time Clock Report", FontSize.LargeFont, StringAlignment.Center,1F, 0, FontStyle.Bold, null);
            printHelper.NewRow(50);
            if (operators != null)
            {
                printHelper.PrintText(String.Format("Operator:{0}", operators), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            printHelper.PrintText(String.Format("Print Date:{0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm tt")), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintText(String.Format("Start Date:{0}", clockList.StartDate.ToString("MM/dd/yyyy hh:mm tt")), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintText(String.Format("End Date:{0}", clockList.EndDate.ToString("MM/dd/yyyy hh:mm tt")), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintDoubleLine();
            printHelper.NewRow();
            // The last numeric argument sets where each column starts. The row loop below reuses
            // 0, 0.25, 0.45, 0.65 and 0.85, so values line up under these headings.
            printHelper.PrintText("Date", FontSize.SmallFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
            printHelper.PrintText("Name", FontSize.SmallFont, StringAlignment.Near,1F, 0.25F, FontStyle.Regular, null);
            printHelper.PrintText("ClockIn", FontSize.SmallFont, StringAlignment.Near, 1F, 0.45F, FontStyle.Regular, null);
            printHelper.PrintText("ClockOut", FontSize.SmallFont, StringAlignment.Near, 1F, 0.65F, FontStyle.Regular, null);
            printHelper.PrintText("Hrs", FontSize.SmallFont, StringAlignment.Near,1F, 0.85F, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintDoubleLine();
            printHelper.NewRow();

            foreach (ClockInOutList clockor in clockList.ClockInOutList)
            {
                TimeSpan timeSpan = new TimeSpan();
                DateTime clockIn = clockor.ClockIn;
                
                // An open shift with no clock-out counts as zero hours, prints as 0.00 and adds
                // nothing to totalTime.
                if (clockor.ClockOut == null)
                {
                    timeSpan = new TimeSpan();
                }
                else
                {
                    // Example: clocking in at 09:00 and out at 17:30 gives 8.5 hours, which is
                    // printed as 8.50 in the Hrs column and added to the total.
                    timeSpan = clockor.ClockOut.Value.Subtract(clockIn);
                    totalTime += timeSpan.TotalHours;
                }

              
                printHelper.PrintTextNoWrap(String.Format("{0}", clockor.ClockIn.ToString("MM/dd/yyyy")), FontSize.SmallFont, StringAlignment.Near, 1F, 0,FontStyle.Regular, null);
                printHelper.PrintTextNoWrap(String.Format("{0}", clockor.OperatorName.CutString(8)), FontSize.SmallFont, StringAlignment.Near, 1F, 0.25F, FontStyle.Regular, null);
                // Row times use the 24-hour HH:mm format, while the header dates above use the
                // 12-hour format with AM/PM.
                printHelper.PrintTextNoWrap(String.Format("{0}", clockor.ClockIn.ToString("HH:mm")), FontSize.SmallFont, StringAlignment.Near,1F, 0.45F, FontStyle.Regular, null);
               
                // For an open shift, ClockOut.Value throws InvalidOperationException. The empty
                // catch leaves the ClockOut column blank, and the row goes on to print the hours.
                try
                {
                    printHelper.PrintTextNoWrap(String.Format("{0}", clockor.ClockOut.Value.ToString("HH:mm")), FontSize.SmallFont, StringAlignment.Near,1F, 0.65F, FontStyle.Regular, null);
                }
                catch { }
                printHelper.PrintTextNoWrap(String.Format("{0:F}", timeSpan.TotalHours), FontSize.SmallFont, StringAlignment.Near, 1F, 0.85F, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            if (operators != null)
            {
                printHelper.PrintDottedLine();
                printHelper.NewRow();
                printHelper.PrintText(String.Format("Total Hrs:{0:F}", totalTime), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            printHelper.Finish();
        }
    }
}
