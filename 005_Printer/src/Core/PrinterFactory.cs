/*
 * Builds a PrinterCore from a printer name, a printable width in millimetres and an optional
 * receipt length. The PaperWidth overload maps the enum to a fixed printable width and passes it
 * to the numeric overload, which fills in the default length.
 */
using Printer.Enum;
using System;

namespace Printer.Core
{
    /// <summary>
    /// 打印机工厂类
    /// </summary>
    public static class PrinterFactory
    {
        /// <summary>
        /// 获取打印机
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="paperWidth">打印机宽度(单位:mm)(纸张打印宽度需要比实际纸张大些)</param>
        /// <param name="pagerHeight">热敏打印单据长度(单位:mm)(默认10米，不大于65535px)</param>
        /// <returns>返回打印机</returns>
        public static PrinterCore GetPrinter(string printerName, double paperWidth, int? pagerHeight = null)
        {
            // A null length becomes 10000, which the parameter docs read as millimetres, so 10
            // metres.
            return new PrinterCore(printerName, paperWidth, pagerHeight ?? 10000);
        }

        /// <summary>
        /// 获取打印机
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="paperWidth">打印宽度<see cref="Printer.Enum.PaperWidth"/></param>
        /// <param name="pagerHeight">热敏打印单据长度(单位:mm)(默认10米，不大于65535px)</param>
        /// <returns>返回打印机</returns>
        public static PrinterCore GetPrinter(string printerName, PaperWidth paperWidth, int? pagerHeight = null)
        {
            // Only Paper80mm, Paper76mm and Paper58mm are mapped here, to 72.1, 63.5 and 48.
            // Paper72mm and Paper68mm fall to the default branch and throw.
            switch (paperWidth)
            {
                case PaperWidth.Paper80mm:
                    return GetPrinter(printerName, 72.1, pagerHeight);
                case PaperWidth.Paper76mm:
                    return GetPrinter(printerName, 63.5, pagerHeight);
                case PaperWidth.Paper58mm:
                    return GetPrinter(printerName, 48, pagerHeight);
                default:
                    throw new Exception("error");
            }
        }
    }
}
