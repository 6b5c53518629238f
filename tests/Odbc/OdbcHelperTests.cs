using System;
using System.IO;
using Xunit;

// The ODBC helper process's job (ODBC_RUN_64/32 → ODBCEXE.ExeByParam), as the console starts it.
[Collection("Message boxes")]
public class OdbcHelperTests
{
    [Fact]
    public void ExeByParam_RefusesARequestWithoutDriverAndWritesNothing()
    {
        string temp = Path.Combine(TestFolders.New(), "result.txt");
        File.Create(temp).Close();

        var shown = MessageBoxes.Run(() => ODBCEXE.ExeByParam(64, new[] { "Request=1", "Attributes=DSN=x", "TempFile=" + temp }));

        Assert.Equal(new[] { "Empty request" }, shown);
        Assert.Equal("", File.ReadAllText(temp));
    }

    [Fact]
    public void ExeByParam_HandsTheRequestToTheOdbcInstallerAndWritesItsAnswer()
    {
        string temp = Path.Combine(TestFolders.New(), "result.txt");
        File.Create(temp).Close();

        // unixODBC's installer (the dllmap in Garnelix.dll.config) hands the request to the ConfigDSN
        // entry of the SQLite3 driver's setup library, which has none ("General installer error"): False.
        var shown = MessageBoxes.Run(() => ODBCEXE.ExeByParam(64, new[] { "Request=" + (int)RequestFlags.ODBC_ADD_DSN, "Driver=SQLite3", "Attributes=DSN=brinerio-test", "TempFile=" + temp }));

        Assert.Empty(shown);
        Assert.Equal("False", File.ReadAllText(temp));
    }
}
