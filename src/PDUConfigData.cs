using System.Collections.Generic;

namespace Intel.SSR.Services.PDU
{
    // this class containes PDU configuration information (PDU IP, ports)
    public class PduConfigData
    {
        #region Constructors

        /// <summary>
        /// Starts with an empty IP and an empty port list so that parsers can add ports without a
        /// null check.
        /// </summary>
        public PduConfigData()
        {
            IP = "";
            PortNumbers = new List<int>();
        }

        #endregion

        #region Properties

        public string IP { get; set; }

        public List<int> PortNumbers { get; set; }
        #endregion
    }
}
