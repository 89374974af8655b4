using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Renci.SshNet;

namespace Intel.SSR.Services.PDU
{
    /// <summary>
    /// this class manages general PDU commands
    /// </summary>
    public class PDUDevice : IPDUInterface
    {
        #region Class data

        private const Int32 PORT = 22;

        // This is the max port number
        protected const Int32 MAX_PORT_NUMBER = 24;
        // This is the min port number
        protected const Int32 MIN_PORT_NUMBER = 1;

        /// <summary>
        /// Open fills these fields; the reconnect paths call Open again with the stored ip, user
        /// name and password.
        /// </summary>
        private SshClient sshClient;
        private ShellStream shellStream;
        private string userName;
        private string password;
        private string ip;
        private bool open;

        #endregion

        #region Constructors

        /// <summary>
        /// default Ctor
        /// </summary>
        public PDUDevice()
        {

        }

        #endregion

        /// <summary>
        /// creates the connection to PDU
        /// </summary>
        /// <param name="ip">PDU IP address</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        public void Open(String ip, String username, String password)
        {
            try
            {
                userName = username;
                this.password = password;
                this.ip = ip;
                if (String.IsNullOrEmpty(ip))
                {
                    throw new Exception("Empty PDU IP address provided");
                }
                // Connects on SSH port 22 with a 60 second timeout.
                sshClient = new SshClient(ip, PORT, username, password);
                // Set once the client exists, so that Close in the catch block below releases it
                // when the rest of Open fails.
                open = true;
                sshClient.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(60000);
                sshClient.Connect();
                // Set the terminal to be 600x800 to prevent new line from being sent due to
                // small window size.
                shellStream = sshClient.CreateShellStream("customCommand", 80, 24, 800, 600, 1024);

                // The shell counts as ready only once a line starting with '>' or '#' arrives;
                // without that, Open closes and throws.
                if (!WaitForShellToBeCreated())
                {
                    throw new Exception("PDU connection failed.");
                }

            }
            catch (Exception e)
            {
                Close();
                throw e;
            }
        }

