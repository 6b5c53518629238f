#define VDIProfiler

using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Xml;

public class Whitelabel
{

    #region [confs]

    /// <summary>
    /// A call to a Conditional method is dropped at compile time unless its symbol is defined where
    /// the call is written; each of these methods only sets the shared label.
    /// </summary>
    [Conditional("DEBUG")]
    public virtual void DebugAnswer()
    {
        tipoEsecuzione = "DEBUG";
    }

    [Conditional("RELEASE")]
    public virtual void ReleaseAnswer()
    {
        tipoEsecuzione = "RELEASE";
    }

    

    /// <summary>
    /// This symbol has an underscore, so the #define at the top of this file does not enable it.
    /// </summary>
    [Conditional("VDI_Profiler")]
    public virtual void Test1Answer()
    {
        tipoEsecuzione = "VDI Profiler";
    }

    [Conditional("SWM")]
    public virtual void Test2Answer()
    {
        tipoEsecuzione = "SWM";
    }


    /// <summary>
    /// VDIProfiler is defined at the top of this file, so the constructor's call to this method is
    /// compiled in.
    /// </summary>
    [Conditional("VDIProfiler")]
    public virtual void TestVDIProfilerAnswer()
    {
        tipoEsecuzione = "VDIProfiler";
    }

    /// <summary>
    /// These defaults survive when the XML has no Program element; readonly still lets the
    /// constructor overwrite them.
    /// </summary>
    private readonly string _configname = "app";
    private readonly string _programname = "White Label Program";
    private readonly string _version = "00.00.000";
    private readonly string _copyright = "Company LTD";
    private readonly string _icon = "ico.default_48.ico";

    #endregion


    /// <summary>
    /// Static, so every instance shares one label and each construction can set it again.
    /// </summary>
    public static string tipoEsecuzione = "";

