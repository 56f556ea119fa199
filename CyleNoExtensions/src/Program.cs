/*
 * A command-line entry point that copies the file or folder named by its first argument into a
 * CyleNo folder under a per-user root. Main checks the argument and whether the item exists, reads
 * CurrentCyleNoUser from HKCU\SOFTWARE\CyleNoSettings, and builds the root from HOMEDRIVE,
 * HOMEPATH and that user name. It then calls CloneToCyleNoRoot, which refuses an item whose name
 * is already present and otherwise copies it, recursively for folders. Results are shown as tray
 * balloons, with an extra note when no CyleNo process is running. Failures are shown in message
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;

namespace CyleNoExtensions
{
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool isDir = false;
            //Set context menu item path to args[0]
            if (args.Count() == 0)
            {
                ShowMessage(@"No item is specified.");
                return;
            }

            // Once right clicked file path
            string itemPath = args.FirstOrDefault();
            // A path that is neither a file nor a directory, for example one deleted before this
            // runs, ends the program.
            if (File.Exists(itemPath))
            {
                isDir = false;
            }
            else if (Directory.Exists(itemPath))
            {
                isDir = true;
            }
            else
            {
                ShowMessage(@"Item has been removed.");
                return;
            }

            // Get current CyleNo user name from registry
            string homeDrive = "";
            string homePath = "";
            string cylenoRoot = "";
            string username = "";

            try
            { 
                // CreateSubKey opens the key or creates it, so a missing key gives a null value
                // rather than an exception. The IsNullOrEmpty check below catches that null.
                RegistryKey cylenoSettingsKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CyleNoSettings");
                object currentCyleNoUser = cylenoSettingsKey.GetValue("CurrentCyleNoUser");
                cylenoSettingsKey.Close();
                username = (string)currentCyleNoUser;
                if (string.IsNullOrEmpty(username))
                {
                    System.Windows.Forms.MessageBox.Show(@"Failed get current CyleNo user.");
                    return;
                }

                // Define CyleNo root directory path
                homeDrive = Environment.GetEnvironmentVariable("HOMEDRIVE");
                homePath = Environment.GetEnvironmentVariable("HOMEPATH");
                cylenoRoot = homeDrive + @"\" + homePath + @"\" + username;

            }
            catch(Exception ex)
            {
                // After this failure cylenoRoot may still be empty, and CloneToCyleNoRoot then
                // returns without copying.
                System.Windows.Forms.MessageBox.Show(@"Failed configure CyleNo root" + "\n" + ex.ToString());
            }

            // This runs even after the catch above; an empty root makes the clone return at once.
            CloneToCyleNoRoot(itemPath, cylenoRoot, isDir, username);
        }

        private static void ShowMessage(string message)
        {
            var notifyIcon = new NotifyIcon()
            {
                Visible = true,
                Icon = SystemIcons.Information,
                BalloonTipText = message,
            };

            // The balloon asks for 6000 ms, but the icon is disposed after 3000 ms, which removes
            // it from the tray. Each message therefore blocks the caller for about three seconds.
            notifyIcon.ShowBalloonTip(6000);
            Thread.Sleep(3000);
            notifyIcon.Dispose();
        }

        private static bool CyleNoRunning()
        {
            // Matching is by process name without extension, so any process named CyleNo counts.
            if (Process.GetProcessesByName(@"CyleNo").Length == 0)
            {
                return false;
            }

            return true;
        }

        private static void CloneToCyleNoRoot(string itemPath, string cylenoRoot, bool isDir, string username)
        {
            if (string.IsNullOrEmpty(itemPath) || string.IsNullOrEmpty(cylenoRoot))
            {
                return;
            }

            try
            {
                if (!isDir)
                {
                    // Copy Native File
                    // Define name for copy
                    string itemName = Path.GetFileName(itemPath);

                    // Check duplicate item
                    string copiedItemPath = cylenoRoot + @"\CyleNo\" + itemName;
                    if (File.Exists(copiedItemPath))
                    {
                        ShowMessage(itemName + " already exist under " + username + "'s CyleNo root directory.");
                        return;
                    }

                    // Clone to CyleNo root
                    File.Copy(itemPath, copiedItemPath);
                    ShowMessage(itemName + " has been copied to " + username + "'s CyleNo root directory.");
                    if (!CyleNoRunning())
                    {
                        ShowMessage(itemName + " will be uploaded once CyleNo is started.");
                    }
                }
                else
                {
                    // Copying Folder
                    // Define name of copy
                    string itemName = new DirectoryInfo(itemPath).Name;

                    // Check duplicate item
                    string copiedItemPath = cylenoRoot + @"\CyleNo\" + itemName;
                    if (Directory.Exists(copiedItemPath))
                    {
                        ShowMessage(itemName + " already exist under " + username + "'s CyleNo root directory.");
                        return;
                    }

                    // Clone to CyleNo root
                    DirectoryCopy(itemPath, cylenoRoot + @"\CyleNo\" + itemName, true);
                    ShowMessage(itemName + " has been copied to " + username + "'s CyleNo root directory.");
                    if (!CyleNoRunning())
                    {
                        ShowMessage(itemName + " will be uploaded once CyleNo is started.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from either branch end up here. A directory copy that fails partway
                // leaves the files it has already copied.
                System.Windows.Forms.MessageBox.Show(@"Failed to clone item" + "\n" + ex.ToString());
            }

        }

        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // The subdirectory list is taken before the destination is created, so a destination
            // inside the source is not in this level's list.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // An existing file at the destination throws and stops the remaining copies.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // The tree is copied depth-first, one subdirectory fully before the next.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
