using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Reads and writes ODBC data sources in the registry; every path constant ends with a backslash so
/// a DSN or subkey name can be appended directly.
/// </summary>
public static class ODBCManager
{
    /*BASE KEYS NEEDED FOR CURRENT USER,SYSTEM DSN  - TO FIND INFO REGARDING ODBC SETTINGS STORED IN WINDOWS REGISTRY*/
    //This is the 64 bit registry location of your ODBC drivers/sources
    private const string ODBC_LOC_IN_REGISTRY64="SOFTWARE\\ODBC\\";

    //This is the 32 bit registry location of your ODBC drivers/sources
    private const string ODBC_LOC_IN_REGISTRY32="SOFTWARE\\WOW6432Node\\ODBC\\";


    /* This is a complete odbc list registry , this is 64 bit location*/
    public const string ODBC_INI_LOC_IN_REGISTRY64 = "SOFTWARE\\ODBC\\ODBC.INI\\";
    /* This is a complete odbc list registry , this is 32 bit location*/
    public const string ODBC_INI_LOC_IN_REGISTRY32 = "SOFTWARE\\WOW6432Node\\ODBC\\ODBC.INI\\";

    /*This is a location of all of the ODBC DSN names ( ODBC Data Sources ) 64*/
    public const string DSN_LOC_IN_REGISTRY64 = "SOFTWARE\\ODBC\\ODBC.INI\\ODBC Data Sources\\";
    
    //This is a location of all of the ODBC DSN names ( ODBC Data Sources ) 32
    public const string DSN_LOC_IN_REGISTRY32 = "SOFTWARE\\WOW6432Node\\ODBC\\ODBC.INI\\ODBC Data Sources\\";


    /*NEXT COMES THE REGISTRY LOCATIONS OF THE ODBC DRIVERS*/

    private const string ODBCINST_INI_REG_PATH64 = @"SOFTWARE\ODBC\ODBCINST.INI\";

    private const string ODBCINST_INI_REG_PATH32 = @"SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\";

    #region getting ODBC LIST AND ODBC SINGLE DSN .NET methods

    // --------------------- 64 bit ODBC SETTINGS  ------------------------//

    public static List<ODBCDSN> GetLocalMachineDSNList64()
    {
        // The explicit 64-bit view is needed so a 32-bit process still reads the native ODBC keys
        // instead of being redirected.
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        return GetDSNList(baseKey, DSN_LOC_IN_REGISTRY64 , ODBC_INI_LOC_IN_REGISTRY64);
      

    }

    // --------------------- 32 bit ODBC SETTINGS  ------------------------//

    public static List<ODBCDSN> GetLocalMachineDSNList32()
    {
        // The 32-bit view paired with the WOW6432Node path reaches the 32-bit ODBC list whatever
        // the bitness of the running process.
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        return GetDSNList(baseKey,DSN_LOC_IN_REGISTRY32 , ODBC_INI_LOC_IN_REGISTRY32);

    }
    // --------------------- 64 bit ODBC SETTINGS  ------------------------//

    public static ODBCDSN GetLocalMachineDSN64(string dsnName)
    {
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        return GetDSN(baseKey, dsnName, DSN_LOC_IN_REGISTRY64, ODBC_INI_LOC_IN_REGISTRY64);
    }


    // --------------------- 32 bit ODBC SETTINGS  ------------------------//
    public static ODBCDSN GetLocalMachineDSN32(string dsnName)
    {
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        return GetDSN(baseKey, dsnName, DSN_LOC_IN_REGISTRY32, ODBC_INI_LOC_IN_REGISTRY32);
    }



    /*----------HERE I GET THE CURRENT USER ODBC DSN'S AS A ODBCDSN LIST----------*/

    // --------------------- 64 bit ODBC SETTINGS  ------------------------//

    public static List<ODBCDSN> GetCurrentUserDSNList64()
    {
        // The user hive is opened in the 32-bit view but read at the SOFTWARE\ODBC path.
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

        return GetDSNList(baseKey, DSN_LOC_IN_REGISTRY64, ODBC_INI_LOC_IN_REGISTRY64);
    }

