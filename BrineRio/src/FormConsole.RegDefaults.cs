/*
 * Runs the Registry defaults tab: the catalogue of registry settings (RegistryTweakCatalog) shown
 * one row per entry with its Enable tick, group, name, description and the Windows versions it
 * applies to. ReadXmlFile fills the grid from the <RegistryDefaults> node of the selected
 * configuration (an entry without a saved flag takes the catalogue default), saveAllXml writes
 * one <Reg> per row from the row's Tag (the entry id) and IsRegDefaultRowEnabled. The header
 * check box ticks or clears every row, the "..." button shows what the entry writes and what this
 * machine currently holds, and Save goes through ExecuteSaveAll like every other tab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public partial class FormConsole : Form
{
    // Header check box of the Enable column; created by RegDefAddHeaderCheckBox.
    CheckBox RegDefHeaderCheckBox = null;

    /// <summary>
    /// Refills the grid with the whole catalogue. savedDefaults holds the Enable flag stored per
    /// entry id; null (no settings node for this configuration) or a missing id gives the
    /// catalogue default, the same rule ConfigSettings.enabledRegistryDefaultIds applies.
    /// </summary>
    private void PopulateRegistryDefaultsGrid(Dictionary<string, bool> savedDefaults)
    {
        dataGridViewRegDefaults.Rows.Clear();
        foreach (RegistryTweak tweak in RegistryTweakCatalog.All)
        {
            bool enabled;
            if (savedDefaults == null || !savedDefaults.TryGetValue(tweak.Id, out enabled))
                enabled = tweak.DefaultEnabled;

            int rowIndex = dataGridViewRegDefaults.Rows.Add(enabled, tweak.GroupName, tweak.Name, tweak.Description, tweak.AppliesTo);
            DataGridViewRow row = dataGridViewRegDefaults.Rows[rowIndex];
            // saveAllXml takes the entry id from the Tag.
            row.Tag = tweak.Id;
            row.Cells[columnRegDefDescription.Index].ToolTipText = tweak.Description;
        }
        LogWriter.LogWrite("Registry defaults: " + dataGridViewRegDefaults.Rows.Count + " entries shown"
            + (savedDefaults == null ? " (catalogue defaults)" : ", " + savedDefaults.Count + " saved flags"));
        RegDefSyncHeaderCheckBox();
    }

    /// <summary>
    /// The Enable tick of one row: true only for a ticked cell.
    /// </summary>
    private bool IsRegDefaultRowEnabled(DataGridViewRow row)
    {
        object value = row.Cells[columnRegDefEnabled.Index].Value;
        if (value is bool) return (bool)value;
        bool parsed;
        return value != null && bool.TryParse(value.ToString(), out parsed) && parsed;
    }

    /// <summary>
    /// Creates the header check box of the Enable column. Unlike the other grids, whose header
    /// boxes the constructor wires, this one wires its own click.
    /// </summary>
    private void RegDefAddHeaderCheckBox()
    {
        RegDefHeaderCheckBox = new CheckBox();
        RegDefHeaderCheckBox.Size = new Size(15, LockCheckSeconds);
        RegDefHeaderCheckBox.Click += RegDefHeaderCheckBox_Click;
        dataGridViewRegDefaults.Controls.Add(RegDefHeaderCheckBox);
    }

    // Ticks or clears every row as the header box now stands (mouse click or space bar).
    private void RegDefHeaderCheckBox_Click(object sender, EventArgs e)
    {
        dataGridViewRegDefaults.EndEdit();
        foreach (DataGridViewRow row in dataGridViewRegDefaults.Rows)
            row.Cells[columnRegDefEnabled.Index].Value = RegDefHeaderCheckBox.Checked;
        dataGridViewRegDefaults.RefreshEdit();
    }

    // The header box is ticked when every row is enabled.
    private void RegDefSyncHeaderCheckBox()
    {
        if (RegDefHeaderCheckBox == null) return;
        bool all = dataGridViewRegDefaults.Rows.Count > 0;
        foreach (DataGridViewRow row in dataGridViewRegDefaults.Rows)
        {
            if (!IsRegDefaultRowEnabled(row)) { all = false; break; }
        }
        RegDefHeaderCheckBox.Checked = all;
    }

    // Keeps the header box centred on the Enable column's header cell.
    private void dataGridViewRegDefaults_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        if (RegDefHeaderCheckBox == null) return;
        if (e.RowIndex == -1 && e.ColumnIndex == columnRegDefEnabled.Index)
        {
            Rectangle header = dataGridViewRegDefaults.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
            RegDefHeaderCheckBox.Location = new Point(
                header.Location.X + (header.Width - RegDefHeaderCheckBox.Width) / 2 + 1,
                header.Location.Y + (header.Height - RegDefHeaderCheckBox.Height) / 2 + 1);
        }
    }

    // The "..." button: what the entry writes, and what this machine holds now.
    private void dataGridViewRegDefaults_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0 || e.ColumnIndex != columnRegDefDetail.Index) return;

        RegistryTweak tweak = RegistryTweakCatalog.ById(dataGridViewRegDefaults.Rows[e.RowIndex].Tag as string);
        if (tweak == null) return;
        MessageBox.Show(this, RegistryTweakApplier.ReadCurrentValues(tweak), tweak.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // Commits a tick at once, so CellValueChanged follows the click instead of the next cell.
    private void dataGridViewRegDefaults_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        if (dataGridViewRegDefaults.CurrentCell is DataGridViewCheckBoxCell)
            dataGridViewRegDefaults.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }

    private void dataGridViewRegDefaults_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0 || e.ColumnIndex != columnRegDefEnabled.Index) return;
        RegDefSyncHeaderCheckBox();
    }

    /// <summary>
    /// Saves through ExecuteSaveAll, with the Registry defaults tab's status label.
    /// </summary>
    private void buttonRegDefSave_Click(object sender, EventArgs e)
    {
        ExecuteSaveAll(labelStatusRegDefaults);
    }
}
