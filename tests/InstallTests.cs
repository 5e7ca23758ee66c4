/*
 * Tests the setup installers on a Unix-like system by running them as the host does: each test
 * builds a fresh target folder, hands the installer parameters through an InstallContext, and
 * calls Install. The first two tests then read the folder's permission modes back with stat. The
 * third empties PATH, captures the console, and checks that the installer's output names a
 * Win32Exception.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Velralor.TR.SetupActions;
using Xunit;

namespace Velralor.SetupActions.Tests
{
    // One class, so that no test runs beside the one that changes PATH.
    public class InstallTests
    {
        // A fresh folder with Logs/<logName>, Logs/Updater.log (600) and Download/ (700). Its path is in
        // lower case, since Mono's InstallContext lower-cases every value, and holds a space, as a setup's
        // folder often does: that is why an MSI hands targetDir in quotes.
        private static string MakeTargetDir(string logName)
        {
            // The GUID in "N" form is 32 hex digits with no hyphens, so each call gets its own
            // folder. The trailing slash lets the lines below append names directly.
            var dir = Path.Combine(Path.GetTempPath(), "velralor " + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir + "Logs");
            Directory.CreateDirectory(dir + "Download");
            File.WriteAllText(dir + "Logs/" + logName, string.Empty);
            File.WriteAllText(dir + "Logs/Updater.log", string.Empty);
            // Each path is quoted so that the space in the folder name doesn't split it into two
            // arguments.
            Run("chmod", string.Format("600 \"{0}Logs/{1}\" \"{0}Logs/Updater.log\"", dir, logName));
            Run("chmod", string.Format("700 \"{0}Download\"", dir));
            return dir;
        }

        private static string Modes(string dir, string logName)
        {
            // stat prints one octal mode per line, in argument order, so the result reads log,
            // Updater.log, Download, for example "777 777 755".
            return Run("stat", string.Format("-c %a \"{0}Logs/{1}\" \"{0}Logs/Updater.log\" \"{0}Download\"", dir, logName));
        }

        private static string Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // Reading the output to its end before waiting keeps the child from blocking on a
                // full pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Replace("\n", " ").Trim();
            }
        }

        private static void Install(Installer installer, params string[] parameters)
        {
            using (installer)
            {
                installer.Context = new InstallContext(null, parameters);
                // Install gets an empty Hashtable as its saved state.
                installer.Install(new Hashtable());
            }
        }

        [Fact]
        public void VelralorInstallerGivesEveryoneFullRightsOnLogsAndReadRightsOnDownload()
        {
            var dir = MakeTargetDir("Velralor.log");
            Install(new VelralorInstaller(), "targetDir=" + dir);
            Assert.Equal("777 777 755", Modes(dir, "Velralor.log"));
        }

        [Fact]
        public void VelralorTRInstallerStripsTheQuotesFromTargetDir()
        {
            var dir = MakeTargetDir("Velralor.TR.log");
            // The value is quoted as an MSI would quote it; the expected modes match the unquoted
            // case.
            Install(new VelralorTRInstaller(), "targetDir=\"" + dir + "\"");
            Assert.Equal("777 777 755", Modes(dir, "Velralor.TR.log"));
        }

        [Fact]
        public void InstallLogsTheFailureWhenCaclsCannotStart()
        {
            var dir = MakeTargetDir("Velralor.log");
            var path = Environment.GetEnvironmentVariable("PATH");
            var console = Console.Out;
            var output = new StringWriter();
            try
            {
                // With PATH set to a new empty folder, no program can be found by name. The
                // finally block restores PATH and the console even if Install throws.
                Environment.SetEnvironmentVariable("PATH", Directory.CreateDirectory(dir + "empty").FullName);
                Console.SetOut(output);
                Install(new VelralorInstaller(), "targetDir=" + dir, "logToConsole=true");
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // logToConsole=true makes the context write its log to the console, which was
            // redirected into output.
            Assert.Contains("System.ComponentModel.Win32Exception", output.ToString());
        }
    }
}
