/*
 * Base class for PDU configuration sources. It holds the 1–24 port bounds that subclasses check
 * parsed outlets against. Both getters throw NotImplementedException unless a subclass overrides
 * them.
 */
using System;

namespace Intel.SSR.Services.PDU
{
    /// <summary>
    /// this class containes PDU configuration information (PDU IP, ports)
    /// </summary>
    public class PDUConfigCommon : IPDUConfig
    {
        #region ClassData

        protected const Int32 MAX_PORT_NUMBER = 24;
        protected const Int32 MIN_PORT_NUMBER = 1;

        #endregion


        #region Methods

        public virtual PduConfigData GetPduConfigData()
        {
            throw new NotImplementedException();
        }

        public virtual PduCredentials GetPduCredentials()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