    public Whitelabel()
    {
        // With VDIProfiler defined, this call sets the label to "VDIProfiler" before the switch
        // reads it.
        TestVDIProfilerAnswer();
        LogWriter lw = new LogWriter();

        lw.LogWrite("Labeling - Type: " + Whitelabel.tipoEsecuzione);

        var position = Assembly.GetEntryAssembly().Location;
        lw.LogWrite("Labeling - Executing location path: " + position);

        string configname = "";
        // Example: "VDIProfiler" gives the suffix ".VDI_CFG.config" and the config name "VDI_CFG".
        // A label with no case leaves configname empty, and the outer catch then reports that no
        // config is assigned.
        switch (Whitelabel.tipoEsecuzione)
        {
            case "DEBUG":
                configname = ".App.config";
                _configname = "app";
                break;
            case "RELEASE":
                configname = ".App.config";
                _configname = "app";
                break;
            case "VDI Profiler":
                configname = ".app1.config";
                _configname = "app1";
                break;
            case "SWM":
                configname = ".app2.config";
                _configname = "app2";
                break;
            case "VDIProfiler":
                configname = ".VDI_CFG.config";
                _configname = "VDI_CFG";
                break;
        }


        try
        {
            string[] names = null;
            names = AssemblyPositions.getLibraryAssembly().GetManifestResourceNames();


            // Logging every embedded name lets the computed resource path be checked against what
            // actually exists.
            foreach (string s in names)
            {
                lw.LogWrite("Labeling - " + s);
            }


            // Resource names must match exactly; if none matches, the stream is null and the
            // StreamReader constructor throws into the outer catch.
            string resourcePath = AssemblyPositions.getAssemblyConfigPath() + configname;

            lw.LogWrite("Labeling - Config: " + resourcePath);

            Stream stream = AssemblyPositions.getLibraryAssembly().GetManifestResourceStream(resourcePath);
            using (StreamReader reader = new StreamReader(stream))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(reader.ReadToEnd());


                // Each value has its own try, so a missing child element makes only that value
                // "ERROR": the indexer returns null and the InnerText access throws. If there are
                // several Program elements, the last one wins.
                try
                {
                    XmlNodeList list;


                    list = doc.GetElementsByTagName("Program");
                    string sRight = string.Empty;
                    foreach (XmlNode oneNode in list)
                    {
                        _programname = oneNode["Name"].InnerText.Trim();
                    }
                }
                catch (Exception X)
                {
                    lw.LogWrite(LogType.Error, "Read config file for Name: " + X);
                    _programname = "ERROR";
                }
                try
                {
                    XmlNodeList list;

                    list = doc.GetElementsByTagName("Program");
                    string sRight = string.Empty;
                    foreach (XmlNode oneNode in list)
                    {
                        _version = oneNode["Version"].InnerText.Trim();
                    }
                }
                catch (Exception X)
                {
                    lw.LogWrite(LogType.Error, "Read config file for Version: " + X);
                    _version = "ERROR";
                }
                try
                {
                    XmlNodeList list;

                    list = doc.GetElementsByTagName("Program");
                    string sRight = string.Empty;
                    foreach (XmlNode oneNode in list)
                    {

                        _copyright = oneNode["Copyright"].InnerText.Trim();
                    }
                }
                catch (Exception X)
                {
                    lw.LogWrite(LogType.Error, "Read config file for Copyright: " + X);
                    _copyright = "ERROR";
                }
                try
                {
                    XmlNodeList list;

                    list = doc.GetElementsByTagName("Program");
                    string sRight = string.Empty;
                    foreach (XmlNode oneNode in list)
                    {
                        // A missing icon is only a warning and falls back to the bundled default
                        // name.
                        _icon = oneNode["Icon"].InnerText.Trim();
                    }
                }
                catch (Exception)
                {
                    lw.LogWrite(LogType.Warning, "Not found custom config .ico: Using default -> ico.default_48.ico");
                    _icon = "ico.default_48.ico";
                }

                // Controllo se presente il .version file
                try
                {

                    // Cerca il path 
                    if(this._programname.Trim() != "")
                    {
                        // This must run after the Name read because the path is built from
                        // _programname; after a failed read, the path contains "ERROR". A
                        // non-blank file replaces the XML version.
                        string versionPath = "C:\\ProgramData\\" + this._programname + "\\Config\\profiler.version";
                        if (File.Exists(versionPath)) {
                            string srcVersion = File.ReadAllText(versionPath);
                            if(srcVersion.Trim() != "") {
                                _version = srcVersion.Trim();
                            } else {
                                lw.LogWrite(LogType.Warning, "Read config file for Version, version file is empty "+ versionPath);
                            }
                        } else {
                            lw.LogWrite(LogType.Warning, "Read config file for Version, file not exists "+ versionPath);
                        }
                    }


                }
                catch (Exception X)
                {
                    lw.LogWrite(LogType.Warning, "Read config file for Version: " + X.Message);
                }



                // Logs the final values, including any fallbacks or file override.
                lw.LogWrite("Labeling - " + _programname + " " + _version + " " + _copyright + " " + _icon);

            }
        }
        catch (Exception X)
        {
            // An empty configname means no switch case matched, which separates a labeling problem
            // from a read or parse failure.
            if (configname == "" || configname == null)
            {
                lw.LogWrite(LogType.Error, "Check .config assigned to this execution");
            }
            else
            {
                lw.LogWrite(LogType.Error, "Read config file: " + X);

            }
        }

    }

    /// <summary>
    /// The getters only return what the constructor left in the fields and never reread the config.
    /// </summary>
    public string GetProgramName
    {
        get { return _programname; }
    }

    public string GetVersion
    {
        get { return _version; }
    }
    public string GetCopyright
    {
        get { return _copyright; }
    }
    public string GetConfigName {
        get { return _configname; }
    }
    public string GetIconName {
        get { return _icon; }
    }
}
