/*
 * Prints payment receipts for an order. The template comes from the terminal profile, or else from
 * the order's station. The code then works out a copy count and runs a separate PrinterCore job
 * for each copy, rendering all template formats with a null language list. Nothing here catches
 * exceptions, so parse and printing errors reach the caller.
 */
using Newtonsoft.Json.Linq;
using Printer;
using Printer.Model;
using System.Configuration;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PaymentReceiptTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public readonly SettingTerminalLists terminal;
        public int? PrintTimes { get; set; }
        public PaymentReceiptTemplate(OrderListModel order, SettingPrinterLists _printer, SettingTerminalLists myTerminalProfile, int? print_times = null)
        {
            this.PrintTimes = print_times;
            printer = _printer;
            terminal = myTerminalProfile;

            InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            // A terminal FormatId above 0 takes priority; otherwise the station must have a
            // PaymentTemplate, and without one nothing prints.
            if (terminal != null && terminal.FormatId != null && terminal.FormatId > 0)
            {
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == terminal.FormatId);
            }
            else
            {
                if (order.Station == null || !order.Station.PaymentTemplate.HasValue)
                    return;
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == order.Station.PaymentTemplate);
            }

            if (styleFormats == null)
                return;

            int immd_receipt_copy = 0;
            JObject requestObject = order.RequestParams;
            if (requestObject != null)
            {
                // ReceiptCopy is parsed as a byte, so it must be a whole number from 0 to 255 or
                // byte.Parse throws.
                immd_receipt_copy = (requestObject.GetValue("ReceiptCopy") != null) ? byte.Parse(requestObject.GetValue("ReceiptCopy").ToString()) : 0;
            }

            // Template Copies is used only when it is above 1 and ReceiptCopy is 0 or absent; an
            // explicit PrintTimes overrides both. For example, Copies 3 with no ReceiptCopy gives
            // 3 jobs, ReceiptCopy 1 gives 1, and PrintTimes 2 gives 2.
            int print_time = 1;
            if (styleFormats.Copies > 1 && immd_receipt_copy == 0)
            {
                print_time = styleFormats.Copies;
            }
            if (PrintTimes.HasValue) print_time = PrintTimes.Value;
            for (int i = 0; i < print_time; i++)
            {
                PrinterCore com = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
                com.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
                // Each job gets its zero-based copy index, so three copies carry 0, 1 and 2.
                com.PrintTimes = i;
                foreach (var format in styleFormats.Formats)
                {
                    SetFormat(com, format, order, null);
                }
                com.Finish();
            }
        }
    }
}
