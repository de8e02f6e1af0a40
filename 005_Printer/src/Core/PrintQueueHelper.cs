/*
 * Lists the printers known to the local print server, either as PrintQueue objects or as their
 * names. Both methods are lazy, so nothing is queried until a caller starts enumerating.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;

namespace Printer.Core
{
    /// <summary>
    /// PrintQueue
    /// </summary>
    public static class PrintQueueHelper
    {
        /// <summary>
        /// 获取所有打印机
        /// </summary>
        /// <returns>返回打印机枚举</returns>
        public static IEnumerable<PrintQueue> GetPrintQueue()
        {
            // Every new enumeration creates its own LocalPrintServer and queries it again.
            var ps = new LocalPrintServer();
            foreach (var p in ps.GetPrintQueues())
            {
                yield return p;
            }
        }

        /// <summary>
        /// 获取所有打印机名
        /// </summary>
        /// <returns>返回打印机名</returns>
        public static IEnumerable<string> GetPrintQueueName()
        {
            return GetPrintQueue().Select(s => s.Name);
        }
    }
}
