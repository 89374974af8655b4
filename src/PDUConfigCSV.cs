/*
 * Finds the PDU address and outlet list for the machine it runs on. It looks for the first row of
 * a CSV mapping file whose first field equals the local host name, then reads the PDU IP from the
 * second field and the outlets from the third. The file path comes from an environment variable
 * that names either the file itself or its folder. Outlets are given either as a "low-high" range
 * or as a semicolon list, and each is checked against the bounds inherited from PDUConfigCommon.
 * Credentials are read separately by PduCredentials, and every parsing or lookup failure throws.
 */
using System;
using System.IO;
using System.Net;
using Intel.SSR.Formats.Csv;

namespace Intel.SSR.Services.PDU
{
    public class PDUConfigCSV : PDUConfigCommon
    {

        #region Class data

        private const string PDU_DETAILS_COMMAND = "show pdu details";
        private const string PDU_OUTLETS_STATUS = "show outlets";
        // System Variable to the .CSV file.
        private const String PDU_MAPPING_PATH_VAR = "PDU_MAPPING_PATH";
        private const String pduInfoFileName = @"PDUMapping.csv";
        #endregion

        #region Constructors

        public PDUConfigCSV()
        {

        }

        public PDUConfigCSV(string[] param)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each call builds a new PduCredentials, which reads its values from environment variables
        /// and throws if they are missing.
        /// </summary>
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
            // The host name is compared with == on strings, which is exact and case-sensitive, so
            // the first field must match in both spelling and case.
            String hostName = Dns.GetHostName(); // As PDUMapping.CSV is organized as Host-IP-outlets
            Boolean hostFound = false;
            string[] outlets;
            String pathToCsvFile = GetPDUInfoFileName();

            if (String.IsNullOrEmpty(pathToCsvFile))
            {
                throw new Exception("Fail to get PDU info file full path");
            }

            // Read the PDUMapping.csv and match the HostName to fill up the PduConfigData object
            var csv = new CsvReader(pathToCsvFile);
            // The loop stops at the first matching row, so later rows for the same host are
            // ignored. The code below reads csv.Fields from the record where the loop stopped.
            while (!hostFound && csv.ReadNextRecord())
            {
                if (csv.Fields[0] == hostName)
                {
                    hostFound = true;
                }
            }
            // Check if host is present in Csv file.
            if (!hostFound)
            {
                throw new Exception("Host name " + hostName + " could not be found in CSV file:" + pathToCsvFile);
            }

            // Now we must parse PDU IP and Outlets
            if (String.IsNullOrEmpty(csv.Fields[1]))
            {
                throw new Exception("PDU IP not provided");
            }
            config.IP = csv.Fields[1];
            // Get the PDU POrt indexes
            if (String.IsNullOrEmpty(csv.Fields[2]))
            {
                throw new ArgumentNullException(String.Format("Value for '{0}' cannot be empty",
                                                        "TargetOutlet"));
            }
            // PDU Outlets can be in form of 1-24 or 1;2;10;12....
            if (csv.Fields[2].Contains("-"))
            {
                outlets = csv.Fields[2].Split('-');
                if (outlets.Length == 2) // We have range : low-high
                {
                    PortNumbersByRange(outlets[0], outlets[1], config);
                }
                else
                {
                    throw new FormatException("Port numbers range should be in in the following format : x-y , given :" + csv.Fields[2]);
                }
            }
            else // Values in PDU Outlets in format 1;2;10;12....
            {
                // "1;4;12" yields 1, 4 and 12. A trailing separator, as in "1;4;", leaves an empty
                // part, which int.Parse rejects, so the whole row fails.
                outlets = csv.Fields[2].Split(';');
                PortNumbersByArray(outlets, config);
            }
            // An empty list can still occur here, for example with a reversed range "5-3", where
            // the loop in PortNumbersByRange runs zero times.
            if (config.PortNumbers == null || config.PortNumbers.Count == 0)
            {
                throw new Exception("Port Index not provided in conf file");
            }

