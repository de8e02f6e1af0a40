// Stand-in for WPF's System.Printing (absent under Mono): only the print-queue listing the project
// calls, read from PrinterSettings.InstalledPrinters (under Mono these are the CUPS queues).
using System.Collections.Generic;
using System.Drawing.Printing;

namespace System.Printing
{
    public enum EnumeratedPrintQueueTypes { Local, Connections }

    public class PrintQueue
    {
        public string Name { get; set; }
    }

    public class PrintQueueCollection : List<PrintQueue> { }

    public class LocalPrintServer
    {
        // Mono lists local and connected queues together, so the requested types do not filter.
        // Mono rebuilds its static printer list on every read, so reads take the lock PrinterCore prints under.
        public PrintQueueCollection GetPrintQueues(EnumeratedPrintQueueTypes[] types = null)
        {
            var queues = new PrintQueueCollection();
            lock (typeof(PrinterSettings))
                foreach (string name in PrinterSettings.InstalledPrinters) queues.Add(new PrintQueue { Name = name });
            return queues;
        }
    }
}
