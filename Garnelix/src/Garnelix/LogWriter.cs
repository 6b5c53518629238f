/*
 * Appends timestamped, prefixed lines to one text log file, creating its folder on demand and
 * deleting the file once it passes about 100 MB so that the next entry starts a fresh file.
 * LogWrite handles the folder, the size check and opening the file, then hands each line to Log,
 * which filters by type. LogType supplies the three type labels. LogWrite and Append swallow all
 * exceptions, so they never throw to the caller.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Garnelix
{
    public class LogWriter
    {
        private static string productName = string.Empty;
        private static string productTitle = string.Empty;

        

        /// <summary>
        /// Static and shared by every instance, so setDebug on one writer turns Info logging on or
        /// off for all of them.
        /// </summary>
        public static bool debugLog = true;
        /// <summary>
        /// Always false here, so any writer whose prefix is exactly LIB writes nothing through
        /// LogWrite.
        /// </summary>
        private static bool LIBLogs = false;
        private string m_exePath = string.Empty;
        private string m_logFile = string.Empty;
        private string m_logPrefix = string.Empty;

        public string _logDirectory = string.Empty;
        public string _logFileName = string.Empty;
        public string _logPrefix = string.Empty;

        /// <summary>
        /// With no productName in the app settings, setLogsVar picks the entry assembly's folder,
        /// the process name plus .log and the prefix LIB, so the LIB check skips this startup
        /// message and every later LogWrite.
        /// </summary>
        public LogWriter()
        {
            setLogsVar();
            m_exePath = _logDirectory;
            m_logFile = _logFileName;
            m_logPrefix = _logPrefix;
            LogWrite(LogType.Info, productTitle);
        }

        public LogWriter(string logDirectory, string logFileName, string logPrefix)
        {
            m_exePath = logDirectory;
            m_logFile = logFileName;
            m_logPrefix = logPrefix;
        }

        public LogWriter(string logMessage, string logDirectory, string logFileName, string logPrefix)
        {
            m_exePath = logDirectory;
            m_logFile = logFileName;
            m_logPrefix = logPrefix;
            LogWrite(LogType.Info, logMessage);
        }

        public void LogWrite(string logType, string logMessage)
        {
            try
            {
                if (!LIBLogs && m_logPrefix == "LIB")
                    return;

                //Create directory for logs
                if (!Directory.Exists(m_exePath))
                {
                    Directory.CreateDirectory(m_exePath);
                }


                //Check if log file exists
                if (File.Exists(m_exePath + "\\" + m_logFile))
                {
                    //Check the size of the logfile and delete it if >100Mb
                    try
                    {
                        long length = new FileInfo(m_exePath + "\\" + m_logFile).Length;
                        // Size limit in bytes: a 100,000,001-byte file is deleted and the write
                        // below recreates it holding just this line; a 100,000,000-byte file is
                        // kept.
                        if (length > 100000000)
                        {
                            File.Delete(m_exePath + "\\" + m_logFile);
                        };
                    }
                    catch
                    {
                        // If the size check or the delete fails, an error line is appended to the
                        // existing file before the normal write proceeds.
                        using (StreamWriter w = new StreamWriter(m_exePath + "\\" + m_logFile, true))
                        { Log(m_logPrefix, LogType.Error, "Error deleting log file!", w); };
                    }
                }

                // Write log
                using (StreamWriter w = new StreamWriter(m_exePath + "\\" + m_logFile, true))
                { Log(m_logPrefix, logType, logMessage, w); }
            }
            catch (Exception)
            {
            }
        }

        public void LogWrite(string logMessage)
        {
            LogWrite(LogType.Info, logMessage);
        }
        public void Log(string logPrefix, string logType, string logMessage, TextWriter txtWriter)
        {
            try
            {
                // Info lines need debugLog, while Warning and Error lines are always written and
                // any other type is dropped; the prefix and the 12-character type label are joined
                // with no space, so the messages line up in one column.
                if (debugLog == true && logType == LogType.Info)
                    txtWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + logPrefix + logType + " - " + logMessage);
                else if (logType == LogType.Warning || logType == LogType.Error)
                {
                    // A fixed path prefix is removed from warning and error text before it is
                    // written.
                    logMessage = logMessage.Replace("C:\\Users\\zalmerix\\source\\GitHubRepositories\\RenveraAM", "");
                    txtWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + logPrefix + logType + " - " + logMessage);
                }
            }
            catch (Exception ex)
            {
                txtWriter.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Raw append with no timestamp, newline, type filter, size check or folder creation; a
        /// missing folder makes it silently do nothing.
        /// </summary>
        public void Append(string logMessage)
        {
            try
            {
                using (StreamWriter w = File.AppendText(m_exePath + "\\" + m_logFile))
                {
                    // Write log
                    try { w.Write(logMessage); }
                    catch (Exception ex) { w.WriteLine(ex.Message); }
                }
            }
            catch (Exception)
            {
            }
        }

        public void setLogsVar()
        {
            productName = ConfigurationManager.AppSettings.Get("productName");
            productTitle = productName ?? "";
            if (productTitle.Trim() == "")
            {
                _logDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                _logFileName = Process.GetCurrentProcess().ProcessName + ".log";
                _logPrefix = "LIB";
            }
            else
            {
                _logDirectory = @"C:\ProgramData\" + productName + @"\Logs";
                _logFileName = Process.GetCurrentProcess().ProcessName + ".log";
            }
        }

        public void setFolder(string folder)
        {
            m_exePath = folder;
        }
        public void setDebug(bool debug)
        {
            debugLog = debug;
        }

    }

    public class LogType
    {

        public LogType()
        { }

        public static string Info = "     INFO   ";
        public static string Warning = "   WARNING  ";
        public static string Error = " ***ERROR***";
    }
}
