/*
 * Prints a checklist for an order when the object is built, using the printer template whose Id
 * the order's station names in ChecklistTemplate. InitialOrder finds that template in
 * SettingListCache.SettingPrinterTemplates and stores it in styleFormats. PrintReceipt then reads
 * styleFormats, so InitialOrder must run first. The template's Separate value decides whether the
 * order prints as one checklist or as one per item, and each checklist passes every template
 * format to SetFormat.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using Printer;
using Printer.Model;
using ralnoTia.Models;
using ralnoTia.GlobalCache;
using Printer.Enum;

namespace ralnoTia.PrintTemplate
{
    public class ChecklistTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public ChecklistTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // With no station, no checklist template on it, or a template Id missing from the
                // cache, the method ends quietly and nothing prints.
                if (order.Station == null || !order.Station.ChecklistTemplate.HasValue)
                    return;
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == order.Station.ChecklistTemplate);
                if (styleFormats == null)
                    return;
                // Separate 0 prints the whole order once; any value other than 0 or 1 prints
                // nothing.
                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }
                if (styleFormats.Separate == 1)
                {
                    // One copy of the order's header data is reused, with Items swapped for a
                    // one-item list on each pass, so an order with three items gives three
                    // checklists.
                    OrderListModel orderList = new OrderListModel();
                    orderList.Order = order.Order;
                    orderList.Payments = order.Payments;
                    orderList.Change = order.Change;
                    orderList.Paid = order.Paid;
                    foreach (var orderItem in order.Items)
                    {
                        orderList.Items = new List<Entity.Order.OrderItems> { orderItem };
                        PrintReceipt(orderList);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the rest is skipped; checklists already sent stay
                // printed.
                LogRecorder.WriteLog(ex.Message);
            }
        }
        private void PrintReceipt(OrderListModel order)
        {
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore myprinter = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            myprinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myprinter.PrinterTitle = printer.Title;
            myprinter.PrinterId = printer.Id;
            // The copy count is passed to the printer only when it is above 1.
            if (styleFormats.Copies > 1)
            {
                myprinter.Copies((short)styleFormats.Copies);
            }
            // Language must be a comma-separated list of integers; a bad entry throws and the
            // outer catch logs it and drops the whole checklist.
            var lang = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            foreach (var format in styleFormats.Formats)
            {
                SetFormat(myprinter, format, order, lang);
            }
            myprinter.Finish();
        }
    }
}
