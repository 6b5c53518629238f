using System.IO;
using Xunit;

// The library's embedded branding and the service state query.
public class BrandingTests
{
    [Fact]
    public void Whitelabel_ReadsTheShippedBranding()
    {
        Whitelabel wl = new Whitelabel();
        Assert.Equal("BrineRio", wl.GetProgramName);
        Assert.Equal("1.0.0", wl.GetVersion);
        Assert.Equal("BrineRio", wl.GetCopyright);
    }

    [Fact]
    public void LibraryResourceStream_FindsTheNamedIconAndTheLogo_AndNullForAnUnknownName()
    {
        Whitelabel wl = new Whitelabel();
        // The icon must parse as a System.Drawing.Icon with a positive width, not merely exist;
        // the logo's resource name is the config name plus ".logo.png".
        using (Stream icon = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyIcoPath(), wl.GetIconName))
        {
            Assert.NotNull(icon);
            Assert.True(new System.Drawing.Icon(icon).Width > 0);
        }
        using (Stream logo = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyImagesPath(), wl.GetConfigName + ".logo.png"))
        {
            Assert.NotNull(logo);
        }
        // A name absent from the icon path gives null, so callers must check the stream before
        // reading it.
        Assert.Null(AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyIcoPath(), "no-such.ico"));
    }

    [Fact]
    public void SystemStatusForm_ResourcesHoldTheWindowIcon()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemStatusForm));
        // "$this.Icon" is the key the WinForms designer uses for a form's own icon.
        Assert.IsType<System.Drawing.Icon>(resources.GetObject("$this.Icon"));
    }
}
