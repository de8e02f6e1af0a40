/*
 * Enumerates ZPL, EPL and CPCL, which take the implicit values 0, 1 and 2.
 */
namespace Printer.Helper
{
    public enum ProgrammingLanguage
    {
        ZPL,
        EPL,
        CPCL
    }
}
