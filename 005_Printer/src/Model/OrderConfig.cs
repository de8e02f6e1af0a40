namespace Printer.Model
{
    /// <summary>
    /// 打印配置
    /// </summary>
    public static class OrderConfig
    {
        /// <summary>
        /// 热敏打印单据长度(单位:mm)(默认10米, 同 PrinterFactory)
        /// </summary>
        public static int Paper_height = 10000;
    }
}
