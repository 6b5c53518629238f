/*
 * Turns an image file (a .png as StartMenu writes it) into a .ico holding one square image of the
 * requested size, for a shortcut's icon. The image is drawn onto a transparent size x size canvas,
 * either stretched to fill it or, keeping its aspect ratio, scaled to fit and centred. The canvas
 * is stored as a 32-bit icon image (BITMAPINFOHEADER, colour rows, AND mask), the form every icon
 * reader understands.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

public static class PngIconConverter
{
    /// <summary>
    /// Writes icoPath (replacing any file there) from the image at pngPath, size pixels square.
    /// A size outside 1..256, which the icon format cannot hold, or an unreadable image throws.
    /// </summary>
    public static void Convert(string pngPath, string icoPath, int size, bool keepAspectRatio)
    {
        if (size < 1 || size > 256) throw new ArgumentOutOfRangeException("size", size, "An icon image is 1 to 256 pixels wide.");

        using (Bitmap canvas = new Bitmap(size, size, PixelFormat.Format32bppArgb))
        {
            // The source is read through a memory copy so the .png is not held open.
            using (MemoryStream pngBytes = new MemoryStream(File.ReadAllBytes(pngPath)))
            using (Image source = Image.FromStream(pngBytes))
            using (Graphics g = Graphics.FromImage(canvas))
            {
                int width = size;
                int height = size;
                if (keepAspectRatio)
                {
                    // The longer side fills the canvas; e.g. 40 x 20 into 32 gives 32 x 16, drawn
                    // 8 pixels from the top.
                    double scale = Math.Min((double)size / source.Width, (double)size / source.Height);
                    width = Math.Max(1, (int)Math.Round(source.Width * scale));
                    height = Math.Max(1, (int)Math.Round(source.Height * scale));
                }
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, new Rectangle((size - width) / 2, (size - height) / 2, width, height));
            }

            File.WriteAllBytes(icoPath, IconFile(canvas));
        }
    }

    /// <summary>
    /// ICONDIR (6 bytes) and one ICONDIRENTRY (16 bytes), then the image: a BITMAPINFOHEADER whose
    /// height counts the colour rows and the mask rows together, the 32-bit BGRA rows bottom-up,
    /// and the 1-bit AND mask rows bottom-up (each padded to 4 bytes), set where a pixel is fully
    /// transparent.
    /// </summary>
    private static byte[] IconFile(Bitmap canvas)
    {
        int size = canvas.Width;
        int colourRowBytes = size * 4;
        int maskRowBytes = ((size + 31) / 32) * 4;
        int imageBytes = 40 + colourRowBytes * size + maskRowBytes * size;

        byte[] argb = new byte[colourRowBytes * size];
        BitmapData data = canvas.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (int y = 0; y < size; y++)
            {
                Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), argb, y * colourRowBytes, colourRowBytes);
            }
        }
        finally
        {
            canvas.UnlockBits(data);
        }

        using (MemoryStream ico = new MemoryStream())
        using (BinaryWriter w = new BinaryWriter(ico))
        {
            w.Write((short)0);                       // reserved
            w.Write((short)1);                       // type: icon
            w.Write((short)1);                       // image count
            w.Write((byte)(size == 256 ? 0 : size)); // width, 0 meaning 256
            w.Write((byte)(size == 256 ? 0 : size)); // height
            w.Write((byte)0);                        // palette colours: none
            w.Write((byte)0);                        // reserved
            w.Write((short)1);                       // colour planes
            w.Write((short)32);                      // bits per pixel
            w.Write(imageBytes);                     // image size
            w.Write(22);                             // image offset

            w.Write(40);                             // BITMAPINFOHEADER size
            w.Write(size);                           // width
            w.Write(size * 2);                       // height: colour rows + mask rows
            w.Write((short)1);                       // planes
            w.Write((short)32);                      // bits per pixel
            w.Write(0);                              // no compression
            w.Write(imageBytes - 40);                // image data size
            w.Write(0);                              // horizontal resolution
            w.Write(0);                              // vertical resolution
            w.Write(0);                              // palette colours used
            w.Write(0);                              // important colours

            // Format32bppArgb lies in memory as B, G, R, A, which is the icon's pixel order.
            for (int y = size - 1; y >= 0; y--)
            {
                w.Write(argb, y * colourRowBytes, colourRowBytes);
            }
            for (int y = size - 1; y >= 0; y--)
            {
                byte[] maskRow = new byte[maskRowBytes];
                for (int x = 0; x < size; x++)
                {
                    if (argb[y * colourRowBytes + x * 4 + 3] == 0) maskRow[x / 8] |= (byte)(0x80 >> (x % 8));
                }
                w.Write(maskRow);
            }
            w.Flush();
            return ico.ToArray();
        }
    }
}
