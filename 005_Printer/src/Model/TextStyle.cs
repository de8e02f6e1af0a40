/*
 * Groups the arguments of PrintText(content, style): font size, alignment, font style, and box
 * width and offset as paper-width fractions.
 */
using Printer.Enum;
using System.Drawing;

namespace Printer.Model
{
    /// <summary>
    /// 文字样式(PrinterCore.PrintText 的参数; Height 为该行最小行高)
    /// </summary>
    public class TextStyle
    {
        public FontSize FontSize { get; set; } = FontSize.Normal;
        public StringAlignment StringAlignment { get; set; }
        /// <summary>
        /// Default 1 is a text box as wide as the paper.
        /// </summary>
        public float Width { get; set; } = 1;
        public float Offset { get; set; }
        public FontStyle FontStyle { get; set; }
        public float Height { get; set; }
    }
}
