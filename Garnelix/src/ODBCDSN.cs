/*
 * One ODBC data source as ODBCManager reads it from the registry: the DSN name, the driver it is
 * listed with under "ODBC Data Sources" and the values of its own ODBC.INI key. The console keeps
 * a list of them before and after the driver's setup dialog and compares them by ToString, so
 * ToString carries every piece of data and two sources with the same text hold the same data.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A data source read from the registry, compared by its ToString text.
/// </summary>
public class ODBCDSN
{
    private readonly string dsnName_;
    private readonly string driverName_;
    private readonly string dataSourcesEntry_;
    // Name and value of each value of the DSN key, sorted by name, so the same values written in
    // another order still give the same text.
    private readonly List<KeyValuePair<string, string>> attributes_;

    private ODBCDSN(string dsnName, string driverName, string dataSourcesEntry, List<KeyValuePair<string, string>> attributes)
    {
        dsnName_ = dsnName;
        driverName_ = driverName;
        dataSourcesEntry_ = dataSourcesEntry;
        attributes_ = attributes;
    }

    /// <summary>
    /// Builds a source from what the registry holds for it: driverName is the driver as it is
    /// passed to SQLConfigDataSource, dsnName the name of the DSN key, dataSourcesEntry the DSN's
    /// value in the "ODBC Data Sources" list (ODBCManager passes that value as the driver name too),
    /// and attributeNames/attributeValues the values of the DSN key, paired by index.
    /// </summary>
    public static ODBCDSN ParseForODBCDSN(string driverName, string dsnName, string dataSourcesEntry, string[] attributeNames, string[] attributeValues)
    {
        if (attributeNames.Length != attributeValues.Length)
        {
            throw new ArgumentException("Every attribute of the DSN '" + dsnName + "' needs one value.", "attributeValues");
        }

        List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
        for (int i = 0; i < attributeNames.Length; i++)
        {
            attributes.Add(new KeyValuePair<string, string>(attributeNames[i], attributeValues[i]));
        }
        // Registry value names are unique regardless of case, so this order is total.
        attributes.Sort((a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Key, b.Key));

        return new ODBCDSN(dsnName, driverName, dataSourcesEntry, attributes);
    }

    public string GetDSNName()
    {
        return dsnName_;
    }

    public string GetDSNDriverName()
    {
        return driverName_;
    }

    /// <summary>
    /// The name, the driver, the list entry and every attribute, each as name="value" with
    /// backslashes and quotes escaped, so no two different sources give the same text.
    /// </summary>
    public override string ToString()
    {
        StringBuilder text = new StringBuilder();
        AppendPair(text, "DSN", dsnName_);
        AppendPair(text, "Driver", driverName_);
        AppendPair(text, "Listed", dataSourcesEntry_);
        foreach (KeyValuePair<string, string> attribute in attributes_)
        {
            AppendPair(text, Quote(attribute.Key), attribute.Value);
        }
        return text.ToString();
    }

    private static void AppendPair(StringBuilder text, string name, string value)
    {
        // A missing value is written without quotes, so it differs from an empty one.
        text.Append(name).Append('=').Append(value == null ? "null" : Quote(value)).Append(';');
    }

    private static string Quote(string value)
    {
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
