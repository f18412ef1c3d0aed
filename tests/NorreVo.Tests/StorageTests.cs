/*
 * Checks that BookDB, Config and HistoryManager persist across Save and Load in a temporary
 * settings folder. All of them are shared static state, so the constructor, which runs before each
 * test, touches TestEnvironment.Root before any of it is used. Scan gives fixed sizes and dates so
 * that the same path always describes the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Common;
using Xunit;

namespace NorreVo.Tests
{
    public class StorageTests
    {
        public StorageTests()
        {
            Assert.NotNull(TestEnvironment.Root);
        }

        private static FileInfoCache Scan(string path)
        {
            return new FileInfoCache
            {
                Uri = new Uri(path),
                FileSize = 100,
                LastModified = new DateTime(2020, 1, 2),
                CreationTime = new DateTime(2019, 5, 6),
            };
        }

        [Fact]
        public void BookDBGivesSameEntryForSameFile()
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "a.zip");
            // A second lookup for an unchanged file must return the cached instance; a new entry
            // starts boxed and takes its added date from CreationTime, not LastModified.
            var first = BookDB.GetOrCreate(Scan(path));
            var second = BookDB.GetOrCreate(Scan(path));
            Assert.Same(first, second);
            Assert.True(first.Boxing);
            Assert.Equal(new DateTime(2019, 5, 6), first.AddedDate);
        }

        [Fact]
        public void BookDBEntriesSurviveSaveAndLoad()
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "b.zip");
            var entry = BookDB.GetOrCreate(Scan(path));
            entry.Rating = 4;
            BookDB.Save();
            // Load replaces the in-memory entries, so the next lookup yields a different object
            // that must still carry the saved ID and rating.
            BookDB.Load();
            var loaded = BookDB.GetOrCreate(Scan(path));
            Assert.NotSame(entry, loaded);
            Assert.Equal(entry.ID, loaded.ID);
            Assert.Equal(4, loaded.Rating);
        }

        [Fact]
        public void UnreadableBookDBIsKeptWhenSaving()
        {
            string path = Config.v.BookDBFilePath;
            File.WriteAllText(path, "<壊れた");
            BookDB.Load();
            BookDB.GetOrCreate(Scan(Path.Combine(TestEnvironment.NewFolder(), "c.zip")));
            BookDB.Save();
            // Some file in the settings folder must still hold the unreadable text after Save, so
            // saving may not simply discard the file that failed to load.
            Assert.Contains(Directory.GetFiles(Path.GetDirectoryName(path)), f => File.ReadAllText(f) == "<壊れた");
        }

        [Fact]
        public void RelativeUriSurvivesXml()
        {
            var xs = new XmlSerializer(typeof(XmlUri));
            var sw = new StringWriter();
            xs.Serialize(sw, (XmlUri)new Uri("本棚/a.zip", UriKind.Relative));
            var loaded = (XmlUri)xs.Deserialize(new StringReader(sw.ToString()));
            // A relative Uri must round-trip through XML with its original non-ASCII text intact.
            Assert.Equal("本棚/a.zip", loaded.Uri.OriginalString);
        }

        [Fact]
        public void ConfigSurvivesSaveAndLoad()
        {
            Config.nv.DebugLog = true;
            Config.nv.ExternalViewerPath = "viewer.exe";
            Config.Save();
            // A fresh NonVolatileConfig ensures that the asserted values can only come from the
            // saved file.
            Config.nv = new NonVolatileConfig();
            Config.Load();
            Assert.True(Config.nv.DebugLog);
            Assert.Equal("viewer.exe", Config.nv.ExternalViewerPath);
            Assert.Equal(6, Config.nv.ColorLabels.Count);
        }

        [Fact]
        public void HistoryIsNewestFirstWithoutDuplicates()
        {
            File.Delete(Config.v.HistoryFilePath);
            HistoryManager.Load();
            HistoryManager.Add("a");
            HistoryManager.Add("b");
            // Re-adding a moves it to the front instead of duplicating it: a, b, a leaves a, b,
            // and after reloading, c goes in front, giving c, a, b.
            HistoryManager.Add("a");
            HistoryManager.Save();
            HistoryManager.Load();
            HistoryManager.Add("c");
            HistoryManager.Save();

            using (var sr = new StreamReader(Config.v.HistoryFilePath, Encoding.UTF8))
            {
                // The file is read directly as a UTF-8 XML list of strings, so this test also
                // fixes the on-disk format.
                var saved = (List<string>)new XmlSerializer(typeof(List<string>)).Deserialize(sr);
                Assert.Equal(new[] { "c", "a", "b" }, saved);
            }
        }
    }
}
