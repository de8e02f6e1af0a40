/*
 * Prints a payment-void slip for an order as soon as the object is constructed. The constructor
 * stores the printer and terminal, then InitialOrder builds a PrinterCore and reads the
 * voidPayment config option. If that option exists and is enabled, it loads the printer template
 * whose id is the option's value. It then passes each format entry to the inherited SetFormat with
 * no language filter and finishes the print job.
 */
using System;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Interface;
using ralnoTia.Models;
using Microsoft.SqlServer.Server;
using Printer.Model;
using ralnoTia.GlobalCache;
using ralnoTia.Enum;
using Printer;
using System.Configuration;

namespace ralnoTia.PrintTemplate
{
    public class PaymentVoidTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public readonly SettingTerminalLists terminal;

        public PaymentVoidTemplate(OrderListModel order, SettingPrinterLists _printer, SettingTerminalLists myTerminalProfile)
        {
            printer = _printer;
            terminal = myTerminalProfile;
            InitialOrder(order);
        }

        void InitialOrder(OrderListModel order)
        {
            try
            {
                PrinterCore pc = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
                //check customFont
                bool customFont = bool.Parse(ConfigurationManager.AppSettings["customFont"]);
                pc.SetCustomFonts(customFont);
                var cfgPrintVoidPayment = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "voidPayment".ToLower());
                // When the option is missing or disabled, the method returns early without calling
                // Finish.
                if (cfgPrintVoidPayment == null || cfgPrintVoidPayment.Status == 0) { return; }
                uint tempateId = uint.Parse(cfgPrintVoidPayment.Value);

                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == tempateId);

                foreach (var item in styleFormats.Formats)
                {
                    SetFormat(pc, item, order, null);
                }
                pc.Finish();

            }
            catch (Exception e)
            {
                // Any failure, such as a non-numeric template id or a missing template, is
                // rethrown as InvalidOperationException carrying only the message.
                throw new InvalidOperationException(e.Message);
            }
        }
    }
}
