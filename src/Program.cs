/*
 * Command-line helper that, given "Install" and a folder name, creates that folder under the
 * machine-wide application data directory, logs its path there, and grants the Everyone group
 * Modify rights that inherit to its contents. Any other arguments are appended to a log file at
 * the drive root instead. Main stores the trimmed folder name in the static myPath before calling
 * SetPermissions, which reads it; failures in either branch are logged or printed and end the
 * process with exit code 0.
 */
using System;

namespace VelvaDex
{
    class Program
    {
        /// <summary>
        /// Shared between Main and SetPermissions; it must be assigned before SetPermissions runs.
        /// </summary>
        public static string myPath = "";

        static void Main(string[] args)
        {
            try
            {
                // For example "Install Foo" sets myPath to "Foo"; "Install" alone or any other
                // first word falls to the logging branch.
                if (args != null && args.Length > 1 && args[0] == "Install" && args[1].Length > 0)
                {
                    myPath = args[1].Trim();
                    SetPermissions();
                }
                else
                {
                    try
                    {
                        // No separator is added, so two arguments log "# of items2".
                        System.IO.File.AppendAllText(@"C:\velvadex.txt", "# of items" + args.Length.ToString() + "\r\n");
                        if (args.Length > 0)

                            System.IO.File.AppendAllText(@"C:\velvadex.txt", "arg1=" + args[0] + "\r\n");
                    }
                    catch (Exception innerError)
                    {
                        Console.Write(innerError.Message);
                        // Exit code 0 is returned even on failure.
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception error)
            {
                System.IO.File.AppendAllText(@"c:\velvadex.txt", error.Message);
                Environment.Exit(0);
            }
        }



        public static void SetPermissions()
        {
            try
            {
                // Trimming the trailing backslash lets the prefix check below add exactly one
                // separator.
                string baseFldr = System.IO.Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)).TrimEnd('\\');
                // GetFullPath resolves ".." segments, so a name like "..\Windows" resolves outside
                // the base and is rejected; an all-space name resolves to the base itself and is
                // rejected too.
                string strfldr = System.IO.Path.GetFullPath(baseFldr + "\\" + myPath).TrimEnd('\\');
                if (!strfldr.StartsWith(baseFldr + "\\", StringComparison.OrdinalIgnoreCase))
                    throw new UnauthorizedAccessException("Folder must be inside the common application data location: " + myPath);
                System.IO.Directory.CreateDirectory(strfldr);

                System.IO.File.AppendAllText(strfldr + @"\velvadex.txt", strfldr + "\r\n");

                // WorldSid is the Everyone group.
                var sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                //Give everyone modify rights
                System.IO.DirectoryInfo folderInfo = new System.IO.DirectoryInfo(strfldr);
                System.Security.AccessControl.DirectorySecurity dSecurity = folderInfo.GetAccessControl();
                // The inheritance flags extend the rule to files and subfolders, including ones
                // created later.
                dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(sid, System.Security.AccessControl.FileSystemRights.Modify,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));
                // The added rule takes effect only once written back here.
                folderInfo.SetAccessControl(dSecurity);
                // Matches case-insensitively after trimming; each file is deleted only if it
                // exists, in both the per-user and machine-wide folders.
                if (myPath.ToUpper().Trim() == "LOROC")
                {
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LOROC\\pgld.srs"))
                        System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LOROC\\pgld.srs");

                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LOROC\\pgdt.srs"))
                        System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LOROC\\pgdt.srs");

                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\LOROC\\pgld.srs"))
                        System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\LOROC\\pgld.srs");

                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\LOROC\\pgdt.srs"))
                        System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\LOROC\\pgdt.srs");
                }
            }
            catch (Exception error)
            {
                try
                {
                    Console.Write(error.Message);

                    System.IO.File.AppendAllText(@"c:\velvadex.txt", error.Message);
                    // The pause keeps the console message visible before the process exits.
                    System.Threading.Thread.Sleep(5000);
                    Environment.Exit(0);
                }
                catch
                {
                    Environment.Exit(0);
                }
            }
        }
    }
}
