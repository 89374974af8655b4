using System;
using System.Collections.Generic;

namespace Intel.SSR.Services.PDU
{
    public interface IPDUInterface
    {
        //opens the PDU interface (connection)
        void Open(String ip, String username, String password);
        //closes the PDU interface (connection)
        void Close();
        /// <summary>
        /// Returns the values for the requested keys joined by ';'; the device must be open.
        /// </summary>
        string GetDeviceInfo(string cmd, List<string> propertyList, List<int> portsNumbers);
        /// <summary>
        /// set the specified port to Power ON
        /// </summary>
        /// <param name="portNumber">port number</param>
        void SetPowerON(Int32 portNumber);
        /// <summary>
        /// set the specified port to Power OFF
        /// </summary>
        /// <param name="portNumber">port number</param>
        void SetPowerOFF(Int32 portNumber);

        /// <summary>
        /// Set power ON for a list of ports
        /// </summary>
        /// <param name="portsNumbers">port number</param>
        void SetPowersON(List<int> portsNumbers);

        /// <summary>
        /// Set power OFF for a list of ports
        /// </summary>
        /// <param name="portsNumbers">port number</param>
        void SetPowersOFF(List<int> portsNumbers);

        //read port state (power On or Off)
        bool ReadPortState(Int32 portNum);
    }
}
