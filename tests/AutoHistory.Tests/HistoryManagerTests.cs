/*
 * Exercises HistoryManager, Core.HistoryManager and the Settings singleton against real files in a
 * fresh temp folder for each test. The constructor resets the shared Settings.Instance, and
 * Dispose deletes the work folder. Save writes content and then calls AddFile, so each call
 * records one history version, and Contents reads those versions back oldest first. The settings
 * test writes to Settings.xml under DataHome, then reloads it by nulling the private cached
 * instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Settings.Instance is one per process, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoHistory.Tests
{
    public class HistoryManagerTests : IDisposable
    {
        /// <summary>
        /// Created once per process and never removed; Settings.xml is expected under
        /// DataHome/AutoHistory.
        /// </summary>
        static readonly string DataHome = NewFolder();

        // Mono's LocalApplicationData follows XDG_DATA_HOME; set before Settings is first used.
        static HistoryManagerTests()
        {
            // Static field initializers run before this body, so DataHome already exists when it
            // is exported.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        readonly string work = NewFolder();

        public HistoryManagerTests()
        {
            // Settings.Instance outlives each test, so a value left by a previous test (for
            // example MaxHistoryFiles 2 or a global location) is undone here. With 0, the trim
            // test shows all versions kept.
            Settings.Instance.MaxHistoryFiles = 0;
            Settings.Instance.UseGlobalHistoryLocation = false;
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so every call yields a new, empty
            // folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        string Save(string file, string content)
        {
            File.WriteAllText(file, content);
            HistoryManager.AddFile(file);
            return file;
        }

        static string[] Contents(string file)
        {
            // Ordering by Date puts the oldest version first, and each version's actual file
            // content is read.
            return HistoryManager.GetHistoryList(file).OrderBy(h => h.Date).Select(h => File.ReadAllText(h.File)).ToArray();
        }

        [Fact]
        public void AddFileKeepsEachVersionBesideTheFile()
        {
            string file = Save(Path.Combine(work, "a.txt"), "one");
            Save(file, "two");

            var list = HistoryManager.GetHistoryList(file);
            Assert.Equal(new[] { "one", "two" }, Contents(file));
            foreach (HistoryFile h in list)
            {
                // Local history goes into a ".AutoHistory" folder beside the file, named the
                // original file name plus "." plus the version's Timestamp, e.g.
                // "a.txt.<Timestamp>".
                Assert.Equal(Path.Combine(work, ".AutoHistory", "a.txt." + h.Timestamp), h.File);
                // Versions are dated at save time, so a one-minute window covers them.
                Assert.InRange(h.Date, DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
        }

        [Fact]
        public void AddFileTrimsToMaxHistoryFiles()
        {
            string file = Path.Combine(work, "a.txt");
            foreach (string content in new[] { "1", "2", "3" })
                Save(file, content);
            Assert.Equal(new[] { "1", "2", "3" }, Contents(file));

            Settings.Instance.MaxHistoryFiles = 2;
            // Trimming happens inside AddFile: with four versions and a limit of 2, the oldest two
            // ("1" and "2") are removed, leaving "3" and "4".
            Save(file, "4");
            Assert.Equal(new[] { "3", "4" }, Contents(file));
        }

        [Fact]
        public void RecoverFilePutsTheChosenVersionBack()
        {
            string file = Save(Path.Combine(work, "a.txt"), "old");
            Save(file, "new");
            long oldest = HistoryManager.GetHistoryList(file).OrderBy(h => h.Date).First().Timestamp;

            HistoryManager.RecoverFile(file, oldest);

            Assert.Equal("old", File.ReadAllText(file));
        }

        [Fact]
        public void GetFilenameCopiesTheVersionToTheTempFolder()
        {
            string file = Save(Path.Combine(work, "report.docx"), "old");
            Save(file, "new");
            long oldest = HistoryManager.GetHistoryList(file).OrderBy(h => h.Date).First().Timestamp;

            string copy = HistoryManager.GetFilename(file, oldest);
            try
            {
                // The temp copy's name is the base name, then the timestamp, then the extension,
                // e.g. "report" + oldest + ".docx".
                Assert.Equal(Path.Combine(Path.GetTempPath(), "report" + oldest + ".docx"), copy);
                Assert.Equal("old", File.ReadAllText(copy));
            }
            finally
            {
                File.Delete(copy);
            }
        }

        [Fact]
        public void DeleteFilesRemovesOnlyTheChosenVersions()
        {
            string file = Path.Combine(work, "a.txt");
            foreach (string content in new[] { "1", "2", "3" })
                Save(file, content);
            var list = HistoryManager.GetHistoryList(file).OrderBy(h => h.Date).ToList();

            // 12345 matches no version; the test expects it to be ignored without an exception and
            // the other two removed.
            HistoryManager.DeleteFiles(file, new[] { list[0].Timestamp, list[2].Timestamp, 12345L });

            Assert.Equal(new[] { "2" }, Contents(file));
        }

        [Fact]
        public void GlobalLocationKeepsFilesOfOneNameApart()
        {
            string global = Path.Combine(work, "global");
            Settings.Instance.UseGlobalHistoryLocation = true;
            Settings.Instance.GlobalHistoryLocation = global;
            string text = Save(Path.Combine(work, "a.txt"), "text");
            string doc = Save(Path.Combine(work, "a.doc"), "doc");
            string other = Save(Path.Combine(Directory.CreateDirectory(Path.Combine(work, "other")).FullName, "a.txt"), "other");

            // The global path is the root, then the file's folder with its leading '/' stripped,
            // then a folder named after the file without extension ("a").
            Assert.Equal(Path.Combine(global, work.TrimStart('/'), "a"), Path.GetDirectoryName(HistoryManager.GetHistoryList(text).Single().File));
            Assert.Equal(new[] { "text" }, Contents(text));
            Assert.Equal(new[] { "doc" }, Contents(doc));
            Assert.Equal(new[] { "other" }, Contents(other));
            // With the global location on, nothing is written beside the file.
            Assert.False(Directory.Exists(Path.Combine(work, ".AutoHistory")));
        }

        [Fact]
        public void CoreGlobalLocationFollowsTheFolderPath()
        {
            // Core classes keep a separate Settings singleton that the constructor does not reset.
            Core.Settings.Instance.UseGlobalHistoryLocation = true;
            Core.Settings.Instance.GlobalHistoryLocation = Path.Combine(work, "global");
            string[] files = { Path.Combine(work, "x", "docs", "a.txt"), Path.Combine(work, "y", "docs", "a.txt") };
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Each file's content is its own path, so every history copy can be traced to its
                // source.
                File.WriteAllText(file, file);
                Core.HistoryManager.AddFile(file);
            }

            foreach (string file in files)
            {
                var copy = Core.HistoryManager.GetHistoryList(file).Single();
                // x/docs/a.txt and y/docs/a.txt share a name and parent folder name, but their
                // full folder paths differ, so they get separate history folders.
                Assert.Equal(Path.Combine(work, "global", Path.GetDirectoryName(file).TrimStart('/'), "a"), Path.GetDirectoryName(copy.File));
                Assert.Equal(file, File.ReadAllText(copy.File));
            }
        }

        [Fact]
        public void SettingsComeBackFromTheFileAndFallBackToDefaults()
        {
            var saved = new Settings { MaxHistoryFiles = 7, Language = 3, UseGlobalHistoryLocation = true, GlobalHistoryLocation = "/x", IsPaneVisible = true };
            saved.Save();
            string settingsFile = Path.Combine(DataHome, "AutoHistory", "Settings.xml");
            Assert.True(File.Exists(settingsFile));

            Settings loaded = Reload();
            Assert.Equal(new object[] { 7, 3, true, "/x", true },
                new object[] { loaded.MaxHistoryFiles, loaded.Language, loaded.UseGlobalHistoryLocation, loaded.GlobalHistoryLocation, loaded.IsPaneVisible });

            // Truncated XML; the reload is expected to fall back to defaults (0 and false) rather
            // than throw.
            File.WriteAllText(settingsFile, "<Settings><MaxHistoryFiles>");
            loaded = Reload();
            Assert.Equal(0, loaded.MaxHistoryFiles);
            Assert.False(loaded.UseGlobalHistoryLocation);
            File.Delete(settingsFile);
            // Reloading with no file leaves the singleton at defaults for later tests.
            Reload();
        }

        // Clears the cached instance so that the next read loads Settings.xml afresh.
        static Settings Reload()
        {
            // The field is looked up by the name "instance"; if that name changed, GetField would
            // return null and this line would throw.
            typeof(Settings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Settings.Instance;
        }
    }
}
