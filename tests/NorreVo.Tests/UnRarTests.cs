/*
 * Builds a tiny RAR 4 archive byte by byte and checks that UnRar can list its entries and, after
 * reopening, extract one of them. Crc32 supplies the checksums and WriteBlock frames each header.
 * WriteRar writes the signature, a first block with a zeroed 6-byte body, one header plus raw data
 * per file, and a final empty block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common;
using Xunit;

namespace NorreVo.Tests
{
    public class UnRarTests
    {
        private static uint Crc32(byte[] data)
        {
            // This is the standard reflected CRC-32 with an all-ones start and a final inversion;
            // for an empty array it returns 0.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        // ヘッダー：CRC32 の下位 16 ビット（種類から後ろ）、種類、フラグ、サイズ、本体
        private static void WriteBlock(BinaryWriter w, byte type, ushort flags, byte[] body)
        {
            var ms = new MemoryStream();
            var h = new BinaryWriter(ms);
            h.Write(type);
            h.Write(flags);
            // The size counts the 7 header bytes (2 CRC, 1 type, 2 flags, 2 size) plus the body,
            // so the 6-byte first block gets 13.
            h.Write((ushort)(7 + body.Length));
            h.Write(body);
            byte[] bytes = ms.ToArray();
            // The CRC covers everything from the type byte on, which is why the header is
            // assembled in memory first.
            w.Write((ushort)(Crc32(bytes) & 0xFFFF));
            w.Write(bytes);
        }

        // 無圧縮のエントリだけの RAR 4 書庫
        private static void WriteRar(string path, Dictionary<string, byte[]> files)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 });
                WriteBlock(w, 0x73, 0, new byte[6]);
                foreach (var file in files)
                {
                    byte[] name = Encoding.ASCII.GetBytes(file.Key);
                    var ms = new MemoryStream();
                    var b = new BinaryWriter(ms);
                    // Packed and unpacked sizes are both the data length because the data is
                    // stored uncompressed right after this header.
                    b.Write((uint)file.Value.Length);
                    b.Write((uint)file.Value.Length);
                    b.Write((byte)2);
                    b.Write(Crc32(file.Value));
                    b.Write(0x5A8B6000u);
                    b.Write((byte)29);
                    b.Write((byte)0x30);
                    b.Write((ushort)name.Length);
                    b.Write(0x20u);
                    b.Write(name);
                    WriteBlock(w, 0x74, 0x8000, ms.ToArray());
                    w.Write(file.Value);
                }
                WriteBlock(w, 0x7B, 0, new byte[0]);
            }
        }

        [Fact]
        public void ListsEntriesThenExtractsOneAfterReopening()
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "book.rar");
            var files = new Dictionary<string, byte[]>
            {
                { "001.jpg", new byte[] { 1, 2, 3, 4, 5 } },
                { "002.png", Encoding.ASCII.GetBytes("second page") },
                { "003.jpg", new byte[] { 9, 8, 7 } },
            };
            WriteRar(path, files);

            var rar = new UnRar();
            rar.Open(path, UnRar.OpenMode.List);
            var names = new List<string>();
            while (rar.ReadHeader())
            {
                if (!rar.CurrentFile.IsDirectory)
                {
                    names.Add(rar.CurrentFile.FileName);
                }
                rar.Skip();
            }
            rar.Close();
            // Both lists follow the enumeration order of the same unchanged dictionary, which is
            // also the order in which WriteRar wrote the entries.
            Assert.Equal(files.Keys, names);

            MemoryStream data = null;
            // Open without arguments has to reopen the same file, so the test depends on UnRar
            // keeping the path from the first Open; if 002.png is never found, data stays null and
            // the final assertion throws.
            rar.Open();
            while (rar.ReadHeader())
            {
                if (rar.CurrentFile.FileName == "002.png")
                {
                    data = rar.ExtractToMemoryStream();
                    break;
                }
                rar.Skip();
            }
            rar.Close();
            Assert.Equal(files["002.png"], data.ToArray());
        }
    }
}
