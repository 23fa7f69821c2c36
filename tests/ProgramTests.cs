using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VelvaDex.Tests
{
    public class ProgramTests
    {
        // Runs VelvaDex.exe as the installer does, in a fresh working folder; returns what it printed.
        static string Run(string arguments, out string workFolder)
        {
            workFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workFolder);
            var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelvaDex.exe"), arguments)
            {
                WorkingDirectory = workFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                // Read all output before waiting, since waiting first can hang once the child
                // fills the pipe buffer.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string CommonFolder()
        {
            return Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }

        [Fact]
        public void OtherCallsAreLogged()
        {
            string workFolder;
            Run("a b", out workFolder);
            // The second argument is rooted, so Path.Combine returns it unchanged and the log is
            // always C:\velvadex.txt, not a file in the work folder.
            Assert.Equal("# of items2\r\narg1=a\r\n", File.ReadAllText(Path.Combine(workFolder, @"C:\velvadex.txt")));

            // An Install with an empty folder argument is expected to be logged like any other
            // call.
            Run("Install \"\"", out workFolder);
            Assert.Equal("# of items2\r\narg1=Install\r\n", File.ReadAllText(Path.Combine(workFolder, @"C:\velvadex.txt")));
        }

        [Fact]
        public void InstallMakesFolderAndRecordsIt()
        {
            string name = "VelvaDexTest" + Guid.NewGuid().ToString("N");
            string folder = CommonFolder() + "\\" + name;
            string workFolder;
            try
            {
                Run("Install " + name, out workFolder);
                Assert.True(Directory.Exists(folder));
                Assert.Equal(folder + "\r\n", File.ReadAllText(folder + "\\velvadex.txt"));
            }
            finally
            {
                // The file goes first because Directory.Delete without recursion removes only an
                // empty folder.
                File.Delete(folder + "\\velvadex.txt");
                if (Directory.Exists(folder))
                    Directory.Delete(folder);
            }
        }

        [Fact]
        public void InstallRefusesFolderOutsideCommonFolder()
        {
            string name = "../../VelvaDexTest" + Guid.NewGuid().ToString("N");
            string workFolder;
            string message = "Folder must be inside the common application data location: " + name;
            Assert.Equal(message, Run("Install " + name, out workFolder));
            Assert.Equal(message, File.ReadAllText(Path.Combine(workFolder, @"c:\velvadex.txt")));
            // GetFullPath resolves the "../.." so this checks the escaped location itself.
            Assert.False(Directory.Exists(Path.GetFullPath(CommonFolder() + "\\" + name)));
        }
    }
}
