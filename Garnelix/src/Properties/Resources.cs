/*
 * The library's built-in pictures, as the raw bytes of the embedded files. Callers turn them into
 * pictures themselves, e.g. (Bitmap)new ImageConverter().ConvertFrom(Resources.OpenFolder), or
 * new Icon(new MemoryStream(Resources.ico_default_48)) for the icon.
 */
using System.IO;

namespace Garnelix.Properties
{
    public static class Resources
    {
        /// <summary>
        /// The default program icon (16, 32 and 48 px), the same file Whitelabel names when its
        /// configuration gives no icon.
        /// </summary>
        public static byte[] ico_default_48
        {
            get { return read(AssemblyPositions.getAssemblyIcoPath(), "ico.default_48.ico"); }
        }

        /// <summary>
        /// The folder picture (PNG) the console shows for menu folders.
        /// </summary>
        public static byte[] OpenFolder
        {
            get { return read(AssemblyPositions.getAssemblyImagesPath(), "OpenFolder.png"); }
        }

        /// <summary>
        /// Copies the embedded file into a new array on each call, so a caller may keep or change
        /// what it gets. A file missing from the build throws here.
        /// </summary>
        private static byte[] read(string prefix, string name)
        {
            using (Stream stream = AssemblyPositions.getLibraryResourceStream(prefix, name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Embedded resource not found: " + prefix + "." + name);
                }
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
