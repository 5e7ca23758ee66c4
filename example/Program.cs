// The host's part of a setup, as InstallUtil.exe does it on Windows: Mono's installutil hands
// no command line to installers, so this takes InstallUtil's arguments (parameters first, the
// assembly's path last), creates each [RunInstaller(true)] Installer of that assembly, hands it
// an InstallContext made from the parameters, and calls Install.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace Velralor.InstallHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var parameters = args.Take(args.Length - 1).ToArray();
            foreach (var type in Assembly.LoadFrom(args[args.Length - 1]).GetExportedTypes())
            {
                var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (!typeof(Installer).IsAssignableFrom(type) || runInstaller == null || !runInstaller.RunInstaller)
                    continue;
                using (var installer = (Installer)Activator.CreateInstance(type))
                {
                    installer.Context = new InstallContext(null, parameters);
                    installer.Install(new Hashtable());
                }
            }
        }
    }
}
