/*
 * Prints an order receipt laid out by the printer's format template, either as one receipt or as
 * one receipt per order item. InitialOrder looks up the template by the printer's FormatId and
 * stores it in styleFormats. PrintReceipt then reads that field for the copy count, the languages
 * and the ordered format entries it passes to SetFormat. PrintReceipt works out how many copies to
 * print and returns without printing when that count stays zero.
 */
using Printer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// QR Code Receipt Template
    /// </summary>
    public class QRCodeReceiptTemplate : BaseTemplate
    {
        /// <summary>
        /// 打印机
        /// </summary>
        public readonly SettingPrinterLists printer;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="order"></param>
        /// <param name="_printer"></param>
        public QRCodeReceiptTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        #region private method

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="order"></param>
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // If no template has this FormatId, Find returns null and the next line throws;
                // the catch below swallows it, so nothing prints.
                styleFormats = GlobalCache.SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);
                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }

                // Separate 1 prints each item on its own receipt: a new model shares the order's
                // Order, Payments, Change and Paid, and its Items list is replaced with a one-item
                // list before each print. Separate values other than 0 and 1 print nothing.
                if (styleFormats.Separate == 1)
                {
                    var newOrder = new OrderListModel();
                    newOrder.Order = order.Order;
                    newOrder.Payments = order.Payments;
                    newOrder.Change = order.Change;
                    newOrder.Paid = order.Paid;
                    foreach (var item in order.Items)
                    {
                        newOrder.Items = new List<OrderItems> { item };
                        PrintReceipt(newOrder);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 打印小票
        /// </summary>
        /// <param name="order"></param>
        private void PrintReceipt(OrderListModel order)
        {
            if (printer.PaperSize <= 0)
                printer.PaperSize = 76;

            var printCore = new PrinterCore(printer.PrinterName, printer.PaperSize, Printer.Model.OrderConfig.Paper_height);
            printCore.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            // Copy count worked example: a dine-in order (OrderType 1) with dineInCount 2 and
            // template Copies 2 gives 4. Template Copies of 1 adds nothing, and an order whose
            // Print is above 0 is reset to 1.
            var copies = 0;
            // A missing count option or a non-integer value throws here and is ignored, so only
            // the template's Copies is counted.
            try
            {
                if (order.Order.OrderType == 1)
                {
                    copies += int.Parse(GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "dineInCount".ToLower()).Value); //堂食小票份数
                }

                if (order.Order.OrderType == 2)
                {
                    copies += int.Parse(GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "CashierCount".ToLower()).Value); //打印收银台小票份数
                }
            }
            catch
            {
            }

            if (styleFormats.Copies > 1)
            {
                copies += styleFormats.Copies;
            }

            if (order.Order.Print > 0)
            {
                copies = 1;
            }

            // The printer is given a copy count only when it exceeds one.
            if (copies > 1)
            {
                printCore.Copies((short)copies);
            }

            // For payment types other than 1, the receipt still prints once when no count was
            // configured. With payment type 1 and a zero count, the printer core is disposed and
            // nothing prints.
            if (order.PaymentType != 1 && copies == 0)
            {
                copies = 1;
            }

            if (copies == 0)
            {
                printCore.Dispose();
                return;
            }

            // Language is a comma-separated list of integers, so "1,2" becomes [1, 2]; a
            // non-integer entry throws, and the catch in InitialOrder ends the print.
            var language = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            // Format entries are rendered in list order by SetFormat before Finish sends the job.
            foreach (var item in styleFormats.Formats)
            {
                SetFormat(printCore, item, order, language);
            }

            printCore.Finish();
        }
        #endregion
    }
}
