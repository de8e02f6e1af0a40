/*
 * Sends one request over the serial port on construction, then gathers the reply on the port's
 * event thread. Printable bytes build up until a chunk ends with byte 3, and that text is then
 * published and the port closed. Until then getWeightScale returns null.
 */
using System;

namespace WeightScale
{
    public class WeightScales
    {
        public System.IO.Ports.SerialPort sp;
        public string com_port;

        private string scale_return;
        private string scale_return_tmp;

        public WeightScales(string com_port)
        {
            sp = new System.IO.Ports.SerialPort(com_port, 9600, System.IO.Ports.Parity.Even, 7, System.IO.Ports.StopBits.One);
            // On any failure the port is closed if open and the exception is rethrown.
            try
            {
                sp.Open();
                
                sp.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(serialPort_DataReceived);
                byte[] arr = { 0x57, 0x0d};
                sp.Write(arr, 0, arr.Length);
            }
            catch
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                }
                throw;
            }
        }

        public string getWeightScale()
        {
            return scale_return;
    }

        private void serialPort_DataReceived(Object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            string sp_readleft = sp.ReadExisting();
            
            byte[] b = System.Text.Encoding.ASCII.GetBytes(sp_readleft);
            
            foreach (byte i in b)
            {
                // Bytes of 39 and below, including the terminating 3, are dropped from the text.
                if (i > 39)
                {
                    scale_return_tmp += System.Convert.ToChar(i).ToString();
                }
            }
            
            // Only a chunk's final byte is checked for the terminator.
            if (b.Length > 0 && b[b.Length -1] == 3)
            {
                scale_return = scale_return_tmp;
                scale_return_tmp = "";
                sp.Close();
                GC.SuppressFinalize(this);
            }
        }
    }
}
