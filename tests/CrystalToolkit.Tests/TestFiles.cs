/*
 * Builds the files the tests need in unique folders under the temp directory: encoded images, an
 * image folder with a non-image file among them, and comic archives. The archive sets share one
 * entry list: three images, a text file, a hidden image and optionally a damaged page. They are
 * written as a zip through SharpZipLib or as a stored RAR 4 file put together block by block. Each
 * block header carries a 16-bit CRC-32 of its bytes. WaitFor polls a condition while pumping
 * window messages, so work that is invoked back onto the test thread can finish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalToolkit.Tests
{
    /// <summary>
    /// Images, folders and archives made by the tests, and a wait that pumps window messages.
    /// </summary>
    public static class TestFiles
    {
        public static string NewFolder()
        {
            // Each call gets a fresh folder, named by a GUID in its 32-digit form, so tests never
            // see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "crystaltests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static byte[] ImageBytes(Color color, int width, int height, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics gfx = Graphics.FromImage(bitmap))
                {
                    gfx.Clear(color);
                }
                // The bitmap is encoded in the requested format, so the bytes are a real PNG, JPEG
                // or BMP file.
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// b.png, a.jpg and c.bmp (named out of order), plus notes.txt
        /// </summary>
        public static string ImageFolder()
        {
            string folder = NewFolder();
            foreach (KeyValuePair<string, byte[]> file in ImageEntries())
            {
                File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
            }
            // The text file gives the image filters something to leave out.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");
            return folder;
        }

        public static Dictionary<string, byte[]> ImageEntries()
        {
            // A new dictionary on each call, so callers can add entries without touching another
            // caller's set.
            return new Dictionary<string, byte[]>
            {
                { "b.png", ImageBytes(Color.Red, 40, 30, ImageFormat.Png) },
                { "a.jpg", ImageBytes(Color.Blue, 30, 40, ImageFormat.Jpeg) },
                { "c.bmp", ImageBytes(Color.Lime, 20, 20, ImageFormat.Bmp) },
            };
        }

        /// <summary>
        /// The image entries, a text file, a hidden image and, if asked, a damaged page d.png in a
        /// zip archive
        /// </summary>
        public static string MakeZip(string fileName, int extraPages = 0, bool damagedPage = false)
        {
            string path = Path.Combine(NewFolder(), fileName);
            Dictionary<string, byte[]> entries = ArchiveEntries(damagedPage);
            // Extra pages are named page0.png, page1.png and so on, all 20 by 30 white PNGs.
            for (int i = 0; i < extraPages; i++)
            {
                entries.Add("page" + i + ".png", ImageBytes(Color.White, 20, 30, ImageFormat.Png));
            }
            // The archive is finished when the zip stream is disposed, before the path is
            // returned.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    zip.Write(entry.Value, 0, entry.Value.Length);
                }
            }
            return path;
        }

        private static Dictionary<string, byte[]> ArchiveEntries(bool damagedPage)
        {
            Dictionary<string, byte[]> entries = ImageEntries();
            entries.Add("notes.txt", Encoding.ASCII.GetBytes("not an image"));
            entries.Add(".hidden.jpg", ImageBytes(Color.Black, 10, 10, ImageFormat.Jpeg));
            if (damagedPage)
            {
                entries.Add("d.png", Encoding.ASCII.GetBytes("not png data"));
            }
            return entries;
        }

        /// <summary>
        /// The same entries in a RAR 4 archive whose files are stored: marker block, archive
        /// header, a file header before each file's bytes, end block.
        /// </summary>
        public static string MakeRar(string fileName, bool damagedPage = false)
        {
            string path = Path.Combine(NewFolder(), fileName);
            using (BinaryWriter rar = new BinaryWriter(File.Create(path)))
            {
                // The seven marker bytes are written raw. They have no CRC or size of their own.
                rar.Write(new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 });
                // The archive header has six zero bytes of fields, so its header size is 13.
                WriteRarBlock(rar, 0x73, 0x0000, new byte[6], null);
                foreach (KeyValuePair<string, byte[]> entry in ArchiveEntries(damagedPage))
                {
                    byte[] name = Encoding.ASCII.GetBytes(entry.Key);
                    MemoryStream fields = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(fields);
                    // BinaryWriter writes each value little-endian, in the order the file header
                    // expects.
                    writer.Write((uint)entry.Value.Length);              // packed size
                    writer.Write((uint)entry.Value.Length);              // unpacked size
                    writer.Write((byte)2);                               // host OS: Windows
                    writer.Write(Crc32(entry.Value));
                    // The packed date and time fields fill one 32-bit value.
                    writer.Write((uint)((2020 - 1980) << 25 | 1 << 21 | 1 << 16)); // DOS time
                    writer.Write((byte)20);                              // version to unpack
                    writer.Write((byte)0x30);                            // method: store
                    writer.Write((ushort)name.Length);
                    writer.Write((uint)0x20);                            // attributes
                    writer.Write(name);
                    // The fields take 25 bytes plus the name, so for "b.png" the header size is 7
                    // + 25 + 5 = 37. The file's bytes follow the header directly.
                    WriteRarBlock(rar, 0x74, 0x8000, fields.ToArray(), entry.Value);
                }
                // The end block has no fields, so its header is just the 7 fixed bytes.
                WriteRarBlock(rar, 0x7B, 0x4000, new byte[0], null);
            }
            return path;
        }

        private static void WriteRarBlock(BinaryWriter rar, byte type, ushort flags, byte[] fields, byte[] data)
        {
            MemoryStream header = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(header);
            writer.Write(type);
            writer.Write(flags);
            // The size counts the 2-byte CRC, the type byte, the 2-byte flags and the 2-byte size
            // itself (7 bytes in all), plus the fields.
            writer.Write((ushort)(7 + fields.Length));
            writer.Write(fields);
            byte[] headerBytes = header.ToArray();
            // The CRC covers everything from the type byte on, not itself. Only its low 16 bits
            // are stored, ahead of the rest of the header.
            rar.Write((ushort)(Crc32(headerBytes) & 0xFFFF));
            rar.Write(headerBytes);
            if (data != null)
            {
                rar.Write(data);
            }
        }

        private static uint Crc32(byte[] data)
        {
            // CRC-32 one bit at a time: start with all bits set, xor each byte into the low bits,
            // shift right eight times, folding in the constant whenever a 1 drops out, and
            // complement at the end.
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

        /// <summary>
        /// Pumps window messages until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is checked before the clock, so a condition that already holds returns
            // true even when the time is zero.
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                // Pumping messages here lets BeginInvoke callbacks and timer ticks run on this
                // thread while the test waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
