/*
 * Stand-in for the third-party icon extractor library (namespace TsudaKageyu: IconExtractor and
 * IconUtil) that the console's application editor (FormApp) uses to take an icon out of a program
 * or an .ico file and to split it into its images. Only the members FormApp calls are here.
 *
 * IconExtractor reads the icon groups of a file without any Windows call: an .ico file is one
 * group; a program or library (PE file) is parsed for its RT_GROUP_ICON / RT_ICON resources, and
 * each group is rebuilt as the bytes of an .ico file. IconUtil works on those .ico bytes: Split
 * makes one Icon per image, GetBitCount reads an image's colour depth, ToBitmap turns an image
 * into a Bitmap keeping its alpha channel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace TsudaKageyu
{
    /// <summary>
    /// The icons of one file, in the order the file lists its icon groups.
    /// </summary>
    public class IconExtractor
    {
        private const int RT_ICON = 3;
        private const int RT_GROUP_ICON = 14;

        private readonly List<byte[]> groups_ = new List<byte[]>();

        public string FileName { get; private set; }

        /// <summary>Number of icons (icon groups) in the file.</summary>
        public int Count { get { return groups_.Count; } }

        /// <summary>
        /// Reads every icon of fileName. Throws when the file cannot be read or holds no icon.
        /// </summary>
        public IconExtractor(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            FileName = fileName;
            byte[] data = File.ReadAllBytes(fileName);

            if (IcoFile.IsIco(data))
            {
                groups_.Add(data);
            }
            else
            {
                ReadPeIcons(data);
            }

            if (groups_.Count == 0)
                throw new ArgumentException("The file holds no icon: " + fileName, "fileName");
        }

        /// <summary>
        /// The icon at index, with all its images.
        /// </summary>
        public Icon GetIcon(int index)
        {
            if (index < 0 || index >= groups_.Count)
                throw new ArgumentOutOfRangeException("index", "The file holds " + groups_.Count + " icon(s).");
            return new Icon(new MemoryStream(groups_[index]));
        }

        // Walks the resource tree of a PE file: type -> name -> language -> data.
        private void ReadPeIcons(byte[] data)
        {
            if (data.Length < 0x40 || data[0] != 'M' || data[1] != 'Z')
                throw new ArgumentException("Not an icon file nor a program: " + FileName);

            int pe = BitConverter.ToInt32(data, 0x3C);
            if (pe <= 0 || pe + 24 > data.Length || BitConverter.ToUInt32(data, pe) != 0x00004550)
                throw new ArgumentException("Not a valid program file: " + FileName);

            int sectionCount = BitConverter.ToUInt16(data, pe + 6);
            int optionalSize = BitConverter.ToUInt16(data, pe + 20);
            int optional = pe + 24;
            ushort magic = BitConverter.ToUInt16(data, optional);
            // The data directories start after the fixed part of the optional header, which is 96
            // bytes for PE32 and 112 for PE32+; the resource directory is entry 2.
            int directories = optional + (magic == 0x20b ? 112 : 96);
            uint resourceRva = BitConverter.ToUInt32(data, directories + 2 * 8);
            if (resourceRva == 0) return;

            int sections = optional + optionalSize;
            Func<uint, int> toOffset = rva =>
            {
                for (int i = 0; i < sectionCount; i++)
                {
                    int s = sections + i * 40;
                    uint virtualSize = BitConverter.ToUInt32(data, s + 8);
                    uint virtualAddress = BitConverter.ToUInt32(data, s + 12);
                    uint rawSize = BitConverter.ToUInt32(data, s + 16);
                    uint rawPointer = BitConverter.ToUInt32(data, s + 20);
                    if (rva >= virtualAddress && rva < virtualAddress + Math.Max(virtualSize, rawSize))
                        return (int)(rva - virtualAddress + rawPointer);
                }
                throw new ArgumentException("Resource address outside every section: " + FileName);
            };

            int root = toOffset(resourceRva);
            Dictionary<int, byte[]> images = new Dictionary<int, byte[]>();
            List<byte[]> groupDirectories = new List<byte[]>();

            foreach (ResourceEntry type in ReadDirectory(data, root, root))
            {
                if (type.IsNamed || !type.IsDirectory) continue;
                if (type.Id != RT_ICON && type.Id != RT_GROUP_ICON) continue;

                foreach (ResourceEntry name in ReadDirectory(data, root, root + type.Offset))
                {
                    byte[] bytes = ReadFirstLanguage(data, root, name, toOffset);
                    if (bytes == null) continue;
                    if (type.Id == RT_ICON)
                    {
                        if (!name.IsNamed && !images.ContainsKey(name.Id)) images[name.Id] = bytes;
                    }
                    else
                    {
                        groupDirectories.Add(bytes);
                    }
                }
            }

            foreach (byte[] group in groupDirectories)
            {
                byte[] ico = BuildIco(group, images);
                if (ico != null) groups_.Add(ico);
            }
        }

        private struct ResourceEntry
        {
            public bool IsNamed;
            public int Id;
            public bool IsDirectory;
            public int Offset;
        }

        private static List<ResourceEntry> ReadDirectory(byte[] data, int root, int directory)
        {
            List<ResourceEntry> entries = new List<ResourceEntry>();
            int count = BitConverter.ToUInt16(data, directory + 12) + BitConverter.ToUInt16(data, directory + 14);
            for (int i = 0; i < count; i++)
            {
                int e = directory + 16 + i * 8;
                uint name = BitConverter.ToUInt32(data, e);
                uint target = BitConverter.ToUInt32(data, e + 4);
                entries.Add(new ResourceEntry
                {
                    IsNamed = (name & 0x80000000) != 0,
                    Id = (int)(name & 0xFFFF),
                    IsDirectory = (target & 0x80000000) != 0,
                    Offset = (int)(target & 0x7FFFFFFF)
                });
            }
            return entries;
        }

        // A name entry points to a language directory; the first language's data is taken.
        private static byte[] ReadFirstLanguage(byte[] data, int root, ResourceEntry name, Func<uint, int> toOffset)
        {
            int dataEntry;
            if (name.IsDirectory)
            {
                List<ResourceEntry> languages = ReadDirectory(data, root, root + name.Offset);
                if (languages.Count == 0 || languages[0].IsDirectory) return null;
                dataEntry = root + languages[0].Offset;
            }
            else
            {
                dataEntry = root + name.Offset;
            }
            uint rva = BitConverter.ToUInt32(data, dataEntry);
            int size = BitConverter.ToInt32(data, dataEntry + 4);
            int offset = toOffset(rva);
            if (size <= 0 || offset < 0 || offset + size > data.Length) return null;
            byte[] bytes = new byte[size];
            Buffer.BlockCopy(data, offset, bytes, 0, size);
            return bytes;
        }

        // A group directory (GRPICONDIR) lists its images by RT_ICON id; the .ico file lists them
        // by offset. Images missing from the file are left out.
        private static byte[] BuildIco(byte[] group, Dictionary<int, byte[]> images)
        {
            if (group.Length < 6) return null;
            int count = BitConverter.ToUInt16(group, 4);
            List<byte[]> entries = new List<byte[]>();
            List<byte[]> bodies = new List<byte[]>();
            for (int i = 0; i < count && 6 + i * 14 + 14 <= group.Length; i++)
            {
                int g = 6 + i * 14;
                int id = BitConverter.ToUInt16(group, g + 12);
                byte[] body;
                if (!images.TryGetValue(id, out body)) continue;
                byte[] entry = new byte[16];
                Buffer.BlockCopy(group, g, entry, 0, 8);          // size, colours, planes, bit count
                Buffer.BlockCopy(BitConverter.GetBytes(body.Length), 0, entry, 8, 4);
                entries.Add(entry);
                bodies.Add(body);
            }
            if (entries.Count == 0) return null;
            return IcoFile.Write(entries, bodies);
        }
    }

    /// <summary>
    /// Operations on the images of an icon.
    /// </summary>
    public static class IconUtil
    {
        /// <summary>
        /// One Icon per image of icon, in the order the icon lists them. An image the runtime
        /// cannot load is left out.
        /// </summary>
        public static Icon[] Split(Icon icon)
        {
            if (icon == null) throw new ArgumentNullException("icon");
            byte[] ico = IcoFile.Bytes(icon);
            List<Icon> split = new List<Icon>();
            int count = BitConverter.ToUInt16(ico, 4);
            for (int i = 0; i < count; i++)
            {
                byte[] entry, body;
                if (!IcoFile.Image(ico, i, out entry, out body)) continue;
                try
                {
                    split.Add(new Icon(new MemoryStream(IcoFile.Write(new List<byte[]> { entry }, new List<byte[]> { body }))));
                }
                catch (Exception)
                {
                    // The image format is not supported by this runtime's Icon.
                }
            }
            return split.ToArray();
        }

        /// <summary>
        /// Bits per pixel of the icon's first image (32 for an image with alpha).
        /// </summary>
        public static int GetBitCount(Icon icon)
        {
            if (icon == null) throw new ArgumentNullException("icon");
            byte[] entry, body;
            if (!IcoFile.Image(IcoFile.Bytes(icon), 0, out entry, out body)) return 0;

            if (IcoFile.IsPng(body))
            {
                // IHDR: bit depth at 24, colour type at 25.
                int depth = body[24];
                switch (body[25])
                {
                    case 2: return depth * 3;
                    case 4: return depth * 2;
                    case 6: return depth * 4;
                    default: return depth;
                }
            }
            if (body.Length >= 16) return BitConverter.ToUInt16(body, 14); // BITMAPINFOHEADER.biBitCount
            return BitConverter.ToUInt16(entry, 6);
        }

        /// <summary>
        /// The icon's first image as a 32-bit ARGB bitmap; a PNG image or a 32-bit image keeps its
        /// transparency as drawn.
        /// </summary>
        public static Bitmap ToBitmap(Icon icon)
        {
            if (icon == null) throw new ArgumentNullException("icon");
            byte[] entry, body;
            if (!IcoFile.Image(IcoFile.Bytes(icon), 0, out entry, out body)) return icon.ToBitmap();

            if (IcoFile.IsPng(body))
            {
                using (MemoryStream png = new MemoryStream(body))
                using (Bitmap decoded = new Bitmap(png))
                {
                    return new Bitmap(decoded);
                }
            }

            if (body.Length >= 40 && BitConverter.ToUInt16(body, 14) == 32)
            {
                int headerSize = BitConverter.ToInt32(body, 0);
                int width = BitConverter.ToInt32(body, 4);
                int height = BitConverter.ToInt32(body, 8) / 2;   // colour rows + mask rows
                if (width > 0 && height > 0 && headerSize + width * height * 4 <= body.Length)
                {
                    Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                    for (int y = 0; y < height; y++)
                    {
                        // Rows are stored bottom-up, each pixel as B, G, R, A.
                        int row = headerSize + (height - 1 - y) * width * 4;
                        for (int x = 0; x < width; x++)
                        {
                            int p = row + x * 4;
                            bitmap.SetPixel(x, y, Color.FromArgb(body[p + 3], body[p + 2], body[p + 1], body[p]));
                        }
                    }
                    return bitmap;
                }
            }
            return icon.ToBitmap();
        }
    }

    /// <summary>
    /// The .ico file layout: ICONDIR (6 bytes), one 16-byte entry per image (the last 4 bytes the
    /// image's offset), then the images.
    /// </summary>
    internal static class IcoFile
    {
        public static bool IsIco(byte[] data)
        {
            return data.Length >= 6 && data[0] == 0 && data[1] == 0 && data[2] == 1 && data[3] == 0
                && BitConverter.ToUInt16(data, 4) > 0;
        }

        public static bool IsPng(byte[] body)
        {
            return body.Length >= 26 && body[0] == 0x89 && body[1] == 'P' && body[2] == 'N' && body[3] == 'G';
        }

        public static byte[] Bytes(Icon icon)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                icon.Save(ms);
                return ms.ToArray();
            }
        }

        // The 16-byte directory entry (offset not yet set) and the bytes of image index.
        public static bool Image(byte[] ico, int index, out byte[] entry, out byte[] body)
        {
            entry = null; body = null;
            if (!IsIco(ico) || index >= BitConverter.ToUInt16(ico, 4)) return false;
            int e = 6 + index * 16;
            if (e + 16 > ico.Length) return false;
            int size = BitConverter.ToInt32(ico, e + 8);
            int offset = BitConverter.ToInt32(ico, e + 12);
            if (size <= 0 || offset < 0 || offset + size > ico.Length) return false;
            entry = new byte[16];
            Buffer.BlockCopy(ico, e, entry, 0, 16);
            body = new byte[size];
            Buffer.BlockCopy(ico, offset, body, 0, size);
            return true;
        }

        public static byte[] Write(List<byte[]> entries, List<byte[]> bodies)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((ushort)0);
                w.Write((ushort)1);
                w.Write((ushort)entries.Count);
                int offset = 6 + entries.Count * 16;
                for (int i = 0; i < entries.Count; i++)
                {
                    w.Write(entries[i], 0, 8);
                    w.Write(bodies[i].Length);
                    w.Write(offset);
                    offset += bodies[i].Length;
                }
                foreach (byte[] body in bodies) w.Write(body);
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