        /// <summary>
        /// Tries up to 1300 reads, sleeping 10 ms after each empty one, which gives at least about
        /// 13 seconds.
        /// </summary>
        private bool WaitForShellToBeCreated()
        {
            try
            {
                // Create the stream reader only once after shell is created for some reason
                StreamReader sr = new StreamReader(shellStream);
                for (int i = 0; i < 1300; i++)
                {
                    string res = sr.ReadLine();
                    
                    if (res == null)
                    {
                        // Wait 10 mSec if no response is available
                        Thread.Sleep(10);
                        continue;
                    }

                    if (res.Trim().IndexOfAny(">#".ToCharArray()) == 0)
                    {
                        //admin prompt wasn't provided so skip admin login operation               
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }            
        }

        //close pdu configuration
        public void Close()
        {
            // Does nothing unless Open has created a client since the last Close.
            if (!open)
            {
                return;
            }

            // Close terminal shell 

            try
            {
                if (null != shellStream)
                {
                    shellStream.Close();
                    shellStream.Dispose();
                }
            }
            catch (Exception e)
            {
                throw e;
            }


            try
            {
                // The client is disposed also when its connection has already dropped.
                if (null != sshClient)
                {
                    sshClient.Disconnect();
                    sshClient.Dispose();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            open = false;
        }

        /// <summary>
        /// Gets a list from the PDU device by sending 'cmd' to device, responses
        /// are actually key-value pairs, and this function returns the pair values
        /// </summary>
        /// <param name="cmd">The command to get device information, the result json is 
        ///     like key:value</param>
        /// <param name="propertyList">The property key lists wanted.</param>
        /// <returns>Semicolon delimited values for each key asked. E.g. MISystem;MERlyn;Schneider is
        ///     the result for propertyList - Manufacturer;Model_Name;System_Vendor</returns>
        public string GetDeviceInfo(string cmd, List<string> propertyList, List<int> portsNumbers)
        {
            try
            {
                if (false == this.open)
                {
                    throw new Exception("Call Open function prior to GetDeviceInfo()");
                }

                // Now perform sshStream operations
                StreamReader reader = new StreamReader(shellStream);
                StreamWriter writer = new StreamWriter(shellStream);
                Dictionary<string, String> info = new Dictionary<string, string>();
                writer.AutoFlush = true;

                // Write the desired command out
                writer.WriteLine(cmd);
                // Polls every 500 ms until the device sends data, for at most the connection timeout.
                DateTime deadline = DateTime.Now + sshClient.ConnectionInfo.Timeout;
                while (shellStream.Length == 0)
                {
                    if (DateTime.Now > deadline)
                    {
                        throw new Exception("PDU did not answer: " + cmd);
                    }
                    Thread.Sleep(500);
                }

                //prepare serial number
                string portCombinedNumbers = string.Empty;
                for (int i = 0; i < portsNumbers.Count; i++)
                {
                    portCombinedNumbers += string.Format("{0}{1}", portsNumbers[i], ':');
                }
                // An empty port list leaves no suffix, but "Serial Number:" still gains a trailing
                // "-".
                portCombinedNumbers = portCombinedNumbers.TrimStart(':').TrimEnd(':');


                var line = string.Empty;

                // Read all of the responses until the end of the session
                while ((line = reader.ReadLine()) != null)
                {
                    foreach (string key in propertyList)
                    {
                        if (!string.IsNullOrEmpty(line) && line.Contains(key))
                        {
                            if (false == info.ContainsKey(key))
                            {
                                // The continue moves to the next key, so the serial value is never
                                // added twice.
                                if (key.Equals("Serial Number:"))
                                {
                                    info.Add(key, line.Replace(key, "").Trim() + "-" + portCombinedNumbers);
                                    continue;
                                }
                                info.Add(key, line.Replace(key, "").Trim()); //it add the new value
                            }
                        }
                    }
                    Thread.Sleep(50);                    
                }

                string response = String.Empty;
                // create the response string.
                foreach (string key in propertyList)
                {
                    if (info.ContainsKey(key))
                    {
                        response = response + info[key] + ";";
                    }
                }

                return response.TrimEnd(';');
            }
            catch (System.ObjectDisposedException)
            {
                Close();
                Open(this.ip, this.userName, this.password);
                {
                    // Call back after connection re-created.
                    return GetDeviceInfo(cmd, propertyList, portsNumbers);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region ESM7000Commands

        /// <summary>
        /// set the specified port to Power ON
        /// </summary>
        /// <param name="portNumber">port number</param>
        public void SetPowerON(int portNumber)
        {
            SetPortStatus(true, portNumber);
        }

        public void SetPowerOFF(int portNumber)
        {
            SetPortStatus(false, portNumber);
        }

        public void SetPowersON(List<int> portsNumbers)
        {
            SetPortsStatus(true, portsNumbers);
        }

        public void SetPowersOFF(List<int> portsNumbers)
        {
            SetPortsStatus(false, portsNumbers);
        }

        /// <summary>
        /// All ports are checked before anything is sent, so one bad index means no outlet is
        /// switched.
        /// </summary>
        private void SetPortsStatus(
          Boolean powerOn,
          List<int> portsNumbers)
        {
            try
            {
                if (false == this.open)
                {
                    throw new Exception("Call Open() function prior to SetPortStatus()");
                }

                // First check if port is in bounds
                CheckPortsValidity(portsNumbers);

                string portsNumbersStr = string.Empty;
                for (int i = 0; i < portsNumbers.Count; ++i)
                {
                    portsNumbersStr += string.Format("{0},", portsNumbers[i]);
                }
                // Example: ports 1, 4 and 12 give "power outlets 1,4,12 on /y".
                portsNumbersStr = portsNumbersStr.TrimStart(',').TrimEnd(',');

                // Open the reader and writer
                StreamReader reader = new StreamReader(shellStream);
                StreamWriter writer = new StreamWriter(shellStream);
                writer.AutoFlush = true;

                // Write the the new port status changing command
                writer.WriteLine("power outlets " + portsNumbersStr + (powerOn ? " on /y" : " off /y"));
                DateTime deadline = DateTime.Now + sshClient.ConnectionInfo.Timeout;
                while (shellStream.Length == 0)
                {
                    if (DateTime.Now > deadline)
                    {
                        throw new Exception("PDU did not answer: power outlets " + portsNumbersStr);
                    }
                    Thread.Sleep(500);
                }

                // Wait for the response to come in then read all response
                // This step must be done, if not, then the shell remains opene
                // and the next time GetDeviceInfo is issued, it return NULL.
                reader.ReadToEnd();
            }
            catch (System.ObjectDisposedException)
            {
                Close();
                Open(this.ip, this.userName, this.password);
                {
                    // Call back after connection re-created.
                    SetPortsStatus(powerOn, portsNumbers);
                    return;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the port status by issuing PDU Command.
        /// </summary>
        /// <param name="powerOn">false or true (Turn OFF/Turn ON)</param>
        /// <param name="portNumber">port number</param>
        private void SetPortStatus(
          Boolean powerOn,
          Int32 portNumber)
        {
            try
            {
                if (false == this.open)
                {
                    throw new Exception("Call Open() function prior to SetPortStatus()");
                }

                // First check if port is in bounds
                CheckPortValidity(portNumber);

                // Open the reader and writer
                StreamReader reader = new StreamReader(shellStream);
                StreamWriter writer = new StreamWriter(shellStream);
                writer.AutoFlush = true;

                // Write the the new port status changing command
                writer.WriteLine("power outlets " + portNumber + (powerOn ? " on /y" : " off /y"));
                DateTime deadline = DateTime.Now + sshClient.ConnectionInfo.Timeout;
                while (shellStream.Length == 0)
                {
                    if (DateTime.Now > deadline)
                    {
                        throw new Exception("PDU did not answer: power outlets " + portNumber);
                    }
                    Thread.Sleep(500);
                }

                // Wait for the response to come in then read all response
                // This step must be done, if not, then the shell remains opene
                // and the next time GetDeviceInfo is issued, it return NULL.
                reader.ReadToEnd();
            }
            catch (System.ObjectDisposedException)
            {
                Close();
                Open(this.ip, this.userName, this.password);
                {
                    // Call back after connection re-created.
                    SetPortStatus(powerOn, portNumber);
                    return;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get the status of the port, and return whether it is enabled or not.
        /// </summary>
        /// <param name="portNumber">The input port number.</param>
        /// <returns>True if port is enabled/true.</returns>
        public Boolean ReadPortState(Int32 portNumber)
        {
            // The returned state
            Boolean status = false;

            if (false == this.open)
            {
                throw new Exception("Call Open() function prior to ReadPortState()");
            }
            // First check if port is in bounds
            CheckPortValidity(portNumber);

            // The outlet is "On" only when the "Power state:" value is exactly "On"; any other
            // text returns false.
            string getStatusCmd = "show outlets " + portNumber;

            // Call the function that fills the device info
            var portStatus = "";
            var properties = new List<string>()
      {
        "Power state:"
      };

            // Call the information provider to read the info and return it
            portStatus = this.GetDeviceInfo(getStatusCmd, properties, new List<int>(portNumber));
            if (portStatus == "On")
            {
                status = true;
            }

            return status;
        }

        #endregion

        /// <summary>
        /// Bounds are inclusive: 1 and 24 pass, 0 and 25 throw.
        /// </summary>
        private void CheckPortValidity(int portNumber)
        {
            if (portNumber < MIN_PORT_NUMBER || portNumber > MAX_PORT_NUMBER)
            {
                throw new Exception(String.Format("PDU port index can be: {0}-{1}, {2} port index provided: ",
                                                  MIN_PORT_NUMBER, MAX_PORT_NUMBER, portNumber));
            }
        }

        private void CheckPortsValidity(List<int> portsNumbers)
        {
            for (int i = 0; i < portsNumbers.Count; ++i)
            {
                CheckPortValidity(portsNumbers[i]);
            }
        }
    }
}
