/*
 * Tests the CSV PDU configuration and the credentials read from environment variables.
 * EnvironmentTests gives every test its own temp folder and clears the three PDU variables on
 * Dispose. This keeps one test's settings from reaching the next. Each mapping has a header and
 * another host's row, so the loader must pick the row whose first field matches Dns.GetHostName.
 * Both test classes join the "Environment" collection, so xUnit never runs them in parallel on
 * process-wide variables.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Intel.SSR.Services.PDU.Tests
{
    // the tests that set environment variables run one after another
    [CollectionDefinition("Environment")]
    public class EnvironmentCollection
    {
    }

    // gives each test a temp folder for its mapping, and clears the PDU variables afterwards
    public abstract class EnvironmentTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh random folder under
        /// the temp path.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected EnvironmentTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so the folder's mapping files go with it.
            Directory.Delete(folder, true);
            Environment.SetEnvironmentVariable("PDU_MAPPING_PATH", null);
            Environment.SetEnvironmentVariable("PDU_USERNAME", null);
            Environment.SetEnvironmentVariable("PDU_ENCRYPTED_PASS", null);
        }

        // writes a mapping with a header, another host's row and, unless null, this host's row
        protected string WriteMapping(string fileName, string thisHostRow)
        {
            string path = Path.Combine(folder, fileName);
            // Passing null leaves out this host's row, so the file holds only the header and the
            // other host's row.
            File.WriteAllText(path, "Host,PDU IP,Outlets\nother-host,10.0.0.9,7\n"
                + (thisHostRow == null ? "" : Dns.GetHostName() + "," + thisHostRow + "\n"));
            return path;
        }
    }

    [Collection("Environment")]
    public class PDUConfigTests : EnvironmentTests
    {
        private static PduConfigData ReadConfig()
        {
            return PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.CSV).GetPduConfigData();
        }

        [Fact]
        public void CsvConfigGivesThisHostsIpAndOutlets()
        {
            WriteMapping("PDUMapping.csv", "10.1.2.3,3-5");
            // Here the variable names a folder, so the loader is expected to find PDUMapping.csv
            // inside it; the range "3-5" should expand to 3, 4 and 5.
            Environment.SetEnvironmentVariable("PDU_MAPPING_PATH", folder);
            PduConfigData config = ReadConfig();
            Assert.Equal("10.1.2.3", config.IP);
            Assert.Equal(new[] { 3, 4, 5 }, config.PortNumbers);

            // Here the variable names the file itself, under a different name, and the outlets are
            // listed with ';' instead of as a range.
            Environment.SetEnvironmentVariable("PDU_MAPPING_PATH", WriteMapping("lab.csv", "10.1.2.4,1;4;12"));
            config = ReadConfig();
            Assert.Equal("10.1.2.4", config.IP);
            Assert.Equal(new[] { 1, 4, 12 }, config.PortNumbers);
        }

        /// <summary>
        /// Each row gives the mapping file (null leaves the variable unset), this host's row (null
        /// omits it) and a fragment of the expected message. For example, a reversed range "5-2"
        /// and outlet 25 must both fail.
        /// </summary>
        [Theory]
        [InlineData(null, "10.1.2.3,3-5", "PDU_MAPPING_PATH empty")]
        [InlineData("none.csv", "10.1.2.3,3-5", "does not exist")]
        [InlineData("PDUMapping.csv", null, "could not be found")]
        [InlineData("PDUMapping.csv", ",3-5", "PDU IP not provided")]
        [InlineData("PDUMapping.csv", "10.1.2.3,1-3-5", "x-y")]
        [InlineData("PDUMapping.csv", "10.1.2.3,5-2", "Port Index not provided")]
        [InlineData("PDUMapping.csv", "10.1.2.3,1;x", "should be a number")]
        [InlineData("PDUMapping.csv", "10.1.2.3,25", "25 port index provided")]
        public void CsvConfigErrorsThrow(string mappingFile, string thisHostRow, string message)
        {
            WriteMapping("PDUMapping.csv", thisHostRow);
            Environment.SetEnvironmentVariable("PDU_MAPPING_PATH", mappingFile == null ? null : Path.Combine(folder, mappingFile));
            // ThrowsAny accepts any derived exception type, so only the message fragment is
            // checked.
            Assert.Contains(message, Assert.ThrowsAny<Exception>(() => ReadConfig()).Message);
        }

        [Fact]
        public void OtherConfigTypesThrow()
        {
            // Each of the three other config types fails with its own exception type.
            Assert.Throws<NotSupportedException>(() => PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.DOK_XML));
            Assert.Throws<NotImplementedException>(() => PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.RICE));
            Assert.Throws<ArgumentException>(() => PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.NEPTONE));
        }

        [Fact]
        public void CredentialsComeFromEnvironment()
        {
            Environment.SetEnvironmentVariable("PDU_USERNAME", "admin");
            Environment.SetEnvironmentVariable("PDU_ENCRYPTED_PASS", "YWJj");
            PduCredentials credentials = PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.CSV).GetPduCredentials();
            Assert.Equal("admin", credentials.UserName);
            Assert.Equal("abc", credentials.Password);

            // The password variable is removed first, so the second check proves the user name
            // variable is also required on its own.
            Environment.SetEnvironmentVariable("PDU_ENCRYPTED_PASS", null);
            Assert.Contains("PDU_ENCRYPTED_PASS is not defined", Assert.ThrowsAny<Exception>(() => new PduCredentials()).Message);
            Environment.SetEnvironmentVariable("PDU_USERNAME", null);
            Assert.Contains("PDU_USERNAME system variable", Assert.ThrowsAny<Exception>(() => new PduCredentials()).Message);
        }
    }
}
