using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Intel.SSR.Services.PDU.Tests
{
    // starts stubs/pdu_standin.py, the PDU stand-in, on 127.0.0.1 port 22 and ends it afterwards
    public class PduStandInFixture : IDisposable
    {
        public const string UserName = "admin";
        public const string EncryptedPassword = "c2VjcmV0"; // "secret"
        private readonly Process standIn;

        public PduStandInFixture()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the test binary folder, one parent at a time, until it reaches a
            // folder holding "stubs".
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            var start = new ProcessStartInfo("/usr/bin/python3", Path.Combine(root, "stubs", "pdu_standin.py"))
            {
                RedirectStandardError = true
            };
            start.Environment["PDU_USERNAME"] = UserName;
            start.Environment["PDU_ENCRYPTED_PASS"] = EncryptedPassword;
            standIn = Process.Start(start);
            // Probes the port every 200 ms. The first filter retries while fewer than 100 attempts
            // have failed and the process is still running. Any other failure kills the process
            // and reports its standard error.
            for (int i = 0; ; i++)
            {
                try
                {
                    // The connection only shows that the port accepts connections; it is closed at
                    // once.
                    using (new TcpClient("127.0.0.1", 22))
                    {
                        return;
                    }
                }
                catch (SocketException) when (i < 100 && !standIn.HasExited)
                {
                    Thread.Sleep(200);
                }
                catch (SocketException)
                {
                    Dispose();
                    throw new Exception("PDU stand-in did not start: " + standIn.StandardError.ReadToEnd());
                }
            }
        }

        // pauses (STOP) or resumes (CONT) the stand-in, as a PDU that stops answering and comes back;
        // a stop lands a moment after kill returns, so STOP waits until every thread of it is stopped
        public void Signal(string signal)
        {
            Process.Start("kill", "-" + signal + " " + standIn.Id).WaitForExit();
            // Each /proc/<pid>/task entry is one thread. The state letter comes after the last
            // ')', since the command name inside parentheses may contain spaces. 'T' means
            // stopped.
            while (signal == "STOP" && Directory.GetDirectories("/proc/" + standIn.Id + "/task")
                .Any(thread => File.ReadAllText(Path.Combine(thread, "stat")).Split(')').Last().Trim()[0] != 'T'))
            {
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Kill only a process that is still running; one that has already exited needs no
            // cleanup.
            if (!standIn.HasExited)
            {
                standIn.Kill();
                standIn.WaitForExit();
            }
        }
    }

    [Collection("Environment")]
    public class PDUDeviceTests : EnvironmentTests, IClassFixture<PduStandInFixture>
    {
        private readonly PduStandInFixture standIn;

        public PDUDeviceTests(PduStandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void OutletsSwitchAndReadThroughThePdu()
        {
            WriteMapping("PDUMapping.csv", "127.0.0.1,3-4");
            Environment.SetEnvironmentVariable("PDU_MAPPING_PATH", folder);
            Environment.SetEnvironmentVariable("PDU_USERNAME", PduStandInFixture.UserName);
            Environment.SetEnvironmentVariable("PDU_ENCRYPTED_PASS", PduStandInFixture.EncryptedPassword);
            IPDUConfig pduConfig = PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.CSV);
            PduConfigData config = pduConfig.GetPduConfigData();
            PduCredentials credentials = pduConfig.GetPduCredentials();

            IPDUInterface device = PDUInterfaceControl.GetPDUInterfaces();
            device.Open(config.IP, credentials.UserName, credentials.Password);
            device.SetPowersON(config.PortNumbers);
            Assert.True(device.ReadPortState(3));
            Assert.True(device.ReadPortState(4));
            // Switching outlet 3 off must leave outlet 4 on, so single-outlet calls change only
            // their own outlet.
            device.SetPowerOFF(3);
            Assert.False(device.ReadPortState(3));
            Assert.True(device.ReadPortState(4));
            device.SetPowerON(3);
            Assert.True(device.ReadPortState(3));
            device.SetPowersOFF(config.PortNumbers);
            Assert.False(device.ReadPortState(3));
            Assert.False(device.ReadPortState(4));
            Assert.Equal("PDU stand-in;SN0001-3:4", device.GetDeviceInfo("show pdu details",
                new List<string>() { "Model:", "Serial Number:" }, config.PortNumbers));
            PDUInterfaceControl.Close(device);
            // After Close, the device object refuses any further call with an Exception.
            Assert.Throws<Exception>(() => device.ReadPortState(3));
        }

        [Fact]
        public void DeviceErrorsThrow()
        {
            IPDUInterface device = PDUInterfaceControl.GetPDUInterfaces();
            // Any outlet call before Open throws with a message containing "prior to".
            Assert.Contains("prior to", Assert.Throws<Exception>(() => device.SetPowerON(5)).Message);
            Assert.Contains("Empty PDU IP", Assert.Throws<Exception>(() => device.Open("", PduStandInFixture.UserName, "secret")).Message);
            Assert.ThrowsAny<Exception>(() => device.Open("127.0.0.1", PduStandInFixture.UserName, "wrong"));

            // Open takes the plain password, not the encrypted value the config uses.
            device.Open("127.0.0.1", PduStandInFixture.UserName, "secret");
            Assert.Throws<Exception>(() => device.SetPowerON(0));
            Assert.Throws<Exception>(() => device.ReadPortState(25));
            // The test expects outlets 7 and 8 to stay off, so outlet 25 must stop the whole call
            // and not only its own step.
            Assert.Throws<Exception>(() => device.SetPowersON(new List<int>() { 7, 25, 8 }));
            Assert.False(device.ReadPortState(7));
            Assert.False(device.ReadPortState(8));

            // a command the PDU does not answer throws after the connection timeout instead of hanging
            standIn.Signal("STOP");
            // The call runs on a task so that a hang cannot block the test. Wait returns false on
            // timeout and does not throw, so the assertion passes only if the call itself fails
            // within 90 seconds.
            Task unanswered = Task.Run(() => device.SetPowerON(5));
            Assert.Throws<AggregateException>(() => unanswered.Wait(TimeSpan.FromSeconds(90)));
            // Resuming the process lets Close and the fixture's Dispose reach a running process.
            standIn.Signal("CONT");
            device.Close();
        }
    }
}
