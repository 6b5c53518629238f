/*
 * The licence data the logon agent keeps after its check: licenseCheck fills the customer and the
 * due date from license.lic, and runVdipuser passes all three fields on to the user-side profiler
 * in its encrypted parameter file.
 */

/// <summary>
/// Licence data of the current logon. dueDate is the due date as short date text, as written by
/// licenseCheck. copyright is passed on as it is; nothing in the agent sets it.
/// </summary>
public class LicenseInfo
{
    public string customerName;
    public string dueDate;
    public string copyright;
}
