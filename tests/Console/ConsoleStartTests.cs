/*
 * Checks, without starting the console, the helpers its start and its form rely on. It resolves
 * this machine's configuration from agents.cfg and container.cfg, adds tagged tree nodes, fills
 * the registry-defaults grid from saved flags and the catalogue, and takes a picked group from the
 * directory picker. The form tests build FormConsole through ConsoleHarness.WithControls and reach
 * its private members by reflection through Call and Field. The Console collection runs these
 * tests one at a time alongside the other tests that set the console's statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

// The pieces the console's start and its joined FormConsole rest on (ConsoleHarness builds the form
// behind the licence check).
[Collection("Console")]
public class ConsoleStartTests
{
    [Fact]
    public void TargetContainerId_GivesTheContainerOfThisMachineAndDefaultOtherwise()
    {
        string container = "<root><Configuration><ConfigurationId>7</ConfigurationId><ConfigurationName>Sales</ConfigurationName></Configuration></root>";
        // Each call writes a fresh Config folder whose only agent has the given FQDN and container
        // 7, then asks for this machine's container. A new folder per call keeps the two cases
        // apart.
        Func<string, int> resolve = agentName =>
        {
            string root = TestFolders.New();
            string configDir = Path.Combine(root, "Config");
            Directory.CreateDirectory(configDir);
            File.WriteAllText(Path.Combine(configDir, "agents.cfg"),
                "<root><Agent><AgentName>a</AgentName><AgentFqdn>" + agentName + "</AgentFqdn><ContainerId>7</ContainerId></Agent></root>");
            File.WriteAllText(Path.Combine(configDir, "container.cfg"), container);
            LogWriter log = new LogWriter("", Path.Combine(root, "Logs"), "test.log", "TST");
            return TargetContainerId.GetTargetContainerId(configDir, "agents.cfg", "container.cfg", "P", "1", log);
        };

        // With the host name as FQDN the agent matches and 7 comes back. With a random host name
        // nothing matches and the result falls to 0.
        Assert.Equal(7, resolve(Dns.GetHostName()));
        Assert.Equal(0, resolve("no-such-host-" + Guid.NewGuid().ToString("N")));
    }

    [Fact]
    public void MenuNodeAdd_TagsTheNodeItCreates()
    {
        TreeView tree = new TreeView();
        AppModel app = new AppModel("Office");
        // The five-argument Add takes the tag third and the two image indexes last. The asserts
        // check that the node can be found by its key and carries all of them.
        TreeNode node = tree.Nodes.Add("Word", "Word", app, 3, 4);

        Assert.Same(node, tree.Nodes["Word"]);
        Assert.Same(app, node.Tag);
        Assert.Equal(3, node.ImageIndex);
        Assert.Equal(4, node.SelectedImageIndex);
    }

    [Fact]
    public void RegistryDefaults_SavedFlagsWinAndMissingOnesTakeTheCatalogueDefault()
    {
        FormConsole form = ConsoleHarness.WithControls();
        // The first catalogue entry that is on by default and the first that is off by default.
        RegistryTweak onByDefault = null, offByDefault = null;
        foreach (RegistryTweak t in RegistryTweakCatalog.All)
        {
            if (t.DefaultEnabled && onByDefault == null) onByDefault = t;
            if (!t.DefaultEnabled && offByDefault == null) offByDefault = t;
        }

        // The saved flags turn the default-on entry off and name an id the catalogue lacks.
        Dictionary<string, bool> saved = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase) {
            { onByDefault.Id, false }, { "not-in-catalogue", true }
        };
        ConsoleHarness.Call(form, "PopulateRegistryDefaultsGrid", saved);

        DataGridView grid = ConsoleHarness.Field<DataGridView>(form, "dataGridViewRegDefaults");
        // One row per catalogue entry: the unknown saved id adds no row.
        Assert.Equal(RegistryTweakCatalog.All.Count, grid.Rows.Count);
        Dictionary<string, bool> shown = new Dictionary<string, bool>();
        foreach (DataGridViewRow row in grid.Rows)
            shown[(string)row.Tag] = (bool)ConsoleHarness.Call(form, "IsRegDefaultRowEnabled", row);
        Assert.False(shown[onByDefault.Id]);
        Assert.False(shown[offByDefault.Id]);
        // Only the default-on entry turned off differs from the catalogue, so the enabled count is
        // the default-enabled count minus one. The default-off entry stays off because nothing
        // saved names it.
        Assert.Equal(RegistryTweakCatalog.DefaultEnabledIds().Count - 1, CountTrue(shown));

        // No settings node for the configuration: the catalogue defaults.
        ConsoleHarness.Call(form, "PopulateRegistryDefaultsGrid", new object[] { null });
        foreach (DataGridViewRow row in grid.Rows)
            Assert.Equal(RegistryTweakCatalog.ById((string)row.Tag).DefaultEnabled, (bool)ConsoleHarness.Call(form, "IsRegDefaultRowEnabled", row));

        // An empty cell is not enabled.
        grid.Rows[0].Cells["columnRegDefEnabled"].Value = null;
        Assert.False((bool)ConsoleHarness.Call(form, "IsRegDefaultRowEnabled", grid.Rows[0]));
    }

    [Fact]
    public void GruppoScelto_ReturnsThePickedSidAndLetsTheGridShowItsName()
    {
        FormConsole form = ConsoleHarness.WithControls();
        // The picker is created uninitialised, so no dialog or directory search runs; only its
        // return fields are set.
        AdSearchForm picker = (AdSearchForm)FormatterServices.GetUninitializedObject(typeof(AdSearchForm));
        picker.ReturnName = "S-1-5-21-1-2-3-1001";
        picker.ReturnDisplayName = "Sales";

        Assert.Equal("S-1-5-21-1-2-3-1001", ConsoleHarness.Call(form, "GruppoScelto", picker));
        // The pick is also recorded as SID to display name in sidLookup, the case-insensitive map
        // WithControls creates.
        Assert.Equal("Sales", ConsoleHarness.Field<Dictionary<string, string>>(form, "sidLookup")["S-1-5-21-1-2-3-1001"]);

        picker.ReturnName = null;
        // With no SID picked, the result is null.
        Assert.Null(ConsoleHarness.Call(form, "GruppoScelto", picker));
    }

    static int CountTrue(Dictionary<string, bool> values)
    {
        int n = 0;
        foreach (bool v in values.Values) if (v) n++;
        return n;
    }
}
