/*
 * xUnit tests that drive MEQInstaller directly: each test builds one with a context holding
 * sourcedir and targetdir, then calls Install or Uninstall. Every test works in fresh temp
 * directories that are removed in finally blocks. The install test expects .mic and .apm files to
 * be copied from source into target, overwriting read-only copies, while other files are skipped.
 * The uninstall test expects target files such as those and a read-only Helper.dll to be deleted,
 * except the installer's own assembly. It also expects certificate folders under the shared
 * application-data folder to be removed.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace MultEQProInstall
{
    public class MEQInstallerTests
    {
        private static MEQInstaller Installer(string sourceDir, string targetDir)
        {
            MEQInstaller installer = new MEQInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["sourcedir"] = sourceDir;
            // targetdir gets a trailing separator, so a temp folder like /tmp/x is passed as
            // /tmp/x/; sourcedir is passed unchanged and may be null.
            installer.Context.Parameters["targetdir"] = targetDir + Path.DirectorySeparatorChar;
            return installer;
        }

        private static string NewDir()
        {
            // A GUID name gives each call its own empty directory, so tests never see each other's
            // files.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        private static void Write(string path, string text, bool readOnly = false)
        {
            // Parent folders are created first, so a nested path such as certs/old/cert.pem needs
            // one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (readOnly)
            {
                // Read-only marks let the tests check that protected files are still overwritten
                // or removed.
                File.SetAttributes(path, FileAttributes.ReadOnly);
            }
        }

        [Fact]
        public void InstallCopiesDemoFilesOverReadOnlyCopies()
        {
            string source = NewDir(), target = NewDir();
            try
            {
                Write(Path.Combine(source, "room.mic"), "new mic");
                Write(Path.Combine(source, "room.apm"), "new apm");
                Write(Path.Combine(source, "notes.txt"), "other");
                // Only room.mic exists in target beforehand, so the test covers both overwriting a
                // read-only copy and copying fresh.
                Write(Path.Combine(target, "room.mic"), "old mic", readOnly: true);

                Installer(source, target).Install(new Hashtable());

                Assert.Equal("new mic", File.ReadAllText(Path.Combine(target, "room.mic")));
                Assert.Equal("new apm", File.ReadAllText(Path.Combine(target, "room.apm")));
                // The unrelated text file shows that only the demo extensions are copied.
                Assert.False(File.Exists(Path.Combine(target, "notes.txt")));
            }
            finally
            {
                Directory.Delete(source, true);
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void UninstallDeletesFilesAndCertificatesButOwnAssembly()
        {
            string target = NewDir();
            string labs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Audyssey Labs");
            // The shared folder is real machine state, so whether it existed before is recorded
            // for cleanup.
            bool labsExisted = Directory.Exists(labs);
            try
            {
                Write(Path.Combine(target, "room.mic"), "mic");
                Write(Path.Combine(target, "room.apm"), "apm");
                Write(Path.Combine(target, "Helper.dll"), "dll", readOnly: true);
                Write(Path.Combine(target, "MultEQProInstall.dll"), "own");
                Write(Path.Combine(target, "notes.txt"), "other");
                Write(Path.Combine(labs, "certs", "old", "cert.pem"), "cert", readOnly: true);
                Write(Path.Combine(labs, "SubEQ cert", "sub.pem"), "cert");
                Assert.False(Directory.Exists(Path.Combine(labs, "certOutput")));

                // No sourcedir is given, and Uninstall gets null state.
                Installer(null, target).Uninstall(null);

                string[] left = Array.ConvertAll(Directory.GetFiles(target), Path.GetFileName);
                Array.Sort(left);
                // After sorting, only the own assembly and the unrelated text file may remain.
                Assert.Equal(new[] { "MultEQProInstall.dll", "notes.txt" }, left);
                Assert.False(Directory.Exists(Path.Combine(labs, "certs")));
                Assert.False(Directory.Exists(Path.Combine(labs, "SubEQ cert")));
            }
            finally
            {
                Directory.Delete(target, true);
                // The shared folder is deleted only if this test created it, so a pre-existing one
                // is left in place.
                if (!labsExisted && Directory.Exists(labs))
                {
                    Directory.Delete(labs, true);
                }
            }
        }
    }
}
