/*
 * Enumerates two log kinds, Print and Error, valued 0 and 1.
 */
namespace Printer.Helper
{
    public enum LogType
    {
        Print,
        Error
    }
}
