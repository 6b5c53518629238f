/*
 * Wires up the grids on the console's tabs for ODBC, printer driver settings, driver
 * substitutions, registry files, scripts and file types, each with near-identical handlers that
 * differ only by a name prefix. On each grid a CheckBox sits over column 0's header and is
 * re-centred every time that header is painted. Clicking it, or pressing Space on it, writes its
 * state into every row's select cell and sets the tab's checked counter to all or nothing. The
 * per-row helpers move that counter one step and set the header box to match. Clicking a row's
 * button column opens the directory group picker and writes the chosen group into that row;
 * Remove, Save and Refresh buttons delete ticked rows, call ExecuteSaveAll with the tab's status
 * label, or reload the registry and script lists. Each AddHeaderCheckBox method must run before
 * the grid paints or the box is clicked, because the location and click code read the header
 * CheckBox fields.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.IO;
using System.DirectoryServices.AccountManagement;
using Microsoft.Win32;

public partial class FormConsole : Form {

	/***********  ODBC  ************/
	private void ODBCBindGridView(){
       // Get total CheckBoxes in the GridView
       ODBCTotalCheckBoxes = dataGridViewODBC.RowCount;
       // Initialized total CheckBoxes checked by user to 0.
       ODBCTotalCheckedCheckBoxes = 0;
	}
	
	/// <summary>
	/// This handler is empty, so a committed row checkbox change in this grid updates no counter
	/// and leaves the header box as it is.
	/// </summary>
	private void ODBCSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e){

    }
	
	/// <summary> 
	/// Commits pending checkbox cell edits right away.    
	/// </summary> 
	private void ODBCSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e){
       // Without this commit a ticked cell stays dirty until focus leaves it, so its Value and
       // CellValueChanged would lag one click behind.
       if (dataGridViewODBC.CurrentCell is DataGridViewCheckBoxCell)
           dataGridViewODBC.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}
	
	/// <summary> 
	/// Header CheckBox Click event.    
	/// </summary> 
	private void ODBCHeaderCheckBox_MouseClick(object sender, MouseEventArgs e){
       // The sender is cast straight to CheckBox, so this handler may only be attached to one; by
       // the time MouseClick fires, the box's Checked already holds its new state.
       ODBCHeaderCheckBoxClick((CheckBox)sender);
	}
	
	/// <summary> 
	/// Header CheckBox Click event.    
	/// </summary> 
	private void ODBCHeaderCheckBox_KeyUp(object sender, KeyEventArgs e){
       // Only Space is handled because it is the key that toggles a focused CheckBox, so after a
       // keyboard toggle the rows follow the box's new state.
       if (e.KeyCode == Keys.Space)
           ODBCHeaderCheckBoxClick((CheckBox)sender);
	}
	
	/// <summary> 
	/// This is required event for reset Header CheckBox Location.    
	/// </summary> 
	private void ODBCSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e){
       // A RowIndex of -1 is the column header row; re-centring on every paint of column 0's
       // header keeps the box over it after resizing or scrolling.
       if (e.RowIndex == -1 && e.ColumnIndex == 0)
            ODBCResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
	}
	
   /// <summary> 
   /// This method is used for: 
       ///         - Creating aCheckBox for match Headet with DataGridView. 
   /// </summary> 
   private void ODBCAddHeaderCheckBox(){
       // A new box is created on each call and added to the grid's own Controls, so its Location
       // uses grid client coordinates, the same ones GetCellDisplayRectangle returns.
       ODBCHeaderCheckBox = new CheckBox();
       // The width is fixed at 15 pixels and the height is taken from LockCheckSeconds as it
       // stands.
       ODBCHeaderCheckBox.Size = new Size(15, LockCheckSeconds);

       dataGridViewODBC.Controls.Add(ODBCHeaderCheckBox);
   }
   
   /// <summary> 
   /// This method is used for: 
   ///     1-    Setting Header CheckBox in the exact center position of dataGridViewport 
   /// </summary> 
   private void ODBCResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex){
       // Passing true clips the rectangle to the visible part of the cell, so a header that is
       // partly scrolled off centres the box within what still shows.
       Rectangle oRectangle = dataGridViewODBC.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

       Point oPoint = new Point();
       // Worked example: for a cell at X 0 that is 40 wide with a 15-wide box, (40 - 15) / 2 = 12
       // by integer division, plus 1 gives X 13; the extra pixel nudges the box right, and the
       // same applies downward for Y.
       oPoint.X =  oRectangle.Location.X + (oRectangle.Width - ODBCHeaderCheckBox.Width) / 2 + 1;
       oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - ODBCHeaderCheckBox.Height) / 2 + 1;

       ODBCHeaderCheckBox.Location = oPoint;
   }
   
   /// <summary> 
   /// This method is used:     For looping and select, deselect  all Row CheckBoxes 
   /// </summary> 
   private void ODBCHeaderCheckBoxClick(CheckBox HCheckBox){
       // The flag is raised only while rows are being set in code and lowered at the end, so code
       // that reads it can tell these changes from a user's own ticks.
       ODBCIsHeaderCheckBoxClicked = true;

       // Every row gets the header's state through the column named ODBCSelect, whether or not
       // that row is visible.
       foreach (DataGridViewRow Row in dataGridViewODBC.Rows)
           ((DataGridViewCheckBoxCell)Row.Cells["ODBCSelect"]).Value = HCheckBox.Checked;

       // RefreshEdit reloads the current cell's editing value from the cell, so a checkbox in edit
       // mode shows the new state instead of its old one.
       dataGridViewODBC.RefreshEdit();
       // The counter is set in one step rather than counted: with 8 rows, a ticked box gives 8 and
       // an unticked one gives 0. This relies on ODBCTotalCheckBoxes already holding the row
       // count.
       ODBCTotalCheckedCheckBoxes = HCheckBox.Checked ? ODBCTotalCheckBoxes : 0;

       ODBCIsHeaderCheckBoxClicked = false;
   }

	/// <summary>
	/// Switching to row-header selection first makes the header click select the whole row; the row
	/// index is then written to the log.
	/// </summary>
	private void dataGridViewODBC_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e){
		dataGridViewODBC.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
		dataGridViewODBC.Rows[e.RowIndex].Selected=true;
		LogWriter.LogWrite("Select row "+e.RowIndex.ToString());
	}
	/**************  DriverSettings  ********************/

	private void dataGridViewDrvSet_CellClick(object sender, DataGridViewCellEventArgs e){
        // Only cells in real rows (RowIndex 0 or more) of the button column open the picker;
        // header clicks and other columns do nothing.
        if (e.RowIndex >= 0 && e.ColumnIndex == dataGridViewDrvSet.Columns["columnDrvSetBtn"].Index)
		{
			try{
				// Building a domain PrincipalContext first makes a machine with no reachable
				// domain throw before the picker opens; the object is not used any further here.
				using (PrincipalContext prn=new PrincipalContext(ContextType.Domain))
				// The using block disposes the picker on every path, including when reading the
				// chosen group throws.
				using (AdSearchForm opened_form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
				{
					DialogResult dialogresult = opened_form.ShowDialog();
					if (dialogresult == DialogResult.OK)
					{
						// GruppoScelto reads the choice from the closed picker; when it returns
						// null the Group cell keeps its previous value.
						string GruppoSc=GruppoScelto(opened_form);
						if (GruppoSc != null)
						dataGridViewDrvSet.Rows[e.RowIndex].Cells["ColumnDrvSetGroup"].Value =GruppoSc;
					}
				}
			}catch(Exception ex){
				LogWriter.LogWrite(LogType.Error, "Drive group select: " + ex.ToString());
				// Any exception in the block, whether from the context, the picker or the cell
				// write, ends here with the same domain warning. DefaultDesktopOnly shows the box
				// on the default desktop with no owner window, which is why the form is brought
				// back to the front afterwards.
				MessageBox.Show("You are not in Active Directory domain context",
								"Warning",
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning,
								MessageBoxDefaultButton.Button1,
								MessageBoxOptions.DefaultDesktopOnly);
				this.BringToFront();
			}
		}
	}
	
	/// <summary>
	/// Call this after the rows are loaded: the total becomes the current RowCount and the checked
	/// counter drops to 0, so the header sync compares against the new size.
	/// </summary>
	private void DrvSetBindGridView(){
       // Get total CheckBoxes in the GridView
       DrvSetTotalCheckBoxes = dataGridViewDrvSet.RowCount;
       // Initialized total CheckBoxes checked by user to 0.
       DrvSetTotalCheckedCheckBoxes = 0;
	}
	private void dataGridViewDrvSet_CellContentClick(object sender, DataGridViewCellEventArgs e){

	}
	
	private void DrvSetSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e){

    }

	/// <summary>
	/// Committing here makes each tick in this grid take effect at once rather than when the cell
	/// loses focus.
	/// </summary>
	private void DrvSetSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e){
       if (dataGridViewDrvSet.CurrentCell is DataGridViewCheckBoxCell)
           dataGridViewDrvSet.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}
	/// <summary>
	/// Casts the sender like the ODBC handler, so it must stay attached only to the header
	/// CheckBox.
	/// </summary>
	private void DrvSetHeaderCheckBox_MouseClick(object sender, MouseEventArgs e){
       DrvSetHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void DrvSetHeaderCheckBox_KeyUp(object sender, KeyEventArgs e){
       if (e.KeyCode == Keys.Space)
           DrvSetHeaderCheckBoxClick((CheckBox)sender);
	}
	/// <summary>
	/// Re-centres the header box whenever column 0's header cell repaints.
	/// </summary>
	private void DrvSetSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e){
       if (e.RowIndex == -1 && e.ColumnIndex == 0)
            DrvSetResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
	}
	
   /// <summary> 
   /// This method is used for: 
       ///         - Creating aCheckBox for match Headet with DataGridView. 
   /// </summary> 
   private void DrvSetAddHeaderCheckBox(){
       // Same construction as the ODBC header box: the box is placed in the grid's Controls with a
       // fixed width of 15.
       DrvSetHeaderCheckBox = new CheckBox();
       DrvSetHeaderCheckBox.Size = new Size(15, LockCheckSeconds);

       dataGridViewDrvSet.Controls.Add(DrvSetHeaderCheckBox);
   }
   /// <summary>
   /// The box is centred in the header cell's visible rectangle with a one-pixel offset right and
   /// down, the same arithmetic as the ODBC grid.
   /// </summary>
   private void DrvSetResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex){
       Rectangle oRectangle = dataGridViewDrvSet.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

       Point oPoint = new Point();
       oPoint.X =  oRectangle.Location.X + (oRectangle.Width - DrvSetHeaderCheckBox.Width) / 2 + 1;
       oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - DrvSetHeaderCheckBox.Height) / 2 + 1;

       DrvSetHeaderCheckBox.Location = oPoint;
   }
   
   /// <summary>
   /// Writes the header state into every ColumnDrvSetSelect cell, then sets the counter to
   /// DrvSetTotalCheckBoxes or 0, so the counter is only correct if the total matches the row
   /// count.
   /// </summary>
   private void DrvSetHeaderCheckBoxClick(CheckBox HCheckBox){
       DrvSetIsHeaderCheckBoxClicked = true;

       foreach (DataGridViewRow Row in dataGridViewDrvSet.Rows)
           ((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSetSelect"]).Value = HCheckBox.Checked;

       dataGridViewDrvSet.RefreshEdit();
       DrvSetTotalCheckedCheckBoxes = HCheckBox.Checked ? DrvSetTotalCheckBoxes : 0;

       DrvSetIsHeaderCheckBoxClicked = false;
   }
   
   /// <summary>
   /// Worked example: with 3 rows and 2 ticked, a cell that is now true raises the count to 3,
   /// which equals the total, so the header is ticked. Unticking one drops the count to 2 and
   /// clears the header. Setting Checked from code does not raise MouseClick or KeyUp, so the rows
   /// are not rewritten.
   /// </summary>
   private void DrvSetRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
   {
       // A null cell leaves both the counter and the header unchanged.
       if (RCheckBox != null)
       {
           // The count is kept between 0 and the total. Value is unboxed directly, so the cell
           // must hold a bool.
           if ((Boolean)RCheckBox.Value == true && DrvSetTotalCheckedCheckBoxes < DrvSetTotalCheckBoxes)
               DrvSetTotalCheckedCheckBoxes++;
           else if (DrvSetTotalCheckedCheckBoxes > 0)
               DrvSetTotalCheckedCheckBoxes--;

           // Since the count never goes above the total, the second branch is taken only when
           // every row is counted as ticked.
           if (DrvSetTotalCheckedCheckBoxes < DrvSetTotalCheckBoxes)
               DrvSetHeaderCheckBox.Checked = false;
           else if (DrvSetTotalCheckedCheckBoxes == DrvSetTotalCheckBoxes)
               DrvSetHeaderCheckBox.Checked = true;
       }
   }
	/// <summary>
	/// Passes this tab's status label, so ExecuteSaveAll reports its result where this tab shows
	/// it.
	/// </summary>
	private void buttonDrvSetSave_Click(object sender, EventArgs e){
		ExecuteSaveAll(labelStatusDrvSet); 
	}
	private void buttonDrvSetRemove_Click(object sender, EventArgs e){
		try{
			Boolean flag=false;
			// Each pass removes ticked rows while enumerating a copy of the collection (Mono's row
			// enumerator refuses a removal). The loop repeats until a pass removes nothing and the
			// second scan finds no ticked row, so a row passed over in one pass is caught by a
			// later one.
			while(!flag){
				flag=true;
				foreach (DataGridViewRow Row in dataGridViewDrvSet.Rows.Cast<DataGridViewRow>().ToList()){
					// The select value is unboxed directly; a cell without a bool throws, the
					// catch ends the removal, and rows already removed stay removed.
					if ((Boolean)((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSetSelect"]).Value==true)
					{
						dataGridViewDrvSet.Rows.Remove(Row);
						flag=false;
					}
				}
				foreach (DataGridViewRow Row in dataGridViewDrvSet.Rows){
					if ((Boolean)((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSetSelect"]).Value==true)flag=false;
				}
			} 
		} catch (Exception){
			// Nothing is shown to the user; the failure is recorded only in the log.
			LogWriter.LogWrite(LogType.Error," Remove row error: ");
			
		}
	}
	/**************  DriverSubstitutions  ***************/

	private void dataGridViewDrvSubst_CellClick(object sender, DataGridViewCellEventArgs e){
        // Returns early for header clicks and for any column other than the button column, so the
        // rest runs only for a row's button cell.
        if (e.RowIndex < 0 || e.ColumnIndex != dataGridViewDrvSubst.Columns["columnDrvSubstBtn"].Index)
            return;
		try{
			// Throws when there is no domain context, which leads to the warning in the catch
			// before the picker opens.
			using (PrincipalContext prn=new PrincipalContext(ContextType.Domain))
			using (AdSearchForm opened_form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
			{
				DialogResult dialogresult = opened_form.ShowDialog();
				if (dialogresult == DialogResult.OK)
				{
					// The Group cell is written only when a group was actually chosen; Cancel or a
					// null result keeps the existing value.
					string GruppoSc=GruppoScelto(opened_form);
					if (GruppoSc != null)
					dataGridViewDrvSubst.Rows[e.RowIndex].Cells["ColumnDrvSubstGroup"].Value =GruppoSc;
				}
			}
		}catch(Exception ex){
			LogWriter.LogWrite(LogType.Error, "Drive substitution group select: " + ex.ToString());
			// The same warning covers every exception in the block, not just a missing domain; the
			// form is brought back to the front because the box has no owner window.
			MessageBox.Show("You are not in Active Directory domain context",
							"Warning",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1,
							MessageBoxOptions.DefaultDesktopOnly);
			this.BringToFront();
		}		
	}
	
	/// <summary>
	/// Must run after the substitution rows are loaded, so that the total matches the grid and the
	/// checked counter starts from 0.
	/// </summary>
	private void DrvSubstBindGridView(){
       // Get total CheckBoxes in the GridView
       DrvSubstTotalCheckBoxes = dataGridViewDrvSubst.RowCount;
       // Initialized total CheckBoxes checked by user to 0.
       DrvSubstTotalCheckedCheckBoxes = 0;
	}
	
	private void dataGridViewDrvSubst_CellContentClick(object sender, DataGridViewCellEventArgs e){

	}
	
	private void DrvSubstSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e){
	}
	
	/// <summary>
	/// Commits checkbox edits at once so that values read from this grid are current after each
	/// click.
	/// </summary>
	private void DrvSubstSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e){
       if (dataGridViewDrvSubst.CurrentCell is DataGridViewCheckBoxCell)
           dataGridViewDrvSubst.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}
	
	private void DrvSubstHeaderCheckBox_MouseClick(object sender, MouseEventArgs e){
       DrvSubstHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void DrvSubstHeaderCheckBox_KeyUp(object sender, KeyEventArgs e){
       if (e.KeyCode == Keys.Space)
           DrvSubstHeaderCheckBoxClick((CheckBox)sender);
	}
	
	/// <summary>
	/// Keeps the header box centred over column 0's header cell.
	/// </summary>
	private void DrvSubstSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e){
       if (e.RowIndex == -1 && e.ColumnIndex == 0)
            DrvSubstResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
	}
	
   /// <summary>
   /// Builds the substitution grid's header box; the location code reads this field, so this must
   /// run before the first header paint.
   /// </summary>
   private void DrvSubstAddHeaderCheckBox(){
       DrvSubstHeaderCheckBox = new CheckBox();
       DrvSubstHeaderCheckBox.Size = new Size(15, LockCheckSeconds);

       dataGridViewDrvSubst.Controls.Add(DrvSubstHeaderCheckBox);
   }
   
   /// <summary>
   /// Centres the box in the visible header rectangle plus one pixel, as in the other grids.
   /// </summary>
   private void DrvSubstResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex){
       Rectangle oRectangle = dataGridViewDrvSubst.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

       Point oPoint = new Point();
       oPoint.X =  oRectangle.Location.X + (oRectangle.Width - DrvSubstHeaderCheckBox.Width) / 2 + 1;
       oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - DrvSubstHeaderCheckBox.Height) / 2 + 1;

       DrvSubstHeaderCheckBox.Location = oPoint;
   }
   
   /// <summary>
   /// Ticks or clears every ColumnDrvSubstSelect cell and sets the counter to the total or 0 in one
   /// step.
   /// </summary>
   private void DrvSubstHeaderCheckBoxClick(CheckBox HCheckBox){
       DrvSubstIsHeaderCheckBoxClicked = true;

       foreach (DataGridViewRow Row in dataGridViewDrvSubst.Rows)
           ((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSubstSelect"]).Value = HCheckBox.Checked;

       dataGridViewDrvSubst.RefreshEdit();
       DrvSubstTotalCheckedCheckBoxes = HCheckBox.Checked ? DrvSubstTotalCheckBoxes : 0;

       DrvSubstIsHeaderCheckBoxClicked = false;
   }
   
   /// <summary>
   /// Moves the substitution counter by one and sets the header box from the result: ticked only
   /// when the count equals DrvSubstTotalCheckBoxes.
   /// </summary>
   private void DrvSubstRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
   {
       if (RCheckBox != null)
       {
           if ((Boolean)RCheckBox.Value == true && DrvSubstTotalCheckedCheckBoxes < DrvSubstTotalCheckBoxes)
               DrvSubstTotalCheckedCheckBoxes++;
           else if (DrvSubstTotalCheckedCheckBoxes > 0)
               DrvSubstTotalCheckedCheckBoxes--;

           if (DrvSubstTotalCheckedCheckBoxes < DrvSubstTotalCheckBoxes)
               DrvSubstHeaderCheckBox.Checked = false;
           else if (DrvSubstTotalCheckedCheckBoxes == DrvSubstTotalCheckBoxes)
               DrvSubstHeaderCheckBox.Checked = true;
       }
   }

	/// <summary>
	/// Saves through the shared ExecuteSaveAll, with this tab's status label.
	/// </summary>
	private void buttonDrvSubstSave_Click(object sender, EventArgs e){
		ExecuteSaveAll(labelStatusDrvSubst); 
	}
	
	/// <summary>
	/// Repeats passes until no ticked row is left, in the same way as driver settings removal.
	/// </summary>
	private void buttonDrvSubstRemove_Click(object sender, EventArgs e){
		try{
			Boolean flag=false;
			while(!flag){
				flag=true;
				foreach (DataGridViewRow Row in dataGridViewDrvSubst.Rows.Cast<DataGridViewRow>().ToList()){
					if ((Boolean)((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSubstSelect"]).Value==true)
					{
						dataGridViewDrvSubst.Rows.Remove(Row);
						flag=false;
					}
				}
				foreach (DataGridViewRow Row in dataGridViewDrvSubst.Rows){
					if ((Boolean)((DataGridViewCheckBoxCell)Row.Cells["ColumnDrvSubstSelect"]).Value==true)flag=false;
				}
			} 
		} catch (Exception){
			// Any failure, including a select cell without a bool, stops the removal and is only
			// logged.
			LogWriter.LogWrite(LogType.Error," Remove row error: ");
			
		}
	}
	/**************  ADVANCED REGISTRY FILE  ********************/
	private void dataGridViewReg_CellClick(object sender, DataGridViewCellEventArgs e){
        // Only the columnRegBtn cell of a real row opens the group picker.
        if (e.RowIndex < 0 || e.ColumnIndex != dataGridViewReg.Columns["columnRegBtn"].Index)
            return;
		try{
			// A domain context is required before the picker opens; without one, control goes to
			// the warning.
			using (PrincipalContext prn=new PrincipalContext(ContextType.Domain))
			using (AdSearchForm opened_form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
			{
				DialogResult dialogresult = opened_form.ShowDialog();
				if (dialogresult == DialogResult.OK)
				{
					// A null choice leaves columnRegGroup as it was.
					string GruppoSc=GruppoScelto(opened_form);
					if (GruppoSc != null)
						dataGridViewReg.Rows[e.RowIndex].Cells["columnRegGroup"].Value =GruppoSc;
				}
			}
		}catch(Exception ex){
			LogWriter.LogWrite(LogType.Error, "Registry group select: " + ex.ToString());
			// The form is brought back to the front because the warning box appears on the default
			// desktop with no owner window.
			MessageBox.Show("You are not in Active Directory domain context",
							"Warning",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1,
							MessageBoxOptions.DefaultDesktopOnly);
			this.BringToFront();
		}
	}
	/// <summary>
	/// Must run after the registry rows are loaded, for example after a refresh, so the counter
	/// totals match the new rows.
	/// </summary>
	private void RegBindGridView(){
       // Get total CheckBoxes in the GridView
       RegTotalCheckBoxes = dataGridViewReg.RowCount;
       // Initialized total CheckBoxes checked by user to 0.
       RegTotalCheckedCheckBoxes = 0;
	}
	
	private void dataGridViewReg_CellContentClick(object sender, DataGridViewCellEventArgs e){

	}
	
	private void RegSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e){
	}
	
	/// <summary>
	/// Commits registry checkbox edits immediately rather than when focus moves on.
	/// </summary>
	private void RegSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e){
       if (dataGridViewReg.CurrentCell is DataGridViewCheckBoxCell)
           dataGridViewReg.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}
	
	private void RegHeaderCheckBox_MouseClick(object sender, MouseEventArgs e){
       RegHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void RegHeaderCheckBox_KeyUp(object sender, KeyEventArgs e){
       if (e.KeyCode == Keys.Space)
           RegHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void RegSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e){
       if (e.RowIndex == -1 && e.ColumnIndex == 0)
            RegResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
	}
	
   /// <summary> 
   /// This method is used for: 
       ///         - Creating aCheckBox for match Headet with DataGridView. 
   /// </summary> 
   private void RegAddHeaderCheckBox(){
       // Builds the registry grid's header box inside the grid so that cell coordinates apply to
       // it.
       RegHeaderCheckBox = new CheckBox();
       RegHeaderCheckBox.Size = new Size(15, LockCheckSeconds);

       dataGridViewReg.Controls.Add(RegHeaderCheckBox);
   }
   
   /// <summary>
   /// Centres the registry header box in column 0's visible header rectangle.
   /// </summary>
   private void RegResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex){
       Rectangle oRectangle = dataGridViewReg.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

       Point oPoint = new Point();
       oPoint.X =  oRectangle.Location.X + (oRectangle.Width - RegHeaderCheckBox.Width) / 2 + 1;
       oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - RegHeaderCheckBox.Height) / 2 + 1;

       RegHeaderCheckBox.Location = oPoint;
   }
   
   /// <summary>
   /// Sets every columnRegSelect cell to the header state, then sets the counter to the total or 0.
   /// </summary>
   private void RegHeaderCheckBoxClick(CheckBox HCheckBox){
       RegIsHeaderCheckBoxClicked = true;

       foreach (DataGridViewRow Row in dataGridViewReg.Rows)
           ((DataGridViewCheckBoxCell)Row.Cells["columnRegSelect"]).Value = HCheckBox.Checked;

       dataGridViewReg.RefreshEdit();
       RegTotalCheckedCheckBoxes = HCheckBox.Checked ? RegTotalCheckBoxes : 0;

       RegIsHeaderCheckBoxClicked = false;
   }
   
   /// <summary>
   /// Adds one for a cell that is now true while below the total, otherwise subtracts one while
   /// above zero, then ticks the header only at the full count.
   /// </summary>
   private void RegRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
   {
       if (RCheckBox != null)
       {
           if ((Boolean)RCheckBox.Value == true && RegTotalCheckedCheckBoxes < RegTotalCheckBoxes)
               RegTotalCheckedCheckBoxes++;
           else if (RegTotalCheckedCheckBoxes > 0)
               RegTotalCheckedCheckBoxes--;

           if (RegTotalCheckedCheckBoxes < RegTotalCheckBoxes)
               RegHeaderCheckBox.Checked = false;
           else if (RegTotalCheckedCheckBoxes == RegTotalCheckBoxes)
               RegHeaderCheckBox.Checked = true;
       }
   }
	/// <summary>
	/// Reloads the registry list; the counters stay as they are unless RegBindGridView runs
	/// afterwards.
	/// </summary>
	private void buttonRegRefresh_Click(object sender, EventArgs e){
		loadRegistryFile();
	}
	/// <summary>
	/// Saves through ExecuteSaveAll, with the registry tab's status label.
	/// </summary>
	private void buttonRegSave_Click(object sender, EventArgs e){
		ExecuteSaveAll(labelStatusReg); 
	}
	/*******  Registry script  *******/
	private void dataGridViewScript_CellClick(object sender, DataGridViewCellEventArgs e){
        // Clicks outside real rows or outside columnScriptBtn return at once.
        if (e.RowIndex < 0 || e.ColumnIndex != dataGridViewScript.Columns["columnScriptBtn"].Index)
            return;
		try{
			// The domain context is built before the picker so that a machine outside a domain
			// gets the warning instead of the dialog.
			using (PrincipalContext prn=new PrincipalContext(ContextType.Domain))
			using (AdSearchForm opened_form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
			{
				DialogResult dialogresult = opened_form.ShowDialog();
				if (dialogresult == DialogResult.OK)
				{
					// A null choice leaves columnScriptGroup unchanged.
					string GruppoSc=GruppoScelto(opened_form);
					if (GruppoSc != null)
						dataGridViewScript.Rows[e.RowIndex].Cells["columnScriptGroup"].Value =GruppoSc;
				}
			}
		}catch(Exception ex){
			LogWriter.LogWrite(LogType.Error, "Script group select: " + ex.ToString());
			MessageBox.Show("You are not in Active Directory domain context",
							"Warning",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1,
							MessageBoxOptions.DefaultDesktopOnly);
			this.BringToFront();
		}
	}
	/// <summary>
	/// Call after script rows are loaded so that the total and checked counters start from the
	/// current grid.
	/// </summary>
	private void ScriptBindGridView(){
       // Get total CheckBoxes in the GridView
       ScriptTotalCheckBoxes = dataGridViewScript.RowCount;
       // Initialized total CheckBoxes checked by user to 0.
       ScriptTotalCheckedCheckBoxes = 0;
	}
	
	private void dataGridViewScript_CellContentClick(object sender, DataGridViewCellEventArgs e){

	}
	private void ScriptSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e){
	}
	/// <summary>
	/// Commits script checkbox edits at once so that each tick is visible to later reads.
	/// </summary>
	private void ScriptSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e){
       if (dataGridViewScript.CurrentCell is DataGridViewCheckBoxCell)
           dataGridViewScript.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}
	
	private void ScriptHeaderCheckBox_MouseClick(object sender, MouseEventArgs e){
       ScriptHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void ScriptHeaderCheckBox_KeyUp(object sender, KeyEventArgs e){
       if (e.KeyCode == Keys.Space)
           ScriptHeaderCheckBoxClick((CheckBox)sender);
	}
	private void ScriptSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e){
       if (e.RowIndex == -1 && e.ColumnIndex == 0)
            ScriptResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
	}
	
   /// <summary> 
   /// This method is used for: 
       ///         - Creating aCheckBox for match Headet with DataGridView. 
   /// </summary> 
   private void ScriptAddHeaderCheckBox(){
       // Builds the script grid's header box with the same fixed width as the other grids.
       ScriptHeaderCheckBox = new CheckBox();
       ScriptHeaderCheckBox.Size = new Size(15, LockCheckSeconds);

       dataGridViewScript.Controls.Add(ScriptHeaderCheckBox);
   }
   /// <summary>
   /// Centres the script header box in column 0's visible header rectangle with a one-pixel offset.
   /// </summary>
   private void ScriptResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex){
       Rectangle oRectangle = dataGridViewScript.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

       Point oPoint = new Point();
       oPoint.X =  oRectangle.Location.X + (oRectangle.Width - ScriptHeaderCheckBox.Width) / 2 + 1;
       oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - ScriptHeaderCheckBox.Height) / 2 + 1;

       ScriptHeaderCheckBox.Location = oPoint;
   }
	/// <summary>
	/// Sets every columnScriptSelect cell and sets the counter to ScriptTotalCheckBoxes or 0 in one
	/// step.
	/// </summary>
	private void ScriptHeaderCheckBoxClick(CheckBox HCheckBox){
       ScriptIsHeaderCheckBoxClicked = true;

       foreach (DataGridViewRow Row in dataGridViewScript.Rows)
           ((DataGridViewCheckBoxCell)Row.Cells["columnScriptSelect"]).Value = HCheckBox.Checked;

       dataGridViewScript.RefreshEdit();
       ScriptTotalCheckedCheckBoxes = HCheckBox.Checked ? ScriptTotalCheckBoxes : 0;

       ScriptIsHeaderCheckBoxClicked = false;
   }
   /// <summary>
   /// Same counting as the other grids: the header box ends up ticked only when the count reaches
   /// ScriptTotalCheckBoxes.
   /// </summary>
   private void ScriptRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
   {
       if (RCheckBox != null)
       {
           if ((Boolean)RCheckBox.Value == true && ScriptTotalCheckedCheckBoxes < ScriptTotalCheckBoxes)
               ScriptTotalCheckedCheckBoxes++;
           else if (ScriptTotalCheckedCheckBoxes > 0)
               ScriptTotalCheckedCheckBoxes--;

           if (ScriptTotalCheckedCheckBoxes < ScriptTotalCheckBoxes)
               ScriptHeaderCheckBox.Checked = false;
           else if (ScriptTotalCheckedCheckBoxes == ScriptTotalCheckBoxes)
               ScriptHeaderCheckBox.Checked = true;
       }
   }
	/// <summary>
	/// Reloads the script list; rebind afterwards if the counters must match the new rows.
	/// </summary>
	private void buttonScriptRefresh_Click(object sender, EventArgs e){
		loadScriptFile();
	}
	/// <summary>
	/// Saves through ExecuteSaveAll, with the script tab's status label.
	/// </summary>
	private void buttonScriptSave_Click(object sender, EventArgs e){
		ExecuteSaveAll(labelStatusScript); 
	}
	private void dataGridViewFiletype_CellClick(object sender, DataGridViewCellEventArgs e){
        // Header row clicks have a negative RowIndex and are ignored.
        if (e.RowIndex < 0){
			return;
        }
		// Only the ColumnFiletypeBtn cell opens the picker; clicks in other columns fall through
		// and do nothing.
		if (e.ColumnIndex == dataGridViewFiletype.Columns["ColumnFiletypeBtn"].Index){
			try{
				// The domain context check comes first, so that a machine outside a domain jumps
				// straight to the warning.
				using (PrincipalContext prn=new PrincipalContext(ContextType.Domain))
				using (AdSearchForm opened_form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
				{
					DialogResult dialogresult = opened_form.ShowDialog();
					if (dialogresult == DialogResult.OK)
					{
						// A null choice leaves ColumnFiletypeGroup unchanged.
						string GruppoSc=GruppoScelto(opened_form);
						if (GruppoSc != null)
						dataGridViewFiletype.Rows[e.RowIndex].Cells["ColumnFiletypeGroup"].Value =GruppoSc;
					}
				}
			}catch(Exception ex){
				LogWriter.LogWrite(LogType.Error, "Filetype group select: " + ex.ToString());
				// The same warning is shown for any exception in the block, and the form is then
				// brought back to the front.
				MessageBox.Show("You are not in Active Directory domain context",
								"Warning",
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning,
								MessageBoxDefaultButton.Button1,
								MessageBoxOptions.DefaultDesktopOnly);
				this.BringToFront();
			}
		}
	}
	/// <summary>
	/// Call after file type rows are loaded: the total becomes the current RowCount and the checked
	/// counter 0.
	/// </summary>
	private void FiletypeBindGridView(){
       // Get total CheckBoxes in the GridView
       FiletypeTotalCheckBoxes = dataGridViewFiletype.RowCount;
       // Initialized total CheckBoxes checked by user to 0.
       FiletypeTotalCheckedCheckBoxes = 0;
	}
	
	private void dataGridViewFiletype_CellContentClick(object sender, DataGridViewCellEventArgs e){

	}
	private void FiletypeSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e){
	}
	/// <summary>
	/// Commits file type checkbox edits immediately.
	/// </summary>
	private void FiletypeSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e){
       if (dataGridViewFiletype.CurrentCell is DataGridViewCheckBoxCell)
           dataGridViewFiletype.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}
	private void FiletypeHeaderCheckBox_MouseClick(object sender, MouseEventArgs e){
       FiletypeHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void FiletypeHeaderCheckBox_KeyUp(object sender, KeyEventArgs e){
       if (e.KeyCode == Keys.Space)
           FiletypeHeaderCheckBoxClick((CheckBox)sender);
	}
	
	private void FiletypeSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e){
       if (e.RowIndex == -1 && e.ColumnIndex == 0)
            FiletypeResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
	}
	
   /// <summary> 
   /// This method is used for: 
       ///         - Creating aCheckBox for match Headet with DataGridView. 
   /// </summary> 
   private void FiletypeAddHeaderCheckBox(){
       // Builds the file type grid's header box; it must exist before the first header paint calls
       // the location method.
       FiletypeHeaderCheckBox = new CheckBox();
       FiletypeHeaderCheckBox.Size = new Size(15, LockCheckSeconds);

       dataGridViewFiletype.Controls.Add(FiletypeHeaderCheckBox);
   }
   
   /// <summary> 
   /// This method is used for: 
   ///     1-    Setting Header CheckBox in the exact center position of dataGridViewport 
   /// </summary> 
   private void FiletypeResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex){
       // The rectangle is clipped to what is visible, so the box centres on the shown part of the
       // header and gets the same one-pixel offset as the other grids.
       Rectangle oRectangle = dataGridViewFiletype.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

       Point oPoint = new Point();
       oPoint.X =  oRectangle.Location.X + (oRectangle.Width - FiletypeHeaderCheckBox.Width) / 2 + 1;
       oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - FiletypeHeaderCheckBox.Height) / 2 + 1;

       FiletypeHeaderCheckBox.Location = oPoint;
   }
}
