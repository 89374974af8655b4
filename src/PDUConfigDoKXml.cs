/*
 * Reads the PDU IP and outlet list from BoardInfo.xml in the root of a drive with a fixed volume
 * label. Under each child of the root element whose category is "Board", property elements named
 * pdu_ip and pdu_port_index supply the values. Ports may be separated by ';' or ',', and each is
 * range-checked against the inherited bounds. PDUConfigInterfaceControl throws for DOK_XML instead
 * of creating this class.
 */
using System;
using System.IO;
using System.Xml;

namespace Intel.SSR.Services.PDU
{
    //this class containes PDU configuration information (PDU IP, ports)
    public class PDUConfigDoKXml : PDUConfigCommon
    {
        #region Class data

        private const string PDU_DETAILS_COMMAND = "show pdu details";
        private const string PDU_OUTLETS_STATUS = "show outlets";
        private const string usbStickName = "TMTBOARDINF";
        private const string pduInfoFileName = "BoardInfo.xml";
        
        #endregion

        #region Constructors

        public PDUConfigDoKXml()
        {

        }

        public PDUConfigDoKXml(string[] param)
        {
        }

        #endregion

        #region Methods

        public override PduCredentials GetPduCredentials()
        {
            return new PduCredentials();
        }

        public override PduConfigData GetPduConfigData()
        {
            return ParsePDUConfFile();
        }

        private PduConfigData ParsePDUConfFile()
        {
            PduConfigData config = new PduConfigData();
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // during Load.
            doc.XmlResolver = null;
            string xmlFile = GetPDUInfoFileName();

            if (String.IsNullOrEmpty(xmlFile))
            {
                throw new Exception("Fail to get PDU info file full path");
            }

            doc.Load(xmlFile);

            // Every direct child of the root must be an element with a category attribute, because
            // the indexer result is dereferenced without a check. Values from multiple Board nodes
            // accumulate into the same config.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.Attributes["category"].Value == "Board")
                {
                    foreach (XmlNode groupNode in node.ChildNodes)
                    {
                        // Element names match case-insensitively. A repeated pdu_ip overwrites the
                        // earlier one, while repeated pdu_port_index entries add to the list.
                        if (groupNode.Name.ToLower() == "property")
                        {
                            if (groupNode.Attributes["name"].Value == "pdu_ip")
                            {
                                if (!String.IsNullOrEmpty(groupNode.Attributes["value"].Value))
                                {
                                    config.IP = groupNode.Attributes["value"].Value;
                                }
                                else
                                {
                                    throw new Exception("PDU IP not provided");
                                }
                            }
                            else if (groupNode.Attributes["name"].Value == "pdu_port_index")
                            {
                                if (String.IsNullOrEmpty(groupNode.Attributes["value"].Value))
                                {
                                    throw new ArgumentNullException(String.Format("Value for '{0}' cannot be empty",
                                                                            "pdu_port_index"));
                                }
                                // Empty parts are skipped, so "1,3;5;" gives 1, 3 and 5. A part
                                // that is not a number or is outside 1–24, such as "0", throws
                                // with the raw text in the message.
                                string[] portNumbers = groupNode.Attributes["value"].Value.Split(';', ',');
                                for (int i = 0; i < portNumbers.Length; i++)
                                {
                                    if (!String.IsNullOrEmpty(portNumbers[i]))
                                    {
                                        int res;
                                        if (Int32.TryParse(portNumbers[i], out res) && res <= MAX_PORT_NUMBER && res >= MIN_PORT_NUMBER)
                                        {
                                            config.PortNumbers.Add(res);
                                        }
                                        else
                                        {
                                            throw new Exception(String.Format("PDU port index can be {0}-{1}, {2} port index provided", MIN_PORT_NUMBER, MAX_PORT_NUMBER, portNumbers[i]));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Both checks run only after the whole document is scanned. Ports are checked first,
            // so a file lacking both values reports the missing ports.
            if (config.PortNumbers == null || config.PortNumbers.Count == 0)
            {
                throw new Exception("Port Index not provided in conf file");
            }
            if (String.IsNullOrEmpty(config.IP))
            {
                throw new Exception("PDU IP not provided in conf file");
            }

            return config;
        }

        /// <summary>
        /// Enumerates all drives and compares each volume label exactly. Reading the label of a
        /// drive that isn't ready can throw, and the empty catch skips that drive. The first
        /// labelled drive whose root holds the file wins. If no drive matches, the code throws the
        /// USB message, and otherwise the FRU file message.
        /// </summary>
        private String GetPDUInfoFileName()
        {
            try
            {
                bool bUsbInfo = false;
                bool bFileInfo = false;
                string filePath = String.Empty;

                if (String.IsNullOrEmpty(pduInfoFileName))
                {
                    throw new Exception("PDU info empty file path provided");
                }

                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    try
                    {
                        if (d.VolumeLabel == usbStickName)
                        {
                            bUsbInfo = true;
                            // RootDirectory formats as the drive root with its trailing separator,
                            // so drive E gives "E:\BoardInfo.xml".
                            filePath =
                                string.Format("{0}{1}", d.RootDirectory, pduInfoFileName);
                            if (File.Exists(filePath))
                            {
                                return filePath;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (!bUsbInfo)
                {
                    throw new Exception(String.Format("'{0}' USB device was not found.", usbStickName));
                }
                if (!bFileInfo)
                {
                    throw new Exception("Board info FRU file was not found.");
                }
                return filePath;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
