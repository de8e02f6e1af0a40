/*
 * Builds the list of serial port names that have a modem attached, by matching each port from
 * SerialPort.GetPortNames against the AttachedTo value of every Win32_POTSModem instance WMI
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO.Ports;
namespace CallerID {
   public class CallerIDList {
      public List<String> getCallList() {
         var SerialPortList = SerialPort.GetPortNames();
         var CallerIDList = new List<String>();

         var managementClassObject = new ManagementClass("Win32_POTSModem");
         var managementObjectCollection = managementClassObject.GetInstances();
         foreach (var port in SerialPortList) {
            foreach (var managementBaseObject in managementObjectCollection) {
               // A port is added once per modem that reports it, so two modems on one port give
               // two entries.
               if (port == managementBaseObject["AttachedTo"].ToString()) {
                  CallerIDList.Add(managementBaseObject["AttachedTo"].ToString());
               }
            }
         }
         return CallerIDList;
      }
   }
}
