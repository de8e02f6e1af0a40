namespace ralnoTia.Enum.Setting
{
    /// <summary>
    /// SettingPrinterLists.Type values
    /// </summary>
    public enum PrinterTypes
    {
        Receipt = 1
    }
}
