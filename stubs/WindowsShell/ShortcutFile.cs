/*
 * Stand-in for the Windows shell link (.lnk) file, shared by the IWshRuntimeLibrary stand-in that
 * writes shortcuts and the Shell32 stand-in that reads them. The binary Windows format is not
 * used: a shortcut here is a plain UTF-8 text file,
 *
 *     [Shortcut]
 *     TargetPath=C:\Apps\writer.exe
 *     Arguments=-new
 *     WorkingDirectory=C:\Apps
 *     Description=Text editor
 *     IconLocation=C:\Users\u\AppData\Roaming\App\Icons\ICO_7.ico
 *     WindowStyle=1
 *
 * with "%", carriage return and line feed in a value written as %25, %0D and %0A, so every value
 * stays on its line. A file whose first line is not [Shortcut] is not a shortcut.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace WindowsShell
{
    internal sealed class ShortcutFile
    {
        private const string Header = "[Shortcut]";

        public string TargetPath = "";
        public string Arguments = "";
        public string WorkingDirectory = "";
        public string Description = "";
        public string IconLocation = "";
        public int WindowStyle = 1;

        public void Save(string path)
        {
            StringBuilder text = new StringBuilder();
            text.Append(Header).Append("\r\n");
            AppendValue(text, "TargetPath", TargetPath);
            AppendValue(text, "Arguments", Arguments);
            AppendValue(text, "WorkingDirectory", WorkingDirectory);
            AppendValue(text, "Description", Description);
            AppendValue(text, "IconLocation", IconLocation);
            AppendValue(text, "WindowStyle", WindowStyle.ToString(CultureInfo.InvariantCulture));
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>True when path is a file in this format.</summary>
        public static bool IsShortcut(string path)
        {
            if (!File.Exists(path)) return false;
            using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
            {
                return reader.ReadLine() == Header;
            }
        }

        /// <summary>The shortcut stored at path, or null when path is not a shortcut.</summary>
        public static ShortcutFile Load(string path)
        {
            if (!IsShortcut(path)) return null;
            ShortcutFile shortcut = new ShortcutFile();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string value = Unescape(line.Substring(eq + 1));
                switch (line.Substring(0, eq))
                {
                    case "TargetPath": shortcut.TargetPath = value; break;
                    case "Arguments": shortcut.Arguments = value; break;
                    case "WorkingDirectory": shortcut.WorkingDirectory = value; break;
                    case "Description": shortcut.Description = value; break;
                    case "IconLocation": shortcut.IconLocation = value; break;
                    case "WindowStyle":
                        int style;
                        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out style)) shortcut.WindowStyle = style;
                        break;
                }
            }
            return shortcut;
        }

        private static void AppendValue(StringBuilder text, string key, string value)
        {
            string escaped = (value ?? "").Replace("%", "%25").Replace("\r", "%0D").Replace("\n", "%0A");
            text.Append(key).Append('=').Append(escaped).Append("\r\n");
        }

        private static string Unescape(string value)
        {
            StringBuilder plain = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '%' && i + 2 < value.Length)
                {
                    string code = value.Substring(i + 1, 2);
                    if (code == "25") { plain.Append('%'); i += 2; continue; }
                    if (code == "0D") { plain.Append('\r'); i += 2; continue; }
                    if (code == "0A") { plain.Append('\n'); i += 2; continue; }
                }
                plain.Append(value[i]);
            }
            return plain.ToString();
        }
    }
}
