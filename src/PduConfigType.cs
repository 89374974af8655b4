namespace Intel.SSR.Services.PDU
{
    //this enumeration defines the configuration type
    public enum PduConfigType
    {
        /// <summary>
        /// The factory rejects DOK_XML, RICE and NEPTONE; only CSV produces a config.
        /// </summary>
        DOK_XML, // XML file with defined tag names 
        RICE, //RICE API in get mode for configuration parameteres DB
        CSV,
        NEPTONE
    }
}
