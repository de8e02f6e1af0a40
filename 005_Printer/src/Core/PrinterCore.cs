using Printer.Enum;
using Printer.Model;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using ZXing;

namespace Printer
{
    /// <summary>
    /// 打印核心: 在与纸同宽的页面上逐行排版(单位: 1/100 英寸, 即打印机 Graphics 的默认单位,
    /// 字号同此单位), Finish 时经 PrintDocument 打印到指定打印机
    /// </summary>
    public class PrinterCore : IPrinter, IDisposable
    {
        private readonly string printerName;
        private readonly float pageWidth, pageHeight;
        // libgdiplus and Mono's printing are not safe for two tickets at once: the calls are kept as steps and
        // run by Finish, one ticket at a time; a ticket whose template throws before Finish takes no turn.
        // Mono keeps its printer list in static state, so the print-queue listing (System.Printing) takes the same lock.
        private static readonly object gate = typeof(PrinterSettings);
        private readonly List<Action> steps = new List<Action>();
        // Drawing is recorded and replayed on the printer's Graphics, so text stays text.
        private readonly List<Action<Graphics>> draws = new List<Action<Graphics>>();
        private readonly List<IDisposable> owned = new List<IDisposable>();
        private Graphics measure;
        private float top, rowHeight;
        private short copies = 1;
        private FontFamily family;

        public uint PrinterId { get; set; }
        public string PrinterTitle { get; set; }
        public int PrintTimes { get; set; }
        /// <summary>
        /// 换行宽度修正(加在文字框宽度上)
        /// </summary>
        public float ContentWarpFix { get; set; }

        /// <param name="paperWidth">打印宽度(单位:mm)</param>
        /// <param name="pagerHeight">单据最大长度(单位:mm)</param>
        public PrinterCore(string printerName, double paperWidth, int pagerHeight)
        {
            this.printerName = printerName;
            pageWidth = (float)(paperWidth / 25.4 * 100);
            pageHeight = (float)(pagerHeight / 25.4 * 100);
        }

        // Kept for Finish, or run at once while Finish runs the steps.
        private void Step(Action step)
        {
            if (measure == null) steps.Add(step);
            else step();
        }

        /// <summary>
        /// 打印文字(width, offset 为纸宽的比例: 文字框从 offset 起, 宽 width, 在框内对齐并折行), 不移到下一行
        /// </summary>
        public void PrintText(string content, FontSize fontSize = FontSize.Normal, StringAlignment stringAlignment = StringAlignment.Near, double width = 1, float offset = 0, FontStyle bold = FontStyle.Regular, Brush textColor = null)
            => Text(content, fontSize, stringAlignment, (float)width, offset, bold, textColor, 0);

        void IPrinter.PrintText(string content, FontSize fontSize, StringAlignment stringAlignment, float width, float offset, FontStyle fontStyle, Brush textColor)
            => PrintText(content, fontSize, stringAlignment, width, offset, fontStyle, textColor);

        public void PrintText(string content, TextStyle style)
        {
            PrintText(content, style.FontSize, style.StringAlignment, style.Width, style.Offset, style.FontStyle);
            Step(() => rowHeight = Math.Max(rowHeight, style.Height));
        }

        /// <summary>
        /// 打印单行文字(不折行, 超出文字框也不裁剪)
        /// </summary>
        public void PrintTextNoWrap(string content, FontSize fontSize = FontSize.Normal, StringAlignment stringAlignment = StringAlignment.Near, float width = 1, float offset = 0, FontStyle fontStyle = FontStyle.Regular, Brush textColor = null)
            => Text(content, fontSize, stringAlignment, width, offset, fontStyle, textColor, StringFormatFlags.NoWrap | StringFormatFlags.NoClip);

        private void Text(string content, FontSize fontSize, StringAlignment alignment, float width, float offset, FontStyle style, Brush color, StringFormatFlags flags)
        {
            float fix = ContentWarpFix;
            Step(() =>
            {
                var font = new Font(family, (float)fontSize, style, GraphicsUnit.World);
                var format = new StringFormat(flags) { Alignment = alignment };
                owned.Add(font);
                owned.Add(format);
                var box = new RectangleF(pageWidth * offset, top, pageWidth * width + fix, 0);
                box.Height = measure.MeasureString(content, font, (int)box.Width, format).Height;
                draws.Add(g => g.DrawString(content, font, color ?? Brushes.Black, box, format));
                rowHeight = Math.Max(rowHeight, box.Height);
            });
        }

        /// <summary>
        /// 打印虚线
        /// </summary>
        public void PrintLine(FontSize fontSize = FontSize.Normal) => Line(fontSize, DashStyle.Dash, false);

