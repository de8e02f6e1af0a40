/*
 * Prints a customer receipt when constructed. InitialOrder finds the printer's template by
 * FormatId. With Separate 0 it prints the whole order once; with Separate 1 it prints one receipt
 * per item from a reduced model. PrintReceipt works out a copy count from config and template
 * settings, then either disposes the printer or runs each template format through the inherited
 * SetFormat with the template's language list. Exceptions in InitialOrder are swallowed, so a
 * failed receipt raises no error to the caller.
 */
using Printer;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Interface;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{

    public class ReceiptTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        public ReceiptTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;

            InitialOrder(order);
        }

        void InitialOrder(OrderListModel order)
        {
            try
            {
                // Separate values other than 0 and 1 match neither branch, so nothing is printed.
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);
                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }
                if (styleFormats.Separate == 1)//对菜品进行分开打印
                {
                    // Only Order, Payments, Change and Paid are copied, so PaymentType and the
                    // other fields keep their defaults in each per-item receipt.
                    OrderListModel om = new OrderListModel();
                    om.Order = order.Order;
                    om.Payments = order.Payments;
                    om.Change = order.Change;
                    om.Paid = order.Paid;

                    foreach (OrderItems ii in order.Items)
                    {
                        om.Items = new List<OrderItems> { ii };
                        PrintReceipt(om);
                    }
                }
            }
            catch
            {

            }

        }


        void PrintReceipt(OrderListModel order)
        {
            // A non-positive paper size is replaced with 76 on the shared printer object itself,
            // so later prints with it also see 76.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore pc = new PrinterCore(printer.PrinterName, printer.PaperSize, Printer.Model.OrderConfig.Paper_height);
            //check customFont
            bool customFont = bool.Parse(ConfigurationManager.AppSettings["customFont"]);
            pc.SetCustomFonts(customFont);
            int printCopes = 0;
            // Order type 1 adds the dineInCount option and type 2 adds toGoCount. A missing option
            // or a non-numeric value is swallowed and leaves the count unchanged.
            try
            {
                if (order.Order.OrderType == 1)
                {
                    printCopes += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "dineInCount".ToLower()).Value);
                }
                if (order.Order.OrderType == 2)
                {
                    printCopes += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "toGoCount".ToLower()).Value);
                }
            }
            catch
            {

            }
            // Template copies are added only when above 1. For example, dineInCount 1 plus Copies
            // 2 gives 3, while Copies 1 adds nothing.
            if (styleFormats.Copies > 1)
            {
                printCopes += styleFormats.Copies;
            }
            // An order whose Print value is above 0 is forced to exactly one copy, overriding the
            // sum.
            if (order.Order.Print > 0)
            {
                printCopes = 1;
            }

            // Copies is set only for counts above 1, and this happens before the non-cash fallback
            // below, so that fallback's single copy relies on the printer's default.
            if (printCopes > 1)
            {
                pc.Copies((short)printCopes);
            }

            // A non-cash payment with a count of 0 still prints one receipt, while a cash payment
            // with 0 prints nothing.
            if (order.PaymentType != (sbyte)Enum.PaymentType.Types.Cash && printCopes == 0)
            {
                printCopes = 1;
            }

            if (printCopes == 0)
            {
                pc.Dispose();
            }
            else
            {
                // Template Language is a comma list of ints, so "1,2" becomes [1, 2]. An empty or
                // non-numeric entry throws here, and InitialOrder swallows that exception.
                int[] exlanguage = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
                foreach (var item in styleFormats.Formats)
                {
                    SetFormat(pc, item, order, exlanguage);
                }
                pc.Finish();
            }


        }

    }
}
