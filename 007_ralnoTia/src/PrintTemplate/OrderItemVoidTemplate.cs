/*
 * Prints a voided-item slip for an order; the template comes from a config option, not from the
 * printer's FormatId. InitialOrder finds the option whose Title matches voidItem ignoring case,
 * parses its Value as a uint template id, and loads that template from the settings cache. The
 * order then prints as one slip, or as one slip per item when Separate is 1, each through
 * PrintVoidItemReceipt and the inherited SetFormat. Exceptions anywhere on this path are caught
 * and ignored.
 */
using Newtonsoft.Json.Linq;
using Printer;
using Printer.Model;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class OrderItemVoidTemplate : BaseTemplate
    {
        private readonly SettingPrinterLists printer;
        public OrderItemVoidTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            this.InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // If no option matches, Find returns null and reading Value throws; a Value that
                // is not a non-negative integer makes uint.Parse throw. Both cases end in the
                // empty catch, and nothing prints.
                uint tempateId = uint.Parse(SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "voidItem".ToLower()).Value);
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == tempateId);

                if (styleFormats.Separate == 1)
                {
                    OrderListModel orderlist = new OrderListModel()
                    {
                        Order = order.Order,
                        Payments = order.Payments,
                        Change = order.Change,
                        Paid = order.Paid,
                    };
                    // Items is replaced on each pass, so 3 voided items give 3 separate slips.
                    foreach (var item in order.Items)
                    {
                        orderlist.Items = new List<Entity.Order.OrderItems>
                        {
                            item
                        };
                        this.PrintVoidItemReceipt(orderlist);
                    }
                }
                else
                {
                    this.PrintVoidItemReceipt(order);
                }

            }
            catch
            {

            }
        }
        private void PrintVoidItemReceipt(OrderListModel order)
        {
            bool print = true;
            // A paper size of zero or less defaults to 76 and is written back to the printer
            // setting.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore com = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            com.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            com.PrinterTitle = printer.Title;
            com.PrinterId = printer.Id;
            if (styleFormats.Copies > 1)
            {
                com.Copies((short)styleFormats.Copies);
            }
            // The comma-separated Language string becomes an int array, for example "1,2" to [1,
            // 2].
            var language = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            foreach (var format in styleFormats.Formats)
            {
                // A false result from SetFormat aborts the slip, and the job is disposed instead
                // of finished.
                if (!this.SetFormat(com, format, order, language))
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
