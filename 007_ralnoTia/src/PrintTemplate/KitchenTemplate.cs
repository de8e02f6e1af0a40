/*
 * Prints kitchen tickets for an order on one configured printer, and the whole job runs from the
 * constructor. InitialOrder looks up the printer's template in the settings cache. It sends the
 * order as one ticket, or as one ticket per item when the template's Separate flag is 1.
 * PrintKitchenReceipt builds a PrinterCore for each ticket, adds an optional resend banner, then
 * renders every template format through the inherited SetFormat. The constructor must store
 * printer and reSend before calling InitialOrder, because printing reads both.
 */
using Newtonsoft.Json.Linq;
using Printer;
using Printer.Enum;
using Printer.Model;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class KitchenTemplate : BaseTemplate
    {
        private readonly SettingPrinterLists printer;
        private bool reSend = false;
        public KitchenTemplate(OrderListModel order, SettingPrinterLists _printer, bool resend = false)
        {
            printer = _printer;
            reSend = resend;
            this.InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // A missing template throws on the Separate check and is passed on to the caller.
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);
                if (styleFormats.Separate == 1)
                {
                    // The per-item model carries only Order, Payments, Change and Paid from the
                    // incoming order; its other members keep their defaults.
                    OrderListModel orderlist = new OrderListModel()
                    {
                        Order = order.Order,
                        Payments = order.Payments,
                        Change = order.Change,
                        Paid = order.Paid,
                    };
                    // The same model is reused with its Items replaced on each pass, so an order
                    // with 3 items yields 3 tickets of one item each.
                    foreach (var item in order.Items)
                    {
                        orderlist.Items = new List<Entity.Order.OrderItems>
                        {
                            item
                        };
                        this.PrintKitchenReceipt(orderlist);
                    }
                }
                else
                {
                    this.PrintKitchenReceipt(order);
                }
            }
            catch
            {
                throw;
            }
        }
        private void PrintKitchenReceipt(OrderListModel order)
        {
            bool print = true;
            // A paper size of zero or less is replaced by 76 and written back to the printer
            // setting before the PrinterCore is sized from it.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore com = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            // The customFont app setting must hold a boolean string; bool.Parse throws if it is
            // missing or holds anything else.
            com.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            com.PrinterTitle = printer.Title;
            com.PrinterId = printer.Id;
            if (styleFormats.Copies > 1)
            {
                com.Copies((short)styleFormats.Copies);
            }

            // The template's Language is a comma-separated list of integers, so "1,2" becomes [1,
            // 2]; any non-numeric entry throws.
            var language = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            if (reSend)
            {
                // The banner goes above everything the template renders.
                com.PrintText("Resend", FontSize.Medium, StringAlignment.Center, bold: FontStyle.Bold);
                com.NewRow();
            }
            foreach (var format in styleFormats.Formats)
            {
                // The first format SetFormat rejects stops rendering, and the job is disposed
                // instead of finished.
                if (!SetFormat(com, format, order, language))
                {
                    print = false;
                    break;
                }
            }
            if (print)
            {
                com.Finish();
            }
            else
            {
                com.Dispose();
            }
        }
    }
}
