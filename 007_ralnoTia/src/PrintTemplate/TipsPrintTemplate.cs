/*
 * Prints a tips report for a list of order payments as soon as the object is constructed.
 * PrintReceipt writes a title, an optional operator line, the current time and a six-column
 * header. It then prints one row per payment, tip subtotals per payment type, and tip and sales
 * totals, and finishes the job. When the gratuityForIndividual option is present with Status 1,
 * every tip figure includes Gratuity as well as Tips. InitialOrder swallows any exception, so
 * failures raise no error to the caller.
 */
using Printer;
using Printer.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Interface;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{

    public class TipsPrintTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        /// <summary>
        /// Optional operator text printed under the title; a null value omits that line.
        /// </summary>
        string Operators = null;

        public TipsPrintTemplate(List<OrderPayments> tipsList, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            Operators = operators;
            InitialOrder(tipsList);
        }

        void InitialOrder(List<OrderPayments> tipsList)
        {
            try
            {
                PrintReceipt(tipsList);
            }
            catch
            {

            }

        }


        void PrintReceipt(List<OrderPayments> tipsList)
        {
            // A non-positive paper size is overwritten with 76 on the passed printer object, which
            // stays changed for any later user of it.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            PrinterCore pc = new PrinterCore(printer.PrinterName, printer.PaperSize, Printer.Model.OrderConfig.Paper_height);
            //check customFont
            bool customFont = bool.Parse(ConfigurationManager.AppSettings["customFont"]);
            pc.SetCustomFonts(customFont);

            pc.PrintText($"Tips Report", Printer.Enum.FontSize.Medium, StringAlignment.Center, 1f, 0f, FontStyle.Bold);
            pc.NewRow(50f);

            if (Operators != null)
            {
                pc.PrintText($"Operator:{Operators}", Printer.Enum.FontSize.Small, StringAlignment.Near, 1f, 0f);
                pc.NewRow();
            }

            pc.PrintText($"Date:{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", Printer.Enum.FontSize.Small, StringAlignment.Near, 1f, 0f);
            pc.NewRow();
            pc.PrintDoubleLine(Printer.Enum.FontSize.Small);
            pc.NewRow();
            // Header x-offsets are fractions of the width (0, 0.25, 0.4, 0.52, 0.65, 0.85) and
            // line up with the row offsets below, where the tips value is placed at 0.82 with
            // no-wrap output.
            pc.PrintText($"Time", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0f);
            pc.PrintText($"Server", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.25f);
            pc.PrintText($"Order", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.4f);

            pc.PrintText($"Type", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.52f);
            pc.PrintText($"Amount", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.65f);
            pc.PrintText($"Tips", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.85f);
            pc.NewRow();
            pc.PrintDoubleLine(Printer.Enum.FontSize.Small);
            pc.NewRow();

            // The option is looked up once and reused for the rows, the subtotals and the total,
            // so all three apply the same gratuity rule.
            var cfgPrintIndividualGratuity = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());

            try
            {
                // An empty list prints only the headers, with zero totals and no subtotal lines.
                foreach (var payment in tipsList)
                {
                    // Each row has its own guard: an exception ends that row, goes to debug
                    // output, and the loop continues with the next payment, while text already
                    // drawn for that row stays.
                    try
                    {
                        string Operator = "";
                        // The operator is looked up in OperatorCache by OperatorId. An unknown id
                        // leaves the column blank, and names longer than 8 characters are cut with
                        // CutString(8).
                        if (OperatorCache.Operator.Find(o => o.Id == payment.OperatorId) != null)
                        {
                            Operator = OperatorCache.Operator.Find(o => o.Id == payment.OperatorId).Name;
                            if (Operator.Length > 8)
                            {
                                Operator = Operator.CutString(8);
                            }
                        }

                        decimal curtips = 0;
                        // With the option on, a payment with Tips 2 and Gratuity 3 shows 5; with
                        // the option off or missing, it shows 2.
                        if (cfgPrintIndividualGratuity != null && cfgPrintIndividualGratuity.Status == 1)
                        {
                            curtips = payment.Tips + payment.Gratuity;
                        }
                        else { curtips = payment.Tips; }
                        pc.PrintText($"{payment.CreatedAt.ToString("MM/dd HH:mm")}", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0f);
                        pc.PrintText($"{Operator}", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.25f);
                        pc.PrintText($"{payment.OrderId.ToString()}", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.4f);
                        // The type label is the enum name cast from PaymentMethod, up to its first
                        // underscore, so a name A_B prints A. A code with no named member prints
                        // as the number itself.
                        pc.PrintText($"{string.Format("{0:G}", ((ralnoTia.Enum.PaymentType.Types)payment.PaymentMethod).ToString().Split('_')[0])}", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.52f);
                        pc.PrintText($"${payment.Paid}", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.65f);
                        pc.PrintTextNoWrap($"${curtips}", Printer.Enum.FontSize.Smaller, StringAlignment.Near, 1f, 0.82f);
                        pc.NewRow();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            pc.PrintLine(Printer.Enum.FontSize.Small);
            pc.NewRow();
            // Each defined payment type gets a subtotal line only when its summed tips are above
            // zero. Payments whose code matches no enum member still count in the totals but get
            // no subtotal.
            foreach (int myCode in System.Enum.GetValues(typeof(ralnoTia.Enum.PaymentType.Types)))
            {
                string myValue = System.Enum.GetName(typeof(ralnoTia.Enum.PaymentType.Types), myCode);
                decimal sum;
                sum = 0;
                if (cfgPrintIndividualGratuity != null && cfgPrintIndividualGratuity.Status == 1)
                {
                    sum = tipsList.Where(t => t.PaymentMethod == myCode).Sum(a => (a.Tips + a.Gratuity));
                }
                else
                {
                    sum = tipsList.Where(t => t.PaymentMethod == myCode).Sum(a => (a.Tips));
                }
                if (sum > 0)
                {
                    // The label has underscores turned into spaces and is left-padded to 60
                    // characters with no wrapping, while the amount is right-aligned on the same
                    // row. Size 9 is cast straight to the FontSize enum.
                    pc.PrintTextNoWrap($"{myValue.Replace('_', ' ')} Tips:".PadLeft(60), (Printer.Enum.FontSize)9, StringAlignment.Near, 1f, 0f);
                    pc.PrintText("$" + sum, (Printer.Enum.FontSize)9, StringAlignment.Far, 1f, 0f);
                    pc.NewRow();
                }
            }
            pc.PrintLine(Printer.Enum.FontSize.Small);
            pc.NewRow();

            // The total uses the same gratuity rule as the rows and subtotals.
            decimal totalTips = 0;
            if (cfgPrintIndividualGratuity != null && cfgPrintIndividualGratuity.Status == 1)
            {
                totalTips = tipsList.Sum(a => (a.Tips + a.Gratuity));
            }
            else
            {
                totalTips = tipsList.Sum(a => (a.Tips));
            }
            // The printed sales total is Paid plus totalTips. For example, payments of 20 and 10
            // with 3 in tips print 33.
            var totalSales = tipsList.Sum(a => (a.Paid));

            pc.PrintTextNoWrap($"Tips Total:".PadLeft(60), (Printer.Enum.FontSize)9, StringAlignment.Near, 1f, 0f);
            pc.PrintText("$" + totalTips, (Printer.Enum.FontSize)9, StringAlignment.Far, 1f, 0f);
            pc.NewRow();
            pc.PrintTextNoWrap($"Sales Total:".PadLeft(60), (Printer.Enum.FontSize)9, StringAlignment.Near, 1f, 0f);
            pc.PrintText("$" + (totalSales + totalTips), (Printer.Enum.FontSize)9, StringAlignment.Far, 1f, 0f);
            pc.NewRow();
            pc.Finish();

        }

    }
}
