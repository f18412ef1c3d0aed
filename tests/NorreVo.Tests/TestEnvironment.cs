/*
 * Gives tests a private temporary root, created on the first use of Root, and unique empty
 * subfolders under it.
 */
using System;
using System.IO;
using Xunit;

// Config, BookDB, HistoryManager は static なので並列に動かさない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorreVo.Tests
{
    // 設定フォルダを一時フォルダに向ける
    internal static class TestEnvironment
    {
        private static readonly object lockObject = new object();
        private static string root;

        public static string Root
        {
            get
            {
                lock (lockObject)
                {
                    // The lock and null check make setup run once per process: the variable is set
                    // before Config.Init, and the whole tree is removed when the process exits.
                    if (root == null)
                    {
                        root = Path.Combine(Path.GetTempPath(), "NorreVoTests_" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(root);
                        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
                        Common.Config.Init();
                        AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(root, true);
                    }
                    return root;
                }
            }
        }

        // 新しい空のフォルダ
        public static string NewFolder()
        {
            // A new GUID on each call keeps tests that reuse names such as a.zip from sharing a
            // folder.
            string path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
