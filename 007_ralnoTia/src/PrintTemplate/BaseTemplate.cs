/*
 * Prints one configured template row at a time onto a PrinterCore. SetFormat stores the order's
 * language list on the instance and sends each SettingPrinterFormats row to a renderer chosen by
 * its Type. Type 0 goes to SystemFormat, which fills the row from the order, its split and the
 * store and system caches. The constructor reads the symbols and the price column position and
 * width from app settings once, and SystemFormat and PriceRow use them on every call. SetFormat
 * returns false only when SystemFormat finds no item to print.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;

using Printer.Enum;
using Printer.Model;
using ralnoTia.Entity;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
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
        /// <summary>
        /// Every setting is read inside one try with an empty catch, so the first throw stops the
        /// rest. If receipt_price_offset is missing, float.Parse(null) throws, receiptPriceWidth
        /// stays 0, and the null-to-empty lines below never run.
        /// </summary>
        public BaseTemplate()
        {
            try
            {

                symbolQuantity = ConfigurationManager.AppSettings["symbol_quantity"];
                symbolModify = ConfigurationManager.AppSettings["symbol_modify"];
                symbolNotes = ConfigurationManager.AppSettings["symbol_notes"];
                symbolIgnoreItem = ConfigurationManager.AppSettings["symbol_ignore_item"];
                symbolGuest = ConfigurationManager.AppSettings["symbol_guest"];
                // symbol_cdp_width falls back to 22 only when the key is absent. A value that is
                // present but not a number throws and ends the try.
                symbolCDPWidth = (ConfigurationManager.AppSettings["symbol_cdp_width"] == null ? 22 : int.Parse(ConfigurationManager.AppSettings["symbol_cdp_width"]));
                receiptPriceOffset = float.Parse(ConfigurationManager.AppSettings["receipt_price_offset"]);
                receiptPriceWidth = float.Parse(ConfigurationManager.AppSettings["receipt_price_width"]);
                // symbolIgnoreItem and symbolGuest are not defaulted. The ignore filter treats
                // null as "ignore nothing", and string interpolation prints a null guest symbol as
                // empty.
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

        /// <summary>
        /// orderLanguage is stored before dispatch, so the item names SystemFormat prints use the
        /// languages from the latest call. Null means language 0 only. A Type outside 0–7 prints
        /// nothing and returns true.
        /// </summary>
        public bool SetFormat(Printer.PrinterCore myPrinter, SettingPrinterFormats format, OrderListModel order, int[] orderLanguage = null)
        {
            this.orderLanguage = orderLanguage;
            switch (format.Type)
            {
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
            return true;
        }

        /// <summary>
        /// System content: the order data named by format.Key, after the label format.Title, in the
        /// format's style. Amounts go to the price column (receipt_price_offset/width). "items"
        /// lists the items (with prices for "items_price"); on a kitchen or label printer only the
        /// items routed to it (OrderItems.Printer holds printer ids; empty means every printer),
        /// and with none left it returns false so the ticket is dropped. A null value prints nothing.
        /// </summary>
        public bool SystemFormat(Printer.PrinterCore myPrinter, SettingPrinterFormats format, OrderListModel order)
        {
            // The format's integer fields are cast straight to the printer enums, so their numbers
            // must match the enum values.
            TextStyle font = new TextStyle();
            font.FontSize = (FontSize)format.Fontsize;
            font.StringAlignment = (StringAlignment)format.Alignment;
            font.Width = format.Width;
            font.Offset = format.Offset;
            font.FontStyle = (FontStyle)format.Fontstyle;
            font.Height = format.Height;
            // A missing Order becomes an empty OrderLists, so the header keys can read fields
            // without a null check. When the split s is null, each s?.X yields null and ?? falls
            // back to the order's own value.
            OrderLists o = order.Order ?? new OrderLists();
            OrderSplitLists s = order.OrderSplit;
            string value = null;
            decimal? amount = null;
            switch (format.Key)
            {
                case "items":
                case "items_price":
                    // Items come from the split items if there are any, else from the order's
                    // items, else from an empty list.
                    List<OrderItems> items = order.OrderSplitItems?.Select(i => i.Item).ToList() ?? order.Items ?? new List<OrderItems>();
                    SettingPrinterLists printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == myPrinter.PrinterId);
                    if (printer != null && (printer.Type == 2 || printer.Type == 3))
                    {
                        // Printer ids are matched after Split(','). With "3,7", printer 7 keeps
                        // the item, but printer 17 drops it, because "17" is neither "3" nor "7".
                        items = items.FindAll(i => string.IsNullOrEmpty(i.Printer) || i.Printer.Split(',').Contains(printer.Id.ToString()));
                    }
                    // Items named with the ignore symbol (e.g. "#Water") are never printed.
                    items = items.FindAll(i => string.IsNullOrEmpty(symbolIgnoreItem) || !(i.ItemName ?? "").StartsWith(symbolIgnoreItem));
                    if (!items.Any()) return false;
                    // seat holds the last seat that got a heading. Seats 1,1,2,1 give headings
                    // before the first, third and fourth items, because only the previous item is
                    // compared.
                    int? seat = null;
                    foreach (OrderItems item in items)
                    {
                        if (item.Seat > 0 && item.Seat != seat)
                        {
                            myPrinter.PrintText($"{symbolGuest} {item.Seat}", font);
                            myPrinter.NewRow();
                            seat = item.Seat;
                        }
                        // One name per template language: the item's translation, else its own name.
                        var names = (orderLanguage ?? new int[] { 0 }).Select(l => CommonCache.LanguageList.Find(t => t.RefId == item.ItemId && t.FormSlug == (byte)Enum.FormSlug.Types.Item && t.Language == l.ToString())?.Value ?? item.ItemName).Distinct();
                        // Distinct removes repeats, so with languages {0,1} and no translations
                        // the item name prints once, not twice. Two different names, such as
                        // "Soup" and "Sopa", both print, joined by a space.
                        myPrinter.PrintText($"{item.Quantity}{symbolQuantity} {string.Join(" ", names)}", font);
                        if (format.Key == "items_price")
                        {
                            // The item total shares the name's row and sits in the price column.
                            // Unlike PriceRow, it has no "$".
                            myPrinter.PrintText(item.Total.ToString("0.00"), font.FontSize, StringAlignment.Far, receiptPriceWidth, receiptPriceOffset, font.FontStyle);
                        }
                        myPrinter.NewRow();
                        // Each modifier, and the notes if present, prints on its own row, indented
                        // two spaces under the item.
                        foreach (OrderItemAdditionals additional in item.Additionals ?? new List<OrderItemAdditionals>())
                        {
                            myPrinter.PrintText($"  {symbolModify}{additional.ItemName}", font);
                            myPrinter.NewRow();
                        }
                        if (!string.IsNullOrEmpty(item.Notes))
                        {
                            myPrinter.PrintText($"  {symbolNotes}{item.Notes}", font);
                            myPrinter.NewRow();
                        }
                    }
                    return true;
                case "payments":
                    foreach (OrderPayments payment in order.Payments ?? new List<OrderPayments>())
                    {
                        // The label is the title, then the PaymentMethod enum name, then the card
                        // number, with the paid amount in the price column.
                        PriceRow(myPrinter, font, $"{format.Title}{(Enum.PaymentType.Types)payment.PaymentMethod} {payment.CardNum}", payment.Paid);
                    }
                    return true;
                case "refunds":
                    foreach (PaymentRefundLists refund in order.PaymentRefunds ?? new List<PaymentRefundLists>())
                    {
                        PriceRow(myPrinter, font, $"{format.Title}{refund.CardType} {refund.CardNum}", refund.ApprovedAmount);
                    }
                    return true;
                case "voids":
                    foreach (PaymentVoidLists paymentVoid in order.PaymentVoids ?? new List<PaymentVoidLists>())
                    {
                        PriceRow(myPrinter, font, $"{format.Title}{paymentVoid.CardType} {paymentVoid.CardNum}", paymentVoid.ApprovedAmount);
                    }
                    return true;
                case "qrcode":
                    // The image prints only when the order's flag is set and the image is present.
                    // Either way the row returns true.
                    if (order.IsQRCode && order.QRCode != null)
                    {
                        myPrinter.PrintImage(order.QRCode, font.StringAlignment, true);
                        myPrinter.NewRow();
                    }
                    return true;
                // Text keys set value and amount keys set amount. An unknown key leaves both null,
                // so nothing prints and the method still returns true.
                case "store": value = StoreCache.name; break;
                case "address": value = StoreCache.address; break;
                case "phone": value = StoreCache.telphone; break;
                case "order_id": value = o.Id.ToString(); break;
                case "ticket": value = s?.SplitedTicket ?? o.TicketNum; break;
                case "order_type": value = SystemCache.SystemOrderType.Find(t => t.Scope == o.OrderType)?.Title; break;
                case "table": value = o.TableTag; break;
                case "guests": value = o.Seats?.ToString(); break;
                case "server": value = o.ServerTag; break;
                case "customer": value = s?.CustomerTag ?? o.CustomerTag; break;
                case "customer_address": value = s?.CustomerAddress ?? o.CustomerAddress; break;
                case "notes": value = s?.Notes ?? o.Notes; break;
                case "void_notes": value = order.VoidNote; break;
                // The format puts the month first and uses a 24-hour clock.
                case "date": value = o.CreatedAt.ToString("MM/dd/yyyy HH:mm"); break;
                case "now": value = DateTime.Now.ToString("MM/dd/yyyy HH:mm"); break;
                case "subtotal": amount = s?.Subtotal ?? o.Subtotal; break;
                // With a split, the discount is the split's order discount plus its item discount.
                // Without one, it is the order's two discounts added.
                case "discount": amount = s != null ? s.OrderDiscount + s.ItemDiscount : o.OrderDiscount + o.ItemDiscount; break;
                case "tax": amount = s?.Tax ?? o.Tax; break;
                case "service_fee": amount = s?.ServiceFee ?? o.ServiceFee; break;
                case "delivery_fee": amount = s?.DeliveryFee ?? o.DeliveryFee; break;
                case "gratuity": amount = s?.Gratuity ?? o.Gratuity; break;
                case "tips": amount = s?.Tips ?? o.Tips; break;
                case "cdp": amount = s?.Cdp ?? o.Cdp; break;
                case "total": amount = s?.Total ?? o.Total; break;
                // With no payments the sum falls back to 0, so the row still prints "$0.00".
                case "paid": amount = order.Payments?.Sum(p => p.Paid) ?? 0; break;
                case "change": amount = order.Payments?.Sum(p => p.Change) ?? 0; break;
            }
            // amount is checked first. An amount row prints even when it is zero, while a text row
            // prints only for a non-empty value.
            if (amount != null)
            {
                PriceRow(myPrinter, font, format.Title, amount.Value);
            }
            else if (!string.IsNullOrEmpty(value))
            {
                myPrinter.PrintText(format.Title + value, font);
                myPrinter.NewRow();
            }
            return true;
        }

        /// <summary>
        /// Prints the label, without wrapping, in the format's own width and offset, then the
        /// amount right-aligned in the price column on the same row. For example, 12.5 prints as
        /// "$12.50".
        /// </summary>
        void PriceRow(Printer.PrinterCore myPrinter, TextStyle font, string label, decimal amount)
        {
            myPrinter.PrintTextNoWrap(label, font.FontSize, StringAlignment.Near, font.Width, font.Offset, font.FontStyle);
            myPrinter.PrintText("$" + amount.ToString("0.00"), font.FontSize, StringAlignment.Far, receiptPriceWidth, receiptPriceOffset, font.FontStyle);
            myPrinter.NewRow();
        }
    }
}
