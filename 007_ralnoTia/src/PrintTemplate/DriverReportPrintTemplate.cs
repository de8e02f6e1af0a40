/*
 * Prints a delivery fee report grouped by driver as soon as the template is constructed. The
 * constructor stores the driver ids and the date range, then InitialOrder runs PrintReceipt inside
 * a catch-all. For each id in operators that DriverCache knows, PrintReceipt prints a table of
 * that driver's orders with a non-zero delivery fee, then that driver's fee and tip subtotals.
 * Grand totals across all drivers and the print time close the report. The date range is only
 * printed and is not used to filter orderList.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using System.Configuration;

namespace ralnoTia.PrintTemplate
{
    public class DriverReportPrintTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        /// <summary>
        /// Driver ids to report on, in print order, and each id becomes one section. A repeated id
        /// prints its section again and counts its orders twice in the grand totals.
        /// </summary>
        private readonly List<ulong> operators = null;

        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }

        /// <summary>
        /// startDate and endDate are read with .Value, so both must be supplied. A null date throws
        /// from the constructor before any printing starts.
        /// </summary>
        public DriverReportPrintTemplate(List<OrderLists> orderList, SettingPrinterLists _printer, List<ulong> operators = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            this.printer = _printer;
            this.operators = operators;
            this.startDate = startDate.Value;
            this.endDate = endDate.Value;
            InitialOrder(orderList);
        }

        /// <summary>
        /// Exceptions from PrintReceipt are discarded here, and nothing further is printed. This
        /// includes the one raised when operators is null at the Any call.
        /// </summary>
        private void InitialOrder(List<OrderLists> orderList)
        {
            try
            {
                PrintReceipt(orderList);
            }
            catch
            {
            }
        }

        private void PrintReceipt(List<OrderLists> orderList)
        {
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore printHelper = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            printHelper.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printHelper.PrintText("Delivery Fee Report", FontSize.ExtraLargeFont, StringAlignment.Center,1F, 0, FontStyle.Bold, null);
            printHelper.NewRow(50);
            // With an empty id list, only the title is printed before Finish.
            if (operators.Any())
            {
                printHelper.PrintText(String.Format("Start Date:{0}", startDate.ToString("MM/dd/yyyy hh:mm tt")), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
                printHelper.PrintText(String.Format("End Date:{0}", endDate.ToString("MM/dd/yyyy hh:mm tt")), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
                printHelper.PrintDoubleLine();
                printHelper.NewRow();
                // sum and sum1 are the grand totals of delivery fees and tips over every printed
                // section. s1 and s12 below hold the same figures for one driver.
                decimal sum = 0;
                decimal sum1 = 0;
                foreach(var user in operators)
                {
                    var op = DriverCache.Driver.Find(p => p.Id == user);
                    // Ids not found in DriverCache are skipped entirely, with no heading and
                    // nothing added to the totals.
                    if (op == null)
                    {
                        continue;
                    }
                    printHelper.PrintText(String.Format("Operator:{0}", op.Name), FontSize.NormalFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                    printHelper.NewRow();                    
                    printHelper.PrintDoubleLine();
                    printHelper.NewRow();
                    // The offsets 0, 0.25, 0.40, 0.53, 0.7 and 0.85 position the columns. Each
                    // order row repeats them, so values sit under these headings.
                    printHelper.PrintText("Time", FontSize.SmallFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                    printHelper.PrintText("Server", FontSize.SmallFont, StringAlignment.Near,1F, 0.25F, FontStyle.Regular, null);
                    printHelper.PrintText("Order", FontSize.SmallFont, StringAlignment.Near,1F, 0.40F, FontStyle.Regular, null);
                    printHelper.PrintText("Amount", FontSize.SmallFont, StringAlignment.Near,1F, 0.53F, FontStyle.Regular, null);
                    printHelper.PrintText("Tips", FontSize.SmallFont, StringAlignment.Near,1F, 0.7F, FontStyle.Regular, null);
                    printHelper.PrintText("DLVR", FontSize.SmallFont, StringAlignment.Near,1F, 0.85F, FontStyle.Regular, null);
                    printHelper.NewRow();
                    printHelper.PrintLine();
                    printHelper.NewRow();
                    decimal s1 = 0;
                    decimal s12 = 0;
                    foreach (var order in orderList)
                    {
                        // orderList is scanned in full once per driver, keeping only that driver's
                        // orders.
                        if (order.Driver != user)
                        {
                            continue;
                        }
                        // Orders with a zero delivery fee are skipped, so their tips are left out
                        // of both the driver's tip subtotal and the tips grand total.
                        if (order.DeliveryFee == 0)
                        {
                            continue;
                        }
                        // Because order.Driver equals the current id here, this lookup finds the
                        // same driver as op. The Server column shows that name, passed through
                        // CutString(8) when it is longer than 8 characters.
                        string driver = "";
                        if (DriverCache.Driver.Find(o => o.Id == order.Driver) != null)
                        {
                            driver = DriverCache.Driver.Find(o => o.Id == order.Driver).Name;
                            if (driver.Length > 8)
                            {
                                driver = driver.CutString(8);
                            }
                        }
                        s1 += order.DeliveryFee;
                        sum += order.DeliveryFee;
                        s12 += order.Tips;
                        sum1 += order.Tips;
                        // Row times use a month/day, 24-hour format without the year.
                        printHelper.PrintText(order.CreatedAt.ToString("MM/dd HH:mm"), FontSize.SmallFont, StringAlignment.Near,1F, 0, FontStyle.Regular, null);
                        printHelper.PrintText(driver, FontSize.SmallFont, StringAlignment.Near,1F, 0.25F, FontStyle.Regular, null);
                        printHelper.PrintText(order.Id.ToString(), FontSize.SmallFont, StringAlignment.Near,1F, 0.40F, FontStyle.Regular, null);
                        printHelper.PrintText(String.Format("${0}", order.Total), FontSize.SmallFont, StringAlignment.Near, 1F, 0.53F, FontStyle.Regular, null);
                        printHelper.PrintText(String.Format("${0}", order.Tips), FontSize.SmallFont, StringAlignment.Near, 1F, 0.7F, FontStyle.Regular, null);
                        printHelper.PrintTextNoWrap(String.Format("${0}", order.DeliveryFee), FontSize.SmallFont, StringAlignment.Near,1F, 0.85F, FontStyle.Regular, null);
                        printHelper.NewRow();
                        printHelper.PrintLine();
                        printHelper.NewRow();
                    }
                    // PadLeft(60) adds leading spaces up to 60 characters, which is 41 spaces
                    // before this 19-character label. That pushes the label toward the right,
                    // while the amount on the same row is aligned far.
                    printHelper.PrintTextNoWrap(String.Format("{0}", "Delivery Fee Total:").PadLeft(60), FontSize.MediumFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                    printHelper.PrintText("$" + s1.ToString(), FontSize.MediumFont, StringAlignment.Far,1F, 0, FontStyle.Regular, null);
                    printHelper.NewRow();
                    printHelper.PrintTextNoWrap(String.Format("{0}", "Driver Tips Total:").PadLeft(60), FontSize.MediumFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                    printHelper.PrintText("$" + s12.ToString(), FontSize.MediumFont, StringAlignment.Far, 1F, 0, FontStyle.Regular, null);
                    printHelper.NewRow();
                    printHelper.PrintDoubleLine();
                    printHelper.NewRow();
                }
                printHelper.PrintTextNoWrap(String.Format("{0}", "Total:").PadLeft(60), FontSize.MediumFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                printHelper.PrintText("$" + sum.ToString(), FontSize.MediumFont, StringAlignment.Far, 1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
                printHelper.PrintTextNoWrap(String.Format("{0}", "Tips Total:").PadLeft(60), FontSize.MediumFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                printHelper.PrintText("$" + sum1.ToString(), FontSize.MediumFont, StringAlignment.Far,1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
                // This stamp uses a 24-hour clock with seconds, unlike the 12-hour start and end
                // dates above.
                printHelper.PrintText(String.Format("Print Date:{0}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            printHelper.Finish();
        }
    }
}
