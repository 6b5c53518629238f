/*
 * The ODBC installer call SQLConfigDataSource, once per bitness. A process can only load drivers of
 * its own bitness and gets the odbccp32.dll of its own bitness, so the 64-bit helper
 * (ODBC_RUN_64.exe) goes through ODBCEXE64 and a 32-bit one through ODBCEXE32 (ODBCEXE.ExeByParam).
 * Strings go as ANSI, the form SQLConfigDataSource takes on Windows and in unixODBC's libodbcinst.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// SQLConfigDataSource for the 64-bit ODBC helper.
/// </summary>
public static class ODBCEXE64
{
    // The attribute list goes as bytes: the API wants "key=value" pairs each ended by a null and the
    // list ended by a second null, and the string marshaller writes a single null (Mono also cuts
    // a string at its first embedded null).
    [DllImport("odbccp32.dll", CharSet = CharSet.Ansi)]
    private static extern bool SQLConfigDataSource(IntPtr hwndParent, int fRequest, string lpszDriver, byte[] lpszAttributes);

    /// <summary>
    /// Adds, configures or removes a data source of the named driver (fRequest is a RequestFlags
    /// value). With a parent window the driver shows its setup dialog. lpszAttributes holds
    /// "key=value" pairs separated by null characters, e.g. "DSN=Sales"; it may be empty.
    /// </summary>
    public static bool SQLConfigDataSource(IntPtr hwndParent, int fRequest, string lpszDriver, string lpszAttributes)
    {
        return SQLConfigDataSource(hwndParent, fRequest, lpszDriver, Encoding.Default.GetBytes((lpszAttributes ?? "") + "\0\0"));
    }
}

/// <summary>
/// SQLConfigDataSource for the 32-bit ODBC helper; see ODBCEXE64.
/// </summary>
public static class ODBCEXE32
{
    [DllImport("odbccp32.dll", CharSet = CharSet.Ansi)]
    private static extern bool SQLConfigDataSource(IntPtr hwndParent, int fRequest, string lpszDriver, byte[] lpszAttributes);

    public static bool SQLConfigDataSource(IntPtr hwndParent, int fRequest, string lpszDriver, string lpszAttributes)
    {
        return SQLConfigDataSource(hwndParent, fRequest, lpszDriver, Encoding.Default.GetBytes((lpszAttributes ?? "") + "\0\0"));
    }
}
