/*
 * Drives the Printer.Core receipt printer against a real print queue and checks the result by
 * reading back the PDF that the queue writes. The first test prints a unique mark, a total row, a
 * rule, a QR code and a barcode. It then polls the PDF folder for about 30 seconds and inspects
 * each candidate file with the pdftotext and pdfimages command-line tools. The other two tests pin
 * down failure points: an unknown queue fails only at Finish, and the 72 mm paper width is refused
 * by the factory itself.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Printer.Core;
using Printer.Enum;
using Xunit;

public class PrinterTests
{
    // A cups-pdf queue made by .ci/services; cups-pdf writes root's jobs to ~/PDF.
    private const string Queue = "Receipt";

    /// <summary>
    /// Reads all of standard output before WaitForExit, because waiting first could stall if the
    /// child fills the pipe buffer. Only stdout is returned; stderr and the exit code are ignored.
    /// </summary>
    private static string Run(string tool, string args)
    {
        using (var p = Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void PrintsTextLineQrAndBarcodeToCupsQueue()
    {
        // Backdated one second so that a PDF written within the same second as the test start
        // still passes the >= filter below, despite coarse file timestamps.
        var start = DateTime.UtcNow.AddSeconds(-1);
        // The mark is "Receipt-" plus the first 8 hex digits of a GUID in upper case, e.g.
        // "Receipt-3F9A0C1B". It lets the test pick its own PDF out of a folder that other jobs
        // share.
        string mark = "Receipt-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        var printer = PrinterFactory.GetPrinter(Queue, PaperWidth.Paper80mm);
        printer.PrintText(mark, FontSize.X14, StringAlignment.Center);
        printer.NewRow();
        printer.PrintTextNoWrap("Total:", FontSize.Normal, StringAlignment.Near, 1, 0);
        printer.PrintText("$12.50", FontSize.Normal, StringAlignment.Far);
        printer.NewRow();
        printer.PrintLine(FontSize.Normal);
        printer.QRCode("order 1042", QRCodeType.Model2, StringAlignment.Center);
        printer.BarCode("1042", StringAlignment.Center);
        // The job is spooled, so the PDF appears some time later; that is why the loop below
        // polls.
        printer.Finish();

        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        // Sleep sits in the increment clause, so every pass waits 500 ms, including passes skipped
        // by continue: 60 passes make about 30 seconds.
        for (int i = 0; i < 60; i++, Thread.Sleep(500))
        {
            if (!Directory.Exists(dir)) continue;
            // Only files written since start are read, and any whose text lacks the mark belongs
            // to another job and is skipped.
            foreach (var pdf in Directory.GetFiles(dir, "*.pdf").Where(f => File.GetLastWriteTimeUtc(f) >= start))
            {
                string text = Run("pdftotext", $"\"{pdf}\" -");
                if (!text.Contains(mark)) continue;
                Assert.Contains("Total:", text);
                Assert.Contains("$12.50", text);
                // The QR code and the barcode are the page's two images.
                Assert.Equal(2, Run("pdfimages", $"-list \"{pdf}\"").Split('\n').Count(l => l.Contains("image")));
                return;
            }
        }
        // Reached only when no matching PDF showed up within the polling window.
        Assert.Fail("no PDF with " + mark);
    }

    [Fact]
    public void MissingPrinterFailsOnFinish()
    {
        // The name reaches PrintDocument unchecked; under Mono setting an unknown queue throws.
        var printer = PrinterFactory.GetPrinter("NoSuchQueue", PaperWidth.Paper58mm);
        printer.PrintText("x", FontSize.Normal, StringAlignment.Near);
        // ThrowsAny accepts any exception type, and the failure is expected at Finish, not at
        // GetPrinter or PrintText.
        Assert.ThrowsAny<Exception>(() => printer.Finish());
    }

    [Fact]
    public void Paper72mmHasNoPrintWidth()
    {
        // Throws<Exception> demands exactly the Exception type; a subclass would fail this test.
        Assert.Throws<Exception>(() => PrinterFactory.GetPrinter(Queue, PaperWidth.Paper72mm));
    }
}
