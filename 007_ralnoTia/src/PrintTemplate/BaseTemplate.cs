using System;
using System.Configuration;

using ralnoTia.DB;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public partial class BaseTemplate
    {
        public SettingPrinterTemplates styleFormats;
        public int[] orderLanguage;
        string symbolQuantity;
        string symbolModify;
        string symbolNotes;
        string symbolIgnoreItem;
        string symbolGuest;
        int symbolCDPWidth;
        float receiptPriceOffset;
        float receiptPriceWidth;
        public BaseTemplate()
        {
            // Any missing or malformed setting throws here and is swallowed, so every field
            // assigned after the failing line keeps its default (null or zero).
            try
            {

                symbolQuantity = ConfigurationManager.AppSettings["symbol_quantity"];
                symbolModify = ConfigurationManager.AppSettings["symbol_modify"];
                symbolNotes = ConfigurationManager.AppSettings["symbol_notes"];
                symbolIgnoreItem = ConfigurationManager.AppSettings["symbol_ignore_item"];
                symbolGuest = ConfigurationManager.AppSettings["symbol_guest"];
                // A missing key gives a width of 22; a non-numeric value throws and skips
                // everything after this line.
                symbolCDPWidth = (ConfigurationManager.AppSettings["symbol_cdp_width"] == null ? 22 : int.Parse(ConfigurationManager.AppSettings["symbol_cdp_width"]));
                // float.Parse throws on a missing key, which also skips the empty-string defaults
                // below and leaves the symbols null.
                receiptPriceOffset = float.Parse(ConfigurationManager.AppSettings["receipt_price_offset"]);
                receiptPriceWidth = float.Parse(ConfigurationManager.AppSettings["receipt_price_width"]);
                // Only these three symbols fall back to an empty string; symbolIgnoreItem and
                // symbolGuest can stay null.
                if (symbolQuantity == null)
                {
                    symbolQuantity = "";
                }
                if (symbolModify == null)
                {
                    symbolModify = "";
                }
                if (symbolNotes == null)
                {
                    symbolNotes = "";
                }
            }
            catch
            { }
        }

        public bool SetFormat(Printer.PrinterCore myPrinter, SettingPrinterFormats format, OrderListModel order, int[] orderLanguage = null)
        {
            // Replaced on every call, so it becomes null when the caller omits it.
            this.orderLanguage = orderLanguage;
            switch (format.Type)
            {
                // Only system content reports its own result; every other type returns true.
                case 0:
                    return SystemFormat(myPrinter, format, order);
                case 1:
                    TextFormat(myPrinter, format);
                    break;
                case 2:
                    ImageFormat(myPrinter, format);
                    break;
                case 3:
                    SpaceFormat(myPrinter, format);
                    break;
                case 4:
                    DoubleLine(myPrinter, format);
                    break;
                case 5:
                    SingleLine(myPrinter, format);
                    break;
                case 6:
                    BarCode(myPrinter, format, order);
                    break;
                case 7:
                    QRCode(myPrinter, format);
                    break;
            }
            // Unknown type values print nothing and still return true.
            return true;
        }
    }
}