            return config;
        }

        /// <summary>
        /// Adds every port from low to high inclusive, so "3-5" adds 3, 4 and 5. The bound check
        /// runs per index: "20-30" adds 20 to 24, then throws at 25, and the exception discards the
        /// partly filled config. Only FormatException is translated, so an OverflowException from
        /// int.Parse on a very large number propagates unchanged.
        /// </summary>
        private void PortNumbersByRange(String low, String high, PduConfigData config)
        {
            // Assume the following format: 1-24
            try
            {
                var rangeStart = int.Parse(low);
                var rangeEnd = int.Parse(high);
                for (int index = rangeStart; index <= rangeEnd; ++index)
                {
                    if (index <= MAX_PORT_NUMBER && index >= MIN_PORT_NUMBER)
                    {
                        config.PortNumbers.Add(index);
                    }
                    else
                    {
                        throw new Exception(String.Format("PDU port index can be {0}-{1}, {2} port index provided", MIN_PORT_NUMBER, MAX_PORT_NUMBER, index));
                    }
                }
            }
            catch (System.FormatException)
            {
                throw new Exception("Port index should be a number");
            }
        }

        /// <summary>
        /// Ports are added in the given order with no duplicate check, so "1;1" adds port 1 twice.
        /// The first value that is out of range or not a number stops parsing with an exception.
        /// </summary>
        private void PortNumbersByArray(String[] Values, PduConfigData config)
        {
            // Assume the given values are in the form of 1;4;12; ...
            try
            {
                foreach(String port in Values)
                {
                    int num = int.Parse(port);
                    if (num <= MAX_PORT_NUMBER && num >= MIN_PORT_NUMBER)
                    {
                        config.PortNumbers.Add(num);
                    }
                    else
                    {
                        throw new Exception(String.Format("PDU port index can be {0}-{1}, {2} port index provided", MIN_PORT_NUMBER, MAX_PORT_NUMBER, num));
                    }
                }
            }
            catch (System.FormatException e)
            {
                Console.WriteLine(e.Message);
                throw new Exception("Port index should be a number");
            }
        }

        /// <summary>
        /// Check if the .CSV files is accesible, and return its path
        /// </summary>
        /// <returns>Path of the .CSV file</returns>
        private String GetPDUInfoFileName()
        {
            String envVariableVal = null;
            String pathToCsvFile = null;
            try
            {
                envVariableVal = Environment.GetEnvironmentVariable(PDU_MAPPING_PATH_VAR);
                if (String.IsNullOrEmpty(envVariableVal))
                {
                    throw new Exception("PDU_MAPPING_PATH empty or not defined , please verify system variable is defined");
                }

                // Parent directory indicated.. add the fileName
                if (envVariableVal.EndsWith(".csv", StringComparison.CurrentCultureIgnoreCase))
                {
                    pathToCsvFile = envVariableVal;
                }
                else
                {
                    pathToCsvFile = Path.Combine(envVariableVal, pduInfoFileName);
                }
                
                Console.WriteLine("PDUMapping.csvFile path is :" + pathToCsvFile);
                CheckPathAndFileIsValid(pathToCsvFile);

                return pathToCsvFile;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                throw ex;
            }


        }

        /// <summary>
        /// Existence is checked before the extension. The extension comparison lower-cases the
        /// extension first, so "MAP.CSV" passes.
        /// </summary>
        private void CheckPathAndFileIsValid(String pathToCsvFile)
        {
            // Ok path is valid, check if file exists
            if (!File.Exists(pathToCsvFile))
            {
                throw new Exception(String.Format("Path: {0} does not exist!", pathToCsvFile));
            }
            // Check extension
            if (Path.GetExtension(pathToCsvFile).ToLower() != ".csv")
            {
                throw new Exception(String.Format("The file must be *.CSV"));
            }

        }
        #endregion

    }
}
