/*
 * Holds the application's settings in two parts: NonVolatileConfig, read from and written to
 * Config.xml with XmlSerializer, and VolatileConfig, the per-run paths that Init computes under
 * the user's roaming application data folder. Both live in static fields shared by the whole
 * program. Init must run before Load and Save; until then the paths are null, so Load keeps the
 * defaults and Save does nothing. Load replaces nv with a new object, so code must read Config.nv
 * again rather than keep an old reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Common
{
    // ラベルの名前と色 (r = Color>>24, g = Color>>16, b = Color>>8)
    public class ColorLabel
    {
        public string Name { get; set; }
        public uint Color { get; set; }
    }

    // Config.xml に保存される設定
    public class NonVolatileConfig
    {
        // デバッグログを出力する
        public bool DebugLog { get; set; } = false;
        // RARを扱う
        public bool SupportRar { get; set; } = true;
        // ラベル (読み込み時に重複しないように初期値は Config が入れる)
        public List<ColorLabel> ColorLabels { get; set; }
        // 外部ビューア ("" は使わない)
        public string ExternalViewerPath { get; set; } = "";
    }

    // 保存されない設定
    public class VolatileConfig
    {
        public bool PageViewOnlyMode { get; set; }
        public CatalogViewer.BookFileInfo.BookNameRule BookNameRule { get; set; }
        public string SettingDirectoryPath { get; set; }
        public string ThumbnailDirectoryPath { get; set; }
        public string CustomThumbnailDirectoryPath { get; set; }
        // 本棚キャッシュのフォルダ
        public string ShelfCacheFilePath { get; set; }
        public string ConfigFilePath { get; set; }
        public string BookDBFilePath { get; set; }
        public string HistoryFilePath { get; set; }
        public string ShelfListFilePath { get; set; }
    }

    public static class Config
    {
        /// <summary>
        /// Starts with defaults, so settings are usable even if Load is never called.
        /// </summary>
        public static NonVolatileConfig nv = CreateDefault();
        public static VolatileConfig v = new VolatileConfig();

        // 設定フォルダのパスを決めてフォルダを作る
        public static void Init()
        {
            string setting = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorreVo");

            v.SettingDirectoryPath         = setting;
            v.ThumbnailDirectoryPath       = Path.Combine(setting, "Thumbnails");
            v.CustomThumbnailDirectoryPath = Path.Combine(setting, "CustomThumbnails");
            // Despite the name this is a folder; it is created below along with the others.
            v.ShelfCacheFilePath           = Path.Combine(setting, "ShelfCache");
            v.ConfigFilePath               = Path.Combine(setting, "Config.xml");
            v.BookDBFilePath               = Path.Combine(setting, "BookDB.xml");
            v.HistoryFilePath              = Path.Combine(setting, "History.xml");
            v.ShelfListFilePath            = Path.Combine(setting, "ShelfList.xml");

            // CreateDirectory does nothing for a folder that already exists, so Init can run on
            // every start.
            Directory.CreateDirectory(v.SettingDirectoryPath);
            Directory.CreateDirectory(v.ThumbnailDirectoryPath);
            Directory.CreateDirectory(v.CustomThumbnailDirectoryPath);
            Directory.CreateDirectory(v.ShelfCacheFilePath);
        }

        // Config.xml を読む。無い・壊れている時は初期値
        public static void Load()
        {
            NonVolatileConfig loaded = null;
            // Any read or parse failure, including malformed XML, falls back to defaults instead
            // of stopping startup.
            try
            {
                if (v.ConfigFilePath != null && File.Exists(v.ConfigFilePath))
                {
                    using (var sr = new StreamReader(v.ConfigFilePath, new UTF8Encoding(false)))
                    {
                        var xs = new XmlSerializer(typeof(NonVolatileConfig));
                        loaded = xs.Deserialize(sr) as NonVolatileConfig;
                    }
                }
            }
            catch
            {
                loaded = null;
            }

            if (loaded == null)
            {
                loaded = CreateDefault();
            }
            else
            {
                // Values missing from the file keep the NonVolatileConfig initializers, but a file
                // without labels or with an empty list gets the defaults, and a null viewer path
                // becomes the empty string that means no viewer.
                if (loaded.ColorLabels == null || loaded.ColorLabels.Count == 0)
                    loaded.ColorLabels = CreateDefaultLabels();
                if (loaded.ExternalViewerPath == null)
                    loaded.ExternalViewerPath = "";
            }
            nv = loaded;
        }

        // Config.xml に書く
        public static void Save()
        {
            if (v.ConfigFilePath == null)
                return;

            try
            {
                // The file is overwritten as UTF-8 without a byte order mark; failures are only
                // logged, so the caller is not told.
                using (var sw = new StreamWriter(v.ConfigFilePath, false, new UTF8Encoding(false)))
                {
                    var xs = new XmlSerializer(typeof(NonVolatileConfig));
                    xs.Serialize(sw, nv);
                }
            }
            catch (Exception ex)
            {
                SysLog.WriteError(typeof(Config), ex.ToString(), "Save");
            }
        }

        private static NonVolatileConfig CreateDefault()
        {
            var config = new NonVolatileConfig();
            config.ColorLabels = CreateDefaultLabels();
            return config;
        }

        // 初期ラベル rgbcym
        private static List<ColorLabel> CreateDefaultLabels()
        {
            // Returns a new list on each call so no two configs share label objects;
            // BookDBEntry.Label stores a position in this list plus one.
            return new List<ColorLabel>
            {
                new ColorLabel { Name = "赤",       Color = 0xFF000000 },
                new ColorLabel { Name = "緑",       Color = 0x00FF0000 },
                new ColorLabel { Name = "青",       Color = 0x0000FF00 },
                new ColorLabel { Name = "シアン",   Color = 0x00FFFF00 },
                new ColorLabel { Name = "黄",       Color = 0xFFFF0000 },
                new ColorLabel { Name = "マゼンタ", Color = 0xFF00FF00 },
            };
        }
    }
}