        public void PrintDoubleLine(FontSize fontSize = FontSize.Normal) => Line(fontSize, DashStyle.Solid, true);

        public void PrintDottedLine() => Line(FontSize.Normal, DashStyle.Dot, false);

        // The line runs across the paper in the middle of a row as high as the font size.
        private void Line(FontSize fontSize, DashStyle dashStyle, bool twice) => Step(() =>
        {
            float y = top + (float)fontSize / 2;
            draws.Add(g =>
            {
                using (var pen = new Pen(Color.Black) { DashStyle = dashStyle })
                {
                    g.DrawLine(pen, 0, y, pageWidth, y);
                    if (twice) g.DrawLine(pen, 0, y + 2, pageWidth, y + 2);
                }
            });
            rowHeight = Math.Max(rowHeight, (float)fontSize);
        });

        /// <summary>
        /// 打印图片(1像素 = 1/100 英寸, 宽于纸时缩小到纸宽); 图片由本对象释放
        /// </summary>
        public void PrintImage(Image image, StringAlignment stringAlignment = StringAlignment.Near, bool isNewLine = false) => Step(() =>
        {
            if (isNewLine) NewRow();
            owned.Add(image);
            float w = Math.Min(image.Width, pageWidth), h = image.Height * w / image.Width;
            float x = (pageWidth - w) * (int)stringAlignment / 2, y = top;
            draws.Add(g => g.DrawImage(image, x, y, w, h));
            rowHeight = Math.Max(rowHeight, h);
        });

        /// <summary>
        /// 打印条码(Code 128), 独占一行
        /// </summary>
        public void BarCode(string content, StringAlignment stringAlignment = StringAlignment.Center) => Step(() =>
        {
            var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128 };
            writer.Options.Width = (int)(pageWidth * 0.8);
            writer.Options.Height = 60;
            PrintImage(writer.Write(content), stringAlignment, true);
            NewRow();
        });

        /// <summary>
        /// 打印二维码, 独占一行
        /// </summary>
        public void QRCode(string content, QRCodeType type = QRCodeType.STRING, StringAlignment stringAlignment = StringAlignment.Center) => Step(() =>
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (var code = new QRCoder.QRCode(data))
                PrintImage(code.GetGraphic(3), stringAlignment, true);
            NewRow();
        });

        /// <summary>
        /// 换行: 下移本行高度, 或至少 height
        /// </summary>
        public void NewRow() => NewRow(0);

        public void NewRow(float height) => Step(() =>
        {
            top += Math.Max(rowHeight, height);
            rowHeight = 0;
        });

        public void Copies(short copies) => this.copies = copies;

        /// <summary>
        /// 自定义字体: 等宽字体; 否则无衬线字体
        /// </summary>
        public void SetCustomFonts(bool customFont) => Step(() => family = customFont ? FontFamily.GenericMonospace : FontFamily.GenericSansSerif);

        /// <summary>
        /// 打印完成: 页面高为已排内容高(不超过单据长度), 打印后释放
        /// </summary>
        public void Finish()
        {
            lock (gate)
            {
                var bitmap = new Bitmap(1, 1);
                measure = Graphics.FromImage(bitmap);
                owned.Add(measure);
                owned.Add(bitmap);
                family = FontFamily.GenericSansSerif;
                steps.ForEach(step => step());
                NewRow();
                using (var document = new PrintDocument())
                {
                    document.PrinterSettings.PrinterName = printerName;
                    document.PrinterSettings.Copies = copies;
                    document.DefaultPageSettings.PaperSize = new PaperSize("Receipt", (int)Math.Ceiling(pageWidth), (int)Math.Ceiling(Math.Min(top, pageHeight)));
                    document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                    document.PrintPage += (s, e) =>
                    {
                        // The same 1/100 inch as the default unit, spelled as points: Mono's printer
                        // Graphics places text 100/72 too far in the default (Display) unit.
                        e.Graphics.PageUnit = GraphicsUnit.Point;
                        e.Graphics.ScaleTransform(0.72f, 0.72f);
                        draws.ForEach(draw => draw(e.Graphics));
                    };
                    document.Print();
                }
                Dispose();
            }
        }

        /// <summary>
        /// 开钱箱(001_CashDrawer)
        /// </summary>
        public void OpenDrawer() => new CashDrawer.CashDrawer().OpenDrawer();

        public void Dispose()
        {
            owned.ForEach(o => o.Dispose());
            owned.Clear();
            draws.Clear();
        }
    }
}
