namespace ralnoTia.Common
{
    /// <summary>
    /// The status column of menu, setting and system rows: 1 is on (e.g. Category: Status == 1,
    /// ReportSummary: SystemOrderType Status == 1)
    /// </summary>
    public enum DataStatus { Active = 1 }
    public enum GenericStatus { Active = 1 }
    public enum SettingItemStatus { Available = 1 }
    public enum SystemStatus { Enable = 1 }
    public static class GlobalEnums
    {
        public enum Status { Active = 1 }
    }

    /// <summary>
    /// setting_printer_lists.type of a receipt printer, as Enum.Setting.PrinterTypes
    /// </summary>
    public enum PrinterType { Receipt = (int)ralnoTia.Enum.Setting.PrinterTypes.Receipt, ReceiptPrinter = Receipt }

    /// <summary>
    /// Parts of the summary report that PrintSummaryReport asks SummaryReport.Get for, numbered in
    /// the order the route lists them
    /// </summary>
    public enum ReportSummaryTypeEnum
    {
        Amount = 1, GuestCount, OrderCount, TotalPayment, DiscountItem, BillDiscount, ItemVoid, BillVoid,
        Overring, Tax, ServiceTax, Staff
    }
}
