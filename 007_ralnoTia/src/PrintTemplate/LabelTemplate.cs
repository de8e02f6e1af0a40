/*
 * Prints labels for an order on one configured printer, and the work starts from the constructor.
 * The template is looked up in the settings cache by the printer's FormatId. When its Separate
 * flag is 1, each item gets its own label job; otherwise the whole order is one job.
 * PrintLabelReceipt applies the optional LabelPrinterContentWarpFix setting to the PrinterCore,
 * then renders each template format through SetFormat. Any exception during lookup or printing is
 * caught and dropped, so the constructor returns without signalling it.
 */
using Newtonsoft.Json.Linq;
using Printer;
using Printer.Enum;
using Printer.Model;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class LabelTemplate : BaseTemplate
    {
        private readonly SettingPrinterLists printer;
        public LabelTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            this.InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);

                if (styleFormats.Separate == 1)
                {
                    OrderListModel orderlist = new OrderListModel()
                    {
                        Order = order.Order,
                        Payments = order.Payments,
                        Change = order.Change,
                        Paid = order.Paid,
                    };
                    // One reused model has its Items replaced on each pass, giving one single-item
                    // label job per order item.
                    foreach (var item in order.Items)
                    {
                        orderlist.Items = new List<Entity.Order.OrderItems>
                        {
                            item
                        };
                        this.PrintLabelReceipt(orderlist);
                    }
                }
                else
                {
                    this.PrintLabelReceipt(order);
                }

            }
            catch
            {

            }
        }
        private void PrintLabelReceipt(OrderListModel order)
        {
            bool print = true;
            // A paper size of zero or less becomes 76, and that value is stored back on the
            // printer setting.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore com = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            // The warp setting is optional and applied only when present; when present it must
            // parse as a float or float.Parse throws.
            if (ConfigurationManager.AppSettings["LabelPrinterContentWarpFix"] != null)
                com.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["LabelPrinterContentWarpFix"]);
            com.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            com.PrinterTitle = printer.Title;
            com.PrinterId = printer.Id;
            if (styleFormats.Copies > 1)
            {
                com.Copies((short)styleFormats.Copies);
            }
            // Language "1,2" parses to [1, 2]; a non-numeric entry throws and ends in the empty
            // catch.
            var language = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            foreach (var format in styleFormats.Formats)
            {
                // Rendering stops at the first format SetFormat rejects, and that job is disposed
                // without Finish.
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
