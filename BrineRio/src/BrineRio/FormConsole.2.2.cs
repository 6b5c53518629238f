/*
 * Handles the console form's button and grid events for five configuration tabs: ODBC data
 * sources, drive settings, drive substitutions, registry entries and scripts. Each grid follows
 * one pattern: a 15-pixel CheckBox sits over the header of column 0 and is moved back into place
 * whenever that header repaints. Clicking that box writes its state into every row's select cell,
 * and per-grid counters track how many rows are ticked. Add and Remove buttons append default rows
 * or delete ticked ones, and every Save button calls ExecuteSaveAll with its own tab's status
 * label. The group buttons in four grids open AdSearchForm only after a domain PrincipalContext
 * can be created. ODBC entries go through addOrEditODBC, using the driver list that LoadDrivers
 * fills for the chosen x64 or x86 platform.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlTypes;
using System.Diagnostics.Eventing.Reader;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrineRio.Properties;
using garnelix;

namespace BrineRio
{
    public partial class FormConsole : Form
    {
        /// <summary>
        /// Reads the chosen driver and platform from the two combo boxes and passes them to
        /// addOrEditODBC with true and an empty DSN, whereas the edit button passes false and the
        /// selected row's DSN. Input is only checked for being blank after trimming, so a value of
        /// spaces counts as missing and gets the warning instead.
        /// </summary>
        private void buttonODBCAdd_Click(object sender, EventArgs e)
        {
            // The inner catch reports any failure to the user in a message box; the outer catch
            // only receives exceptions thrown while showing that message, and writes them to the
            // log instead.
            try {
                try
                {
                    string Driver = comboBoxDriver.Text;
                    string BitCompilazione = comboBoxCompilazione.Text;
                    if (BitCompilazione.Trim() != "" && Driver.Trim() != "")
                    {
                        addOrEditODBC(Driver, BitCompilazione,true,"");
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Check platform and driver!");
                    }
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            catch (Exception exp)
            {
                LogWriter.LogWrite(LogType.Error,exp.Message);
            }
        }

        /// <summary>
        /// Edits the ODBC entry in the row under the current cell. It reads the DSN, driver and
        /// platform cells by column name and hands them to addOrEditODBC.
        /// </summary>
        private void buttonEditOdbc_Click(object sender, EventArgs e)
        {
            try {
                try
                {
                    // The "as string" cast yields null for a null or non-string value, so this
                    // returns early for a blank row as well as an empty one. If no row is current,
                    // CurrentRow is null and the lookup throws, which the inner catch shows as a
                    // message box.
                    if (string.IsNullOrEmpty(dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells[1].Value as string))
                    {
                        System.Windows.Forms.MessageBox.Show("Check the selected row!");
                        return;
                    }

                    // Each named cell must hold a non-null value, since ToString on a null Value
                    // throws and is reported by the inner catch. The three values passed on must
                    // then also be non-blank after trimming.
                    string DSN = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColDSN"].Value.ToString();
                    string Driver = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColDriver"].Value.ToString();
                    string BitCompilazione = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColPiattaforma"].Value.ToString();
                    string Cnn = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColCnnString"].Value.ToString();

                    if (DSN.Trim() != "" && Driver.Trim() != "" && BitCompilazione.Trim() != "")
                    {
                        addOrEditODBC(Driver, BitCompilazione,false,DSN);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Check the selected row values!");
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            catch (Exception exp)
            {
                LogWriter.LogWrite(LogType.Error,exp.Message);
            }
        }

        /// <summary>
        /// Refills the driver combo from the installed 32-bit or 64-bit ODBC drivers, choosing the
        /// list by the platform combo's text. The test is a substring match on "64": "x64" picks
        /// the 64-bit list, while "x86" or any other text falls to the 32-bit one.
        /// </summary>
        private void LoadDrivers(ComboBox comboBoxDriverList, ComboBox comboBoxCompilazioneBit)
        {
            comboBoxDriverList.Items.Clear();
            // Clearing the items first keeps repeated calls from piling up duplicates, and the
            // index is reset so no old selection survives into the new list.
            comboBoxDriverList.SelectedIndex = -1;

            if (comboBoxCompilazioneBit.Text.Contains("64"))
            {
                foreach (string driver in ODBC_TOOLS.GetInstalledDrivers64())
                {
                    comboBoxDriverList.Items.Add(driver);
                }
            }
            else
            {
                foreach (string driver in ODBC_TOOLS.GetInstalledDrivers32())
                {
                    comboBoxDriverList.Items.Add(driver);
                }
            }
            // Preselects the first driver only when at least one was found; with no drivers
            // installed for that platform the combo stays empty at index -1.
            if (comboBoxDriverList.Items.Count > 0)
                comboBoxDriverList.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills both the platform combo and the grid's platform column with the same two choices.
        /// Each is cleared first so that calling this again does not duplicate entries.
        /// </summary>
        private void LoadCompilazione(ComboBox comboBoxCompilazioneBit)
        {
            //carica la compilazione in 32 o 64 bit
            comboBoxCompilazioneBit.Items.Clear();
            comboBoxCompilazioneBit.Items.Add("x64");
            comboBoxCompilazioneBit.Items.Add("x86");
            // The default goes to index 0, which is "x64", only when the combo shows no text yet;
            // text already present is left alone.
            if (string.IsNullOrEmpty(comboBoxCompilazioneBit.Text))
                comboBoxCompilazioneBit.SelectedIndex = 0;
            dataGridViewColPiattaforma.Items.Clear();
            dataGridViewColPiattaforma.Items.Add("x64");
            dataGridViewColPiattaforma.Items.Add("x86");
        }



        /// <summary>
        /// Saves through the shared ExecuteSaveAll routine; only the status label passed in differs
        /// from the other tabs' save buttons.
        /// </summary>
        private void buttonODBCSave_Click(object sender, EventArgs e)
        {
            ExecuteSaveAll(labelStatusODBC);
        }

        /// <summary>
        /// Deletes every ODBC row whose ODBCSelect checkbox is ticked. The outer loop keeps making
        /// passes, and each pass that removes a row forces another pass. The loop ends only after a
        /// pass that removes nothing and finds no ticked row left.
        /// </summary>
        private void buttonODBCRemove_Click(object sender, EventArgs e)
        {
            try
            {
                Boolean volte = false;
                while (volte == false)
                {
                    volte = true;
                    foreach (DataGridViewRow dr in dataGridViewODBC.Rows)
                    {
                        // The unboxing cast needs a bool in the cell. A null value throws here and
                        // lands in the catch below, which logs the message and shows it.
                        if ((bool)((DataGridViewCheckBoxCell)dr.Cells["ODBCSelect"]).Value)
                        {
                            dataGridViewODBC.Rows.Remove(dr);
                            volte = false;
                        }
                    }
                    // A second scan over the remaining rows forces another pass if any of them is
                    // still ticked after the removal loop.
                    foreach (DataGridViewRow dr in dataGridViewODBC.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)dr.Cells["ODBCSelect"]).Value != false)
                            volte = false;
                    }
                }
            }
            catch (Exception exp)
            {
                string h = exp.Message;
                //Log
                LogWriter.LogWrite(LogType.Error, " Remove row error: " + h);
                System.Windows.Forms.MessageBox.Show(h);
            }
        }


        #region - ODBC Checkboxes -
        /// <summary>
        /// Resets the ODBC counters. The total is taken from the grid's current RowCount and the
        /// ticked count restarts at zero, so this belongs after the rows are loaded.
        /// </summary>
        private void ODBCBindGridView()
        {
            ODBCTotalCheckBoxes = dataGridViewODBC.RowCount;
            ODBCTotalCheckedCheckBoxes = 0;
        }

        //Cell value changed
        private void ODBCSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        //Current Cell dirty state changed
        private void ODBCSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits a checkbox edit at once instead of when the cell loses focus. The new bool
            // is then in Value, and CellValueChanged fires, as soon as the box is clicked.
            if (dataGridViewODBC.CurrentCell is DataGridViewCheckBoxCell)
                dataGridViewODBC.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        //On Mouse Click Event (Handles CheckBox Click)
        private void ODBCHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            // The mouse handler and the Space-key handler below both call the same header routine,
            // so mouse and keyboard toggling behave alike.
            ODBCHeaderCheckBoxClick((CheckBox)sender);
        }

        private void ODBCHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                ODBCHeaderCheckBoxClick((CheckBox)sender);
        }

        //To reset the header checkbox bounds if the header cell location or size gets changed
        private void ODBCSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Row -1 is the header row. Only the header of column 0 carries the overlaid checkbox,
            // so only its painting triggers a reposition, which keeps the box aligned after
            // scrolling or column resizing.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                ODBCResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }

        //Method to add CheckBox in the Checkbox Header Cell
        private void ODBCAddHeaderCheckBox()
        {
            // The header checkbox is a separate control placed on the grid, not a cell. It must
            // exist before ODBCResetHeaderCheckBoxLocation runs, because that method reads its
            // Width and Height.
            ODBCHeaderCheckBox = new CheckBox();
            ODBCHeaderCheckBox.Size = new System.Drawing.Size(15, 15);
            //Add the CheckBox into the DataGridView
            dataGridViewODBC.Controls.Add(ODBCHeaderCheckBox);
        }

        //Method to reset the header checkbox location on header cell location/siz change
        private void ODBCResetHeaderCheckBoxLocation(Int32 ColumnIndex, Int32 RowIndex)
        {
            //Get the column header cell bounds
            Rectangle oRectangle = dataGridViewODBC.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

            Point oPoint = new Point();

            // Centres the box in the header cell using integer division, then adds one pixel.
            // Example: a cell at X 0 and 40 wide gives 0 + (40 - 15) / 2 + 1 = 13; a height of 22
            // gives (22 - 15) / 2 + 1 = 4.
            oPoint.X = oRectangle.Location.X + (oRectangle.Width - ODBCHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - ODBCHeaderCheckBox.Height) / 2 + 1;

            //Change the location of the CheckBox to make it stay on the header
            ODBCHeaderCheckBox.Location = oPoint;
        }

        //Method to handle CheckBox Click event
        private void ODBCHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            // The flag is raised only while this routine writes every row's select cell. It marks
            // those value changes as coming from the header rather than from single rows.
            ODBCIsHeaderCheckBoxClicked = true;

            foreach (DataGridViewRow Row in dataGridViewODBC.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["ODBCSelect"]).Value = HCheckBox.Checked;

            // RefreshEdit redraws the cell currently being edited, so it shows the newly written
            // value instead of its old pending edit.
            dataGridViewODBC.RefreshEdit();

            // Every row now matches the header's state, so the ticked count is either all rows or
            // none.
            ODBCTotalCheckedCheckBoxes = HCheckBox.Checked ? ODBCTotalCheckBoxes : 0;

            ODBCIsHeaderCheckBoxClicked = false;
        }

        /// <summary>
        /// Switches the grid to row-header selection before selecting the clicked row, so a click
        /// on the header selects the whole row. The row index is then written to the log.
        /// </summary>
        private void dataGridViewODBC_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            dataGridViewODBC.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            dataGridViewODBC.Rows[e.RowIndex].Selected = true;
            LogWriter.LogWrite("Select row "+e.RowIndex.ToString());
        }



        #endregion

        #region - Drive Settings -
        /// <summary>
        /// Opens the directory group picker when the button column of a data row is clicked. A
        /// RowIndex below zero means the column header was clicked, and that is ignored.
        /// </summary>
        private void dataGridViewDrvSet_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridViewDrvSet.Columns["ColumnDrvSetBtn"].Index)
                {
                    try
                    {
                        // The context is created and disposed at once; its only role here is to
                        // throw when no domain can be reached. That sends control to the warning
                        // below before the dialog ever opens.
                        using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain)) { }

                        using (AdSearchForm dlg = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
                        {
                            DialogResult result = dlg.ShowDialog();


                            if (result == DialogResult.OK)
                            {
                                // The group cell changes only when the dialog closes with OK and
                                // returns a non-null name. Cancelling leaves the existing group as
                                // it was.
                                if (dlg.ReturnName != null)
                                    dataGridViewDrvSet.Rows[e.RowIndex].Cells["ColumnDrvSetGroup"].Value = (dlg.ReturnName).ToString();
                            }
                        }
                    }
                    catch
                    {
                        // The bare catch shows this same warning for any exception in the block,
                        // including ones raised by the dialog itself. DefaultDesktopOnly shows the
                        // box on the default desktop, and BringToFront then puts the form back on
                        // top.
                        MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        this.BringToFront();
                    }
                }
            }
        }
        /// <summary>
        /// Same counter reset as for ODBC, applied to the drive settings grid; it belongs after
        /// that grid's rows are loaded.
        /// </summary>
        private void DrvSetBindGridView()
        {
            DrvSetTotalCheckBoxes = dataGridViewDrvSet.RowCount;
            DrvSetTotalCheckedCheckBoxes = 0;
        }

        /// <summary>
        /// Does nothing; button-column clicks are acted on in the CellClick handler above.
        /// </summary>
        private void dataGridViewDrvSet_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
        //Cell value changed
        private void DrvSetSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        //Current Cell dirty state changed
        private void DrvSetSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits checkbox edits immediately, as for the ODBC grid, so a row tick is visible
            // in Value right after the click.
            if (dataGridViewDrvSet.CurrentCell is DataGridViewCheckBoxCell)
                dataGridViewDrvSet.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        //On Mouse Click Event (Handles CheckBox Click)
        private void DrvSetHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            DrvSetHeaderCheckBoxClick((CheckBox)sender);
        }

        private void DrvSetHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                DrvSetHeaderCheckBoxClick((CheckBox)sender);
        }

        //To reset the header checkbox bounds if the header cell location or size gets changed
        private void DrvSetSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Repositions the drive settings header box whenever the header of column 0 is
            // painted, using the same centring sums as the ODBC grid.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                DrvSetResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }

        //Method to add CheckBox in the Checkbox Header Cell
        private void DrvSetAddHeaderCheckBox()
        {
            // Creates the 15-by-15 header box for the drive settings grid. It must run before the
            // first header repaint, since the repositioning method reads this control.
            DrvSetHeaderCheckBox = new CheckBox();
            DrvSetHeaderCheckBox.Size = new System.Drawing.Size(15, 15);
            //Add the CheckBox into the DataGridView
            dataGridViewDrvSet.Controls.Add(DrvSetHeaderCheckBox);
        }

        //Method to reset the header checkbox location on header cell location/siz change
        private void DrvSetResetHeaderCheckBoxLocation(Int32 ColumnIndex, Int32 RowIndex)
        {
            //Get the column header cell bounds
            Rectangle oRectangle = dataGridViewDrvSet.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

            Point oPoint = new Point();

            oPoint.X = oRectangle.Location.X + (oRectangle.Width - DrvSetHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - DrvSetHeaderCheckBox.Height) / 2 + 1;

            //Change the location of the CheckBox to make it stay on the header
            DrvSetHeaderCheckBox.Location = oPoint;
        }

        //Method to handle CheckBox Click event
        private void DrvSetHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            // Same sequence as the ODBC header routine: raise the flag, write every
            // ColumnDrvSetSelect cell, refresh the edit, set the counter to all or none, then
            // lower the flag.
            DrvSetIsHeaderCheckBoxClicked = true;

            foreach (DataGridViewRow Row in dataGridViewDrvSet.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSetSelect"]).Value = HCheckBox.Checked;

            dataGridViewDrvSet.RefreshEdit();

            DrvSetTotalCheckedCheckBoxes = HCheckBox.Checked ? DrvSetTotalCheckBoxes : 0;

            DrvSetIsHeaderCheckBoxClicked = false;
        }

        //Method to handle current checkbox cell check/uncheck
        private void DrvSetRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
        {
            // Keeps the ticked count in step with one row's change and mirrors it on the header
            // box. Example with 3 rows: at 2 ticked, a cell turning true gives 3, equal to the
            // total, so the header becomes checked; that cell turning false gives 2 and the header
            // is cleared. The count stays between zero and the total, and a null cell is ignored.
            if (RCheckBox != null)
            {
                //Modifiy Counter;            
                if ((Boolean)RCheckBox.Value && DrvSetTotalCheckedCheckBoxes < DrvSetTotalCheckBoxes)
                    DrvSetTotalCheckedCheckBoxes++;
                else if (DrvSetTotalCheckedCheckBoxes > 0)
                    DrvSetTotalCheckedCheckBoxes--;

                //Change state of the header CheckBox.
                if (DrvSetTotalCheckedCheckBoxes < DrvSetTotalCheckBoxes)
                    DrvSetHeaderCheckBox.Checked = false;
                else if (DrvSetTotalCheckedCheckBoxes == DrvSetTotalCheckBoxes)
                    DrvSetHeaderCheckBox.Checked = true;
            }
        }
        /// <summary>
        /// Appends a drive settings row of seven default values. The array positions follow the
        /// grid's column order, so adding or reordering columns means updating this array. The
        /// group defaults to the current domain plus "\Domain Users", for example "EXAMPLE\Domain
        /// Users".
        /// </summary>
        private void buttonDrvSetAdd_Click(object sender, EventArgs e)
        {

            dataGridViewDrvSet.Rows.Add(new object[]
            {
                false,
                "A",
                true,
                true,
                "",
                GetCurrentDomainCONSOLE() + "\\Domain Users",
                false
            });
        }

        private void buttonDrvSetSave_Click(object sender, EventArgs e)
        {
            ExecuteSaveAll(labelStatusDrvSet);
        }

        /// <summary>
        /// Same repeated-pass removal as the ODBC remove button, applied to ColumnDrvSetSelect.
        /// Here a failure is only logged with a fixed text, and no message box is shown.
        /// </summary>
        private void buttonDrvSetRemove_Click(object sender, EventArgs e)
        {
            try
            {
                Boolean volte = false;
                while (volte == false)
                {
                    volte = true;
                    foreach (DataGridViewRow dr in dataGridViewDrvSet.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)dr.Cells["ColumnDrvSetSelect"]).Value)
                        {
                            dataGridViewDrvSet.Rows.Remove(dr);
                            volte = false;
                        }
                    }
                    foreach (DataGridViewRow dr in dataGridViewDrvSet.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)dr.Cells["ColumnDrvSetSelect"]).Value != false)
                            volte = false;
                    }
                }
            }
            catch (Exception exp)
            {
                string h = exp.Message;
                //Log
                LogWriter.LogWrite(LogType.Error, " Remove row error: ");
            }
        }


        #endregion

        #region "- Drive Substitution -"
        /// <summary>
        /// Same domain check and group picker as the drive settings grid; the chosen name goes into
        /// ColumnDrvSubstGroup.
        /// </summary>
        private void dataGridViewDrvSubst_CellClick(object sender, DataGridViewCellEventArgs e)
        {


            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridViewDrvSubst.Columns["ColumnDrvSubstBtn"].Index)
                {
                    try
                    {
                        // As above, this context exists only to throw when no domain is available,
                        // so the warning appears before the dialog opens.
                        using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain)) { }

                        using (AdSearchForm dlg = new AdSearchForm(adArrayList, LogWriter,wl, currentCfg.theme))
                        {
                            DialogResult result = dlg.ShowDialog();


                            if (result == DialogResult.OK)
                            {
                                if (dlg.ReturnName != null)
                                    dataGridViewDrvSubst.Rows[e.RowIndex].Cells["ColumnDrvSubstGroup"].Value = (dlg.ReturnName).ToString();
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        this.BringToFront();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the substitution counters from the grid's current row count. Like the other
        /// grids, it belongs after that grid's rows are loaded.
        /// </summary>
        private void DrvSubstBindGridView()
        {
            DrvSubstTotalCheckBoxes = dataGridViewDrvSubst.RowCount;
            DrvSubstTotalCheckedCheckBoxes = 0;
        }

        private void dataGridViewDrvSubst_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
        //Cell value changed
        private void DrvSubstSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        //Current Cell dirty state changed
        private void DrvSubstSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits checkbox edits at once, so a tick reaches Value without waiting for the cell
            // to lose focus.
            if (dataGridViewDrvSubst.CurrentCell is DataGridViewCheckBoxCell)
                dataGridViewDrvSubst.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        //On Mouse Click Event (Handles CheckBox Click)
        private void DrvSubstHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            DrvSubstHeaderCheckBoxClick((CheckBox)sender);
        }

        private void DrvSubstHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                DrvSubstHeaderCheckBoxClick((CheckBox)sender);
        }

        //To reset the header checkbox bounds if the header cell location or size gets changed
        private void DrvSubstSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Keeps the substitution header box over column 0's header after scrolling or
            // resizing.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                DrvSubstResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }

        //Method to add CheckBox in the Checkbox Header Cell
        private void DrvSubstAddHeaderCheckBox()
        {
            DrvSubstHeaderCheckBox = new CheckBox();
            DrvSubstHeaderCheckBox.Size = new System.Drawing.Size(15, 15);
            //Add the CheckBox into the DataGridView
            dataGridViewDrvSubst.Controls.Add(DrvSubstHeaderCheckBox);
        }

        //Method to reset the header checkbox location on header cell location/siz change
        private void DrvSubstResetHeaderCheckBoxLocation(Int32 ColumnIndex, Int32 RowIndex)
        {
            //Get the column header cell bounds
            Rectangle oRectangle = dataGridViewDrvSubst.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

            Point oPoint = new Point();

            // Same centring as the other grids: half the spare width or height, rounded down, plus
            // one pixel.
            oPoint.X = oRectangle.Location.X + (oRectangle.Width - DrvSubstHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - DrvSubstHeaderCheckBox.Height) / 2 + 1;

            //Change the location of the CheckBox to make it stay on the header
            DrvSubstHeaderCheckBox.Location = oPoint;
        }

        //Method to handle CheckBox Click event
        private void DrvSubstHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            // Writes the header state into every ColumnDrvSubstSelect cell, then sets the counter
            // to all rows or zero to match.
            DrvSubstIsHeaderCheckBoxClicked = true;

            foreach (DataGridViewRow Row in dataGridViewDrvSubst.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSubstSelect"]).Value = HCheckBox.Checked;

            dataGridViewDrvSubst.RefreshEdit();

            DrvSubstTotalCheckedCheckBoxes = HCheckBox.Checked ? DrvSubstTotalCheckBoxes : 0;

            DrvSubstIsHeaderCheckBoxClicked = false;
        }

        //Method to handle current checkbox cell check/uncheck
        private void DrvSubstRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
        {
            // Same counter logic as DrvSetRowCheckBoxClick. A null cell is skipped, while a cell
            // whose Value is null throws on the Boolean cast.
            if (RCheckBox != null)
            {
                //Modifiy Counter;            
                if ((Boolean)RCheckBox.Value && DrvSubstTotalCheckedCheckBoxes < DrvSubstTotalCheckBoxes)
                    DrvSubstTotalCheckedCheckBoxes++;
                else if (DrvSubstTotalCheckedCheckBoxes > 0)
                    DrvSubstTotalCheckedCheckBoxes--;

                //Change state of the header CheckBox.
                if (DrvSubstTotalCheckedCheckBoxes < DrvSubstTotalCheckBoxes)
                    DrvSubstHeaderCheckBox.Checked = false;
                else if (DrvSubstTotalCheckedCheckBoxes == DrvSubstTotalCheckBoxes)
                    DrvSubstHeaderCheckBox.Checked = true;
            }
        }
        /// <summary>
        /// Appends a six-value substitution row in column order. Its group again defaults to the
        /// current domain's "Domain Users".
        /// </summary>
        private void buttonDrvSubstAdd_Click(object sender, EventArgs e)
        {
            dataGridViewDrvSubst.Rows.Add(new object[]
                        {
                false,
                "A",
                "",
                "",
                GetCurrentDomainCONSOLE() + "\\Domain Users",
                false
                        });
        }

        private void buttonDrvSubstSave_Click(object sender, EventArgs e)
        {
            ExecuteSaveAll(labelStatusDrvSubst);
        }

        /// <summary>
        /// Repeated-pass removal of rows with ColumnDrvSubstSelect ticked. It stops after a pass
        /// that removes nothing and finds no ticked row, and failures are only logged.
        /// </summary>
        private void buttonDrvSubstRemove_Click(object sender, EventArgs e)
        {
            try
            {
                Boolean volte = false;
                while (volte == false)
                {
                    volte = true;
                    foreach (DataGridViewRow dr in dataGridViewDrvSubst.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)dr.Cells["ColumnDrvSubstSelect"]).Value)
                        {
                            dataGridViewDrvSubst.Rows.Remove(dr);
                            volte = false;
                        }
                    }
                    foreach (DataGridViewRow dr in dataGridViewDrvSubst.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)dr.Cells["ColumnDrvSubstSelect"]).Value != false)
                            volte = false;
                    }
                }
            }
            catch (Exception exp)
            {
                string h = exp.Message;
                //Log
                LogWriter.LogWrite(LogType.Error, " Remove row error: ");
            }
        }


        #endregion

        #region "- Registry -"


        /// <summary>
        /// Registry grid version of the group picker. It fires only for the columnRegBtn column on
        /// a data row and writes the result to columnRegGroup.
        /// </summary>
        private void dataGridViewReg_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridViewReg.Columns["columnRegBtn"].Index)
                {
                    try
                    {
                        // Throws outside a reachable domain, which routes straight to the warning
                        // instead of the dialog.
                        using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain)) { }

                        using (AdSearchForm dlg = new AdSearchForm(adArrayList, LogWriter,wl, currentCfg.theme))
                        {
                            DialogResult result = dlg.ShowDialog();


                            if (result == DialogResult.OK)
                            {
                                if (dlg.ReturnName != null)
                                    dataGridViewReg.Rows[e.RowIndex].Cells["columnRegGroup"].Value = (dlg.ReturnName).ToString();
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        this.BringToFront();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the registry counters: the total becomes the grid's RowCount and the ticked count
        /// starts at zero.
        /// </summary>
        private void RegBindGridView()
        {
            RegTotalCheckBoxes = dataGridViewReg.RowCount;
            RegTotalCheckedCheckBoxes = 0;
        }

        private void dataGridViewReg_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
        //Cell value changed
        private void RegSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        //Current Cell dirty state changed
        private void RegSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits checkbox edits immediately, so the header and row logic see the new value
            // right away.
            if (dataGridViewReg.CurrentCell is DataGridViewCheckBoxCell)
                dataGridViewReg.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        //On Mouse Click Event (Handles CheckBox Click)
        private void RegHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            RegHeaderCheckBoxClick((CheckBox)sender);
        }

        private void RegHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                RegHeaderCheckBoxClick((CheckBox)sender);
        }

        //To reset the header checkbox bounds if the header cell location or size gets changed
        private void RegSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Realigns the registry header checkbox whenever column 0's header cell repaints.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                RegResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }

        //Method to add CheckBox in the Checkbox Header Cell
        private void RegAddHeaderCheckBox()
        {
            RegHeaderCheckBox = new CheckBox();
            RegHeaderCheckBox.Size = new System.Drawing.Size(15, 15);
            //Add the CheckBox into the DataGridView
            dataGridViewReg.Controls.Add(RegHeaderCheckBox);
        }
        //Method to reset the header checkbox location on header cell location/siz change
        private void RegResetHeaderCheckBoxLocation(Int32 ColumnIndex, Int32 RowIndex)
        {
            //Get the column header cell bounds
            Rectangle oRectangle = dataGridViewReg.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

            Point oPoint = new Point();

            oPoint.X = oRectangle.Location.X + (oRectangle.Width - RegHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - RegHeaderCheckBox.Height) / 2 + 1;

            //Change the location of the CheckBox to make it stay on the header
            RegHeaderCheckBox.Location = oPoint;
        }

        //Method to handle CheckBox Click event
        private void RegHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            // Writes the header's state into every columnRegSelect cell, then sets the counter to
            // all rows or none.
            RegIsHeaderCheckBoxClicked = true;

            foreach (DataGridViewRow Row in dataGridViewReg.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["columnRegSelect"]).Value = HCheckBox.Checked;

            dataGridViewReg.RefreshEdit();

            RegTotalCheckedCheckBoxes = HCheckBox.Checked ? RegTotalCheckBoxes : 0;

            RegIsHeaderCheckBoxClicked = false;
        }
        //Method to handle current checkbox cell check/uncheck
        private void RegRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
        {
            // Adjusts the registry ticked count by one for the changed row, clamped between zero
            // and the total. It checks the header box only when the count equals the total.
            if (RCheckBox != null)
            {
                //Modifiy Counter;            
                if ((Boolean)RCheckBox.Value && RegTotalCheckedCheckBoxes < RegTotalCheckBoxes)
                    RegTotalCheckedCheckBoxes++;
                else if (RegTotalCheckedCheckBoxes > 0)
                    RegTotalCheckedCheckBoxes--;

                //Change state of the header CheckBox.
                if (RegTotalCheckedCheckBoxes < RegTotalCheckBoxes)
                    RegHeaderCheckBox.Checked = false;
                else if (RegTotalCheckedCheckBoxes == RegTotalCheckBoxes)
                    RegHeaderCheckBox.Checked = true;
            }
        }

        /// <summary>
        /// Reloads the registry grid through loadRegistryFile.
        /// </summary>
        private void buttonRegRefresh_Click(object sender, EventArgs e)
        {
            loadRegistryFile();
        }

        /// <summary>
        /// Saves through the shared ExecuteSaveAll, reporting to the registry tab's label.
        /// </summary>
        private void buttonRegSave_Click(object sender, EventArgs e)
        {
            ExecuteSaveAll(labelStatusReg);

        }

        #endregion

        #region - Script -
        /// <summary>
        /// Script grid version of the group picker. It runs only for columnScriptBtn clicks on data
        /// rows and writes the returned name into columnScriptGroup.
        /// </summary>
        private void dataGridViewScript_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridViewScript.Columns["columnScriptBtn"].Index)
                {
                    try
                    {
                        // Used only as a domain probe: a failure here shows the warning and skips
                        // the dialog.
                        using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain)) { }

                        using (AdSearchForm dlg = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
                        {
                            DialogResult result = dlg.ShowDialog();

                            if (result == DialogResult.OK)
                            {
                                if (dlg.ReturnName != null)
                                    dataGridViewScript.Rows[e.RowIndex].Cells["columnScriptGroup"].Value = (dlg.ReturnName).ToString();
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        this.BringToFront();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the script counters from the grid's current row count, with none ticked.
        /// </summary>
        private void ScriptBindGridView()
        {
            ScriptTotalCheckBoxes = dataGridViewScript.RowCount;
            ScriptTotalCheckedCheckBoxes = 0;
        }

        private void dataGridViewScript_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
        //Cell value changed
        private void ScriptSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        //Current Cell dirty state changed
        private void ScriptSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits checkbox edits at once for the script grid.
            if (dataGridViewScript.CurrentCell is DataGridViewCheckBoxCell)
                dataGridViewScript.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        //On Mouse Click Event (Handles CheckBox Click)
        private void ScriptHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            ScriptHeaderCheckBoxClick((CheckBox)sender);
        }

        private void ScriptHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                ScriptHeaderCheckBoxClick((CheckBox)sender);
        }

        //To reset the header checkbox bounds if the header cell location or size gets changed
        private void ScriptSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Repositions the script header box when column 0's header is painted.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                ScriptResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }

        //Method to add CheckBox in the Checkbox Header Cell
        private void ScriptAddHeaderCheckBox()
        {
            // Creates the 15-by-15 script header box, which must exist before the first header
            // repaint reads its size.
            ScriptHeaderCheckBox = new CheckBox();
            ScriptHeaderCheckBox.Size = new System.Drawing.Size(15, 15);
            //Add the CheckBox into the DataGridView
            dataGridViewScript.Controls.Add(ScriptHeaderCheckBox);
        }

        //Method to reset the header checkbox location on header cell location/siz change
        private void ScriptResetHeaderCheckBoxLocation(Int32 ColumnIndex, Int32 RowIndex)
        {
            //Get the column header cell bounds
            Rectangle oRectangle = dataGridViewScript.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

            Point oPoint = new Point();

            // Centres the script header box; for example, a 60-wide cell at X 100 gives 100 + (60
            // - 15) / 2 + 1 = 123.
            oPoint.X = oRectangle.Location.X + (oRectangle.Width - ScriptHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - ScriptHeaderCheckBox.Height) / 2 + 1;

            //Change the location of the CheckBox to make it stay on the header
            ScriptHeaderCheckBox.Location = oPoint;
        }

        //Method to handle CheckBox Click event
        private void ScriptHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            // Writes the header state into every columnScriptSelect cell. The flag is raised only
            // during the write, and the counter ends at all rows or zero.
            ScriptIsHeaderCheckBoxClicked = true;

            foreach (DataGridViewRow Row in dataGridViewScript.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["columnScriptSelect"]).Value = HCheckBox.Checked;

            dataGridViewScript.RefreshEdit();

            ScriptTotalCheckedCheckBoxes = HCheckBox.Checked ? ScriptTotalCheckBoxes : 0;

            ScriptIsHeaderCheckBoxClicked = false;
        }
        #endregion
    }
}
