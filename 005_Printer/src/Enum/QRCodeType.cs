namespace Printer.Enum
{
    /// <summary>
    /// 二维码生成类型
    /// </summary>
    public enum QRCodeType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        STRING = 1,

        /// <summary>
        /// URL
        /// </summary>
        URL = 2,

        /// <summary>
        /// QR Model 2 (the symbol QRCoder makes for every type)
        /// </summary>
        Model2 = 3
    }
}
