/*
 * Enumerates the device kinds COM, LPT, DRV and TCP.
 */
namespace Printer.Helper
{
    public enum DeviceType
    {
        COM,
        LPT,
        DRV,
        TCP
    }
}
