using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PelriRia.SharePoint.Statistics.altarel.Tests
{
    // Runs the built altarel.exe under mono as a user does, on a stand-in farm folder (SPFARM).
    public class AltarelTests
    {
        /// <summary>
        /// With no server names, nothing is created on disk, so the stub's SPFarm.Local would see
        /// no folder and return null.
        /// </summary>
        private static string MakeFarm(params string[] servers)
        {
            string farm = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string server in servers)
            {
                Directory.CreateDirectory(Path.Combine(farm, server));
            }
            return farm;
        }

        /// <summary>
        /// altarel.exe is looked up in the test assembly's own folder. Standard output is read to
        /// the end before WaitForExit, so a full pipe cannot block the child. Standard error is not
        /// captured.
        /// </summary>
        private static string Run(string farm, string arguments, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "altarel.exe " + arguments);
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // The inherited SPFARM is removed first, so a value in the runner's environment cannot
            // leak in. A null farm therefore means the child runs with no farm at all.
            info.EnvironmentVariables.Remove("SPFARM");
            if (farm != null)
            {
                info.EnvironmentVariables["SPFARM"] = farm;
            }
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("-o mlstwrong")]
        public void WrongCommandLineShowsUsage(string arguments)
        {
            int exitCode;
            string output = Run(null, arguments, out exitCode);
            Assert.Equal(254, exitCode);
            Assert.Contains("Command line error", output);
            Assert.Contains("altarel.exe -o mlstrestartsptimer", output);
            Assert.Contains("altarel.exe -o mlstcopyappbincontent", output);
        }

        [Theory]
        [InlineData("mlstrestartsptimer")]
        [InlineData("mlstcopyappbincontent")]
        public void WithoutFarmReportsNoObjectModel(string operation)
        {
            // With no SPFARM, the stub's farm is null, and altarel must report that with exit code
            // 255.
            int exitCode;
            string output = Run(null, "-o " + operation, out exitCode);
            Assert.Equal(255, exitCode);
            Assert.Contains("Can not access to SharePoint object model", output);
        }

        [Fact]
        public void RestartSPTimerRestartsRunningTimerServices()
        {
            // The servers are taken in name order, so SP1 is handled before SP2. The expected text
            // joins lines with \n, so it assumes that line ending in the output.
            string farm = MakeFarm("SP1", "SP2");
            File.WriteAllText(Path.Combine(farm, "SP1/SPTimerV4"), "Running");
            File.WriteAllText(Path.Combine(farm, "SP2/SPTimerV4"), "Stopped");
            int exitCode;
            string output = Run(farm, "-o mlstrestartsptimer", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Contains("Operation completed successfully", output);
            Assert.Contains("on server SP1...\nThe SharePoint 2010 Timer service is stopping.\nThe SharePoint 2010 Timer service was stopped successfully.\nThe SharePoint 2010 Timer service is starting.\nThe SharePoint 2010 Timer service was started successfully.", output);
            Assert.Contains("on server SP2...\nThe SharePoint 2010 Timer service is stopping.\nCan't restart SharePoint 2010 Timer service. It must be enabled and running.", output);
            // The files are compared exactly, with no trailing newline, because the stub's Start
            // and Stop write only the bare status word.
            Assert.Equal("Running", File.ReadAllText(Path.Combine(farm, "SP1/SPTimerV4")));
            Assert.Equal("Stopped", File.ReadAllText(Path.Combine(farm, "SP2/SPTimerV4")));
        }

        [Fact]
        public void RestartSPTimerReportsServerWithoutTimerService()
        {
            int exitCode;
            // SP1 has no SPTimerV4 file, so the stub ServiceController throws its
            // service-not-found message, which altarel must print before ending with 255.
            string output = Run(MakeFarm("SP1"), "-o mlstrestartsptimer", out exitCode);
            Assert.Equal(255, exitCode);
            Assert.Contains("Service SPTimerV4 was not found on computer 'SP1'.", output);
            Assert.Contains("Operation completed with errors", output);
        }

        [Fact]
        public void CopyAppBinContentStartsStsadmOnEveryWebServer()
        {
            // No status files are seeded here, because this operation goes through the WMI stub,
            // whose Connect only needs the server folder to exist.
            string farm = MakeFarm("SP1", "SP2");
            int exitCode;
            string output = Run(farm, "-o mlstcopyappbincontent", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Contains("Operation completed successfully", output);
            Assert.Contains("on server SP1...\nCommand started successfully...", output);
            Assert.Contains("on server SP2...\nCommand started successfully...", output);
            foreach (string server in new string[] { "SP1", "SP2" })
            {
                // Each server must get exactly one started command. Only the tail from \14\BIN is
                // checked, so any install root before it passes.
                string[] lines = File.ReadAllLines(Path.Combine(farm, server + "/processes.log"));
                Assert.Single(lines);
                Assert.EndsWith(@"\14\BIN\stsadm.exe -o copyappbincontent", lines[0]);
            }
        }
    }
}