    public static List<ODBCDSN> GetCurrentUserDSNList32()
    {
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

        // This reads the same view and paths as GetCurrentUserDSNList64, so both return the same
        // list.
        return GetDSNList(baseKey, DSN_LOC_IN_REGISTRY64, ODBC_INI_LOC_IN_REGISTRY64);
    }



    // --------------------- 64 bit ODBC SETTINGS  ------------------------//

    public static ODBCDSN GetCurrentUserDSN64(string dsnName)
    {
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

        return GetDSN(baseKey, dsnName, DSN_LOC_IN_REGISTRY64, ODBC_INI_LOC_IN_REGISTRY64);

    }

    // --------------------- 32 bit ODBC SETTINGS  ------------------------//

    public static ODBCDSN GetCurrentUserDSN32(string dsnName)
    {
        RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

        // This uses the same view and paths as GetCurrentUserDSN64, so both return the same
        // source.
        return GetDSN(baseKey, dsnName, DSN_LOC_IN_REGISTRY64, ODBC_INI_LOC_IN_REGISTRY64);


    }

    //Gets the ODBC list from a specific registry base key and odbc registry location
    //It also construct all of the list with all of the existing ODBCs
    private static List<ODBCDSN> GetDSNList(RegistryKey baseKey , string DSN_LOC_IN_REGISTRY , string ODBC_INI_LOC_IN_REGISTRY)
    {
        // Returns null only when the base key is null, and an empty list when the Data Sources key
        // is missing.
        List<ODBCDSN> dsnList = new List<ODBCDSN>();

        if (baseKey == null) { return null; }


        RegistryKey dsnKey = OpenComplexSubKey(baseKey, DSN_LOC_IN_REGISTRY, false);

        if (dsnKey != null)
        {
            string[] dsnNames = dsnKey.GetValueNames();
            if (dsnNames != null)
            {
                foreach (string dsnName in dsnNames)
                {
                    // Each value name under "ODBC Data Sources" is a DSN name; GetDSN reopens both
                    // keys for every name, so the cost grows with the number of sources.
                    ODBCDSN dsn = GetDSN(baseKey, dsnName, DSN_LOC_IN_REGISTRY, ODBC_INI_LOC_IN_REGISTRY);
                    // A name that is listed but has no key of its own under ODBC.INI gives null
                    // and is skipped.
                    if (dsn != null)
                        dsnList.Add(dsn);
                }
            }
            dsnKey.Close();
        }

        return dsnList;
    }

    /// <summary>
    /// The Data Sources entry supplies the driver name, and the ODBC.INI subkey with the same name
    /// supplies the attributes.
    /// </summary>
    private static ODBCDSN GetDSN(RegistryKey baseKey, string dsnName, string DSN_LOC_IN_REGISTRY, string ODBC_INI_LOC_IN_REGISTRY)
    {
        int valueIndex  = 0;   string driverName = null;
        
        RegistryKey nameKey = null;  RegistryKey dsnRegistryKey = null;
        string[] attributesNames = null;  string[] attributeValues = null;
        ODBCDSN odbcConnectionObj = null;

        nameKey = OpenComplexSubKey(baseKey, DSN_LOC_IN_REGISTRY, false);//open ODBC Data Sources key
        if (nameKey != null)
        {
            // GetValue returns null when the name is absent, and then no source is returned.
            driverName = nameKey.GetValue(dsnName)?.ToString();


            nameKey.Close();
            if (driverName == null) { return null; }
        }

        dsnRegistryKey = OpenComplexSubKey(baseKey, ODBC_INI_LOC_IN_REGISTRY + dsnName, false);//open data source key
        

        if (dsnRegistryKey != null)
        {

            attributesNames = dsnRegistryKey.GetValueNames();

            // attributeValues is filled in the same order as attributesNames, so index i of each array
            // belongs to the same attribute.
            attributeValues = new string[attributesNames.Length];
            foreach (string name in attributesNames)
            {
                // Binary values are read as hex digits and multi-string values are joined with
                // commas.
                object value = dsnRegistryKey.GetValue(name);
                attributeValues[valueIndex] = value is byte[] bytes ? BitConverter.ToString(bytes).Replace("-", "") : value is string[] lines ? string.Join(",", lines) : value.ToString();
                valueIndex++;
            }



            odbcConnectionObj = ODBCDSN.ParseForODBCDSN(driverName, dsnName, driverName, attributesNames, attributeValues);
            dsnRegistryKey.Close();
        }




        return odbcConnectionObj;
    }

