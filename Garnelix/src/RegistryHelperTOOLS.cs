/*
 * Registry keys as .reg text ("Windows Registry Editor Version 5.00") and back, on
 * Microsoft.Win32.Registry rather than regedit.exe, so it runs wherever that registry does (Mono's
 * file registry too). The console stores a DSN's key as the text ExportRegToString gives (the ODBC
 * grid's connection string) and ODBCManager.CreateDSNCurrentUserByFileReg writes it back through
 * importRegistryFile, so export then import restores every value with its kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

/// <summary>
/// Export of a registry key to .reg text and import of a .reg file. Values of the kinds REG_SZ,
/// REG_EXPAND_SZ, REG_DWORD, REG_QWORD, REG_BINARY and REG_MULTI_SZ are carried.
/// </summary>
public static class RegistryHelperTOOLS
{
    private const string Header = "Windows Registry Editor Version 5.00";
    private const string NewLine = "\r\n";

    /// <summary>
    /// Imports a .reg file the way "regedit /s" does: each [key] is created, each value set with
    /// its kind, a [-key] section deletes the key with its subkeys and "name"=- deletes a value.
    /// Continued hex lines and UTF-16 files, as regedit writes them, are read. The whole file is
    /// read first, so a file that is not .reg text, or has a line that cannot be read, changes
    /// nothing and gives false; false also when a write fails, true once everything is written.
    /// </summary>
    public static bool importRegistryFile(string path)
    {
        try
        {
            List<Action> writes = ReadRegText(File.ReadAllText(path));
            foreach (Action write in writes)
            {
                write();
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the key, e.g. "HKEY_CURRENT_USER\Software\ODBC\ODBC.INI\Sales", with its values and
    /// subkeys as .reg text, as "regedit /e" would write it. REG_EXPAND_SZ values keep their
    /// %VARIABLES%. Throws ArgumentException when the key does not exist.
    /// </summary>
    public static string ExportRegToString(string key)
    {
        string fullPath = key.Trim().TrimEnd('\\');
        string subKeyPath;
        RegistryKey root = OpenRoot(fullPath, out subKeyPath);

        using (RegistryKey regKey = root.OpenSubKey(subKeyPath))
        {
            if (regKey == null)
            {
                throw new ArgumentException("The registry key '" + fullPath + "' does not exist.", "key");
            }

            StringBuilder text = new StringBuilder();
            text.Append(Header).Append(NewLine).Append(NewLine);
            AppendKey(text, root.Name + "\\" + subKeyPath, regKey);
            return text.ToString();
        }
    }

    // One section per key, its values first and then each subkey's section, each ended by a blank
    // line.
    private static void AppendKey(StringBuilder text, string keyPath, RegistryKey regKey)
    {
        text.Append('[').Append(keyPath).Append(']').Append(NewLine);
        foreach (string name in regKey.GetValueNames())
        {
            text.Append(name.Length == 0 ? "@" : Quote(name)).Append('=').Append(FormatValue(regKey, name)).Append(NewLine);
        }
        text.Append(NewLine);

        foreach (string subName in regKey.GetSubKeyNames())
        {
            using (RegistryKey subKey = regKey.OpenSubKey(subName))
            {
                if (subKey != null)
                {
                    AppendKey(text, keyPath + "\\" + subName, subKey);
                }
            }
        }
    }

    private static string FormatValue(RegistryKey regKey, string name)
    {
        RegistryValueKind kind = regKey.GetValueKind(name);
        object value = regKey.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);

        switch (kind)
        {
            case RegistryValueKind.String:
                string text = (string)value;
                // A quoted .reg string has no escape for line breaks or nulls: such a text goes as
                // hex(1), the string's UTF-16 bytes.
                if (text.IndexOfAny(new char[] { '\r', '\n', '\0' }) >= 0)
                {
                    return "hex(1):" + Hex(Encoding.Unicode.GetBytes(text + "\0"));
                }
                return Quote(text);
            case RegistryValueKind.ExpandString:
                return "hex(2):" + Hex(Encoding.Unicode.GetBytes((string)value + "\0"));
            case RegistryValueKind.DWord:
                return "dword:" + unchecked((uint)Convert.ToInt32(value)).ToString("x8", CultureInfo.InvariantCulture);
            case RegistryValueKind.QWord:
                return "hex(b):" + Hex(BitConverter.GetBytes(Convert.ToInt64(value)));
            case RegistryValueKind.MultiString:
                // Each string ends with a null and the list with one more.
                string joined = string.Concat(((string[])value).Select(s => s + "\0")) + "\0";
                return "hex(7):" + Hex(Encoding.Unicode.GetBytes(joined));
            case RegistryValueKind.Binary:
                return "hex:" + Hex((byte[])value);
            default:
                throw new NotSupportedException("The registry value '" + name + "' of " + regKey.Name + " is of the kind " + kind + ", which cannot be exported.");
        }
    }

    // Reads the whole text into the writes it asks for, in file order; throws FormatException at
    // the first line it cannot read.
    private static List<Action> ReadRegText(string content)
    {
        List<Action> writes = new List<Action>();
        string[] lines = content.TrimStart('\uFEFF').Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

        int i = 0;
        while (i < lines.Length && lines[i].Trim().Length == 0) i++;
        if (i == lines.Length || lines[i].Trim() != Header)
        {
            throw new FormatException("The text does not start with '" + Header + "'.");
        }
        i++;

        RegistryKey root = null;
        string subKeyPath = null;
        bool deletedKey = false;

        for (; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line.StartsWith(";")) continue;

            if (line.StartsWith("["))
            {
                if (!line.EndsWith("]")) throw new FormatException("Unclosed key line: " + line);
                string keyPath = line.Substring(1, line.Length - 2).Trim();
                deletedKey = keyPath.StartsWith("-");
                if (deletedKey) keyPath = keyPath.Substring(1);

                RegistryKey keyRoot = OpenRoot(keyPath.TrimEnd('\\'), out subKeyPath);
                root = keyRoot;
                string sub = subKeyPath;
                if (deletedKey)
                {
                    writes.Add(() => keyRoot.DeleteSubKeyTree(sub, false));
                }
                else
                {
                    writes.Add(() => keyRoot.CreateSubKey(sub).Close());
                }
                continue;
            }

            // A hex value that regedit wrapped goes on over the lines after it, each but the
            // last ending with a backslash.
            while (line.EndsWith("\\") && i + 1 < lines.Length)
            {
                i++;
                line = line.Substring(0, line.Length - 1) + lines[i].Trim();
            }

            if (root == null) throw new FormatException("A value comes before any key: " + line);
            // Values under a key that is being deleted are not written, as with regedit.
            if (deletedKey) continue;

            int pos = 0;
            string name;
            if (line.StartsWith("@"))
            {
                name = "";
                pos = 1;
            }
            else if (line.StartsWith("\""))
            {
                name = ReadQuoted(line, ref pos);
            }
            else
            {
                throw new FormatException("Not a value line: " + line);
            }

            string rest = line.Substring(pos).TrimStart();
            if (!rest.StartsWith("=")) throw new FormatException("No '=' after the value name: " + line);
            string data = rest.Substring(1).Trim();

            RegistryKey valueRoot = root;
            string valueKeyPath = subKeyPath;
            if (data == "-")
            {
                writes.Add(() =>
                {
                    using (RegistryKey regKey = valueRoot.OpenSubKey(valueKeyPath, true))
                    {
                        if (regKey != null) regKey.DeleteValue(name, false);
                    }
                });
                continue;
            }

            RegistryValueKind kind;
            object value = ParseData(data, out kind);
            writes.Add(() =>
            {
                using (RegistryKey regKey = valueRoot.CreateSubKey(valueKeyPath))
                {
                    regKey.SetValue(name, value, kind);
                }
            });
        }

        return writes;
    }

    // The value part after '=': "text", dword:xxxxxxxx, hex:.., or hex(n):.. with n the kind's
    // number (1 REG_SZ, 2 REG_EXPAND_SZ, 3 REG_BINARY, 4 REG_DWORD, 7 REG_MULTI_SZ, b REG_QWORD).
    private static object ParseData(string data, out RegistryValueKind kind)
    {
        if (data.StartsWith("\""))
        {
            int pos = 0;
            string text = ReadQuoted(data, ref pos);
            if (pos != data.Length) throw new FormatException("Text after the closing quote: " + data);
            kind = RegistryValueKind.String;
            return text;
        }

        if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
        {
            string digits = data.Substring(6).Trim();
            if (digits.Length == 0 || digits.Length > 8) throw new FormatException("Bad dword: " + data);
            kind = RegistryValueKind.DWord;
            return unchecked((int)uint.Parse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }

        if (!data.StartsWith("hex", StringComparison.OrdinalIgnoreCase)) throw new FormatException("Unknown value data: " + data);
        int colon = data.IndexOf(':');
        if (colon < 0) throw new FormatException("No ':' in hex data: " + data);
        string type = data.Substring(3, colon - 3).Trim();
        int typeNumber = 3;
        if (type.Length > 0)
        {
            if (!type.StartsWith("(") || !type.EndsWith(")")) throw new FormatException("Bad hex type: " + data);
            typeNumber = int.Parse(type.Substring(1, type.Length - 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }
        byte[] bytes = data.Substring(colon + 1).Split(',')
            .Select(b => b.Trim()).Where(b => b.Length > 0)
            .Select(b => byte.Parse(b, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)).ToArray();

        switch (typeNumber)
        {
            case 1:
                kind = RegistryValueKind.String;
                return StripOneNull(Utf16(bytes));
            case 2:
                kind = RegistryValueKind.ExpandString;
                return StripOneNull(Utf16(bytes));
            case 3:
                kind = RegistryValueKind.Binary;
                return bytes;
            case 4:
                if (bytes.Length != 4) throw new FormatException("A hex(4) value needs 4 bytes: " + data);
                kind = RegistryValueKind.DWord;
                return BitConverter.ToInt32(bytes, 0);
            case 7:
                // "a\0b\0\0": the last null ends the list, the one before it ends the last string;
                // an empty list is a single null.
                string list = StripOneNull(Utf16(bytes));
                kind = RegistryValueKind.MultiString;
                return list.Length == 0 ? new string[0] : StripOneNull(list).Split('\0');
            case 0xb:
                if (bytes.Length != 8) throw new FormatException("A hex(b) value needs 8 bytes: " + data);
                kind = RegistryValueKind.QWord;
                return BitConverter.ToInt64(bytes, 0);
            default:
                throw new FormatException("Unsupported value kind hex(" + type + "): " + data);
        }
    }

    // HKEY_CURRENT_USER\Software\X gives the current-user root and "Software\X"; a path naming
    // no key below the root is refused.
    private static RegistryKey OpenRoot(string keyPath, out string subKeyPath)
    {
        int separator = keyPath.IndexOf('\\');
        string rootName = separator < 0 ? keyPath : keyPath.Substring(0, separator);
        subKeyPath = separator < 0 ? "" : keyPath.Substring(separator + 1).Trim('\\');
        if (subKeyPath.Length == 0)
        {
            throw new ArgumentException("'" + keyPath + "' names no key below a registry root.", "keyPath");
        }

        switch (rootName.ToUpperInvariant())
        {
            case "HKEY_CURRENT_USER": return Registry.CurrentUser;
            case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
            case "HKEY_USERS": return Registry.Users;
            case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
            case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
            default: throw new ArgumentException("Unknown registry root '" + rootName + "' in '" + keyPath + "'.", "keyPath");
        }
    }

    // A quoted .reg string from line[pos] on; a backslash takes the next character as it is.
    // pos ends after the closing quote.
    private static string ReadQuoted(string line, ref int pos)
    {
        StringBuilder text = new StringBuilder();
        for (pos++; pos < line.Length; pos++)
        {
            char c = line[pos];
            if (c == '\\' && pos + 1 < line.Length)
            {
                pos++;
                text.Append(line[pos]);
            }
            else if (c == '"')
            {
                pos++;
                return text.ToString();
            }
            else
            {
                text.Append(c);
            }
        }
        throw new FormatException("Unclosed quote: " + line);
    }

    private static string Quote(string text)
    {
        return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    private static string Hex(byte[] bytes)
    {
        return string.Join(",", bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
    }

    private static string Utf16(byte[] bytes)
    {
        if (bytes.Length % 2 != 0) throw new FormatException("UTF-16 text needs an even number of bytes.");
        return Encoding.Unicode.GetString(bytes);
    }

    private static string StripOneNull(string text)
    {
        return text.EndsWith("\0") ? text.Substring(0, text.Length - 1) : text;
    }
}
