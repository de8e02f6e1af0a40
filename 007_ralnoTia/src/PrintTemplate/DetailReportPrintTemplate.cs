/*
 * Prints a detail report of payments, grouped by payment type, to a receipt printer as soon as the
 * template is constructed. The constructor stores the printer, an optional filter dictionary and
 * an optional operator list, then InitialOrder runs PrintReceipt inside a catch that drops any
 * exception. PrintReceipt writes a title, the operator names and the date and time filters. It
 * then prints one section per member of PaymentType.Types listing the matching payments with
 * section tips and totals, and ends with grand totals over the whole list before calling Finish.
 */
using Printer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Extensions;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// DetailReport
    /// </summary>
    public class DetailReportPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// 打印机
        /// </summary>
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// Optional filter values keyed by name. Only startDate, endDate, startTime and endTime,
        /// matched case-insensitively, are printed; other keys are ignored and null is treated as
        /// empty.
        /// </summary>
        private readonly Dictionary<string, string> myParam;
        /// <summary>
        /// Operator names printed on one line under the title; null or an empty list skips that
        /// line.
        /// </summary>
        private readonly List<string> Operators = null;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="paymentList"></param>
        /// <param name="_printer"></param>
        /// <param name="_myParam"></param>
        /// <param name="operators"></param>
        public DetailReportPrintTemplate(List<OrderPayments> paymentList, SettingPrinterLists _printer, Dictionary<string, string> _myParam = null, List<string> operators = null)
        {
            // The printer reference is read-only, but PrintReceipt may write a default PaperSize
            // into the object it points to, so the caller's settings object sees that change.
            printer = _printer;
            myParam = _myParam;
            Operators = operators;
            // All printing happens here, so constructing the template is what sends the report to
            // the printer.
            InitialOrder(paymentList);
        }

        #region private method
        /// <summary>
        /// 初始化参数
        /// </summary>
        private void InitialOrder(List<OrderPayments> paymentList)
        {
            // Any exception from building the report, such as a missing or non-boolean customFont
            // setting or an unparsable filter value, is swallowed and the constructor returns
            // normally, so a print that fails partway never reaches Finish.
            try
            {
                PrintReceipt(paymentList);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 打印小票
        /// </summary>
        /// <param name="paymentList"></param>
        private void PrintReceipt(List<OrderPayments> paymentList)
        {
            // A zero or negative paper size is replaced by the fallback value 76 before the
            // printer core is built.
            if (printer.PaperSize <= 0)
                printer.PaperSize = 76;
            // These start at the current moment and are overwritten only when the matching filter
            // key is present; they are used only to format the printed filter lines.
            var StartDate = DateTime.Now;
            var EndDate = DateTime.Now;
            var StartTime = DateTime.Now.TimeOfDay;
            var EndTime = DateTime.Now.TimeOfDay;
            var printCore = new PrinterCore(printer.PrinterName, printer.PaperSize, Printer.Model.OrderConfig.Paper_height);
            // customFont must be present in the app settings and parse as true or false, otherwise
            // bool.Parse throws and the whole report is abandoned in InitialOrder.
            printCore.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            printCore.PrintText("Detail Report", Printer.Enum.FontSize.FontType20, StringAlignment.Center, 1, 0f, FontStyle.Bold);
            printCore.NewRow(50);
            // Names are joined with a comma and a space, so the list A, B prints as Operator:A, B.
            if (this.Operators != null && this.Operators.Any())
            {
                printCore.PrintText($"Operator:{String.Join(", ", Operators.ToArray())}", Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
                printCore.NewRow();
            }
            // Keys are lowered before comparison, so StartDate, STARTDATE and startdate all match.
            // Lines appear in the dictionary's enumeration order, and a value rejected by
            // DateTime.Parse or TimeSpan.Parse throws out of PrintReceipt.
            foreach (var item in myParam ?? new Dictionary<string, string>())
            {
                if (item.Key.ToLower() == "startDate".ToLower())
                {
                    StartDate = DateTime.Parse(item.Value);
                    printCore.PrintText($"Start Date:{StartDate}", Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
                    printCore.NewRow();
                    continue;
                }
                if (item.Key.ToLower() == "endDate".ToLower())
                {
                    EndDate = DateTime.Parse(item.Value);
                    printCore.PrintText($"End Date:{EndDate}", Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
                    printCore.NewRow();
                    continue;
                }
                if (item.Key.ToLower() == "startTime".ToLower())
                { 
                    StartTime = TimeSpan.Parse(item.Value);
                    printCore.PrintText($"Start Time:{StartTime}", Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
                    printCore.NewRow();
                    continue;
                }
                if (item.Key.ToLower() == "endTime".ToLower())
                {
                    EndTime = TimeSpan.Parse(item.Value);
                    printCore.PrintText($"End Time:{EndTime}", Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
                    continue;
                }
            }
            printCore.PrintLine(Printer.Enum.FontSize.FontType10);
            printCore.NewRow();
            // A section is printed for every value of PaymentType.Types, including types with no
            // matching payments, which get only a heading, column headers and zero totals.
            foreach (PaymentType.Types paymentType in System.Enum.GetValues(typeof(PaymentType.Types)))
            {
                // Section totals restart at zero for each payment type.
                decimal TipsTotal = 0;
                decimal TotalAmount = 0;
                // The enum member name becomes the heading with underscores turned into spaces, so
                // a member named A_B prints as A B.
                printCore.PrintText(System.Enum.GetName(typeof(PaymentType.Types), (int)paymentType).Replace("_"," "), Printer.Enum.FontSize.FontType11, StringAlignment.Near, 1, 0f);
                printCore.NewRow();
                printCore.PrintText($"Time", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0f);
                printCore.PrintText($"Server", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.25f);
                printCore.PrintText($"Card", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.42f);
                printCore.PrintText($"Amt", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.54f);
                printCore.PrintText($"Tips", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.72f);
                printCore.PrintText($"Total", Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.85f);
                printCore.NewRow();
                // Looked up once per section; when a gratuityForIndividual option exists with
                // Status 1, gratuity is folded into each row's tip figure.
                var gratuityOption = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());
                foreach (var payment in paymentList)
                {
                    // A failure on one payment skips the rest of that row and its share of the
                    // section totals, but the loop goes on with the next payment; any columns
                    // already printed for that row stay on the page.
                    try
                    {
                        // A payment whose PaymentMethod integer differs from this type's value is
                        // left for its own section.
                        if (payment.PaymentMethod != (int)paymentType)
                            continue;
                        var operatorName = "";
                        // The operator cache is searched by OperatorId; an unknown operator leaves
                        // the Server column blank, and a name longer than six characters is passed
                        // through CutString(6).
                        if (GlobalCache.OperatorCache.Operator.Find(o => o.Id == payment.OperatorId) != null)
                        {
                            operatorName = GlobalCache.OperatorCache.Operator.Find(o => o.Id == payment.OperatorId).Name;
                            if (operatorName.Length > 6)
                                operatorName = operatorName.CutString(6);
                        }
                        // Worked example: Tips 2 and Gratuity 3 give a tip figure of 5 when the
                        // gratuity option is on and 2 when it is off.
                        decimal TipVal = 0;
                        if (gratuityOption != null && gratuityOption.Status == 1)
                        {
                            TipVal = payment.Tips + payment.Gratuity;
                        }
                        else
                        {
                            TipVal = payment.Tips;
                        }
                        // A null card number prints as an empty column.
                        var CardNum = string.IsNullOrEmpty(payment.CardNum) ? "" : payment.CardNum;
                        printCore.PrintText(string.Format("{0}", payment.CreatedAt.ToString("MM/dd HH:mm")), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0f); 
                        printCore.PrintText(string.Format("{0}", operatorName), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.25f);
                        printCore.PrintText(string.Format("{0}", CardNum), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.42f);
                        printCore.PrintText(string.Format("${0}", payment.Paid), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.54f);
                        printCore.PrintText(string.Format("${0}", TipVal), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.70f);
                        // The row's Total column is Paid plus Tips without gratuity, whatever the
                        // option says: with Paid 20, Tips 2 and Gratuity 3 it prints $22 while the
                        // Tips column may show $5.
                        printCore.PrintTextNoWrap(string.Format("${0}", payment.Tips + payment.Paid), Printer.Enum.FontSize.FontType8, StringAlignment.Near, 1, 0.82f);
                        printCore.NewRow();

                        // Section Tips adds up the displayed tip figure, while section Total adds
                        // up Paid plus Tips, matching the row's Total column.
                        TipsTotal += TipVal;
                        TotalAmount += payment.Paid + payment.Tips;
                    }
                    catch
                    { }
                }
                printCore.NewRow();
                // Format with no arguments returns the text unchanged. PadLeft(60) prefixes spaces
                // to make the label 60 characters wide, and the amount is printed on the same row
                // on the far side.
                printCore.PrintTextNoWrap(string.Format("Tips:", new object[] { }).PadLeft(60), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
                printCore.PrintText(string.Format("${0}", TipsTotal), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
                printCore.NewRow();
                printCore.PrintTextNoWrap(string.Format("Total:", new object[] { }).PadLeft(60), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
                printCore.PrintText(string.Format("${0}", TotalAmount), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
                printCore.NewRow();

                printCore.PrintLine(Printer.Enum.FontSize.FontType10);
                printCore.NewRow();
            }
            printCore.PrintDoubleLine(Printer.Enum.FontSize.FontType10);
            printCore.NewRow();
            // Grand totals are summed over the whole payment list regardless of payment type and
            // use Tips only, so gratuity never enters them; the final Total is Paid plus Tips
            // across all payments.
            var amountTotal = paymentList.Sum(a => a.Tips);
            var paidTotal = paymentList.Sum(a => a.Paid);
            printCore.PrintTextNoWrap(string.Format("Tips:", new object[] { }).PadLeft(60), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText(string.Format("${0}", amountTotal), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.PrintTextNoWrap(string.Format("Total:", new object[] { }).PadLeft(60), Printer.Enum.FontSize.FontType9, StringAlignment.Near, 1, 0f);
            printCore.PrintText(string.Format("${0}", paidTotal + amountTotal), Printer.Enum.FontSize.FontType9, StringAlignment.Far, 1, 0f);
            printCore.NewRow();
            printCore.Finish();
        }
        #endregion
    }
    }
