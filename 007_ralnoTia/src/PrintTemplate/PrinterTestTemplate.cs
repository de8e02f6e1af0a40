/*
 * Prints the given printer name as a single line, with a fixed paper size of 76 and height of 300,
 * as soon as the object is constructed; there is no catch here, so a missing or non-boolean
 * customFont setting throws out of the constructor.
 */
using Printer;
using System;
using System.Drawing;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using ralnoTia.Extensions;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// PrinterTestTemplate
    /// </summary>
    public class PrinterTestTemplate : BaseTemplate
    {
        string  printer;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="_printer"></param>
        public PrinterTestTemplate ( string _printer )
        {
            this.printer = _printer;
            var printCore = new PrinterCore(printer, 76, 300);
            printCore.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            printCore.NewRow();
            printCore.PrintText(printer, Printer.Enum.FontSize.FontType10, StringAlignment.Near, 1, 0f);
            printCore.NewRow();
            printCore.Finish();
        }
    }
}
