/*
 * Reads this host's PDU address, outlet list and credentials through the CSV config interface,
 * then opens a session to that PDU. With the session open it switches all mapped outlets on, the
 * first one off, then all off, and prints every outlet's state after each step. It then prints
 * device details and closes the session. Open must come before any switching or reading call. Any
 * exception prints its message to standard error and gives exit code 1.
 */
using System;
using System.Collections.Generic;

namespace Intel.SSR.Services.PDU.Example
{
    // switches this host's PDU outlets on and off, as a caller of the library does
    public static class Program
    {
        public static int Main()
        {
            try
            {
                // config and credentials from PDU_MAPPING_PATH, PDU_USERNAME and PDU_ENCRYPTED_PASS
                IPDUConfig pduConfig = PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.CSV);
                PduConfigData config = pduConfig.GetPduConfigData();
                PduCredentials credentials = pduConfig.GetPduCredentials();
                Console.WriteLine("PDU " + config.IP + ", outlets " + String.Join(",", config.PortNumbers));

                IPDUInterface pdu = PDUInterfaceControl.GetPDUInterfaces();
                pdu.Open(config.IP, credentials.UserName, credentials.Password);
                pdu.SetPowersON(config.PortNumbers);
                PrintStates(pdu, config.PortNumbers);
                // Indexing the first outlet throws when the list is empty; the catch below turns
                // that into exit code 1.
                pdu.SetPowerOFF(config.PortNumbers[0]);
                PrintStates(pdu, config.PortNumbers);
                pdu.SetPowersOFF(config.PortNumbers);
                PrintStates(pdu, config.PortNumbers);

                Console.WriteLine("Device info: " + pdu.GetDeviceInfo("show pdu details",
                    new List<string>() { "Model:", "Serial Number:" }, config.PortNumbers));
                PDUInterfaceControl.Close(pdu);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static void PrintStates(IPDUInterface pdu, List<int> ports)
        {
            foreach (int port in ports)
            {
                // Asks the PDU once per outlet, so each printout costs one query per mapped port.
                Console.WriteLine("Outlet " + port + ": " + (pdu.ReadPortState(port) ? "On" : "Off"));
            }
        }
    }
}
