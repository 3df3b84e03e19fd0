/*
 * Copies the demo data files (.mic and .apm) from the setup's source directory into the target
 * directory on install. On uninstall it deletes those files and the DLLs in the target directory,
 * then recursively removes three certificate folders under the common application data folder.
 * Both actions read the "sourcedir" and "targetdir" parameters from the installer context.
 * Exceptions are shown in a message box instead of being rethrown, so a failed copy or delete does
 * not abort the setup.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Collections;

namespace MultEQProInstall
{
	/// <summary>
	/// RunInstaller(true) marks this class so that installer tooling creates it and runs its custom
	/// actions.
	/// </summary>
	[RunInstaller(true)]
	public class MEQInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MEQInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
		}

        /// <summary>
        /// Returns a new array holding arr1's elements followed by arr2's; for example, lengths 2
        /// and 3 give a length-5 array with arr2 starting at index 2.
        /// </summary>
        private string[] CombineStringArrays(string[] arr1, string[] arr2)
        {
            string[] result = new string[arr1.Length + arr2.Length];

            arr1.CopyTo(result, 0);
            arr2.CopyTo(result, arr1.Length);

            return result; 
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            try
            {
                //Get all of the demo program files
                string[] micFiles = Directory.GetFiles(Context.Parameters["sourcedir"], "*.mic");
                // Both searches cover only the top level of the directory, not its subfolders.
                string[] apmFiles = Directory.GetFiles(Context.Parameters["sourcedir"], "*.apm");

                // Combine the two lists of demo files
                string[] demoFiles = CombineStringArrays(micFiles, apmFiles);
                // The target directory is joined to each file name by plain concatenation, so it
                // must already end with a path separator.
                string targetDir = Context.Parameters["targetdir"];

                //Copy each demo file, clearing read-only attributes on any existing copy
                for (int i = 0; i < demoFiles.Length; i++)
                {
                    // Clearing the attributes first lets the overwriting copy replace an existing
                    // read-only file, which File.Copy would otherwise refuse.
                    if (File.Exists(targetDir + Path.GetFileName(demoFiles[i])))
                    {
                        File.SetAttributes(targetDir + Path.GetFileName(demoFiles[i]), FileAttributes.Normal);
                    }
                    File.Copy(demoFiles[i], targetDir + Path.GetFileName(demoFiles[i]), true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        // Override the 'Uninstall' method and provide the custom 
        // action  termination code in it.
        public override void Uninstall(IDictionary stateSaver)
        {
            try
            {
                //Get all of the demo program files
                string[] micFiles = Directory.GetFiles(Context.Parameters["targetdir"], "*.mic");
                string[] apmFiles = Directory.GetFiles(Context.Parameters["targetdir"], "*.apm");

                // Combine the three lists of files
                string[] demoFiles = CombineStringArrays(micFiles, apmFiles);
                string[] files = CombineStringArrays(demoFiles, Directory.GetFiles(Context.Parameters["targetdir"], "*.dll"));

                //Delete each file except the installer's own assembly
                for (int i = 0; i < files.Length; i++)
                {
                    // The check matches anywhere in the full path, not only in the file name.
                    if (! files[i].Contains("MultEQProInstall"))
                    {
                        // Read-only files would make File.Delete throw, which would end the loop
                        // and skip the certificate cleanup.
                        File.SetAttributes(files[i], FileAttributes.Normal);
                        File.Delete(files[i]);
                    }
                }

                // Delete the certificates
                String userDirPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Audyssey Labs\";

                String path = userDirPath + @"\certs";
                if (Directory.Exists(path))
                {
                    DeleteAll(new DirectoryInfo(path));
                }
                path = userDirPath + @"\certOutput";
                if (Directory.Exists(path))
                {
                    DeleteAll(new DirectoryInfo(path));
                }
                path = userDirPath + @"\SubEQ cert";
                if (Directory.Exists(path))
                {
                    DeleteAll(new DirectoryInfo(path));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            // The base uninstall runs after the cleanup, and it still runs when the cleanup fails,
            // because the exception is caught above.
            base.Uninstall(stateSaver);
        }

        /// <summary>
        /// Works depth-first: it clears attributes on each file and deletes it, recurses into each
        /// subdirectory, and only then deletes the directory itself, because a non-recursive
        /// Directory.Delete fails on a directory that is not empty.
        /// </summary>
        protected void DeleteAll(DirectoryInfo target)
        {
            foreach (FileInfo file in target.GetFiles())
            {
                File.SetAttributes(file.FullName, System.IO.FileAttributes.Normal);
                File.Delete(file.FullName);
            }

            foreach (DirectoryInfo dir in target.GetDirectories())
            {
                DeleteAll(dir);
            }

            Directory.Delete(target.FullName);
        }
	}
}
