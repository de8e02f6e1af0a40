/*
 * Prints a gift card transaction receipt as soon as the template is constructed. InitialOrder
 * first stores the printer's format template in the inherited styleFormats field. PrintReceipt
 * then prints the card number, payment id, current time, amount, an optional card price and the
 * balance through a PrinterCore, ending with Finish. Any exception is caught and discarded.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using System;
using System.Drawing;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using System.Configuration;

namespace ralnoTia.PrintTemplate
{
    public class GiftCardReceiptTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        public GiftCardReceiptTemplate(GiftCardHistories receipt, SettingPrinterLists _printer)
        {
            this.printer = _printer;            
            InitialOrder(receipt);
        }

        private void InitialOrder(GiftCardHistories receipt)
        {
            try
            {
               // Find yields null when no template matches FormatId, and printing still goes
               // ahead.
               styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);
                PrintReceipt(receipt);
            }
            catch
            {
                
            }
        }

        private void PrintReceipt(GiftCardHistories receipt)
        {
            if (printer.PaperSize <= 0)
            {
                // 76 is the fallback paper width used when the configured size is zero or
                // negative.
                printer.PaperSize = 76;
            }
            PrinterCore printHelper = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            printHelper.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printHelper.PrintText("Gift Card", FontSize.LargeFont, StringAlignment.Center,1F, 0, FontStyle.Bold, null);
            printHelper.NewRow(50);
            printHelper.PrintText(String.Format("Card Number:{0}", receipt.Card), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintText(String.Format("Payment ID:{0}", receipt.PaymentId), FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            // The date shown is the time of printing, not a time taken from the history record.
            printHelper.PrintText(String.Format("Date:{0}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")),FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.PrintDoubleLine();
            printHelper.NewRow();
            // Amount, Card Price and Balance are printed with default formatting and no currency
            // sign.
            printHelper.PrintText(String.Format("Amount:{0}", receipt.Amount),FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            // The card price line appears only for a positive Price. Zero or negative prices are
            // left off.
            if (receipt.Price > 0)
            {
                printHelper.PrintText(String.Format("Card Price:{0}", receipt.Price),FontSize.NormalFont, StringAlignment.Near, 1F, 0, FontStyle.Regular, null);
                printHelper.NewRow();
            }
            printHelper.PrintText(String.Format("Balance:{0}", receipt.Balance), FontSize.NormalFont, StringAlignment.Near,1, 0, FontStyle.Regular, null);
            printHelper.NewRow();
            printHelper.Finish();
        }
    }
}
