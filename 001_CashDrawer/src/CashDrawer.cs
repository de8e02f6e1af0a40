/*
 * Opens a cash drawer by writing a short escape sequence straight to the LPT1 parallel port
 * through a raw Win32 file handle; any failure, including a port that cannot be opened, is
 * swallowed and the call just returns.
 */
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

using System;
using System.IO;
using System.Text;

namespace CashDrawer {
    /// <summary>
    /// Библиотека для работы с денежным ящиком
    /// </summary>
    public class CashDrawer {
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto)]
        static extern IntPtr CreateFile(
        string lpFileName,
        int dwDesiredAccess,
        int dwShareMode,
        int lpSecurityAttributes,
        int dwCreationDisposition,
        int dwFlagsAndAttributes,
        int hTemplateFile

        );
        /// <summary>
        /// Открывает ящик
        /// </summary>
        public void OpenDrawer() {
            try {
                // Requests GENERIC_WRITE access with no sharing and OPEN_EXISTING, so the port is
                // opened only if it already exists.
                IntPtr pr = CreateFile("LPT1",
                    unchecked((int)0x40000000),
                    0,
                    0,
                    0x00000003,
                    0,
                    0
                    );
                // -1 is INVALID_HANDLE_VALUE, returned when the port cannot be opened.
                if (pr.ToInt32() == -1) {
                    return;
                }


                // Passing true makes the SafeFileHandle release the native handle when the stream
                // is closed.
                SafeFileHandle hfile = new SafeFileHandle(pr, true);
                FileStream sr = new FileStream(hfile, FileAccess.ReadWrite);
                StreamWriter writer = new StreamWriter(sr, Encoding.Default);
                // Sends ESC, 'p' and three parameter characters in one write; closing the writer
                // flushes them to the port.
                writer.Write((char)27 + "p" + (char)0 + (char)60 + (char)255);
                writer.Close();
                sr.Close();
            } catch { }
        }
    }
}
