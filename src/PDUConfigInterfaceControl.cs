using System;
namespace Intel.SSR.Services.PDU
{
    /// <summary>
    /// this class creats an instrance of a PDU inteface according to PduConfigType 
    /// </summary>
    public class PDUConfigInterfaceControl
    {
        /// <summary>
        /// return an object that inherits IPDUConfig according to confType parameter or later on, according to PDUConfigSettings type from
        /// Hydra config file (BoardInfo.XML)
        /// </summary>
        /// <param name="type">PDU configuration type</param>
        /// <param name="param">parameters of the configuration , if exist</param>
        /// <returns>
        /// an object the inherits from IPDUConfig
        /// </returns>
        /// <exceptions>
        /// ArgumentException
        /// NotSupportedException
        /// NotImplementedException
        /// </exceptions>       
        public static IPDUConfig GetPduConfigInterface(PduConfigType type, params string[] param)
        {
            // Only CSV yields a config object; every other value throws.
            switch (type)
            {
                case PduConfigType.CSV:
                    {
                        // CSV file config parser
                        return new PDUConfigCSV();
                    }
                case PduConfigType.DOK_XML:
                    {
                        // xml config parser
                        throw new NotSupportedException("DOK_XML config type is not supported anymore");
                    }
                case PduConfigType.RICE:
                    {
                        // RICE config parser
                        throw new NotImplementedException();
                    }
                default:
                    {
                        throw new ArgumentException("Wrong PDU Config Type");
                    }
            }
        }
    }
}
