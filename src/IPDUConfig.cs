namespace Intel.SSR.Services.PDU
{
    //this interface creats an instrance of a PDU inteface according to PduConfigType
    public interface IPDUConfig
    {
        /// <summary>
        /// Throws if the mapping source cannot supply an IP and at least one port in 1-24.
        /// </summary>
        PduConfigData GetPduConfigData();
        /// <summary>
        /// Reads the credentials from environment variables and throws if they are missing.
        /// </summary>
        PduCredentials GetPduCredentials();
    }
}
