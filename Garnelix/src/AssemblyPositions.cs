/*
 * Locates the resources embedded in this library. The project file embeds the files of the
 * Resources folder, and the compiler names each one after the root namespace and its folder, e.g.
 * Resources/Ico/ico.default_48.ico becomes Garnelix.Resources.Ico.ico.default_48.ico. The get*Path
 * methods hand out those folder prefixes without a trailing dot; callers add ".name" themselves
 * (Whitelabel) or go through getLibraryResourceStream, which adds it.
 */
using System.IO;
using System.Reflection;

public static class AssemblyPositions
{
    /// <summary>
    /// RootNamespace of Garnelix.csproj followed by the folder that holds the embedded files.
    /// </summary>
    private const string resourcesRoot = "Garnelix.Resources";

    /// <summary>
    /// The library itself, whichever program loaded it: the resources live here, not in the
    /// entry assembly.
    /// </summary>
    public static Assembly getLibraryAssembly()
    {
        return typeof(AssemblyPositions).Assembly;
    }

    /// <summary>
    /// Branding configurations (the .config files Whitelabel reads).
    /// </summary>
    public static string getAssemblyConfigPath()
    {
        return resourcesRoot + ".Config";
    }

    /// <summary>
    /// Program icons (.ico), named by Whitelabel's GetIconName.
    /// </summary>
    public static string getAssemblyIcoPath()
    {
        return resourcesRoot + ".Ico";
    }

    /// <summary>
    /// Logos and other pictures (.png).
    /// </summary>
    public static string getAssemblyImagesPath()
    {
        return resourcesRoot + ".Images";
    }

    /// <summary>
    /// PowerShell scripts (.ps1). None is shipped at present, so lookups under this prefix give
    /// null.
    /// </summary>
    public static string getAssemblyPs1Path()
    {
        return resourcesRoot + ".Ps1";
    }

    /// <summary>
    /// Opens the embedded resource prefix.name, or returns null when the library holds no resource
    /// of that exact (case-sensitive) name.
    /// </summary>
    public static Stream getLibraryResourceStream(string prefix, string name)
    {
        return getLibraryAssembly().GetManifestResourceStream(prefix + "." + name);
    }
}
