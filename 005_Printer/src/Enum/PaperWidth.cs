namespace Printer.Enum
{
    /// <summary>
    /// 纸张打印宽度(单位:mm)(纸张打印宽度需要比实际纸张大些)
    /// </summary>
    public enum PaperWidth
    {
        /// <summary>
        /// Each value is the nominal width in mm. The factory maps only 80, 76 and 58.
        /// </summary>
        Paper80mm = 80,

        /// <summary>
        /// 针对80mm应该有点内容被切掉
        /// </summary>
        Paper76mm = 76,

        Paper72mm = 72,

        /// <summary>
        /// 针对58mm应该有点内容被切掉
        /// </summary>
        Paper68mm = 68,

        Paper58mm = 58,
    }
}
