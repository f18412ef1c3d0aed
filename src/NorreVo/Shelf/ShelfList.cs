/*
 * Holds a named shelf with an expand flag and a list of book items, and reads or writes only the
 * item list as UTF-8 XML without a byte-order mark. SaveItems keeps a .bak copy of the current
 * file, writes to a .temp file, then moves it onto the target name. Both methods return false on
 * any failure instead of throwing.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NorreVo.Shelf
{
    public class ShelfList
    {
        public bool Expand { get; set; } = true;
        /// <summary>Book Shelf name.</summary>
        public string Name { get; set; }
        /// <summary>List of book items.</summary>
        public List<ShelfListItem> Items { get; set; } = new List<ShelfListItem>();        

        /// <summary>
        /// Items is replaced only after deserialization succeeds, so a missing or malformed file
        /// returns false and leaves the current list in place.
        /// </summary>
        public bool LoadItems(string filename)
        {
            try
            {
                using (System.IO.StreamReader SR = new System.IO.StreamReader(filename, new System.Text.UTF8Encoding(false)))
                {
                    System.Xml.Serialization.XmlSerializer XS = new System.Xml.Serialization.XmlSerializer(typeof(List<ShelfListItem>));
                    Items = (List<ShelfListItem>)XS.Deserialize(SR);
                }
                return true;
            }
            catch { return false; }
        }

        public bool SaveItems(string filename)
        {
            // Null or empty paths return false before any file is touched.
            if (filename == null || filename == "") { return false; }
            try
            {
                // Backup data
                string filenameBackup = filename + ".bak";
                if (System.IO.File.Exists(filename))
                {
                    // File.Copy throws when the destination exists, so an old .bak is removed
                    // first.
                    if (System.IO.File.Exists(filenameBackup))
                    {
                        System.IO.File.Delete(filenameBackup);
                    }
                    System.IO.File.Copy(filename, filenameBackup);
                }

                // Save data
                string filenameNew = filename + ".temp";
                using (System.IO.StreamWriter SW = new System.IO.StreamWriter(filenameNew, false, new System.Text.UTF8Encoding(false)))
                {
                    System.Xml.Serialization.XmlSerializer XS = new System.Xml.Serialization.XmlSerializer(typeof(List<ShelfListItem>));
                    XS.Serialize(SW, Items);
                }

                // Move file
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }
                System.IO.File.Move(filenameNew, filename);
                return true;
            }
            catch { return false; }
        }
    }
}
