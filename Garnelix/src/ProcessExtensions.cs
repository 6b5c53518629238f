/*
 * Starts a program inside a user's session from a service. The logon agent runs as LocalSystem in
 * session 0, so a plain Process.Start would put the user-side profiler on the service desktop and
 * in the system account. StartProcessAsCurrentUser takes the primary token of the user logged on
 * the given session (WTSQueryUserToken, which needs the TCB privilege LocalSystem holds), builds
 * that user's environment block and creates the process as that user on the session's interactive
 * desktop. Every step is a Windows call; where one fails, a Win32Exception names the step and the
 * system's reason, and the caller's catch logs it. Where the Windows libraries are missing, the
 * first call throws DllNotFoundException instead, to the same catch.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Garnelix
{
    public static class ProcessExtensions
    {
        private const uint MaximumAllowed = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const uint CreateUnicodeEnvironment = 0x00000400;
        private const uint CreateNewConsole = 0x00000010;
        private const uint CreateNoWindow = 0x08000000;
        private const int StartfUseShowWindow = 0x00000001;
        private const short SwHide = 0;
        private const short SwShow = 5;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, StringBuilder commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        // The step's name with the system's text for the last error, e.g. "CreateEnvironmentBlock
        // failed: Access is denied."
        private static Win32Exception Failed(string step)
        {
            int error = Marshal.GetLastWin32Error();
            return new Win32Exception(error, step + " failed: " + new Win32Exception(error).Message);
        }

        /// <summary>
        /// Starts appPath as the user logged on sessionId, on that session's desktop, with that
        /// user's environment.
        /// </summary>
        /// <param name="sessionId">The session whose user runs the program.</param>
        /// <param name="appPath">Full path of the program.</param>
        /// <param name="cmdLine">Arguments; the program receives them after its own name.</param>
        /// <param name="workDir">Working directory, or null for the program's default.</param>
        /// <param name="visible">true shows the program's window, false starts it hidden.</param>
        /// <returns>true once the process has been created; a failure throws.</returns>
        public static bool StartProcessAsCurrentUser(uint sessionId, string appPath, string cmdLine, string workDir, bool visible)
        {
            IntPtr sessionToken = IntPtr.Zero;
            IntPtr userToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            PROCESS_INFORMATION processInfo = new PROCESS_INFORMATION();
            try
            {
                if (!WTSQueryUserToken(sessionId, out sessionToken))
                {
                    throw Failed("WTSQueryUserToken for session " + sessionId);
                }

                // A primary token is needed to create a process; the session token is duplicated
                // as one with the same rights.
                if (!DuplicateTokenEx(sessionToken, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out userToken))
                {
                    throw Failed("DuplicateTokenEx");
                }

                // The user's own variables (TEMP, APPDATA, USERPROFILE...), not the service's.
                if (!CreateEnvironmentBlock(out environment, userToken, false))
                {
                    throw Failed("CreateEnvironmentBlock");
                }

                STARTUPINFO startupInfo = new STARTUPINFO();
                startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                startupInfo.lpDesktop = @"winsta0\default";
                startupInfo.dwFlags = StartfUseShowWindow;
                startupInfo.wShowWindow = visible ? SwShow : SwHide;

                uint creationFlags = CreateUnicodeEnvironment | (visible ? CreateNewConsole : CreateNoWindow);

                // The program's quoted path comes first, so that it reads cmdLine as its first
                // argument.
                StringBuilder commandLine = new StringBuilder("\"" + appPath + "\"");
                if (!string.IsNullOrEmpty(cmdLine))
                {
                    commandLine.Append(' ').Append(cmdLine);
                }

                if (!CreateProcessAsUser(userToken, appPath, commandLine, IntPtr.Zero, IntPtr.Zero, false, creationFlags,
                    environment, workDir, ref startupInfo, out processInfo))
                {
                    throw Failed("CreateProcessAsUser for " + appPath);
                }
                return true;
            }
            finally
            {
                if (processInfo.hThread != IntPtr.Zero) CloseHandle(processInfo.hThread);
                if (processInfo.hProcess != IntPtr.Zero) CloseHandle(processInfo.hProcess);
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
                if (sessionToken != IntPtr.Zero) CloseHandle(sessionToken);
            }
        }
    }
}
