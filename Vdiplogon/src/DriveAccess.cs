/*
 * Collects the local drives one user may not see or open, and gives them as the bit masks of the
 * Explorer policies that RegistryHelper.setHideDrive (NoDrives) and setBlockDrive (NoViewOnDrive)
 * write: drive A is bit 0, B bit 1, and so on up to Z, bit 25.
 */

/// <summary>
/// Two masks built up letter by letter. Adding a letter twice leaves the mask unchanged.
/// </summary>
public class DriveAccess
{
    private int hide_ = 0;
    private int block_ = 0;

    /// <summary>Adds a drive to hide from Explorer.</summary>
    public void AddHide(string letter)
    {
        hide_ |= DriveBit(letter);
    }

    /// <summary>Adds a drive whose content may not be opened.</summary>
    public void AddBlock(string letter)
    {
        block_ |= DriveBit(letter);
    }

    /// <summary>Mask of the drives to hide (NoDrives).</summary>
    public int GetHide()
    {
        return hide_;
    }

    /// <summary>Mask of the drives to block (NoViewOnDrive).</summary>
    public int GetBlock()
    {
        return block_;
    }

    // "d", "D" and "D:" all give bit 3. Text that does not start with a letter from A to Z names no
    // drive and gives 0, so it adds nothing to a mask.
    private static int DriveBit(string letter)
    {
        if (string.IsNullOrWhiteSpace(letter)) return 0;
        char drive = char.ToUpperInvariant(letter.Trim()[0]);
        if (drive < 'A' || drive > 'Z') return 0;
        return 1 << (drive - 'A');
    }
}
