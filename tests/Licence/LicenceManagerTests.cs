/*
 * Drives the licence manager's form and the theme helper by reflection. RunForm makes the form
 * inside MessageBoxes.Run, points its path box at a fresh temp folder, runs the steps, then calls
 * the close handler and disposes the form. The texts of the message boxes raised along the way
 * come back in the order they appeared, and each test compares that list. Member, Set and Click
 * reach private fields and handlers by name, so renaming them in the form breaks these tests only
 * at run time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The licence manager's jobs through its own form (FormLicense: Save, Read and the checks before them),
// and the theme its window takes.
[Collection("Message boxes")]
public class LicenceManagerTests
{
    [Fact]
    public void SaveIsRefusedWithoutASigningKey_AndReadTakesOnlyASignedLicence()
    {
        string folder = TestFolders.New();
        string licence = Path.Combine(folder, "license.lic");
        var shown = RunForm(folder, form =>
        {
            Click(form, "buttonLicSave_Click");                       // no customer name
            Set(form, "textBoxLicName", "Acme");
            Click(form, "buttonLicSave_Click");                       // no signing key in this build
            Assert.False(File.Exists(licence));
            Click(form, "buttonLicRead_Click");                       // nothing there

            File.WriteAllText(licence, LicenseSigning.ComposePayload("Acme", DateTime.Today.AddYears(1), "BrineRio"));
            Click(form, "buttonLicRead_Click");                       // unsigned
            File.WriteAllText(licence, LicenseSigning.ComposeFile(LicenseSigning.ComposePayload("Acme", DateTime.Today.AddYears(1), "BrineRio"), new byte[256]));
            Click(form, "buttonLicRead_Click");                       // signed by no accepted key
        });
        // One text per click, in click order; the three reads give the same message, so the list
        // alone cannot tell which check refused each file.
        Assert.Equal(new[] { "You need to enter a customer name", "Unable to write license file",
            "Unable to get name from license file", "Unable to get name from license file", "Unable to get name from license file" }, shown);
    }

    [Fact]
    public void SaveRefusesADateThatDoesNotExist()
    {
        string folder = TestFolders.New();
        var shown = RunForm(folder, form =>
        {
            // The name is filled in so that the date is the only check left to fail.
            Set(form, "textBoxLicName", "Acme");
            ((NumericUpDown)Member(form, "numericUpDownMonth")).Value = 2;
            ((NumericUpDown)Member(form, "numericUpDownDay")).Value = 31;
            Click(form, "buttonLicSave_Click");
        });
        // February 31 passes the numeric boxes' own limits but is no real date.
        Assert.Equal(new[] { "Unable to write license file, invalid date format" }, shown);
    }

    // Builds the form as Program.Main does, on the folder given, runs the steps and closes it the
    // way its window does (FormClosed removes the log folder it made beside the program).
    static System.Collections.Generic.List<string> RunForm(string folder, Action<Form> steps)
    {
        return MessageBoxes.Run(() =>
        {
            // The form is found by its name in the LicenseManager assembly and made with its
            // parameterless constructor.
            Form form = (Form)Activator.CreateInstance(Type.GetType("FormLicense, LicenseManager"));
            Set(form, "textBoxLicPath", folder);
            try { steps(form); }
            finally
            {
                // Inside finally, so the close handler's cleanup runs even when a step's assertion
                // throws; its event args are passed as null.
                form.GetType().GetMethod("FormLicense_FormClosed", Flags).Invoke(form, new object[] { form, null });
                form.Dispose();
            }
        });
    }

    /// <summary>
    /// NonPublic is needed for the designer's private fields and the handlers; without Static, only
    /// instance members are found.
    /// </summary>
    const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    static object Member(Form form, string name) { return form.GetType().GetField(name, Flags).GetValue(form); }
    static void Set(Form form, string name, string text) { ((Control)Member(form, name)).Text = text; }
    /// <summary>
    /// The form stands in as the sender.
    /// </summary>
    static void Click(Form form, string handler) { form.GetType().GetMethod(handler, Flags).Invoke(form, new object[] { form, EventArgs.Empty }); }

    [Fact]
    public void Theme_ColoursTheFormKeepsSetColoursAndFillsTheCombo()
    {
        // The log goes to a fresh temp folder.
        var log = new LogWriter(Path.Combine(TestFolders.New(), "Logs"), "theme.log", "T");
        using (var form = new Form())
        {
            var text = new TextBox();
            var warning = new Label { ForeColor = Color.Red };
            var combo = new ComboBox();
            form.Controls.Add(text);
            form.Controls.Add(warning);

            // An empty theme name gives the system colours and "Default" in the combo.
            ThemeModeWinForms.LoadThemeToWinForm(log, "", combo, form);
            Assert.Equal(SystemColors.Control, form.BackColor);
            Assert.Equal("Default", combo.Text);

            // Lower-case "dark" is still taken, and the combo shows it as "Dark".
            ThemeModeWinForms.LoadThemeToWinForm(log, "dark", combo, form);
            Assert.Equal("Dark", combo.Text);
            Assert.False(form.BackColor.IsSystemColor);
            // The text box gets a colour of its own, apart from the form's.
            Assert.NotEqual(form.BackColor, text.BackColor);
            Assert.False(text.BackColor.IsSystemColor);
            Assert.Equal(Color.Red, warning.ForeColor);
        }
    }
}