    //Opens a registry key by reference, the reference to the base key(object) and the path, plus writable to be true if needed
    //Used to access the registry values easily by the key path 
    public static RegistryKey OpenComplexSubKey(RegistryKey baseKey, string complexKeyStr, bool writable)
    {
        try
        {


            int current = 0; int index = 0;
            string key = complexKeyStr;

            RegistryKey currentBaseKey = baseKey;

            if (baseKey == null) { return null; }//if base key null return null

            if (complexKeyStr == null) { return currentBaseKey; }

            do
            {
                index = complexKeyStr.IndexOf(@"\", current);

                if (index != -1)
                {
                    key = complexKeyStr.Substring(current, index - current);
                    current = index + 1;
                }
                else
                {
                    key = complexKeyStr.Substring(current);
                }

                // Once a segment is missing, OpenSubKey returns null and the next segment throws;
                // the catch then turns any missing segment into a null result.
                if (!key.Equals(string.Empty))
                {
                    RegistryKey nextKey = currentBaseKey.OpenSubKey(key, writable);
                    if (currentBaseKey != baseKey) currentBaseKey.Close();
                    currentBaseKey = nextKey;
                }
            }
            while (index != -1);


            return currentBaseKey;
        }
        catch (Exception)
        {
            return null;
        }
    }


    /// <summary>
    /// Splits "a=1,b=x=y" into ("a","1") and ("b","x=y"): only the first '=' separates, and
    /// segments without '=' are dropped. A comma inside a value splits that value.
    /// </summary>
    public static List<(string _DSN,string _Value)> getArrayList(string completeString) 
    {

        List<(string _DSN, string _Value)> lista = new List<(string _DSN, string _Value)>();

        string[] linee = completeString.Split(',');


        foreach (string linea in linee) 
        {
            if (linea.Contains("=")) 
            {
                int indx = linea.IndexOf("=");

                string chiave = linea.Substring(0, indx);

                // The substring keeps the '=' and the next line strips it, so valore starts right
                // after the first '='.
                string valore = linea.Substring(indx, linea.Length - indx);

                valore = valore.Substring(1);

                lista.Add((chiave, valore));
            
            }
        }

        return lista;
    }



    public static void createCurrentUserDSN32(string dsnName, string driverName, List<(string Key, string Value)> attributes) 
    {
        // The user hive keeps 32- and 64-bit user DSNs at one path, the one the user getters read.
        CreateDSNCurrentUser(dsnName, driverName, attributes, ODBC_INI_LOC_IN_REGISTRY64);
    }

    public static void createCurrentUserDSN64(string dsnName, string driverName, List<(string Key, string Value)> attributes) 
    {

        CreateDSNCurrentUser(dsnName, driverName, attributes, ODBC_INI_LOC_IN_REGISTRY64);
    }



    /// <summary>
    /// Writes the driver name into the "ODBC Data Sources" list, then creates the DSN's own key. An
    /// existing value or attribute with the same name is overwritten.
    /// </summary>
    public static void CreateDSNCurrentUser(string dsnName, string driverName, List<(string Key, string Value)> attributes, string ODBC_INI_REG_PATH) 
    {



        RegistryKey dsnKeyDSN = Registry.CurrentUser.CreateSubKey(ODBC_INI_REG_PATH + "ODBC Data Sources");

        if (dsnKeyDSN == null) { throw new Exception("ODBC Registry key for datasources does not exist"); }

        dsnKeyDSN.SetValue(dsnName, driverName);//a registry entry is always written as a key-value pair
        dsnKeyDSN.Close();


        RegistryKey dsnKey = Registry.CurrentUser.CreateSubKey(ODBC_INI_REG_PATH + dsnName);

        if (dsnKey == null) { throw new Exception("ODBC Registry key for DSN was not created"); }

        foreach ((string Key,string Value) currentAttribute in attributes) 
        {
            //this statement used to convert to binary value where needed
            if (currentAttribute.Key == "ReadOnly")
            {
                // The Binary kind needs a byte array, so the hex digits are converted first.
                dsnKey.SetValue(currentAttribute.Key, HexToBytes(currentAttribute.Value), RegistryValueKind.Binary);
            }
            else if (currentAttribute.Key == "SafeTransactions" || currentAttribute.Key == "DriverId") 
            {
                dsnKey.SetValue(currentAttribute.Key, currentAttribute.Value, RegistryValueKind.DWord);
            }
            else
            {
                // With Unknown, the registry kind is inferred from the .NET type, so strings are
                // stored as REG_SZ.
                dsnKey.SetValue(currentAttribute.Key, currentAttribute.Value, RegistryValueKind.Unknown);
            }
        }
        dsnKey.Close();


    }


    private static byte[] HexToBytes(string hex)
    {
        if (hex.Length % 2 != 0) hex = "0" + hex;
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return bytes;
    }

    /// <summary>
    /// Creates both keys first, then imports the .reg content from a temp file. It returns the
    /// import result, and false when an exception is thrown.
    /// </summary>
    public static bool CreateDSNCurrentUserByFileReg(string dsnName, string driverName, string completeFileContent, string ODBC_INI_REG_PATH)  
    {
        try
        {
            RegistryKey dsnKeyDSN = Registry.CurrentUser.CreateSubKey(ODBC_INI_REG_PATH + "ODBC Data Sources");

            if (dsnKeyDSN == null) { throw new Exception("ODBC Registry key for datasources does not exist"); }

            dsnKeyDSN.SetValue(dsnName, driverName);
            dsnKeyDSN.Close();

            RegistryKey dsnKey = Registry.CurrentUser.CreateSubKey(ODBC_INI_REG_PATH + dsnName);

            if (dsnKey == null) { throw new Exception("ODBC Registry key for DSN was not created"); }
            dsnKey.Close();

            // A GUID name keeps concurrent imports from overwriting each other's temp file.
            var pathTempFile = Path.GetTempPath()+Guid.NewGuid().ToString()+".reg";
            System.IO.File.WriteAllText(pathTempFile, completeFileContent);
            bool Result = RegistryHelperTOOLS.importRegistryFile(pathTempFile);

            System.Threading.Thread.Sleep(5);
            System.IO.File.Delete(pathTempFile);

            return Result;
        }
        catch (Exception)
        {

            return false;
        }


    }


    /// <summary>
    /// The key tree is removed before the list entry. DeleteSubKeyTree throws if the key is
    /// missing, and then the list entry is left in place.
    /// </summary>
    public static void RemoveDSNCurrentUser(string dsnName, string ODBC_INI_REG_PATH)
    {
        //removing User DSN from the registry

        Registry.CurrentUser.DeleteSubKeyTree(ODBC_INI_REG_PATH + dsnName);

        RegistryKey dsnKeyDSN = Registry.CurrentUser.CreateSubKey(ODBC_INI_REG_PATH + "ODBC Data Sources");

        if (dsnKeyDSN == null) { throw new Exception("ODBC Registry key for datasources does not exist"); }

        dsnKeyDSN.DeleteValue(dsnName);
        dsnKeyDSN.Close();
    }



    #endregion

    #region check if the dsn exists on the user machine
    public static bool DSNExistsCurrentUser(string dsnName, string DSN_LOC_IN_REGISTRY)
    {
        // CreateSubKey creates the Data Sources key when it is missing, so checking existence can
        // write to the registry.
        using (RegistryKey userKey = Registry.CurrentUser.CreateSubKey(DSN_LOC_IN_REGISTRY))
        {
            if (userKey == null)
            {
                return false;
            }
            else 
            {
                return userKey.GetValue(dsnName) != null;

            }

            
        }

        
    }

    #endregion
}
