/*
 * Reads caller ID from a modem on a serial port and passes each call on as JSON and as a database
 * row. The constructor opens the port and switches caller ID on with AT+VCID=1. It then queues
 * ReadPort on the thread pool, which polls the port until the process ends. The field sp is shared
 * by both paths, and ReadPort reopens the port through OpenPort whenever it is not open. A block
 * of text containing "NMBR" becomes a CallHistory, which is wrapped in a SocketMessage, sent
 * through WSCache.WS and then inserted with MySqlORM.DB.
 */
using FreeSql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Service
{
    public class CallerIDService
    {
        /// <summary>
        /// Replaced by a new instance on every OpenPort call, so ReadPort always works on the
        /// latest port object.
        /// </summary>
        public SerialPort sp;
        public string SerialPort;

        /// <summary>
        /// If OpenPort throws here, the constructor fails before ReadPort is queued, so no reader
        /// runs for that port.
        /// </summary>
        public CallerIDService(string com)
        {
            this.SerialPort = com;
            OpenPort();
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReadPort));
        }

        private void OpenPort()
        {
            try
            {
                sp = new SerialPort(this.SerialPort, 9600, Parity.None, 8, StopBits.One);
                sp.Open();
                sp.DiscardInBuffer();
                sp.ReadTimeout = 1;
                sp.WriteTimeout = 2;
                Write_CID_command();
            }
            catch
            {
                // The exception reaches ReadPort's catch when the port is being reopened there;
                // that catch disposes and sleeps again, so a missing port is retried about every
                // two seconds.
                sp.Dispose();
                Thread.Sleep(TimeSpan.FromSeconds(1));
                throw new Exception("Create Callerid Fail");
            }
        }

        public void Write_CID_command()
        {
            // The same command with three line endings; WriteLine also appends the port's NewLine
            // to each one.
            List<string> CommandList = new List<string>();
            CommandList.Add("AT+VCID=1\r\n");
            CommandList.Add("AT+VCID=1");
            CommandList.Add("AT+VCID=1\r");
            if (sp.IsOpen)
            {
                try
                {
                    int i = 0;
                    bool exec_success = false;
                    // At most 5 rounds of 3 writes, 15 in all. The break ends the round, and
                    // exec_success stops the outer loop. ReadExisting returns only bytes already
                    // buffered, so an OK that arrives later is not seen. If no OK comes after 15
                    // writes, the method returns without any error.
                    while (i <5 && !exec_success)
                    {
                        for (int k = 0; k < CommandList.Count; k++)
                        {
                            sp.DiscardInBuffer();
                            sp.WriteLine(CommandList[k]);
                            string line = sp.ReadExisting();
                            if (line.Contains("OK"))
                            {
                                exec_success = true;
                                break;
                            }
                        }
                        i++;
                    }
                }
                catch
                {
                }
            }
        }

        private void ReadPort(object state)
        {
            // Read once when the loop starts; changing the setting later has no effect on a
            // running reader.
            bool openLogs = bool.Parse(ConfigurationManager.AppSettings["logs"].ToString());
            while (true)
            {
                try
                {
                    if (!sp.IsOpen)
                    {
                        OpenPort();
                    }
                    // ReadExisting does not wait for a full line; an empty poll sleeps 500 ms and
                    // polls again.
                    string SerialPortLines = sp.ReadExisting().Trim();
                    if (string.IsNullOrEmpty(SerialPortLines))
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                    if (openLogs)
                    {
                        LogRecorder.WriteLog(SerialPortLines);
                    }
                    if (SerialPortLines.Contains("NMBR"))
                    {
                        // Each line of the block splits on '=', so "NMBR = 14165551234" gives the
                        // key "NMBR" and the value "14165551234".
                        List<string> lines = SerialPortLines.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
                        CallHistory callHistory = new CallHistory();
                        foreach (string m in lines)
                        {
                            string[] myLine = m.Split('=').Select(p => p.Trim()).ToArray();
                            if (myLine[0].Trim() == "NMBR")
                            {
                                // A number longer than 10 characters loses its first character:
                                // "14165551234" (11) becomes "4165551234". Numbers of 10
                                // characters or fewer are kept as sent.
                                if (myLine[1].Trim().Length > 10)
                                {
                                    callHistory.Number = myLine[1].Trim().Substring(1);
                                }
                                else
                                {
                                    callHistory.Number = myLine[1].Trim();
                                }
                            }
                            if (myLine[0].Trim() == "NAME")
                            {
                                callHistory.Name = myLine[1].Trim();
                            }
                        }
                        // The port name tells calls from different modems apart.
                        callHistory.Line = sp.PortName.Trim();
                        SocketMessage myssm = new SocketMessage() { Code = 0, Message = "Ok", Data = callHistory };
                        string ssmStr = JsonConvert.SerializeObject(myssm);

                        WSCache.WS.SendMessage(ssmStr);
                        MySqlORM.DB.GetGuidRepository<CallHistory>().Insert(callHistory);
                    }
                }
                catch
                {
                    // After Dispose, IsOpen is false, so the next pass reopens the port through
                    // OpenPort.
                    sp.Dispose();
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
