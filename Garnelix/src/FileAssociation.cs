using Microsoft.Win32;

/// <summary>
/// Holds information about a file association
/// </summary>
public class FileAssociation
{
    /// <summary>
    /// Gets or sets the extension.
    /// </summary>
    /// <value>
    /// The extension.
    /// </value>
    public string Extension { get; set; }

    /// <summary>
    /// Gets or sets the prog identifier.
    /// </summary>
    /// <value>
    /// The prog identifier.
    /// </value>
    public string ProgId { get; set; }

    /// <summary>
    /// Gets or sets the type of the file.
    /// </summary>
    /// <value>
    /// The type of the file.
    /// </value>
    public string FileTypeDescription { get; set; }

    /// <summary>
    /// Gets or sets the executable file path.
    /// </summary>
    /// <value>
    /// The executable file path.
    /// </value>
    public string ExecutableFilePath { get; set; }
}
