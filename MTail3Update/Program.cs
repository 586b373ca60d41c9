using System;
using System.Diagnostics;
using System.IO;

namespace MTail3Update
{
    /// <summary>
    /// MTail3 の更新プログラム
    /// Started (as a copy, _MTail3Update.exe) by the new-version notice: waits for MTail3 to exit,
    /// copies what the version check unpacked into %TEMP%\MTail3\download over its own folder and
    /// starts MTail3.exe again.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                var installDir = AppDomain.CurrentDomain.BaseDirectory;
                var downloadDir = Path.Combine(Path.GetTempPath(), "MTail3", "download");

                foreach (var process in Process.GetProcessesByName("MTail3"))
                {
                    process.WaitForExit();
                }

                Console.WriteLine("Installing " + downloadDir + " into " + installDir);
                Install(downloadDir, installDir);

                Process.Start(Path.Combine(installDir, "MTail3.exe"));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Console.Error.WriteLine("Press Enter to close.");
                Console.ReadLine();
                return 1;
            }
        }

        /// <summary>
        /// Copies every file and folder of sourceDir into targetDir, overwriting files that exist.
        /// </summary>
        public static void Install(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                Install(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
            }
        }
    }
}
