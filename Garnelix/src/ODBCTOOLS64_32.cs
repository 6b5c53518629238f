/*
 * Lists and compares ODBC data sources and installed drivers, and configures data sources by
 * starting a separate helper of the matching bitness. ConfigureDSN starts ODBC_RUN_32.exe or
 * ODBC_RUN_64.exe with quoted name=value arguments and the path of an empty temp file, waits for
 * it, then reads True or False from that file and deletes it. ExeByParam handles arguments of that
 * same form: it parses them, calls SQLConfigDataSource through the class matching its build, and
 * writes the result into the file. The temp file must exist before the helper starts, because
 * writeToTempFile only writes into a file that is already there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;


public static class ODBC_TOOLS
{

    public static List<ODBCDSN> GetAllUserODBC()
    {
        try
        {

            // Only the 64-bit user list is read, because GetCurrentUserDSNList32 reads the same
            // key in the same view and adding it would list each source twice.
            return ODBCManager.GetCurrentUserDSNList64();
        }
        catch
        {

            // Any exception gives an empty list instead of propagating.
            return new List<ODBCDSN>();
        }
    }

    public static List<ODBCDSN> GetAllSystemODBC()
    {
        try
        {
            // The 64-bit sources come first in the result, followed by the 32-bit ones.
            List<ODBCDSN> odbc64 = ODBCManager.GetLocalMachineDSNList64();

            List<ODBCDSN> odbc32 = ODBCManager.GetLocalMachineDSNList32();


            List<ODBCDSN> systemODBC = new List<ODBCDSN>();

            systemODBC.AddRange(odbc64);
            systemODBC.AddRange(odbc32);

            return systemODBC;
        }

        catch
        {
            // If either read throws, no partial list is returned, only an empty one.
            return new List<ODBCDSN>();
        }

    }

    /// <summary>
    /// Returns the sources in the after list whose ToString text matches no entry in the before
    /// list, which are sources that were added or changed. It compares only when the counts differ.
    /// With before {A,B} and after {A,B,C}, C is returned. With after {A,C}, the counts match and
    /// the result is empty. With after {A}, the result is also empty.
    /// </summary>
    public static List<ODBCDSN> GetAllDifferencesODBC(List<ODBCDSN> dsnCompleteBefore , List<ODBCDSN> dsnCompleteAfter)
    {
        try
        {
            List<ODBCDSN> result = new List<ODBCDSN>();
            if (dsnCompleteBefore.Count != dsnCompleteAfter.Count) 
            {
                List<ODBCDSN> resultTemp = new List<ODBCDSN>();
                foreach (ODBCDSN elementNew in dsnCompleteAfter)
                {
                    bool ok = false;
                    foreach (ODBCDSN elementOld in dsnCompleteBefore)
                    {
                        if (elementOld.ToString() == elementNew.ToString())
                        {
                            ok = true;
                        }
                    }

                    if (!ok)
                    {
                        resultTemp.Add(elementNew);
                    }
                }

                foreach (ODBCDSN elem in resultTemp)
                {
                    result.Add(elem);
                }

            }


            return result;
        }
        catch
        {
            // A null list throws on Count and ends up here as an empty result.
            return new List<ODBCDSN>();
        }

    }



    /// <summary>
    /// Collects the value names under ODBC Drivers in the 32-bit view whose data is exactly the
    /// string Installed. A missing key gives an empty list, and values with any other data are left
    /// out.
    /// </summary>
    public static List<string> GetInstalledDrivers32() 
    {

        string ODBCINST_INI_REG_PATH32 = @"SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Drivers";

        List<string> driverList = new List<string>();

        RegistryKey RegBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        using (RegistryKey driverKey = RegBase.OpenSubKey(ODBCINST_INI_REG_PATH32))
        {
            if (driverKey != null)
            {
                foreach (string valueName in driverKey.GetValueNames())
                {
                    
                    if (driverKey.GetValue(valueName)?.ToString() == "Installed")
                    {
                        driverList.Add(valueName);
                    }
                }
            }
        }

        return driverList;
    }

    /// <summary>
    /// Works like GetInstalledDrivers32, but reads the 64-bit view and path.
    /// </summary>
    public static List<string> GetInstalledDrivers64()
    {

        string ODBCINST_INI_REG_PATH64 = @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers";

        List<string> driverList = new List<string>();

        RegistryKey RegBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using (RegistryKey driverKey = RegBase.OpenSubKey(ODBCINST_INI_REG_PATH64))
        {
            if (driverKey != null)
            {
                foreach (string valueName in driverKey.GetValueNames())
                {
                    
                    if (driverKey.GetValue(valueName)?.ToString() == "Installed")
                    {
                        driverList.Add(valueName);
                    }
                }
            }
        }

        return driverList;
    }

    public static bool ConfigureDSN32(IntPtr HandleParent, RequestFlags fRequest, string lpszDriver, string lpszAttributes)
    {
        return ConfigureDSN(HandleParent, fRequest, lpszDriver, lpszAttributes,32);
    }
    public static bool ConfigureDSN64(IntPtr HandleParent, RequestFlags fRequest, string lpszDriver, string lpszAttributes)
    {
        return ConfigureDSN(HandleParent, fRequest, lpszDriver, lpszAttributes,64);
    }

    /// <summary>
    /// Returns the True or False the helper writes into a fresh temp file. It returns false when
    /// the helper writes nothing, when its text is not a boolean, or when the start fails.
    /// </summary>
    public static bool ConfigureDSN(IntPtr HandleParent, RequestFlags fRequest, string lpszDriver, string lpszAttributes, int platform ) 
    {

        try
        {
            Process p = new Process();

            // Any platform other than 64 or 32 leaves FileName empty, so Start throws and the
            // method returns false. The helper is named by its full path beside this program:
            // Mono's shell start does not look for a bare name in the WorkingDirectory.
            if (platform == 64)
            {
                p.StartInfo.FileName = Path.Combine(AppContext.BaseDirectory, @"ODBC_RUN_64.exe");
            }
            else if (platform == 32)
            {
                p.StartInfo.FileName = Path.Combine(AppContext.BaseDirectory, @"ODBC_RUN_32.exe");
            }

            // The file is created empty before the helper starts, because the writing side only
            // writes into a file that already exists.
            string tempFilePath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";

            File.Create(tempFilePath).Close();

            // Each name=value pair is quoted as one token. fRequest is sent as its number, which
            // the receiving side reads back with Int32.Parse.
            p.StartInfo.Arguments = QuoteArgument("Request=" + (ushort)fRequest) + " " + QuoteArgument("Driver=" + lpszDriver) + " " + QuoteArgument("Attributes=" + lpszAttributes) + " " + QuoteArgument("TempFile=" + tempFilePath);
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.CreateNoWindow = true;

            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.WorkingDirectory = AppContext.BaseDirectory;

            p.Start();

            // Blocks the calling thread until the helper ends, including any time a driver dialog
            // stays open.
            p.WaitForExit();

            // This reads the exit status of the helper.
            int lastError = p.ExitCode;
            p.Dispose();
            //If an error occurred, show the error code
            if (lastError != 0)
            {
                // A nonzero exit code is only reported. The temp file is still read, so the
                // returned value depends on the file alone.
                MessageBox.Show($"Configuration failed. Error code: {lastError}");
            }


            bool finalRes = false;
            try
            {
                if (File.Exists(tempFilePath))
                {
                    string textContent = File.ReadAllText(tempFilePath);

                    // Boolean.Parse accepts True or False in any case, with surrounding spaces. An
                    // empty file, left when the helper wrote nothing, throws here; the file is
                    // then not deleted and false is returned.
                    finalRes = Boolean.Parse(textContent);
                    Thread.Sleep(5);
                    File.Delete(tempFilePath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Delete error: " + ex.Message);
            }

            return finalRes;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Process exception: " + ex.Message);
            return false;
        }




    }

    //Quotes a single command line argument so that quotes and backslashes inside it are kept
    private static string QuoteArgument(string value)
    {
        // Backslashes are counted and held back until the next character shows how they will be
        // read. Before a quote, each one becomes two plus one more to escape the quote, so a\"b
        // becomes "a\\\"b". Before any other character they are kept as they are. At the end they
        // are doubled so the closing quote is not escaped, so C:\dir\ becomes "C:\dir\\".
        StringBuilder sb = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char ch in value)
        {
            if (ch == '\\')
            {
                backslashes++;
                continue;
            }
            if (ch == '"')
            {
                sb.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                sb.Append('\\', backslashes);
            }
            backslashes = 0;
            sb.Append(ch);
        }
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }



}

public static class ODBCEXE
{

    /// <summary>
    /// Passing a zero class pointer makes FindWindow match on the window title only.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
    public static extern IntPtr FindWindowByCaption(IntPtr zeroOnly, string lpWindowName);


    /// <summary>
    /// Parses Request, Driver, Attributes and TempFile from name=value arguments. It calls
    /// SQLConfigDataSource through ODBCEXE64 when compilazione is 64 and through ODBCEXE32
    /// otherwise. The result goes to the temp file and to the console.
    /// </summary>
    public static void ExeByParam(int compilazione, string[] paramList)
    {

        // The console window is found by its title so the driver setup dialog has a parent window;
        // if no window has that title, the handle is zero. Elsewhere than on Windows there is no
        // user32 to ask (and no setup dialog), so the handle stays zero.
        IntPtr hwnd = Environment.OSVersion.Platform == PlatformID.Win32NT ? FindWindowByCaption(IntPtr.Zero, Console.Title) : IntPtr.Zero;

        try
        {
            string strReq = "";
            string strDriver = "";
            string strAttributes = "";
            string strTempFile = "";
            foreach (string param in paramList)
            {
                try
                {
                    // Splitting at the first = keeps any later ones in the value, so
                    // Attributes=DSN=Sales gives the name Attributes and the value DSN=Sales. An
                    // argument with no = makes Substring throw; the inner catch reports it and
                    // moves on to the next argument.
                    int indx = param.IndexOf("=");
                    string name = param.Substring(0, indx);
                    if (param.Length > indx)
                    {
                        string val = param.Substring(indx + 1);
                        Console.WriteLine("NAME: " + name + "   VALUE: " + val);
                        // Unknown names are ignored, and a repeated name keeps its last value.
                        if (name == "Request")
                        {
                            strReq = val;
                        }
                        else if (name == "Driver")
                        {
                            strDriver = val;
                        }
                        else if (name == "Attributes")
                        {
                            strAttributes = val;
                        }
                        else if (name == "TempFile")
                        {
                            strTempFile = val;
                        }
                    }
                }
                catch (Exception exx)
                {
                    System.Windows.Forms.MessageBox.Show(exx.Message);
                }
            }

            // Request and Driver are required, while Attributes and TempFile may be empty.
            if (strReq.Trim() != "" && strDriver.Trim() != "")
            {
                bool ret =false;
                // Request must be a decimal integer, as ConfigureDSN sends it. Any other text
                // throws, and the outer catch then prints False.
                int req = Int32.Parse(strReq);
                if (compilazione == 64)
                {
                    ret = ODBCEXE64.SQLConfigDataSource(hwnd, req, strDriver, strAttributes);
                }
                else
                {
                    ret = ODBCEXE32.SQLConfigDataSource(hwnd, req, strDriver, strAttributes);
                }

                // bool.ToString gives True or False, which is the text ConfigureDSN parses.
                writeToTempFile(strTempFile, ret.ToString());

                Console.WriteLine(ret);
            }
            else 
            {
                // With no request the temp file stays empty, so ConfigureDSN returns false.
                System.Windows.Forms.MessageBox.Show("Empty request");
                Console.WriteLine(false);
            }

        }
        catch (Exception ex) 
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);
            Console.WriteLine(false);
        }
        
    }



    /// <summary>
    /// Writes only when the path is not blank and the file already exists, so this method never
    /// creates a file. Errors are shown in a message box rather than thrown.
    /// </summary>
    public static void writeToTempFile(string tempFilePath , string result) 
    {

        try
        {
            if (tempFilePath.Trim() != "")
            {
                if (File.Exists(tempFilePath)) 
                {
                    File.WriteAllText(tempFilePath, result);
                }
            }
           
        }
        catch (Exception e) 
        {
            MessageBox.Show("Write error: "+e.Message);
        }
    }

}
