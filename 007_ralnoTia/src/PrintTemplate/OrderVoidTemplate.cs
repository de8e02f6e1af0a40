/*
 * Prints a voided-order slip, using the template whose id is stored in the config option titled
 * voidOrder. InitialOrder resolves that option case-insensitively and loads the matching template
 * from the settings cache. It then prints either the whole order or, when Separate is 1, one slip
 * per item. Each slip goes through PrintKitchenReceipt, which builds a PrinterCore and renders the
 * template formats via SetFormat. All exceptions in InitialOrder are swallowed.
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
    public class OrderVoidTemplate : BaseTemplate
    {
        private readonly SettingPrinterLists printer;
        public OrderVoidTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            this.InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // Both titles are lowercased before comparison, so voidorder and VOIDORDER also
                // match. A missing option or a non-integer Value throws and lands in the empty
                // catch.
                uint tempateId = uint.Parse(SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "voidOrder".ToLower()).Value);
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
                    // Reusing one model with a fresh single-item Items list gives one slip per
                    // item.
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

            }
        }

        private void PrintKitchenReceipt(OrderListModel order)
        {
            bool print = true;
            // A paper size of zero or less is reset to 76 on the printer setting itself.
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

            // "1,2" becomes [1, 2]; each entry must parse as an int.
            var language = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            foreach (var format in styleFormats.Formats)
            {
                // The first rejected format stops rendering, and the job is disposed rather than
                // finished.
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
