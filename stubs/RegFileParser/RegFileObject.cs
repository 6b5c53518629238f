/*
 * Stand-in for the third-party "Registry Export File (.reg) Parser" (RegFileObject and
 * RegValueObject) that the logon agent's loadRegistryFile was built against; no package that NuGet
 * serves gives this shape or handles deletions, QWORD and multi-string values. Written from that
 * caller: it reads a regedit export ("Windows Registry Editor Version 5.00" or "REGEDIT4") into
 * key path -> value name -> value, with the value text in the form the caller hands on:
 *   "text"          REG_SZ, with \\ and \" unescaped
 *   dword:0000002a  REG_DWORD, as decimal text of the signed 32-bit value ("42"), which is what
 *                   RegistryKey.SetValue converts for RegistryValueKind.DWord
 *   hex:01,02       REG_BINARY, the bytes as comma-separated hex ("01,02")
 *   hex(b):...      REG_QWORD, the bytes as comma-separated hex, lowest byte first
 *   hex(7):...      REG_MULTI_SZ, each string followed by "\r\n"
 *   hex(2):...      REG_EXPAND_SZ, the text without its terminating zero
 *   -               a value to delete: Value "-"
 * A key written "[-HKEY_...]" (a key to delete) keeps its leading "-". The default value "@" has
 * an empty Entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// The values of one .reg file, by key path and then by value name. Key paths and value names are
/// compared ignoring case, as the registry does, so sections of the same key are merged.
/// </summary>
public class RegFileObject
{
    /// <summary>Key path as written between the brackets -> value name ("@" for the default) -> value.</summary>
    public Dictionary<string, Dictionary<string, RegValueObject>> RegValues { get; private set; }

    private static readonly string[] HexTypeNames =
    {
        "REG_NONE", "REG_SZ", "REG_EXPAND_SZ", "REG_BINARY", "REG_DWORD", "REG_DWORD_BIG_ENDIAN", "REG_LINK",
        "REG_MULTI_SZ", "REG_RESOURCE_LIST", "REG_FULL_RESOURCE_DESCRIPTOR", "REG_RESOURCE_REQUIREMENTS_LIST", "REG_QWORD"
    };

    /// <summary>Reads and parses the file; a missing file throws.</summary>
    public RegFileObject(string path)
    {
        RegValues = new Dictionary<string, Dictionary<string, RegValueObject>>(StringComparer.OrdinalIgnoreCase);

        // Byte order marks are honoured (regedit writes UTF-16); a file without one is read in the
        // system code page, as REGEDIT4 files are written.
        string text = File.ReadAllText(path, Encoding.Default);
        // REGEDIT4 stores the strings of hex(2) and hex(7) in the code page, version 5 in UTF-16.
        bool regedit4 = text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith("REGEDIT4", StringComparison.OrdinalIgnoreCase);
        Encoding stringEncoding = regedit4 ? Encoding.Default : Encoding.Unicode;

        Dictionary<string, RegValueObject> currentKey = null;
        foreach (string line in LogicalLines(text))
        {
            if (line.Length == 0 || line.StartsWith(";")) continue;

            if (line.StartsWith("["))
            {
                int close = line.LastIndexOf(']');
                string keyPath = (close > 0 ? line.Substring(1, close - 1) : line.Substring(1)).Trim();
                if (!RegValues.TryGetValue(keyPath, out currentKey))
                {
                    currentKey = new Dictionary<string, RegValueObject>(StringComparer.OrdinalIgnoreCase);
                    RegValues.Add(keyPath, currentKey);
                }
                continue;
            }

            // Values before the first key, and the header line, belong to no key.
            if (currentKey == null) continue;

            string name;
            string data;
            if (!SplitValueLine(line, out name, out data)) continue;

            RegValueObject value = ParseData(data, stringEncoding);
            value.Entry = name == "@" ? "" : name;
            currentKey[name] = value;
        }
    }

    // Joins the lines a trailing backslash continues (long hex data) and trims each result.
    private static IEnumerable<string> LogicalLines(string text)
    {
        StringBuilder pending = new StringBuilder();
        using (StringReader reader = new StringReader(text))
        {
            string raw;
            while ((raw = reader.ReadLine()) != null)
            {
                string part = raw.Trim();
                if (part.EndsWith("\\"))
                {
                    pending.Append(part, 0, part.Length - 1);
                    continue;
                }
                pending.Append(part);
                yield return pending.ToString().Trim('\uFEFF', ' ', '\t');
                pending.Clear();
            }
        }
        if (pending.Length > 0) yield return pending.ToString().Trim();
    }

    // "name"=data or @=data. The name may hold escaped quotes and backslashes.
    private static bool SplitValueLine(string line, out string name, out string data)
    {
        name = null;
        data = null;
        int equals;
        if (line.StartsWith("@"))
        {
            name = "@";
            equals = line.IndexOf('=', 1);
        }
        else if (line.StartsWith("\""))
        {
            int end = ClosingQuote(line, 1);
            if (end < 0) return false;
            name = Unescape(line.Substring(1, end - 1));
            equals = line.IndexOf('=', end + 1);
        }
        else
        {
            return false;
        }
        if (equals < 0) return false;
        data = line.Substring(equals + 1).Trim();
        return true;
    }

    // Index of the quote that closes a string opened before start, skipping escaped characters.
    private static int ClosingQuote(string s, int start)
    {
        for (int i = start; i < s.Length; i++)
        {
            if (s[i] == '\\') { i++; continue; }
            if (s[i] == '"') return i;
        }
        return -1;
    }

    private static string Unescape(string s)
    {
        StringBuilder sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\' && i + 1 < s.Length) i++;
            sb.Append(s[i]);
        }
        return sb.ToString();
    }

    private static RegValueObject ParseData(string data, Encoding stringEncoding)
    {
        RegValueObject value = new RegValueObject();

        if (data == "-")
        {
            value.Type = "";
            value.Value = "-";
            return value;
        }

        if (data.StartsWith("\""))
        {
            int end = ClosingQuote(data, 1);
            value.Type = "REG_SZ";
            value.Value = Unescape(end > 0 ? data.Substring(1, end - 1) : data.Substring(1));
            return value;
        }

        if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
        {
            uint dword = uint.Parse(data.Substring(6).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            value.Type = "REG_DWORD";
            value.Value = unchecked((int)dword).ToString(CultureInfo.InvariantCulture);
            return value;
        }

        if (data.StartsWith("hex", StringComparison.OrdinalIgnoreCase))
        {
            int colon = data.IndexOf(':');
            int kind = 3;
            string typeText = data.Substring(3, colon - 3).Trim();
            if (typeText.Length > 0)
            {
                kind = int.Parse(typeText.Trim('(', ')'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            string hex = data.Substring(colon + 1).Replace(" ", "").Replace("\t", "").Trim(',');
            byte[] bytes = hex.Length == 0 ? new byte[0] : Array.ConvertAll(hex.Split(','), b => Convert.ToByte(b, 16));

            value.Type = kind < HexTypeNames.Length ? HexTypeNames[kind] : "REG_NONE";
            switch (kind)
            {
                case 1:
                case 2:
                    value.Value = stringEncoding.GetString(bytes).TrimEnd('\0');
                    break;
                case 4:
                    value.Value = (bytes.Length >= 4 ? BitConverter.ToInt32(bytes, 0) : 0).ToString(CultureInfo.InvariantCulture);
                    break;
                case 7:
                    // Zero-separated strings closed by an empty one; the caller splits on '\n' and
                    // drops the last character of each piece.
                    StringBuilder multi = new StringBuilder();
                    foreach (string s in stringEncoding.GetString(bytes).TrimEnd('\0').Split('\0'))
                    {
                        multi.Append(s).Append("\r\n");
                    }
                    value.Value = bytes.Length == 0 ? "" : multi.ToString();
                    break;
                default:
                    value.Value = hex;
                    break;
            }
            return value;
        }

        // Anything else is kept as written, under no type the caller acts on.
        value.Type = "";
        value.Value = data;
        return value;
    }
}

/// <summary>One value of a .reg file.</summary>
public class RegValueObject
{
    /// <summary>The value's name; empty for the key's default value.</summary>
    public string Entry { get; set; }

    /// <summary>The data as text, in the form described at the top of this file.</summary>
    public string Value { get; set; }

    /// <summary>"REG_SZ", "REG_DWORD", "REG_QWORD", "REG_MULTI_SZ", "REG_EXPAND_SZ", "REG_BINARY"...; empty for a deletion.</summary>
    public string Type { get; set; }
}
