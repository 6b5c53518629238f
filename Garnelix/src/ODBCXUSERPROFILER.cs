/*
 * Recreates each configured user data source from stored .reg content and logs every step. For
 * each MyODBC entry it removes any existing user DSN with the same name. Then, when Platform
 * mentions 64 or 86, it has ODBCManager create both registry keys and import the entry's CnnString
 * as a .reg file. Both platforms are written to the same user path.
 */
using System;
using System.Collections;

using System.Linq;
using System.Net.Mail;


using static Objects;
using Microsoft.Win32;


using System.Windows;
using System.Windows.Forms;





using WinForms = System.Windows.Forms;
using System.ServiceProcess;
using System.Security.Policy;



public static class ODBCXUSERPROFILER
{

    public static void setCurrentUserODBCs(ArrayList odbcList , LogWriter _logWriter) 
    {
        try
        {
            // The foreach casts each element to MyODBC. An element of any other type throws, and
            // the outer catch then ends the whole loop.
            foreach (MyODBC odbcSingle in odbcList)
            {
                _logWriter.LogWrite("Foreach ODBC in currentCfg... START");

                try
                {
                    string nome = odbcSingle.Dsn;

                    _logWriter.LogWrite("Checking User ODBC '" + nome + "'");

                    try
                    {
                        string driver = odbcSingle.Driver;

                        string platform = odbcSingle.Platform;

                        string registryContent = odbcSingle.CnnString;
                        if (ODBCManager.DSNExistsCurrentUser(nome, ODBCManager.DSN_LOC_IN_REGISTRY64))
                        {
                            _logWriter.LogWrite("User ODBC already exists!");

                            // The old source is removed before the import, so if the import then
                            // fails, no source with that name is left.
                            ODBCManager.RemoveDSNCurrentUser(nome, ODBCManager.ODBC_INI_LOC_IN_REGISTRY64);

                            _logWriter.LogWrite("User ODBC removed to be recreated!");
                        }

                        bool esito = false;
                        // Platform texts such as x64 or x86 pass this check. Any other value
                        // leaves esito false, so both the platform error and the failed import are
                        // logged.
                        if (platform.Contains("64") || platform.Contains("86"))
                        {
                            //create user odbc dsn
                            esito = ODBCManager.CreateDSNCurrentUserByFileReg(nome, driver, registryContent, ODBCManager.ODBC_INI_LOC_IN_REGISTRY64);


                        }
                        else
                        {
                            _logWriter.LogWrite(LogType.Error, "User ODBC NOT valid platform!");
                        }
                        if (esito)
                        {
                            _logWriter.LogWrite("User ODBC imported successfully");
                        }
                        else
                        {
                            _logWriter.LogWrite(LogType.Error, "User ODBC NOT imported!");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors for one entry are logged here, and the loop moves on to the next
                        // entry.
                        _logWriter.LogWrite(LogType.Error, "Error on configuration of odbcSingle: " + ex.Message);
                    }

                }
                catch (Exception ex)
                {
                    _logWriter.LogWrite(LogType.Error, "Error on validating odbcSingle: " + ex.Message);
                }

                _logWriter.LogWrite("Foreach ODBC in currentCfg... END");
            }

        }
        catch (Exception ex)
        {
            _logWriter.LogWrite(LogType.Error, "Error on setCurrentUserODBCs -> " +ex.Message);
        }
    }

    
    
}
