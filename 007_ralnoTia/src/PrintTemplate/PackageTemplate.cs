/*
 * Prints packing slips for an order on one configured printer, and the work starts from the
 * constructor. The template comes from the printer's FormatId in the settings cache. PrintReceipt
 * adds a resend banner when the order's Packer is above 0, applies the template's copy count, and
 * renders every format. Exceptions during lookup or printing are caught and dropped.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PackageTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public PackageTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);
                // Separate is tested in two independent ifs: 0 prints the order once, 1 prints one
                // slip per item, and any other value prints nothing.
                if (styleFormats.Separate == 0)
                {
                    this.PrintReceipt(order);
                }

                if (styleFormats.Separate == 1)
                {
                    OrderListModel orderlist = new OrderListModel()
                    {
                        Order = order.Order,
                        Payments = order.Payments,
                        Change = order.Change,
                        Paid = order.Paid,
                    };
                    // Items is swapped on each pass, so an order with 4 items produces 4
                    // single-item slips.
                    foreach (var item in order.Items)
                    {
                        orderlist.Items = new System.Collections.Generic.List<Entity.Order.OrderItems>
                        {
                            item
                        };
                        this.PrintReceipt(orderlist);
                    }
                }
            }
            catch
            {

            }
        }
        private void PrintReceipt(OrderListModel order)
        {
            // A paper size of zero or less becomes 76 and is stored back on the printer setting.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }

            PrinterCore com = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            com.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            com.PrinterTitle = printer.Title;
            com.PrinterId = printer.Id;
            // A Packer value above 0 puts a Resend Packer banner at the top of the slip, before
            // any template format.
            if (order.Order.Packer > 0)
            {
                com.PrintText("Resend Packer", FontSize.Medium, StringAlignment.Center, bold: FontStyle.Bold);
                com.NewRow();
            }
            if (styleFormats.Copies > 1)
            {
                com.Copies((short)styleFormats.Copies);
            }
            var language = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            foreach (var format in styleFormats.Formats)
            {
                // The bool from SetFormat is not checked here, so every format is attempted and
                // Finish always runs.
                SetFormat(com, format, order, language);
            }
            com.Finish();
        }
    }
}
