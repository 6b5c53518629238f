#define VDIProfiler
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

public class Whitelabel
{
    // compilatore ci toglie le funzioni
    [Conditional("DEBUG")]
    public virtual void DebugAnswer()
    {
        // When several of these methods are called, the last one to run sets the flavour; the
        // constructor calls only TestVDIProfilerAnswer.
        tipoEsecuzione = "DEBUG";
    }
    [Conditional("RELEASE")]
    public virtual void ReleaseAnswer()
    {
        tipoEsecuzione = "RELEASE";
    }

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
    [Conditional("VDIProfiler")]
    public virtual void TestVDIProfilerAnswer()
    {
        tipoEsecuzione = "VDIProfiler";
    }



    /// <summary>
    /// Defaults kept when the resource cannot be read. Being readonly, they can change only inside
    /// the constructor.
    /// </summary>
    private readonly string _configname = "app";
    private readonly string _programname = "White Label Program";
    private readonly string _version = "00.00.000";
    private readonly string _copyright = "Company LTD";
    private readonly string _icon = "ico.default_48.ico";
    public Whitelabel()
    {
        // This call is compiled in because VDIProfiler is defined at the top of this file, so
        // tipoEsecuzione becomes VDIProfiler.
        TestVDIProfilerAnswer();

        LogWriter logWriter = new LogWriter();

        logWriter.LogWrite(String.Format("Labeling - Type: {0}", tipoEsecuzione));

        string executingLocation = Assembly.GetEntryAssembly().Location;
        logWriter.LogWrite(String.Format("Labeling - Executing location path: {0}", executingLocation));


        string configurationFile = "";
        // Maps the flavour to a resource suffix and config name; VDIProfiler gives .VDI_CFG.config
        // and VDI_CFG. With no default case, an unknown flavour leaves configurationFile empty.
        switch (tipoEsecuzione)
        {
            case "DEBUG":
                configurationFile = ".App.config";
                _configname = "app";
                break;
            case "RELEASE":
                configurationFile = ".App.config";
                _configname = "app";
                break;
            case "VDI Profiler":
                configurationFile = ".app1.config";
                _configname = "app1";
                break;
            case "SWM":
                configurationFile = ".app2.config";
                _configname = "app2";
                break;
            case "VDIProfiler":
                configurationFile = ".VDI_CFG.config";
                _configname = "VDI_CFG";
                break;


        }

        try
        {

            String[] ress = null;
            // Every embedded resource name is logged, so the log shows which names exist when the
            // lookup below fails.
            ress = AssemblyPositions.getLibraryAssembly().GetManifestResourceNames();
            foreach (String resource in ress)
            {
                logWriter.LogWrite(String.Format("Labeling - {0}", resource));
            }

            // Manifest resource names are case-sensitive, so prefix plus suffix must match the
            // embedded name exactly.
            string resourceName = AssemblyPositions.getAssemblyConfigPath() + configurationFile;



            logWriter.LogWrite(String.Format("Labeling - Config: {0}", resourceName));
            // An unknown name returns a null stream, the StreamReader constructor then throws, and
            // the outer catch keeps all defaults.
            using (Stream stream = AssemblyPositions.getLibraryAssembly().GetManifestResourceStream(resourceName))

            using (StreamReader reader = new StreamReader(stream))
            {
                XmlDocument xmlConfig = new XmlDocument();
                xmlConfig.LoadXml(reader.ReadToEnd());




                try
                {
                    // With several Program elements the last one wins, since each pass overwrites
                    // the field. A Program without Name makes child["Name"] null, and the
                    // resulting exception sets ERROR.
                    XmlNodeList programProperties = xmlConfig.GetElementsByTagName("Program");
                    foreach (XmlNode child in programProperties)
                    {
                        _programname = child["Name"].InnerText.Trim();
                    }
                }
                catch (Exception exP1)
                {
                    logWriter.LogWrite(LogType.Error, "Read config file for Name: " + exP1);
                    _programname = "ERROR";
                }


                // Each property has its own try, so one missing element does not stop the others
                // from being read.
                try
                {
                    XmlNodeList programProperties = xmlConfig.GetElementsByTagName("Program");
                    foreach (XmlNode child in programProperties)
                    {
                        _version = child["Version"].InnerText.Trim();
                    }

                }
                catch (Exception exP2)
                {
                    logWriter.LogWrite(LogType.Error, "Read config file for Version: " + exP2);
                    _version = "ERROR";
                }


                try
                {
                    XmlNodeList programProperties = xmlConfig.GetElementsByTagName("Program");
                    foreach (XmlNode child in programProperties)
                    {
                        _copyright = child["Copyright"].InnerText.Trim();
                    }
                }
                catch (Exception exP3)
                {
                    logWriter.LogWrite(LogType.Error, "Read config file for Copyright: " + exP3);
                    _copyright = "ERROR";
                }



                try
                {
                    XmlNodeList programProperties = xmlConfig.GetElementsByTagName("Program");
                    foreach (XmlNode child in programProperties)
                    {
                        _icon = child["Icon"].InnerText.Trim();
                    }
                }
                catch (Exception)
                {
                    // Unlike the text fields, a missing Icon falls back to the default icon name
                    // rather than ERROR.
                    logWriter.LogWrite(LogType.Warning, "Not found custom config .ico:" + " Using default -> ico.default_48.ico");
                    _icon = "ico.default_48.ico";
                }


                try
                {
                    // If the name fell back to ERROR, the path becomes
                    // C:\ProgramData\ERROR\Config\profiler.version.
                    if (_programname.Trim() != "")
                    {
                        string versionFilePath = @"C:\ProgramData\" + _programname + @"\Config\profiler.version";
                        if (File.Exists(versionFilePath))
                        {
                            string fileVersion = File.ReadAllText(versionFilePath);

                            // Contents of " 1.2.3\r\n" give 1.2.3, which replaces the version from
                            // the embedded config.
                            if (fileVersion.Trim() != "")
                            {
                                _version = fileVersion.Trim();
                            }
                            else
                            {
                                logWriter.LogWrite(LogType.Warning, "Read config file for Version, version file is empty " + versionFilePath);
                            }

                        }
                        else
                        {
                            logWriter.LogWrite(LogType.Warning, "Read config file for Version, file not exists " + versionFilePath);
                        }
                    }

                }
                catch (Exception exV)
                {
                    logWriter.LogWrite(LogType.Warning, "Read config file for Version: " + exV.Message);
                }


                logWriter.LogWrite(String.Format("Labeling - {0} {1} {2} {3}", _programname, _version, _copyright, _icon));


            }

        }
        catch (Exception exWIN)
        {
            // An empty configurationFile means no flavour matched in the switch, so the failure is
            // reported as a config-selection problem rather than a read error.
            if (configurationFile == "" || configurationFile == null)
            {
                logWriter.LogWrite(LogType.Error, "Check .config assigned to this execution");
            }
            else
            {
                logWriter.LogWrite(LogType.Error, "Read config file: " + exWIN);
            }

        }

    }



    /// <summary>
    /// Values are fixed once the constructor returns.
    /// </summary>
    public string GetProgramName { get { return _programname; } }
    public string GetVersion { get { return _version; } }
    public string GetCopyright { get { return _copyright; } }
    public string GetConfigName { get { return _configname; } }
    public string GetIconName { get { return _icon; } }

    /// <summary>
    /// Static, so it is shared by all instances and keeps the flavour set by the last Conditional
    /// method that ran.
    /// </summary>
    public static string tipoEsecuzione = "";
}
