/*
 * Lays out and prints the summary report on a receipt printer as soon as
 * SummaryReportPrintTemplate is constructed. The constructor copies the report lists and filters
 * into fields and then calls PrintReceipt, which does all the work in one pass. PrintReceipt reads
 * two individual-payout switches and the CDP option from GlobalCache, sums the completed orders in
 * orderList, and picks one of four totals layouts from those switches. It then writes fixed
 * sections (taxable items, refund, payment types, order types, virtual payments) and the optional
 * cash, product-type and gift-card blocks, all as rows on one PrinterCore, with order types and
 * virtual credits read from MySqlORM.DB. ForIndividual is the per-payment helper behind the cash
 * block.
 */
using Printer;
using Printer.Enum;
using Printer.Model;
using ralnoTia.Enum;
using ralnoTia.Entity.Common;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Models.Report;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// Constructing an instance prints the report; there is no separate call to make after the
    /// constructor returns.
    /// </summary>
    public class SummaryReportPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// The reference is readonly but the object is not: PrintReceipt sets its PaperSize to 76
        /// when it is zero or negative, and the caller's settings object keeps that value.
        /// </summary>
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// The constructor parameter defaults to null, but PrintReceipt reads typeFilter,
        /// blockFilter and the date and time strings from it without a null check, so callers must
        /// pass an instance.
        /// </summary>
        private readonly ReportSummaryModel myParam;
        /// <summary>
        /// These four lists are taken by reference from ReportSummaryDataModel: orderList drives
        /// the sales totals, orderPaymentList the CDP and cash figures, orderItems the product-type
        /// block and giftCardList the gift-card block.
        /// </summary>
        private readonly List<GiftCardHistories> giftCardList;
        private readonly List<OrderLists> orderList;
        private readonly List<OrderPayments> orderPaymentList;
        private readonly List<OrderItems> orderItems;
        /// <summary>
        /// Names printed after "Operator:" joined by ", "; null or empty skips that line.
        /// </summary>
        private readonly List<string> Operators = null;
        /// <summary>
        /// Printed as-is in the Refund row; none of the computed totals add or subtract it.
        /// </summary>
        private readonly decimal Refund = 0;
        /// <summary>
        /// Every field must be set before PrintReceipt runs, because printing happens inside the
        /// constructor; a parse error or missing setting during printing surfaces as an exception
        /// from new.
        /// </summary>
        public SummaryReportPrintTemplate(ReportSummaryDataModel reportData, SettingPrinterLists _printer, ReportSummaryModel _myParam = null, List<string> operators = null)
        {
            this.printer = _printer;
            this.myParam = _myParam;
            this.giftCardList = reportData.GiftCardHistory;
            this.orderList = reportData.OrderList;
            this.orderPaymentList = reportData.OrderPayment;
            this.orderItems = reportData.OrderItem;
            this.Operators = operators;
            this.Refund = reportData.Refund;
            PrintReceipt();
        }

        /// <summary>
        /// Builds the receipt from top to bottom and ends with Finish. Each row is a run of
        /// PrintText or PrintTextNoWrap calls at horizontal offsets closed by NewRow, so rows
        /// appear in exactly the order they are emitted here.
        /// </summary>
        private void PrintReceipt()
        {
            // The width fallback must come before PrinterCore is created, since the constructor
            // takes PaperSize.
            if (printer.PaperSize <= 0d)
            {
                printer.PaperSize = 76d;
            }

            List<uint> typeFilters = null;
            List<string> blockFilters = null;
            if (!string.IsNullOrEmpty(myParam.typeFilter))
            {
                // "2|5" becomes [2, 5]. uint.Parse throws on an empty or non-numeric piece, so
                // "2||5" or a trailing pipe stops the print. A null or empty typeFilter leaves
                // typeFilters null, which later means every order type is shown.
                typeFilters = myParam.typeFilter.Split('|').Select(n => uint.Parse(n)).ToList();
            }
            if (!string.IsNullOrEmpty(myParam.blockFilter))
            {
                // A null list here means every optional block is printed; a non-null list prints
                // only the blocks it names.
                blockFilters = myParam.blockFilter.Split('|').ToList();
            }

            bool deliveryFeeForIndividual = false;
            bool gratuityForIndividual = false;
            // A switch is on only when its option exists and has Status 1; a missing option or any
            // other status leaves it off. The two switches decide which column and which total
            // gratuity and delivery fees land in for the rest of the method.
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "deliveryfeeforindividual") != null && GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "deliveryfeeforindividual").Status == 1)
            {
                deliveryFeeForIndividual = true;
            }
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "gratuityforindividual") != null && GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "gratuityforindividual").Status == 1)
            {
                gratuityForIndividual = true;
            }

            // Gathers payments of completed orders from each order's own Payments collection. The
            // payment-type table, the order-type rows and the virtual payments use this list,
            // while the CDP and cash figures read orderPaymentList directly, so they are not
            // limited to completed orders.
            var completedPayments = new List<OrderPayments>();
            foreach (var order in orderList)
            {
                if (order.Status != (byte)OrderStatus.Completed)
                {
                    continue;
                }
                // An order with a null or empty Payments collection adds nothing here but still
                // counts in the order totals below.
                if (order.Payments == null || !order.Payments.Any())
                {
                    continue;
                }
                foreach (var payment in order.Payments)
                {
                    // Only a payment Status of -1 is dropped; every other status is kept.
                    if (payment.Status != -1)
                    {
                        completedPayments.Add(payment);
                    }
                }
            }

            PrinterCore content = new PrinterCore(printer.PrinterName, printer.PaperSize, OrderConfig.Paper_height);
            // bool.Parse throws if the customFont app setting is missing or is not "true" or
            // "false" (case-insensitive), so the print stops before anything is laid out.
            content.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            // Four centred bold header lines from StoreCache, each ending its row, then an extra
            // blank row before the title.
            content.PrintText(StoreCache.name, FontSize.FONTSIZE_MEDIUM, StringAlignment.Center, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow();
            content.PrintText(StoreCache.address, FontSize.FONTSIZE_MEDIUM, StringAlignment.Center, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow();
            content.PrintText(StoreCache.option, FontSize.FONTSIZE_MEDIUM, StringAlignment.Center, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow();
            content.PrintText(StoreCache.telphone, FontSize.FONTSIZE_MEDIUM, StringAlignment.Center, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow();
            content.NewRow();

            content.PrintText("Summary Report", FontSize.FONTSIZE_LARGE, StringAlignment.Center, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow(50.0f);


            // Names the amounts paid out individually; with both switches on the line reads
            // "Gratuity/Delivery Fee for Individual", and with neither on no line is printed.
            List<string> itemList = new List<string>();
            if (gratuityForIndividual)
            {
                itemList.Add("Gratuity");
            }
            if (deliveryFeeForIndividual)
            {
                itemList.Add("Delivery Fee");
            }

            if (itemList != null && itemList.Any())
            {
                content.PrintText($"{string.Join("/", itemList.ToArray())} for Individual", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f);
                content.NewRow();
            }
            if (Operators != null && Operators.Any())
            {
                // Operator names print in the order the caller supplied them.
                content.PrintText($"Operator:{string.Join(", ", Operators.ToArray())}", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f);
                content.NewRow();
            }
            // Each filter line prints only when its string is set. DateTime.Parse and
            // TimeSpan.Parse throw on text they cannot read, and the line shows the parsed value's
            // default ToString, not the original text.
            if (!string.IsNullOrEmpty(myParam.startDate))
            {
                var startDate = DateTime.Parse(myParam.startDate);
                content.PrintText($"Start Date:{startDate}", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f);
                content.NewRow();
            }
            if (!string.IsNullOrEmpty(myParam.endDate))
            {
                var endDate = DateTime.Parse(myParam.endDate);
                content.PrintText($"End Date:{endDate}", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f);
                content.NewRow();
            }
            if (!string.IsNullOrEmpty(myParam.startTime))
            {
                var startTime = TimeSpan.Parse(myParam.startTime);
                content.PrintText($"Start Time:{startTime}", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f);
                content.NewRow();
            }
            if (!string.IsNullOrEmpty(myParam.endTime))
            {
                var endTime = TimeSpan.Parse(myParam.endTime);
                content.PrintText($"End Time:{endTime}", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f);
                content.NewRow();
            }
            content.PrintLine(FontSize.FONTSIZE_SMALL);
            content.NewRow();
            // Each order-level total below counts only orders whose Status is Completed; other
            // orders in orderList are ignored by every sum in this group.
            decimal _serviceFee = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.ServiceFee);
            decimal _deliveryFee = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.DeliveryFee);
            decimal _discount = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.OrderDiscount);
            decimal _item_discount = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.ItemDiscount);
            // Invoice discount is order discount plus item discount, e.g. 5 + 10 = 15.
            decimal _invoice_discount = _discount + _item_discount;
            // Adds each order's ItemDiscount back to its Subtotal. With Subtotal 90, ItemDiscount
            // 10 and OrderDiscount 5, _subtotal is 100 and net sales later is 100 − 15 = 85, which
            // equals Subtotal minus OrderDiscount.
            decimal _subtotal = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Subtotal + t.ItemDiscount);
            // Splits item totals by whether the item's Tax is above zero or exactly zero, using
            // each order's Items collection, which must be non-null for completed orders; an item
            // with negative Tax lands in neither total.
            decimal taxed_items_total = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Items.Where(o => o.Tax > 0).Sum(i => i.Total));
            decimal not_taxed_items_total = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Items.Where(o => o.Tax == 0).Sum(i => i.Total));
            // Subtracts each order's AdjustFee, rounded to cents with midpoints away from zero,
            // from its Tax: Tax 8.00 with AdjustFee 0.125 gives 8.00 − 0.13 = 7.87.
            decimal _totaltax = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Tax - Math.Round(t.AdjustFee, 2, MidpointRounding.AwayFromZero));

            decimal _cdp_total = 0;
            // A missing "CDP" option counts as off. The title match ignores case.
            var cdpOption = GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions o) => o.Title.ToLower() == "CDP".ToLower());
            // Only the exact, case-sensitive Option "true" derives CDP from credit-card payments;
            // any other Option sums the Cdp stored on each payment instead.
            if (cdpOption != null && cdpOption.Option == "true")
            {
                // Keeps credit-card payments whose Status equals the Completed order-status value
                // and sums their Paid.
                _cdp_total = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.CreditCard).Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Paid);

                // Value is read as a percentage, and decimal.Parse throws if it is not a number.
                // With a Paid total of 103 and Value "3": 103 − 103 / 1.03 = 103 − 100 = 3, the
                // part above the base amount.
                _cdp_total = _cdp_total - (_cdp_total / (1 + decimal.Parse(cdpOption.Value) / 100));
                // Rounded to cents with midpoints away from zero, so 2.345 becomes 2.35.
                _cdp_total = Math.Round(_cdp_total, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Uses the same payment-status filter as the computed branch, but no
                // payment-method filter.
                _cdp_total = this.orderPaymentList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Cdp);
            }

            decimal _tips = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Tips);
            decimal _gratuity = orderList.Where(o => o.Status == (byte)OrderStatus.Completed).Sum(t => t.Gratuity);
            // Exactly one of the four blocks that follow runs, because they cover every
            // combination of the two switches. All four print Net Sales, Other Sales, Tax Total,
            // an optional CDP line, Tips Total and Grand Total. They differ only in whether
            // gratuity and delivery fee count in Other Sales, and so in Grand Total, or in Tips
            // Total.
            if (gratuityForIndividual && deliveryFeeForIndividual)
            {
                decimal net_sales = _subtotal - _invoice_discount;
                content.PrintTextNoWrap($"Net Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                // The amount is a literal $ followed by decimal's default ToString, so its digits
                // follow the scale of the summed values rather than a fixed two places.
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();


                content.NewRow(3.0f);
                // Detail rows pass 0.03 where headings pass 0.0, which offsets each label from the
                // bold heading above it.
                content.PrintTextNoWrap($"Subtotal:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_subtotal.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_invoice_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Item Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_item_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Order Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // With both switches on, Other Sales is the service fee alone and both individual
                // amounts move to Tips Total.
                decimal other_total = _serviceFee;
                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Service Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_serviceFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                decimal _total_tax = _totaltax;
                content.PrintTextNoWrap($"Tax Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                // The Tax Sales detail shows the same _totaltax value as the Tax Total heading.
                content.PrintTextNoWrap($"Tax Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_totaltax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // The CDP section is skipped when its total is exactly zero, for example when the
                // option is off and no payment stores a Cdp value.
                if (_cdp_total != 0)
                {
                    content.PrintTextNoWrap($"CDP", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                    content.PrintText($"${_cdp_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                    content.NewRow();

                    content.PrintLine(FontSize.FONTSIZE_SMALL);
                    content.NewRow();
                }
                // Here Tips Total is tips + gratuity + delivery fee, e.g. 10 + 5 + 3 = 18; none of
                // it enters Grand Total.
                decimal tipsAll = _tips + _gratuity;
                tipsAll += _deliveryFee;

                decimal _tips_total = tipsAll;
                content.PrintTextNoWrap($"Tips Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_tips_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Gratuity:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_gratuity.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Tips:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_tips.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Delivery Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_deliveryFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // Grand Total is net sales + tax + other sales; with net 85, tax 7.87 and service
                // fee 2 it is 94.87. Tips Total and CDP are never added in any of the four
                // layouts.
                decimal grand_total = net_sales + _total_tax + other_total;
                content.PrintTextNoWrap($"Grand Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${grand_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Net Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Tax Total:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();



            }

            // Gratuity-only layout: the delivery fee stays in Other Sales and Grand Total, and
            // gratuity joins tips.
            if (gratuityForIndividual && !deliveryFeeForIndividual)
            {
                decimal net_sales = _subtotal - _invoice_discount;
                content.PrintTextNoWrap($"Net Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();


                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Subtotal:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_subtotal.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_invoice_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Item Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_item_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Order Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // Service fee 2 and delivery fee 3 give Other Sales 5, which is carried into Grand
                // Total.
                decimal other_total = _serviceFee + _deliveryFee;
                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Service Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_serviceFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Delivery Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_deliveryFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                decimal _total_tax = _totaltax;
                content.PrintTextNoWrap($"Tax Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Tax Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_totaltax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                if (_cdp_total != 0)
                {
                    content.PrintTextNoWrap($"CDP", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                    content.PrintText($"${_cdp_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                    content.NewRow();

                    content.PrintLine(FontSize.FONTSIZE_SMALL);
                    content.NewRow();
                }
                // Tips Total here is tips + gratuity, without the delivery fee.
                decimal _tips_total = _tips + _gratuity;
                content.PrintTextNoWrap($"Tips Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_tips_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Gratuity:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_gratuity.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Tips:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_tips.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                decimal grand_total = net_sales + _total_tax + other_total;
                content.PrintTextNoWrap($"Grand Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${grand_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Net Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Tax Total:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }

            // Delivery-fee-only layout: gratuity counts as Other Sales, and the delivery fee joins
            // tips.
            if (!gratuityForIndividual && deliveryFeeForIndividual)
            {
                decimal net_sales = _subtotal - _invoice_discount;
                content.PrintTextNoWrap($"Net Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();


                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Subtotal:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_subtotal.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_invoice_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Item Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_item_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Order Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // Gratuity rather than the delivery fee is added to the service fee here.
                decimal other_total = _serviceFee + _gratuity;
                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Service Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_serviceFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Gratuity:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_gratuity.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                decimal _total_tax = _totaltax;
                content.PrintTextNoWrap($"Tax Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Tax Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_totaltax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                if (_cdp_total != 0)
                {
                    content.PrintTextNoWrap($"CDP", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                    content.PrintText($"${_cdp_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                    content.NewRow();

                    content.PrintLine(FontSize.FONTSIZE_SMALL);
                    content.NewRow();
                }
                // Tips Total here is tips + delivery fee, e.g. 10 + 3 = 13.
                decimal _tips_total = _tips + _deliveryFee;
                content.PrintTextNoWrap($"Tips Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_tips_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Tips:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_tips.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Delivery Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_deliveryFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                decimal grand_total = net_sales + _total_tax + other_total;
                content.PrintTextNoWrap($"Grand Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${grand_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Net Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Tax Total:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }

            // With neither switch on, gratuity and delivery fee both count as Other Sales, so Tips
            // Total is tips alone.
            if (!gratuityForIndividual && !deliveryFeeForIndividual)
            {
                decimal net_sales = _subtotal - _invoice_discount;
                content.PrintTextNoWrap($"Net Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();


                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Subtotal:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_subtotal.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_invoice_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Item Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_item_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"--Order Discount:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_discount.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // Service fee 2, delivery fee 3 and gratuity 5 give Other Sales 10, which all
                // reaches Grand Total.
                decimal other_total = _serviceFee + _deliveryFee + _gratuity;
                content.PrintTextNoWrap($"Other Sales", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Service Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_serviceFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Delivery Fee:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_deliveryFee.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Gratuity:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_gratuity.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                decimal _total_tax = _totaltax;
                content.PrintTextNoWrap($"Tax Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Tax Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_totaltax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                if (_cdp_total != 0)
                {
                    // This layout labels the CDP heading with a colon, where the other three use
                    // "CDP" alone.
                    content.PrintTextNoWrap($"CDP:", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                    content.PrintText($"${_cdp_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                    content.NewRow();

                    content.PrintLine(FontSize.FONTSIZE_SMALL);
                    content.NewRow();
                }
                decimal tipsAll = _tips;

                decimal _tips_total = tipsAll;
                content.PrintTextNoWrap($"Tips Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_tips_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Tips:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_tips.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();

                // This layout lists Other Sales before Tax Total in the Grand Total breakdown,
                // unlike the other three.
                decimal grand_total = net_sales + _total_tax + other_total;
                content.PrintTextNoWrap($"Grand Total", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${grand_total.ToString()}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow();

                content.NewRow(3.0f);
                content.PrintTextNoWrap($"Net Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${net_sales.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Other Sales:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${other_total.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintTextNoWrap($"Tax Total:", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.03f, FontStyle.Regular);
                content.PrintText($"${_total_tax.ToString()}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Regular);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }

            // Keeps only items of the completed orders in orderList, as the totals above.
            var itemLists = new List<OrderItems>();
            // Items are matched to orders by OrderId from the separate orderItems list, not from
            // each order's Items collection used for the taxable totals; itemLists feeds only the
            // product-type block.
            foreach (var order in orderList.Where(o => o.Status == (byte)OrderStatus.Completed))
            {
                var items = orderItems.Where(o => o.OrderId == order.Id).ToList();
                if (items.Any())
                {
                    foreach (var item in items)
                    {
                        itemLists.Add(item);
                    }
                }
            }

            content.PrintText($"Taxable & Non-Taxable Item", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow();

            content.NewRow(3.0f);
            content.PrintText($"{"Taxable Item"}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
            // The F format prints fixed-point with the current culture's default number of
            // decimals, unlike the amounts above that use decimal's default ToString.
            content.PrintText($"${taxed_items_total:F}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.7f);
            content.NewRow();

            content.PrintText($"{"Non-Taxable Item"}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
            content.PrintText($"${not_taxed_items_total:F}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.7f);
            content.NewRow();

            content.PrintLine(FontSize.FONTSIZE_SMALL);
            content.NewRow();

            content.PrintTextNoWrap($"Refund", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
            // The refund value prints in the tiny font under a small-font label.
            content.PrintText($"${Refund}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
            content.NewRow();

            content.PrintLine(FontSize.FONTSIZE_SMALL);
            content.NewRow();

            content.PrintText("Payment Type", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow();

            content.NewRow(3.0f);
            // These header offsets (0.26, 0.45, 0.60) match the offsets of each payment row's
            // values below, so a change to one set needs the same change to the other.
            content.PrintTextNoWrap($"Sales", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.26f);
            content.PrintTextNoWrap($"Other", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.45f);
            content.PrintTextNoWrap($"Tips", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.60f);
            content.PrintTextNoWrap($"Total", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
            content.NewRow();

            // Prints one row for every value of PaymentType.Types, even when no payment used it;
            // the label is the enum name with underscores turned into spaces.
            var paymentType = System.Enum.GetValues(typeof(PaymentType.Types));
            foreach (var payment in paymentType)
            {
                // The three accumulators restart for each payment type, so each row sums only its
                // own payments.
                decimal _total = 0;
                decimal _paid = 0;
                decimal _other = 0;
                content.PrintTextNoWrap(System.Enum.GetName(typeof(PaymentType.Types), payment).Replace("_", " "), FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                foreach (var list in completedPayments)
                {
                    // Payments are matched by casting the enum value to int, so PaymentMethod
                    // codes must equal the enum's underlying values.
                    if (list.PaymentMethod != (int)payment)
                    {
                        continue;
                    }
                    // Gratuity and delivery fee go to the Tips column (_total) when paid out
                    // individually and to Other otherwise, matching the four layouts above.
                    // Example: Paid 50, Tips 4, Gratuity 6 and DeliveryFee 3 with only gratuity
                    // individual gives Sales 50, Other 3, Tips 10 and Total 63.
                    if (gratuityForIndividual)
                    {
                        _total += list.Gratuity;
                    }
                    else
                    {
                        _other += list.Gratuity;
                    }
                    if (deliveryFeeForIndividual)
                    {
                        _total += list.DeliveryFee;
                    }
                    else
                    {
                        _other += list.DeliveryFee;
                    }
                    _total += list.Tips;
                    _paid += list.Paid;
                }
                content.PrintTextNoWrap($"{_paid}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.26f);
                content.PrintTextNoWrap($"{_other}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.45f);
                content.PrintTextNoWrap($"{_total}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.60f);

                // The right-hand Total is the sum of the three printed columns.
                content.PrintTextNoWrap($"{_paid + _total + _other}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();
            }
            content.PrintLine(FontSize.FONTSIZE_SMALL);
            content.NewRow();

            // Printed when no blockFilter was given, or when it contains cash_on_hand.
            if (blockFilters == null || blockFilters.Contains("cash_on_hand"))
            {

                content.PrintText($"Cash On Hand", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow(30.0f);
                // These sums read orderPaymentList as supplied, with neither the completed-order
                // filter nor the Status -1 exclusion used for completedPayments.
                var total = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.Cash).Sum(o => o.Paid);
                // ForIndividual runs over every payment regardless of method, so the block's Total
                // is cash collected minus the individual amounts of all payments. Cash Paid 200
                // with individual amounts of 12 on cash and 8 on card gives Total 180.
                var forIndividual = orderPaymentList.Sum(ForIndividual);
                var creditTips = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.CreditCard).Sum(ForIndividual);
                var cashTips = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.Cash).Sum(ForIndividual);
                var giftCardTips = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.GiftCard).Sum(ForIndividual);
                // Gift Card Deposit sums Paid over credit-card payments whose Type is 2.
                var giftCardDeposit = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.CreditCard).Where(o => o.Type == 2).Sum(o => o.Paid);
                var giftCardPayment = orderPaymentList.Where(o => o.PaymentMethod == (int)PaymentType.GiftCard).Sum(o => o.Paid);
                var totalCash = total - forIndividual;
                // Each label is padded to 30 characters and ends with a '\0' character, and the
                // amount prints at the far edge of the same row.
                content.PrintTextNoWrap($"Total Cash Collected".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${total}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Credit Card Tips".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${creditTips}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Cash Tips".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${cashTips}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Gift Card Tips".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${giftCardTips}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Gift Card Payment".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${giftCardPayment}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Gift Card Deposit".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${giftCardDeposit}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Total".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${totalCash}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }
            content.PrintText($"Order Type", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
            content.NewRow(30.0f);

            content.PrintTextNoWrap($"Tax", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.2f);
            content.PrintTextNoWrap($"Net(VAT)", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.35f);
            content.PrintTextNoWrap($"Tips", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.56f);
            content.PrintTextNoWrap($"Total", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.74f);
            content.NewRow();

            // Enabled order types are read from the database on each print, not from GlobalCache.
            // Orders are grouped by matching OrderType to each type's Scope and keyed by the
            // type's Id, and Dictionary.Add throws if two enabled types share an Id.
            var orderTypeList = MySqlORM.DB.Select<SystemOrderType>().Where(t => t.Status == (byte)SystemStatus.Enable).ToList();

            var orderTypeByList = new Dictionary<uint, List<OrderLists>>();
            foreach (var orderType in orderTypeList)
            {
                var orderTypes = orderList.Where(o => o.OrderType == orderType.Scope).Where(o => o.Status == (byte)OrderStatus.Completed).ToList();
                orderTypeByList.Add(orderType.Id, orderTypes);
            }

            foreach (var result in orderTypeByList)
            {
                // typeFilters holds type Ids, not Scopes. A null list shows every type; otherwise
                // unlisted types are skipped.
                if (typeFilters != null && typeFilters.Contains(result.Key) == false)
                {
                    continue;
                }
                decimal paid_total = 0;
                decimal _tax_total = 0;
                decimal approved_total = 0;
                decimal tips_total = 0;
                foreach (var order in result.Value)
                {
                    // For each completed order in the group, payments are looked up in
                    // completedPayments by OrderId. The Total column is Paid + Tips, Net(VAT) is
                    // ApprovedAmount and Tips is Tips, while Tax repeats the AdjustFee-adjusted
                    // tax used for the report's tax total.
                    paid_total += completedPayments.Where(p => p.OrderId == order.Id).Sum(p => p.Paid + p.Tips);
                    _tax_total += order.Tax - Math.Round(order.AdjustFee, 2, MidpointRounding.AwayFromZero);
                    approved_total += completedPayments.Where(p => p.OrderId == order.Id).Sum(p => p.ApprovedAmount);
                    tips_total += completedPayments.Where(p => p.OrderId == order.Id).Sum(p => p.Tips);
                }
                var type_title = "Null";
                // The type must be present in SystemCache.SystemOrderType; if Find returns null,
                // reading Title throws.
                type_title = GlobalCache.SystemCache.SystemOrderType.Find((SystemOrderType t) => t.Id == result.Key).Title;
                content.PrintTextNoWrap($"{type_title}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintTextNoWrap($"${_tax_total}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.2f);
                content.PrintTextNoWrap($"${approved_total}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.35f);
                content.PrintTextNoWrap($"${tips_total}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.56f);
                content.PrintTextNoWrap($"${paid_total}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.74f);
                content.NewRow();

            }
            content.PrintLine(FontSize.FONTSIZE_SMALL);
            content.NewRow();

            //Virtual Payment
            var virtualCredits = MySqlORM.DB.Select<SettingVirtualCredit>().Where(t => t.Status == (byte)SystemStatus.Enable).ToList();
            // Payments with PaymentMethod 6 and a Status equal to the Completed value are summed
            // as Paid + Tips. This heading total prints only when at least one enabled virtual
            // credit exists.
            decimal _virtual_total = completedPayments.Where(p => p.PaymentMethod == 6).Where(p => p.Status == (int)OrderStatus.Completed).Sum(p => p.Paid + p.Tips);
            if (virtualCredits.Any())
            {
                content.PrintText($"Virtual Payment", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.PrintText($"${_virtual_total}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow(30.0f);
                foreach (var result in virtualCredits)
                {
                    decimal virtual_total = 0;
                    // Each enabled credit's row keeps payments whose ExtralType equals its Id,
                    // under the same method and status filters as the heading. A payment whose
                    // ExtralType matches no enabled credit counts toward the heading but appears
                    // in no row.
                    virtual_total += completedPayments.Where(p => p.ExtralType == result.Id).Where(p => p.PaymentMethod == 6).Where(p => p.Status == (int)OrderStatus.Completed).Sum(p => p.Paid + p.Tips);
                    content.PrintTextNoWrap($"{result.Title}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                    content.PrintText($"${virtual_total}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                    content.NewRow();
                }
                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }

            var productType = GlobalCache.SettingListCache.SettingMenuType;

            // C# precedence makes this blockFilters == null || (Contains("product_type") &&
            // productType.Any()). With no filter, the heading and separator print even when there
            // are no menu types; with a filter, the whole block needs at least one menu type.
            if (blockFilters == null || blockFilters.Contains("product_type") && productType.Any())
            {
                content.PrintText($"Product Type", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow(30.0f);
                if (productType.Any())
                {
                    content.PrintTextNoWrap($"QTY", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.30f);
                    content.PrintTextNoWrap($"Total", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.70f);
                    content.NewRow();

                    foreach (var result in productType)
                    {
                        content.PrintTextNoWrap($"{result.Title}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                        // A menu type's total is item Total plus item Tax over itemLists, and QTY
                        // is the number of item rows with that MenuType.
                        decimal total = itemLists.Where(i => i.MenuType == result.Id).Sum(a => a.Total + a.Tax);
                        decimal totalNotTax = itemLists.Where(o => o.MenuType == result.Id).Sum(a => a.Total);
                        decimal totalTax = itemLists.Where(o => o.MenuType == result.Id).Sum(a => a.Tax);
                        int itemCount = itemLists.Where(o => o.MenuType == result.Id).Count();
                        content.PrintText($"{itemCount}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.30f);
                        content.PrintText($"${total:F}", FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.70f);
                        content.NewRow();
                    }
                }
                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }
            // Printed when no blockFilter was given, or when it contains gift_card.
            if (blockFilters == null || blockFilters.Contains("gift_card"))
            {
                content.PrintText("Gift Card", FontSize.FONTSIZE_SMALL, StringAlignment.Near, 1.0f, 0.0f, FontStyle.Bold);
                content.NewRow(30.0f);
                int newCard = 0;
                decimal amount = 0;
                decimal amountSell = 0;
                decimal price = 0;
                // Counts and sums only gift-card history entries with Status 1, split by Type.
                // Type 0 entries are counted for New Card, Type 2 Amount and Price give Add Value
                // and Deposit, and Type 1 Amount gives Sales.
                newCard = giftCardList.Where(g => g.Type == 0).Where(g => g.Status == 1).Count();
                amount = giftCardList.Where(g => g.Type == 2).Where(g => g.Status == 1).Sum(g => g.Amount);
                amountSell = giftCardList.Where(g => g.Type == 1).Where(g => g.Status == 1).Sum(g => g.Amount);
                price = giftCardList.Where(g => g.Type == 2).Where(g => g.Status == 1).Sum(g => g.Price);
                content.PrintTextNoWrap($"New Card".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"{newCard}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Add Value".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${amount}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Deposit".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${price}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintTextNoWrap($"Sales".PadRight(30, ' ') + '\0', FontSize.FONTSIZE_TINY, StringAlignment.Near, 1.0f, 0.0f);
                content.PrintText($"${amountSell}", FontSize.FONTSIZE_TINY, StringAlignment.Far, 1.0f, 0.0f);
                content.NewRow();

                content.PrintLine(FontSize.FONTSIZE_SMALL);
                content.NewRow();
            }
            // The print time comes from the local clock in a fixed MM/dd/yyyy HH:mm:ss format, and
            // Finish is called only after this last row.
            content.PrintText($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", FontSize.FONTSIZE_SMALL, StringAlignment.Far, 1.0f, 0.0f);
            content.NewRow();
            content.Finish();

        }
        /// <summary>
        /// for Individual
        /// </summary>
        private decimal ForIndividual(OrderPayments arg)
        {
            // Returns the part of one payment that is paid out individually: tips, plus gratuity
            // when that switch is on, plus a positive delivery fee when its switch is on. It
            // re-reads both options from GlobalCache on every call, using the same rule as
            // PrintReceipt. With both on, Tips 2, Gratuity 3 and DeliveryFee 4 give 9; with both
            // off they give 2.
            bool inDF = false;
            bool inGrat = false;
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "deliveryfeeforindividual") != null && GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "deliveryfeeforindividual").Status == 1)
            {
                inDF = true;
            }
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "gratuityforindividual") != null && GlobalCache.SettingListCache.SettingConfigOptions.Find((SettingConfigOptions s) => s.Title == "gratuityforindividual").Status == 1)
            {
                inGrat = true;
            }
            decimal result = 0;
            if (inGrat)
            {
                result += (arg.Tips + arg.Gratuity);
            }
            else
            {
                result += arg.Tips;
            }
            // A zero or negative DeliveryFee adds nothing even with the switch on, whereas
            // Gratuity is added whatever its sign.
            if (inDF && arg.DeliveryFee > 0)
            {
                result += arg.DeliveryFee;
            }
            return result;
        }
    }
}
