// Stands in for InstallUtil.exe, the install host that runs the installers of an assembly:
//   InstallUtil [/u] /name=value ... ASSEMBLY
// Each /name=value goes into the installers' context; /u uninstalls instead of installing.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One context object is shared by every installer found, so each /name=value option
            // reaches all of them.
            InstallContext context = new InstallContext();
            bool uninstall = false;
            string assemblyPath = null;
            foreach (string arg in args)
            {
                // An argument starting with a slash or dash is an option; anything else is taken
                // as the assembly path, and a later bare argument replaces an earlier one.
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    string option = arg.Substring(1);
                    int equals = option.IndexOf('=');
                    if (equals < 0)
                    {
                        // Options without '=' other than "u" are ignored, and "|=" keeps uninstall
                        // on once any /u has appeared.
                        uninstall |= option == "u";
                    }
                    else
                    {
                        // Splits at the first '=', so "/a=b=c" stores key "a" with value "b=c"; a
                        // repeated key keeps its last value.
                        context.Parameters[option.Substring(0, equals)] = option.Substring(equals + 1);
                    }
                }
                else
                {
                    assemblyPath = arg;
                }
            }

            foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                // A type runs only if it derives from Installer, is not abstract, and carries
                // RunInstallerAttribute set to true.
                if (!typeof(Installer).IsAssignableFrom(type) || type.IsAbstract || run == null || !run.RunInstaller)
                {
                    continue;
                }
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                if (uninstall)
                {
                    // Uninstall receives null saved state.
                    installer.Uninstall(null);
                }
                else
                {
                    // Each installer gets a fresh dictionary, and Commit must get the same object
                    // that Install just filled.
                    IDictionary state = new Hashtable();
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        }
    }
}
