/*
 * Reads the customer name and the due date out of a license.lic file for the console, the logon
 * agent and the licence manager. Every read goes through LicenseSigning.Verify, so only a licence
 * signed by one of the keys this build accepts gives a name or a date; anything else is no licence
 * to the name reader, and an exception with Verify's reason to the date reader. Writing composes
 * the licence text, but this build holds only the public keys, so it cannot sign and refuses
 * without touching the file.
 */
using System;
using System.IO;

/// <summary>
/// Reads and writes the licence file.
/// </summary>
public static class LicenseHelper
{
    /// <summary>
    /// The customer the licence at <paramref name="path"/> was issued to.
    /// </summary>
    /// <returns>
    /// The customer name, or null when there is no valid licence at the path: no file, or a file
    /// that is not a licence signed by an accepted key (unsigned, altered, foreign key, out of its
    /// key's policy).
    /// </returns>
    public static string readCustomerNameLicense(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        string reason;
        LicenseSigning.SignedLicense licence = LicenseSigning.Verify(File.ReadAllText(path), out reason);
        return licence == null ? null : licence.CustomerName;
    }

    /// <summary>
    /// The last day of the licence at <paramref name="path"/>, at midnight.
    /// </summary>
    /// <exception cref="Exception">
    /// The file cannot be read, or is not a licence signed by an accepted key.
    /// </exception>
    public static DateTime readDueDateLicense(string path)
    {
        return readSigned(path).DueDate;
    }

    /// <summary>
    /// Refuses to write the licence: a licence is taken by the readers only when signed with the
    /// private half of one of LicenseSigning.AcceptedKeys, and that half never ships, so this
    /// build cannot sign. The file at <paramref name="path"/> is left as it is.
    /// </summary>
    /// <exception cref="InvalidOperationException">Always; the message says why.</exception>
    public static void writeLicense(string path, string customerName, DateTime dueDate, LogWriter logWriter)
    {
        // The text the seller's signature has to cover, in the layout the readers check; it is
        // logged so the request can be passed on to whoever signs.
        string payload = LicenseSigning.ComposePayload(customerName, dueDate, "");
        logWriter.LogWrite("License requested for " + path + ": " + payload.Replace('\n', ' ').Trim());

        throw new InvalidOperationException("this build holds no licence signing key, and a licence is only valid when signed by the seller: " + path + " was not written");
    }

    /// <summary>
    /// Reads the whole file and verifies it against the accepted keys.
    /// </summary>
    private static LicenseSigning.SignedLicense readSigned(string path)
    {
        string reason;
        LicenseSigning.SignedLicense licence = LicenseSigning.Verify(File.ReadAllText(path), out reason);
        if (licence == null)
        {
            throw new InvalidDataException("license not valid: " + reason);
        }
        return licence;
    }
}
