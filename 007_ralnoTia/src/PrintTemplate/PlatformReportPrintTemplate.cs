/*
 * Prints a platform report with one row per report entry, showing subtotal, tax, discount, other
 * fees, tips and total, followed by grand totals across all entries. Construction triggers the
 * print: the constructor stores the printer, and InitialOrder calls PrintReceipt inside a catch
 * that swallows any exception. Each entry's value must be a Dictionary<string, decimal> holding a
 * fixed set of keys. The running totals declared at the top of PrintReceipt are updated only after
 * an entry's row has printed in full.
 */
using Printer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.Extensions;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// PlatformReport
    /// </summary>
    public class PlatformReportPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// 打印机
        /// </summary>
        public readonly SettingPrinterLists printer;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="_report"></param>
        /// <param name="_printer"></param>
        public PlatformReportPrintTemplate(Dictionary<string, object> _report, SettingPrinterLists _printer)
        {
            printer = _printer;
            // Printing is done within the constructor, so a caller only needs to create the
            // object.
            InitialOrder(_report);
        }

        #region private method
        /// <summary>
        /// 初始化参数
        /// </summary>
        private void InitialOrder(Dictionary<string, object> _report)
        {
            // Exceptions that escape PrintReceipt, such as a bad customFont setting or an entry
            // value that is not a Dictionary<string, decimal>, are dropped here, and nothing after
            // the failing point is printed.
            try
            {
                PrintReceipt(_report); 
            }
            catch
            {
            }
        }

        /// <summary>
        /// 打印小票
        /// </summary>
        /// <param name="_report"></param>
        private void PrintReceipt(Dictionary<string, object> _report)
        {
            // Fetched once for the whole report; Status 1 on a gratuityForIndividual option moves
            // gratuity into the Tips column.
            var gratuityOption = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());
            // A zero or negative paper size falls back to 76 and is written back to the shared
            // printer settings object.
            if (printer.PaperSize <= 0)
                printer.PaperSize = 76;
            // Report-wide running totals; orderDiscountTotal collects the combined order and item
            // discounts of each entry.
            decimal taxTotal = 0, paymentTipsTotal = 0, orderDiscountTotal = 0, otherTotal = 0, Total = 0;
            var printCore = new PrinterCore(printer.PrinterName, printer.PaperSize, Printer.Model.OrderConfig.Paper_height);
            printCore.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            printCore.PrintText("Platform Report", Printer.Enum.FontSize.FontType16, StringAlignment.Center, 1, 0f, FontStyle.Bold);
            printCore.NewRow(50);
            printCore.PrintText($"Date:{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
            printCore.NewRow();
            printCore.PrintLine(Printer.Enum.FontSize.FontType10);
            printCore.NewRow();
            // Entries print in the dictionary's enumeration order, each under its key as a
            // heading.
            foreach (var item in _report)
            {
                printCore.PrintText(item.Key, Printer.Enum.FontSize.FontType11, StringAlignment.Near, 1, 0f);
                printCore.NewRow(30);
                printCore.PrintText($"Subtotal", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0f);
                printCore.PrintText($"Tax", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.18f);
                printCore.PrintText($"Discount", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.34f);
                printCore.PrintText($"Other", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.52f);
                printCore.PrintText($"Tips", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.65f);
                printCore.PrintText($"Total", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.78f);
                printCore.NewRow();
                // This cast sits outside the inner try, so a value of any other type throws to
                // InitialOrder and ends the whole report.
                var KeysVal = (Dictionary<string, decimal>)item.Value;
                // A missing key or unparsable value is written to the debug output and skips this
                // entry's figures and its share of the totals, though its heading and column
                // headers are already printed.
                try
                {
                    decimal PaymentTips = 0, OrderTotal = 0;
                    // Each figure goes through ToString and decimal.Parse, so all eight keys
                    // (gratuity, subTotal, taxTotal, orderDiscountTotal, itemDiscountTotal,
                    // serviceFeeTotal, deliveryFeeTotal and paymentTips) must be present.
                    var gratuity = decimal.Parse(KeysVal["gratuity"].ToString());
                    var subTotal = decimal.Parse(KeysVal["subTotal"].ToString());
                    var taxTotalVal = decimal.Parse(KeysVal["taxTotal"].ToString());
                    var DiscountTotal = decimal.Parse(KeysVal["orderDiscountTotal"].ToString()) + decimal.Parse(KeysVal["itemDiscountTotal"].ToString());
                    var serviceFeeTotal = decimal.Parse(KeysVal["serviceFeeTotal"].ToString());
                    var deliveryFeeTotal = decimal.Parse(KeysVal["deliveryFeeTotal"].ToString());
                    // Service and delivery fees are shown together as the Other column.
                    var OtherFeeTotal = serviceFeeTotal + deliveryFeeTotal;

                    // Worked example: subTotal 100, tax 8, discounts 10 + 5, fees 2 + 3,
                    // paymentTips 4 and gratuity 6. With the option on, Tips is 10 and Total is
                    // 100 + 8 + 5 + 10 - 15 = 108. With it off, Tips is 4 and Total is 100 + 8 + 5
                    // + 4 + 6 - 15 = 108, so only the Tips column changes.
                    if (gratuityOption != null && gratuityOption.Status == 1)
                    {
                        PaymentTips = gratuity + decimal.Parse(KeysVal["paymentTips"].ToString());
                        OrderTotal = subTotal + taxTotalVal + OtherFeeTotal + PaymentTips - DiscountTotal;
                    }
                    else
                    {
                        PaymentTips = decimal.Parse(KeysVal["paymentTips"].ToString());
                        OrderTotal = subTotal + taxTotalVal + OtherFeeTotal + PaymentTips + gratuity - DiscountTotal;
                    }

                    printCore.PrintText("$" + subTotal.ToString(), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0f);
                    printCore.PrintText("$" + taxTotalVal.ToString(), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.18f);
                    // Discounts print with a leading minus sign while the value itself stays
                    // positive.
                    printCore.PrintText("-$" + DiscountTotal.ToString(), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.34f);
                    printCore.PrintText("$" + OtherFeeTotal.ToString(), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.52f);
                    printCore.PrintText("$" + PaymentTips.ToString(), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.65f);
                    printCore.PrintText("$" + OrderTotal.ToString(), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.78f);
                    printCore.NewRow();
                    printCore.PrintLine(Printer.Enum.FontSize.FontType10);
                    printCore.NewRow();
                    // Totals are added only after the row has printed, so a failed entry
                    // contributes nothing to them.
                    taxTotal += taxTotalVal;
                    paymentTipsTotal += PaymentTips;
                    orderDiscountTotal += DiscountTotal;
                    otherTotal += OtherFeeTotal;
                    Total += OrderTotal;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }

            // Summary lines put the label on the near side and the amount on the far side of the
            // same row. No subtotal line is printed, and Total already nets out discounts and
            // includes fees and tips.
            printCore.PrintTextNoWrap(string.Format("Tax", new object[] { }), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText("$" + taxTotal.ToString(), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.PrintTextNoWrap(string.Format("Tips", new object[] { }), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText("$" + paymentTipsTotal.ToString(), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.PrintTextNoWrap(string.Format("Discount", new object[] { }), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText("-$" + orderDiscountTotal.ToString(), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.PrintTextNoWrap(string.Format("Other", new object[] { }), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText("$" + otherTotal.ToString(), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.PrintTextNoWrap(string.Format("Total", new object[] { }), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText("$" + Total.ToString(), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.Finish();
        }
        #endregion
    }
    }
