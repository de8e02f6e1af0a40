/*
 * Prints a refund receipt for an order as a single job built in the constructor. The template id
 * comes from the config option titled refund, matched ignoring case and parsed as a uint. Every
 * format of that template is rendered with a null language list. Any failure is rethrown as
 * InvalidOperationException carrying the original message.
 */
using Printer;
using Printer.Model;
using System;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PaymentRefundTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public readonly SettingTerminalLists terminal;

        public PaymentRefundTemplate(OrderListModel order, SettingPrinterLists _printer, SettingTerminalLists myTerminalProfile)
        {
            printer = _printer;
            terminal = myTerminalProfile;
            InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                PrinterCore com = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
                com.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
                // A missing option or a Value that is not a non-negative integer throws here and
                // is rewrapped below.
                uint tempateId = uint.Parse(SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "refund".ToLower()).Value);
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == tempateId);
                foreach (var format in styleFormats.Formats)
                {
                    SetFormat(com, format, order, null);
                }
                com.Finish();
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception is not attached as the
                // inner exception.
                throw new InvalidOperationException(ex.Message);
            }
        }
    }
}
