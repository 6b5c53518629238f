using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The licence manager's jobs on the library side: the licence file it saves and reads, and the
// theme its window takes. FormLicense itself is not driven: touching the type runs its static
// Whitelabel/LogWriter set-up, which needs an entry assembly (there is none inside the test
// runner's AppDomain), and every branch of its Save handler ends in a modal message box.
public class LicenceManagerTests
{
    [Fact]
    public void Save_IsRefusedWithoutASigningKey_SoReadFindsNoLicence()
    {
        string dir = TestFolders.New();
        // The path as the form builds it from its folder box.
        string path = Path.Combine(dir, "license.lic");
        var log = new LogWriter(Path.Combine(dir, "Logs"), "licenseConsole.log", "LIC");

        var refused = Assert.Throws<InvalidOperationException>(() => LicenseHelper.writeLicense(path, "Acme", new DateTime(2030, 1, 31), log));
        Assert.Contains("no licence signing key", refused.Message);
        Assert.False(File.Exists(path));

        Assert.Null(LicenseHelper.readCustomerNameLicense(path));
        Assert.ThrowsAny<IOException>(() => LicenseHelper.readDueDateLicense(path));
    }

    [Fact]
    public void UnsignedOrAlteredFile_IsReadAsNoLicence()
    {
        string path = Path.Combine(TestFolders.New(), "license.lic");
        string payload = LicenseSigning.ComposePayload("Acme", DateTime.Today.AddYears(1), "BrineRio");

        File.WriteAllText(path, payload);
        Assert.Null(LicenseHelper.readCustomerNameLicense(path));
        Assert.Contains("not in the signed format", Assert.Throws<InvalidDataException>(() => LicenseHelper.readDueDateLicense(path)).Message);

        // Signed layout, but the signature is no accepted key's.
        File.WriteAllText(path, LicenseSigning.ComposeFile(payload, new byte[256]));
        Assert.Null(LicenseHelper.readCustomerNameLicense(path));
        Assert.Contains("does not match", Assert.Throws<InvalidDataException>(() => LicenseHelper.readDueDateLicense(path)).Message);
    }

    [Fact]
    public void Theme_ColoursTheFormKeepsSetColoursAndFillsTheCombo()
    {
        var log = new LogWriter(Path.Combine(TestFolders.New(), "Logs"), "theme.log", "T");
        using (var form = new Form())
        {
            var text = new TextBox();
            var warning = new Label { ForeColor = Color.Red };
            var combo = new ComboBox();
            form.Controls.Add(text);
            form.Controls.Add(warning);

            ThemeModeWinForms.LoadThemeToWinForm(log, "", combo, form);
            Assert.Equal(SystemColors.Control, form.BackColor);
            Assert.Equal("Default", combo.Text);

            ThemeModeWinForms.LoadThemeToWinForm(log, "dark", combo, form);
            Assert.Equal("Dark", combo.Text);
            Assert.False(form.BackColor.IsSystemColor);
            Assert.NotEqual(form.BackColor, text.BackColor);
            Assert.False(text.BackColor.IsSystemColor);
            Assert.Equal(Color.Red, warning.ForeColor);
        }
    }
}
