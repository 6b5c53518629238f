/*
 * The request codes of SQLConfigDataSource. ODBC_TOOLS.ConfigureDSN passes one as its number to the
 * ODBC helper, which hands it unchanged to ODBCEXE64/ODBCEXE32.SQLConfigDataSource.
 */

/// <summary>
/// What SQLConfigDataSource is asked to do with a data source. The numbers are those of the ODBC
/// installer API (odbcinst.h), so a value cast to int is a valid fRequest.
/// </summary>
public enum RequestFlags
{
    /// <summary>Add a user data source.</summary>
    ODBC_ADD_DSN = 1,
    /// <summary>Configure an existing user data source.</summary>
    ODBC_CONFIG_DSN = 2,
    /// <summary>Remove a user data source.</summary>
    ODBC_REMOVE_DSN = 3,
    /// <summary>Add a system data source.</summary>
    ODBC_ADD_SYS_DSN = 4,
    /// <summary>Configure an existing system data source.</summary>
    ODBC_CONFIG_SYS_DSN = 5,
    /// <summary>Remove a system data source.</summary>
    ODBC_REMOVE_SYS_DSN = 6,
    /// <summary>Remove the default data source.</summary>
    ODBC_REMOVE_DEFAULT_DSN = 7
}
