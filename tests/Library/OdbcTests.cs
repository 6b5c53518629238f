/*
 * Tests the ODBC helpers: ODBCDSN snapshots, whose ToString text is what comparisons rest on;
 * ODBC_TOOLS.GetAllDifferencesODBC, which picks out a DSN added between two snapshots; and
 * RegistryHelperTOOLS, which exports a registry key as .reg text and imports such files back. The
 * registry tests work under a HKEY_CURRENT_USER subkey named with a fresh GUID and delete that
 * whole tree in finally, so runs cannot collide or leave keys behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

// The ODBC side of the console: DSN snapshots compared by text, and DSN keys carried as .reg text.
public class OdbcTests
{
    /// <summary>
    /// Fixes the first and third arguments to "SQL Server" so each test varies only the DSN name
    /// and the two parallel arrays, where names[i] pairs with values[i].
    /// </summary>
    private static ODBCDSN Dsn(string name, string[] names, string[] values)
    {
        return ODBCDSN.ParseForODBCDSN("SQL Server", name, "SQL Server", names, values);
    }

    [Fact]
    public void ODBCDSN_SameDataGivesSameText_AnyChangeGivesAnother()
    {
        ODBCDSN sales = Dsn("Sales", new[] { "Server", "Database" }, new[] { "db1", "sales" });
        Assert.Equal("Sales", sales.GetDSNName());
        Assert.Equal("SQL Server", sales.GetDSNDriverName());

        // The registry may list the same values in another order.
        Assert.Equal(sales.ToString(), Dsn("Sales", new[] { "Database", "Server" }, new[] { "sales", "db1" }).ToString());
        // Changing one value, or the DSN name alone, must change the text, since equal text is
        // taken to mean an unchanged DSN.
        Assert.NotEqual(sales.ToString(), Dsn("Sales", new[] { "Server", "Database" }, new[] { "db2", "sales" }).ToString());
        Assert.NotEqual(sales.ToString(), Dsn("Sales2", new[] { "Server", "Database" }, new[] { "db1", "sales" }).ToString());
        // One value that looks like two must not pass for them.
        Assert.NotEqual(sales.ToString(), Dsn("Sales", new[] { "Database" }, new[] { "sales\"; \"Server\"=\"db1" }).ToString());
    }

    [Fact]
    public void GetAllDifferencesODBC_FindsTheNewDsn()
    {
        var before = new List<ODBCDSN> { Dsn("Sales", new[] { "Server" }, new[] { "db1" }) };
        var after = new List<ODBCDSN> { Dsn("Sales", new[] { "Server" }, new[] { "db1" }), Dsn("Stock", new[] { "Server" }, new[] { "db1" }) };

        // The first list is the earlier snapshot and the second the later one; the single result
        // is the DSN only the later one holds.
        List<ODBCDSN> diff = ODBC_TOOLS.GetAllDifferencesODBC(before, after);

        Assert.Single(diff);
        Assert.Equal("Stock", diff[0].GetDSNName());
    }

    [Fact]
    public void RegistryHelperTOOLS_ExportThenImport_RestoresEveryValue()
    {
        // A GUID in "N" format (32 hex digits, no dashes) gives each run its own key, so parallel
        // or aborted runs cannot clash.
        string testRoot = @"Software\BrineRioTests-" + Guid.NewGuid().ToString("N");
        string keyPath = testRoot + @"\ODBC.INI\Sales";
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                // The empty name sets the key's default value, which the export must carry too.
                key.SetValue("", "default");
                // Each value tests part of the .reg encoding: embedded quotes and backslashes, a
                // CRLF inside a string, an unexpanded variable in an ExpandString, a negative
                // DWord, a 64-bit QWord, bytes including 0 and 0xff, a multi-string, and a subkey
                // with its own value.
                key.SetValue("Driver", "C:\\Windows\\system32\\\"odbc\".dll", RegistryValueKind.String);
                key.SetValue("Lines", "one\r\ntwo", RegistryValueKind.String);
                key.SetValue("Path", "%TEMP%\\sales", RegistryValueKind.ExpandString);
                key.SetValue("Timeout", -2, RegistryValueKind.DWord);
                key.SetValue("Big", 0x1122334455667788L, RegistryValueKind.QWord);
                key.SetValue("ReadOnly", new byte[] { 0, 1, 0xff }, RegistryValueKind.Binary);
                key.SetValue("Hosts", new[] { "a", "b" }, RegistryValueKind.MultiString);
                using (RegistryKey sub = key.CreateSubKey("Options")) sub.SetValue("Mode", 1, RegistryValueKind.DWord);
            }
            // The export is the baseline; deleting the key before importing means the reimport
            // must rebuild everything from the file alone.
            string exported = RegistryHelperTOOLS.ExportRegToString(@"HKEY_CURRENT_USER\" + keyPath);
            Registry.CurrentUser.DeleteSubKeyTree(keyPath);

            string file = Path.Combine(TestFolders.New(), "sales.reg");
            File.WriteAllText(file, exported);
            Assert.True(RegistryHelperTOOLS.importRegistryFile(file));

            // The registry may enumerate the values in another order.
            string reexported = RegistryHelperTOOLS.ExportRegToString(@"HKEY_CURRENT_USER\" + keyPath);
            // Lines are sorted before comparing because value order may differ; splitting on '\n'
            // leaves any '\r' on each line, which is the same on both sides.
            Assert.Equal(exported.Split('\n').OrderBy(l => l), reexported.Split('\n').OrderBy(l => l));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Path"));
                // DoNotExpandEnvironmentNames returns the raw %TEMP% text; without it GetValue
                // would expand the variable and the comparison would fail.
                Assert.Equal("%TEMP%\\sales", key.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal("one\r\ntwo", key.GetValue("Lines"));
                // -2 stored as a DWord comes back as the int -2, so the sign survives export and
                // import.
                Assert.Equal(-2, key.GetValue("Timeout"));
                Assert.Equal(new[] { "a", "b" }, (string[])key.GetValue("Hosts"));
                Assert.Equal(new byte[] { 0, 1, 0xff }, (byte[])key.GetValue("ReadOnly"));
            }
        }
        finally
        {
            // Passing false for throwOnMissingSubKey keeps cleanup quiet when an earlier step
            // failed before the key was made.
            Registry.CurrentUser.DeleteSubKeyTree(testRoot, false);
        }
    }

    [Fact]
    public void RegistryHelperTOOLS_ImportReadsRegeditFilesAndRefusesOtherText()
    {
        string testRoot = @"Software\BrineRioTests-" + Guid.NewGuid().ToString("N");
        string dir = TestFolders.New();
        try
        {
            // Old exists to be deleted by the file's "[-...]" section; Keep holds Gone to be
            // removed by a "=-" line.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(testRoot + @"\Old")) key.SetValue("x", "1");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(testRoot + @"\Keep")) key.SetValue("Gone", "1");

            // As regedit writes it: UTF-16 with a byte order mark, a hex line wrapped with '\'.
            string root = @"HKEY_CURRENT_USER\" + testRoot;
            // The text covers a key deletion, a value deletion, a hex(7) multi-string split over
            // two lines by a trailing backslash, and a dword value.
            string regedit = "Windows Registry Editor Version 5.00\r\n\r\n[-" + root + "\\Old]\r\n\r\n[" + root + "\\Keep]\r\n"
                + "\"Gone\"=-\r\n\"Hosts\"=hex(7):61,00,00,00,\\\r\n  62,00,00,00,00,00\r\n\"Port\"=dword:00000599\r\n";
            string file = Path.Combine(dir, "regedit.reg");
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark, so the importer
            // has to detect the encoding rather than assume UTF-8.
            File.WriteAllText(file, regedit, Encoding.Unicode);
            Assert.True(RegistryHelperTOOLS.importRegistryFile(file));

            Assert.Null(Registry.CurrentUser.OpenSubKey(testRoot + @"\Old"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(testRoot + @"\Keep"))
            {
                Assert.Null(key.GetValue("Gone"));
                Assert.Equal(new[] { "a", "b" }, (string[])key.GetValue("Hosts"));
                // dword values are hexadecimal, so 00000599 must land as 0x599, not as 599.
                Assert.Equal(0x599, key.GetValue("Port"));
            }

            // Not .reg text, or a line that cannot be read: false, and nothing is written.
            string bad = Path.Combine(dir, "bad.reg");
            // No header line: the file is refused even though its key and value lines would parse.
            File.WriteAllText(bad, "[" + root + "\\New]\r\n\"a\"=\"1\"\r\n");
            Assert.False(RegistryHelperTOOLS.importRegistryFile(bad));
            // A valid header with one unreadable dword fails the import as a whole; the check
            // below shows the New key named by the earlier valid lines was not created either.
            File.WriteAllText(bad, "Windows Registry Editor Version 5.00\r\n\r\n[" + root + "\\New]\r\n\"a\"=\"1\"\r\n\"b\"=dword:xyz\r\n");
            Assert.False(RegistryHelperTOOLS.importRegistryFile(bad));
            Assert.Null(Registry.CurrentUser.OpenSubKey(testRoot + @"\New"));
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(testRoot, false);
        }
    }
}
