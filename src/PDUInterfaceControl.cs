namespace Intel.SSR.Services.PDU
{
    //this class creats an instrance of a PDU device interface 
    public static class PDUInterfaceControl
    {
        /// <summary>
        /// return an instance of IPDUInterface
        /// </summary>
        /// <returns></returns>
        public static IPDUInterface GetPDUInterfaces()
        {
            // Each call returns a new, unopened device; Open must be called before any command.
            return new PDUDevice();
        }
        /// <summary>
        /// A null interface is ignored.
        /// </summary>
        public static void Close(IPDUInterface pduInterface)
        {
            if (null != pduInterface)
            {
                pduInterface.Close();
            }
        }
    }
}
