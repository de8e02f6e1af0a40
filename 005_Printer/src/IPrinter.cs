using Printer.Enum;
using System.Drawing;
using System.Drawing.Printing;

namespace Printer
{
    /// <summary>
    /// 打印接口
    /// </summary>
    public interface IPrinter
    {
        /// <summary>
        /// 打印文字
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="offset">偏移</param>
        /// <param name="stringAlignment">对齐方式</param>
        /// <param name="width">字体拉伸宽度比例</param>
        /// <param name="fontStyle">字体样式</param>
        /// <param name="textColor">字体颜色(黑色不被实现，请使用默认值)</param>
        void PrintText(string content, FontSize fontSize = FontSize.Normal, StringAlignment stringAlignment = StringAlignment.Near, float width = 1, float offset = 0, FontStyle fontStyle = FontStyle.Regular, Brush textColor = null);

        /// <summary>
        /// 打印图片
        /// </summary>
        /// <param name="image">图片对象</param>
        /// <param name="stringAlignment">对齐方式</param>
        /// <param name="isNewLine">是否先换行</param>
        void PrintImage(Image image, StringAlignment stringAlignment = StringAlignment.Near, bool isNewLine = false);

        /// <summary>
        /// 打印虚线
        /// </summary>
        /// <param name="fontSize">字体大小</param>
        void PrintLine(FontSize fontSize = FontSize.Normal);

        /// <summary>
        /// 行高重置
        /// </summary>
        void NewRow();

        /// <summary>
        /// 打印完成
        /// </summary>
        void Finish();
    }
}
