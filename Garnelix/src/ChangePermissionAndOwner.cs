/*
 * Hands a file the logon agent wrote on a user's behalf (StartMenu's shortcut icon under the
 * user's %APPDATA%) over to that user: full control for the user, then the user as owner, through
 * the file's access control list. The agent runs as another account, so without this the file
 * would belong to the agent. A failure, such as an unreadable SID, an owner change the agent's
 * account may not make, or a platform without file ACLs (Mono), is logged and not thrown, so the
 * caller goes on.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

public static class ChangePermissionAndOwner
{
    /// <summary>
    /// Gives the user with the SID string sid full control of the file at path and makes that user
    /// its owner. The rule is saved before the owner is changed, so a refused owner change still
    /// leaves the user with full control.
    /// </summary>
    public static void ConfiguraOwnerXUserProfiler(LogWriter LogWriter, string path, string sid)
    {
        try
        {
            SecurityIdentifier user = new SecurityIdentifier(sid);
            FileInfo file = new FileInfo(path);

            FileSecurity security = file.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow));
            file.SetAccessControl(security);

            security = file.GetAccessControl();
            security.SetOwner(user);
            file.SetAccessControl(security);

            LogWriter.LogWrite("Change owner. '" + path + "' now owned by " + sid + " with full control");
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Change owner. unable to give '" + path + "' to " + sid + ": " + ex.Message);
        }
    }
}
