using System;
using System.IO;
using Xunit;

namespace MTail3.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, so tests that run at once cannot see each other's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "MTail3Tests", Guid.NewGuid().ToString());

        public void Dispose()
        {
            // Recursive, so both the download and program trees go.
            Directory.Delete(root, true);
        }

        [Fact]
        public void InstallCopiesTheUnpackedFilesOverTheProgramFolder()
        {
            var download = Path.Combine(root, "download");
            var program = Path.Combine(root, "program");
            Directory.CreateDirectory(Path.Combine(download, "sub"));
            Directory.CreateDirectory(program);
            File.WriteAllText(Path.Combine(download, "MTail3.exe"), "new");
            File.WriteAllText(Path.Combine(download, "sub", "data.txt"), "nested");
            File.WriteAllText(Path.Combine(program, "MTail3.exe"), "old");
            // MTail3.ini has no counterpart in the download, so it checks that files the update
            // lacks are left alone.
            File.WriteAllText(Path.Combine(program, "MTail3.ini"), "kept");

            MTail3Update.Program.Install(download, program);

            Assert.Equal("new", File.ReadAllText(Path.Combine(program, "MTail3.exe")));
            Assert.Equal("nested", File.ReadAllText(Path.Combine(program, "sub", "data.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(program, "MTail3.ini")));
        }
    }
}
