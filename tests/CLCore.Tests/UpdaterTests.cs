/*
 * Tests for the client updater: the file index's save and load, the screen settings written into
 * GameSetup.ini, and download progress percentages. Each test works in its own temporary folder,
 * which is created before the test and deleted after it.
 */
using System;
using System.IO;
using CLCore.Models;
using CLCore.Updater;
using Xunit;

namespace CLCore.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps runs from sharing a folder, because xUnit builds a new
        /// instance for each test.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "clcore-" + Guid.NewGuid().ToString("N"));

        public UpdaterTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            // The delete is recursive because tests leave ini subfolders and index files behind.
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void ClientIndexRoundTripsWhateverThePathSpelling()
        {
            var file = new FileInfo(Path.Combine(_directory, "map.dat"));
            File.WriteAllText(file.FullName, "12345");
            var index = new ClientIndex { Version = "5617" };
            // The entry is recorded with backslashes and mixed case, so the lookups below check
            // that Find ignores both case and slash direction.
            index.Record(@"\Data\Map.dat", file, "cafe");
            index.Save(_directory);

            var loaded = ClientIndex.Load(_directory);

            Assert.Equal(5, loaded.Find("data/map.dat").Size);
            Assert.Equal("cafe", loaded.Find("DATA\\MAP.DAT").Sha256);
            Assert.True(loaded.IsComplete("5617"));
            loaded.PendingVersion = "5618";
            Assert.False(loaded.IsComplete("5617"));
            Assert.False(new ClientIndex().IsComplete(""));

            // The index file is overwritten with unreadable text; Load must still return an index,
            // just one without the entry.
            File.WriteAllText(ClientIndex.GetPath(_directory), "{ corrupto");
            Assert.Null(ClientIndex.Load(_directory).Find("data/map.dat"));
        }

        /// <summary>
        /// Writes the profile's screen settings into the temp folder, then returns the ini file's
        /// lines for exact comparison.
        /// </summary>
        private string[] Apply(string resolution, bool fullScreen, uint serverVersion, bool disabled = false)
        {
            var profile = new ServerLaunchProfile { Resolution = resolution, FullScreen = fullScreen, DisableScreenChanges = disabled };
            ClientScreenSettings.Apply(_directory, profile, serverVersion);
            return File.ReadAllLines(Path.Combine(_directory, "ini", "GameSetup.ini"));
        }

        [Fact]
        public void ScreenModeIsWrittenIntoGameSetupIni()
        {
            Directory.CreateDirectory(Path.Combine(_directory, "ini"));
            File.WriteAllLines(Path.Combine(_directory, "ini", "GameSetup.ini"),
                new[] { "[screenmode]", "fullscrtype=0", "", "[Sound]", "Volume=80" });

            // The lowercase fullscrtype key is replaced in place, the padded " 1024 x 768 " still
            // parses, and the other sections are kept.
            Assert.Equal(new[] { "[screenmode]", "FullScrType=1", "ScrWidth=1024", "ScrHeight=768", "ScreenModeRecord=2", "", "[Sound]", "Volume=80" },
                Apply(" 1024 x 768 ", false, 5500));
            // A 640x480 request is raised to a width of 800.
            Assert.Contains("ScrWidth=800", Apply("640x480", false, 5500));
        }

        [Fact]
        public void FullScreen1920IsWindowedFromBuild5600()
        {
            Assert.Contains("FullScrType=0", Apply("1920x1080", true, 5599));
            var lines = Apply("1920x1080", true, 5600);
            Assert.Contains("FullScrType=1", lines);
            Assert.Contains("ScreenModeRecord=4", lines);
            // With screen changes disabled, 1024x768 fullscreen still gives FullScrType=1.
            Assert.Contains("FullScrType=1", Apply("1024x768", true, 5600, disabled: true));
        }

        [Fact]
        public void ProgressIsAPercentageOnceTheTotalIsKnown()
        {
            Assert.Equal(25.0, new CloneProgress { CompletedBytes = 512, TotalBytes = 2048 }.Percentage);
            // With no TotalBytes set, Percentage is 0 rather than a division by zero.
            Assert.Equal(0, new CloneProgress { CompletedBytes = 512 }.Percentage);
        }
    }
}
