/*
 * Installer custom action that, after the base install, runs cacls.exe three times in sequence
 * with no window to edit permissions under the target directory: everyone gets full control of two
 * log files and read access to the Download folder. Any exception is written to the install log
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;


namespace Velralor.SetupActions
{
    [System.ComponentModel.RunInstaller(true)]
    public class VelralorInstaller : Installer
    {
        private System.ComponentModel.IContainer components;

        public VelralorInstaller()
        {
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary savedState)
        {
            // The paths below append directly to targetDir, so it must end with a backslash; for
            // example, "C:\App\" gives "C:\App\Logs\Velralor.log".
            string targetDir = Context.Parameters["targetDir"];
            base.Install(savedState);

            Process cmd = null;

            try
            {
                cmd = new Process();

                cmd.StartInfo.FileName = "cacls.exe";
                cmd.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.UseShellExecute = true;

                // /E edits the existing ACL instead of replacing it, and /G grants the given
                // rights.
                cmd.StartInfo.Arguments = string.Format("\"{0}Logs\\Velralor.log\" /E /G everyone:F", targetDir);
                cmd.Start();

                // Waits in one-second steps until cacls exits, so each run finishes before the
                // same Process object is started again.
                do if (!cmd.HasExited) cmd.Refresh(); while (!cmd.WaitForExit(1000));

                cmd.StartInfo.Arguments = string.Format("\"{0}Logs\\Updater.log\" /E /G everyone:F", targetDir);
                cmd.Start();

                do if (!cmd.HasExited) cmd.Refresh(); while (!cmd.WaitForExit(1000));

                cmd.StartInfo.Arguments = string.Format("\"{0}Download\" /E /G everyone:R", targetDir);
                cmd.Start();

                do if (!cmd.HasExited) cmd.Refresh(); while (!cmd.WaitForExit(1000));
            }
            catch (Exception ex)
            {
                // Because the exception is not rethrown, Install returns normally even when a
                // permission change fails.
                Context.LogMessage(ex.ToString());
            }
            finally
            {
                cmd.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
