/*
 * Runs as a setup custom action: after the base install, it calls cacls.exe three times on paths
 * under the install folder. Those calls grant everyone full control of two log files and read
 * access to the Download folder. One Process object is reused for all three runs, and each run
 * starts only after the previous one has exited. Any exception is written to the install log and
 * does not fail the install.
 */
using System;
using System.Collections;
using System.Diagnostics;

using System.Configuration.Install;

namespace Velralor.TR.SetupActions
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class VelralorTRInstaller : Installer
    {
        public VelralorTRInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary savedState)
        {
            #region ACL FIXER
            // Quotes are stripped from the value; it is joined straight before Logs and Download,
            // so it must end with a path separator.
            var targetDir = Context.Parameters["targetDir"];
            if (targetDir != null)
                targetDir = targetDir.Replace("\"", string.Empty);
            base.Install(savedState);
            Process aclProcess = null;
            try
            {
                // give global rights to the logging directory to avoid
                //  access denied errors while logging (UnauthorizedAccessException)
                aclProcess = new Process();
                aclProcess.StartInfo.FileName = "cacls.exe";
                aclProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                aclProcess.StartInfo.CreateNoWindow = true;
                aclProcess.StartInfo.UseShellExecute = true;

                // Velralor.TR.log
                aclProcess.StartInfo.Arguments = string.Format("\"{0}Logs\\Velralor.TR.log\" /E /G everyone:F",
                        targetDir);
                // /E edits the existing ACL rather than replacing it; the loop below waits in
                // one-second steps until cacls exits, so the next Start on the same object does
                // not overlap it.
                aclProcess.Start();
                do
                {
                    if (!aclProcess.HasExited)
                        aclProcess.Refresh();
                } while (!aclProcess.WaitForExit(1000));

                // Updater.log
                aclProcess.StartInfo.Arguments = string.Format("\"{0}Logs\\Updater.log\" /E /G everyone:F",
                        targetDir);
                aclProcess.Start();
                do
                {
                    if (!aclProcess.HasExited)
                        aclProcess.Refresh();
                } while (!aclProcess.WaitForExit(1000));

                // update download folder
                aclProcess.StartInfo.Arguments = string.Format("\"{0}Download\" /E /G everyone:R",
                        targetDir);
                aclProcess.Start();
                do
                {
                    if (!aclProcess.HasExited)
                        aclProcess.Refresh();
                } while (!aclProcess.WaitForExit(1000));
            }
            catch (Exception ex)
            {
                // Logging instead of rethrowing lets the install finish even when a permission
                // change fails.
                Context.LogMessage(ex.ToString());
            }
            finally
            {
                aclProcess.Dispose();
            }
            #endregion
        }
    }
}
