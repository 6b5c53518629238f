using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

// The console's statics (configDir, LogWriter, currentCfg...) are shared by every FormConsole, so
// the tests that set them run one at a time.
[CollectionDefinition("Console", DisableParallelization = true)]
public class ConsoleCollection { }

// Builds the console's form behind its start, and so behind the licence check: the Designer part
// alone (InitializeComponent), never the constructor, which takes the edit lock, syncs and then
// checks the licence.
static class ConsoleHarness
{
    public const BindingFlags Member = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    // A FormConsole with every Designer control created, as the constructor has it right after
    // InitializeComponent, and the SID lookup the constructor's field initialiser makes.
    public static FormConsole WithControls()
    {
        FormConsole form = (FormConsole)FormatterServices.GetUninitializedObject(typeof(FormConsole));
        typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(form, null);
        typeof(FormConsole).GetMethod("InitializeComponent", Member).Invoke(form, null);
        typeof(FormConsole).GetField("sidLookup", Member).SetValue(form, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
        return form;
    }

    // Points the console's folders and log at a new test folder, as its constructor does with
    // C:\ProgramData\<product>; gives the Config folder.
    public static string UseNewFolder()
    {
        string root = TestFolders.New();
        string configDir = Directory.CreateDirectory(Path.Combine(root, "Config")).FullName;
        SetStatic("configDir", configDir);
        SetStatic("logDirectory", Path.Combine(root, "Logs"));
        SetStatic("LogWriter", new LogWriter(Path.Combine(root, "Logs"), "agentConsole.log", "CSL"));
        return configDir;
    }

    public static object Call(object form, string method, params object[] args)
    {
        return typeof(FormConsole).GetMethod(method, Member).Invoke(form, args);
    }

    public static T Field<T>(object form, string name)
    {
        return (T)typeof(FormConsole).GetField(name, Member).GetValue(form);
    }

    public static void SetStatic(string name, object value)
    {
        typeof(FormConsole).GetField(name, Member).SetValue(null, value);
    }
}
