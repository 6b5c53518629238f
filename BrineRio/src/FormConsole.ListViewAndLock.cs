/*
 * Handles the console form's editing actions: moving rows in the rule grids with direction
 * buttons, adding rule rows with default values, switching the application menu between its tree
 * and a flat detail list with inline rename and bulk edits, and holding the shared-configuration
 * edit lock. The list is rebuilt from the tree each time it is shown. Each list row keeps an
 * ItemContext pointing at both its AppModel and its source tree node, so edits land in both
 * places. The lock is written locally, pushed to the server and read back to confirm it. Once
 * confirmed, a WinForms timer renews the sync marker, warns before the 15-minute lock lifetime
 * ends, and closes the console through lockLost when the lock is gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using GARNELIX.TcpSyncFile;

public partial class FormConsole : Form
{
    // ── PULSANTI DIREZIONALI: AGGIORNAMENTO DINAMICO GRIGLIE ────────────────────

    // Il gestore Click aggiornato per tutti i pulsanti
    private void PulsantiDirezionali_Click(object sender, EventArgs e)
    {
        // Items without a Tag return at once. A Tag that is not UP, DOWN, UPALL or DOWNALL leaves
        // the target equal to the current row, so the range check further down drops it.
        var btn = sender as ToolStripItem;
        if (btn == null || btn.Tag == null) return;

        // Lettura dinamica dal contenitore (Tooltip/Parent)
        ToolStrip contenitore = btn.Owner;
        // The owning ToolStrip's Tag names the grid it serves; when it holds a grid, that grid
        // becomes the selected one, otherwise the grid already stored in _grigliaSelezionata is
        // used.
        if (contenitore != null && contenitore.Tag is DataGridView nuovaGriglia)
        {
            _grigliaSelezionata = nuovaGriglia;
        }

        if (_grigliaSelezionata == null) return;
        // With rows present but no current row, focus the grid and put the cursor on the first
        // visible column of row 0, so the first press acts on the top row; DataGridView refuses an
        // invisible cell as CurrentCell.
        if (_grigliaSelezionata.CurrentRow == null && _grigliaSelezionata.Rows.Count > 0)
        {
            _grigliaSelezionata.Focus();
            int colIdx = 0;
            for (int i = 0; i < _grigliaSelezionata.Columns.Count; i++)
                if (_grigliaSelezionata.Columns[i].Visible) { colIdx = i; break; }
            _grigliaSelezionata.CurrentCell = _grigliaSelezionata.Rows[0].Cells[colIdx];
        }
        if (_grigliaSelezionata.CurrentRow == null) return;
        int indiceAttuale = _grigliaSelezionata.CurrentRow.Index;
        int indiceTarget = indiceAttuale;
        // The last movable index leaves out the new-row placeholder shown when AllowUserToAddRows
        // is true: with Rows.Count 5 including the placeholder, ultimaPos is 3, so DOWNALL never
        // moves a row below it.
        int ultimaPos = _grigliaSelezionata.AllowUserToAddRows ?
                        _grigliaSelezionata.Rows.Count - 2 :
                        _grigliaSelezionata.Rows.Count - 1;

        // ToUpper makes the direction tags case-insensitive.
        switch (btn.Tag.ToString().ToUpper())
        {
            case "UP": indiceTarget = indiceAttuale - 1; break;
            case "DOWN": indiceTarget = indiceAttuale + 1; break;
            case "UPALL": indiceTarget = 0; break;
            case "DOWNALL": indiceTarget = ultimaPos; break;
        }

        // Rejects moves off either end and moves to the same place: UP on row 0 gives -1, and
        // DOWNALL on the last real row gives its own index, and both return without change.
        if (indiceTarget < 0 || indiceTarget > ultimaPos || indiceAttuale == indiceTarget) return;

        // The ID column found for this grid is passed to SpostaRiga together with the source and
        // target indices.
        string colonnaID = OttieniColonnaID(_grigliaSelezionata);
        SpostaRiga(_grigliaSelezionata, indiceAttuale, indiceTarget, colonnaID);
    }

    /// <summary>
    /// Add a printer to printer datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonPrtAdd_Click(object sender, EventArgs e)
    {
        // The values follow the printer grid's column order; the group cell defaults to the
        // console's domain from GetCurrentDomainCONSOLE followed by \Domain Users. The
        // columnEnable cell is then set to true by name, so a new rule starts enabled whatever the
        // array put there.
        int rowIndex = dataGridViewPrinters.Rows.Add(new object[]
            { false, "\\\\computer\\shared printer name", "", GetCurrentDomainCONSOLE() + "\\Domain Users", false, false });

        // Forza la cella della checkbox a 'true' (selezionata) per i nuovi inserimenti
        dataGridViewPrinters.Rows[rowIndex].Cells["columnEnable"].Value = true;

    }

    /// <summary>
    /// Add a drive mapping to its datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonMapAdd_Click(object sender, EventArgs e)
    {

        // A drive mapping starts on letter A with empty paths and the domain's Domain Users group,
        // then is enabled through columnEnable like the other grids.
        int rowIndex = dataGridViewMapping.Rows.Add(new object[]
             { false, "A", "", "", "", GetCurrentDomainCONSOLE() + "\\Domain Users", false, false });

        // Forza la cella della checkbox a 'true' (selezionata) per i nuovi inserimenti
        dataGridViewMapping.Rows[rowIndex].Cells["columnEnable"].Value = true;

    }

    /// <summary>
    /// Add a drive set to its datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonDrvSetAdd_Click(object sender, EventArgs e)
    {
        // A drive set row starts on letter A with its two boolean cells already true, plus the
        // domain's Domain Users group.
        int rowIndex = dataGridViewDrvSet.Rows.Add(new object[]
            { false, "A", true, true, "", GetCurrentDomainCONSOLE() + "\\Domain Users", false, false });

        // Forza la cella della checkbox a 'true' (selezionata) per i nuovi inserimenti
        dataGridViewDrvSet.Rows[rowIndex].Cells["columnEnable"].Value = true;

    }

    /// <summary>
    /// Add a drive subst to its datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonDrvSubstAdd_Click(object sender, EventArgs e)
    {
        // The subst grid has seven columns, one fewer than mapping, so its array is shorter; the
        // order must match the grid's columns.
        int rowIndex = dataGridViewDrvSubst.Rows.Add(new object[]
            { false, "A", "", "" , GetCurrentDomainCONSOLE() + "\\Domain Users", false, false });

        // Forza la cella della checkbox a 'true' (selezionata) per i nuovi inserimenti
        dataGridViewDrvSubst.Rows[rowIndex].Cells["columnEnable"].Value = true;

    }

    /// <summary>
    /// Add a filetype to its datagrid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonFiletypeAdd_Click(object sender, EventArgs e)
    {
        // The file-type grid takes ten values; the group cell is the eighth, again the console
        // domain plus \Domain Users.
        int rowIndex = dataGridViewFiletype.Rows.Add(new object[]
            { false, "", "", false, "", "", "", GetCurrentDomainCONSOLE() + "\\Domain Users", false, false });

        // Forza la cella della checkbox a 'true' (selezionata) per i nuovi inserimenti
        dataGridViewFiletype.Rows[rowIndex].Cells["columnEnable"].Value = true;

    }

    /// <summary>
    /// Ritorna l'immagine richiesta. All'interno della pagina costruisce l'icona la
    /// prima volta e poi lo riutilizza. 
    /// </summary>
    /// <param name="serveAlbero"></param>
    /// <returns></returns>
    private Image OttieniIconaPulsante(bool serveAlbero)
    {
        // Each icon is drawn once and kept in its field, and later calls return that same Bitmap,
        // so a caller that disposed it would break the switch button for every later call.
        if (serveAlbero && _iconaAlberoPersistente != null) return _iconaAlberoPersistente;
        if (!serveAlbero && _iconaListaPersistente != null) return _iconaListaPersistente;

        // Both icons are 16x16 on white: the tree shows a branching line with three filled squares
        // as nodes, and the list shows three horizontal bars.
        Bitmap bmp = new Bitmap(16, 16);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            if (serveAlbero)
            {
                using (Pen penLinee = new Pen(Color.Black, 1.5f))
                {
                    g.DrawLine(penLinee, 4, 8, 8, 8);
                    g.DrawLine(penLinee, 8, 4, 8, 12);
                    g.DrawLine(penLinee, 8, 4, 12, 4);
                    g.DrawLine(penLinee, 8, 12, 12, 12);
                    using (Brush b = new SolidBrush(Color.Black))
                    {
                        g.FillRectangle(b, 2, 6, 4, 4);
                        g.FillRectangle(b, 11, 2, 4, 4);
                        g.FillRectangle(b, 11, 10, 4, 4);
                    }
                }
                // Only the Graphics is disposed at the end of the using block; the bitmap stored
                // here stays alive and is returned.
                _iconaAlberoPersistente = bmp; // Caching statico
            }
            else
            {
                using (Pen penLista = new Pen(Color.Black, 2f))
                {
                    g.DrawLine(penLista, 2, 4, 14, 4);
                    g.DrawLine(penLista, 2, 8, 14, 8);
                    g.DrawLine(penLista, 2, 12, 14, 12);
                }
                _iconaListaPersistente = bmp; // Caching statico
            }
        }
        return bmp;
    }


    /// <summary>
    /// Switch between tree and detailed list view
    /// </summary>
    /// <param name="alberoSorgente"></param>
    public void ConfiguraEConvertiVista(TreeView alberoSorgente)
    {
        // A null tree leaves the view unchanged.
        if (alberoSorgente == null) return;
        // targetTV is stored so PosizionaPulsanti, the switch handler and the double-click rebuild
        // can reach the tree later.
        this.targetTV = alberoSorgente;
        // The switch button, list, floating editor and their handlers are created only on the
        // first call. Later calls only refill the rows, so handlers are never attached twice.
        if (this.btnSwitch == null)
        {
            // The button starts with the list icon because the tree is what is shown at first.
            this.btnSwitch = new Button
            {
                Size = new Size(32, 28),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                Cursor = Cursors.Hand,
                BackgroundImage = OttieniIconaPulsante(false),
                BackgroundImageLayout = ImageLayout.Center
            };
            this.btnSwitch.Click += btnSwitch_Click;
            // The button joins the tree's parent and follows the tree whenever its size changes.
            if (targetTV.Parent != null) targetTV.Parent.Controls.Add(btnSwitch);
            targetTV.SizeChanged += (s, e) => PosizionaPulsanti();
        }
        if (this.lv == null)
        {
            // The list copies the tree's location, size, anchor and image list so it can take the
            // tree's exact place when the views are swapped.
            this.lv = new ListView
            {
                Visible = false,
                Location = targetTV.Location,
                Size = targetTV.Size,
                Anchor = targetTV.Anchor,
                View = View.Details,
                GridLines = true,
                FullRowSelect = true,
                LabelEdit = false,
                SmallImageList = targetTV.ImageList,
                MultiSelect = false,
                HideSelection = true,
                CheckBoxes = false
            };

            // Column 0 has zero width and holds the item text, and column 1 is the selection mark.
            // The eight titled columns follow as indices 2 to 9, matching the SubItems order built
            // in PopolaRicorsivo and the indices used by the click handlers.
            this.lv.Columns.Add(string.Empty, 0);
            this.lv.Columns.Add("☐", 35, HorizontalAlignment.Center);
            string[] titoli = new string[] { "App", "Enabled", "Shortcut", "Permission", "Not User/Group", "Menu Path", "Executable (Cmd)", "Parameters" };
            // Widths pair with titoli by index, so both arrays must keep the same length.
            int[] larghezze = new int[] { 160, 65, 65, 180, 95, 120, 120, 100 };
            for (int i = 0; i < titoli.Length; i++) this.lv.Columns.Add(titoli[i], larghezze[i]);

            if (targetTV.Parent != null) targetTV.Parent.Controls.Add(lv);
            lv.MouseDoubleClick += lv_MouseDoubleClick;
            lv.MouseClick += lv_MouseClick;

            SendMessage(lv.Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, new IntPtr(2), new IntPtr(2));

            // The floating TextBox renames an app in place: Enter or losing focus saves through
            // SalvaModificaTesto, and Escape hides it without saving.
            txtEditFlottante = new TextBox { Visible = false, BorderStyle = BorderStyle.FixedSingle };
            txtEditFlottante.Leave += (s, e) => SalvaModificaTesto();
            txtEditFlottante.KeyDown += (s, e) =>
            {
                // Marking the key handled and suppressed keeps Enter and Escape from being
                // processed further by the TextBox.
                if (e.KeyCode == Keys.Enter) { SalvaModificaTesto(); e.SuppressKeyPress = true; e.Handled = true; }
                else if (e.KeyCode == Keys.Escape) { txtEditFlottante.Visible = false; e.SuppressKeyPress = true; e.Handled = true; }
            };
            // As a child of the list, the box uses list coordinates, the same ones SubItem.Bounds
            // returns in lv_MouseDoubleClick.
            lv.Controls.Add(txtEditFlottante);

            // Clicking the header of column 1 flips every app row's mark at once; folder rows have
            // no mark and are skipped.
            lv.ColumnClick += (s, e) =>
            {
                if (e.Column == 1 && lv.Items.Count > 0) // Solo colonna di selezione per le app
                    {
                    // allCheckedState is shared with lv_MouseClick, which recomputes it after each
                    // single-row toggle so the header keeps matching the rows.
                    allCheckedState = !allCheckedState;
                    lv.BeginUpdate();
                    lv.Columns[1].Text = allCheckedState ? "☑" : "☐";
                    foreach (ListViewItem item in lv.Items)
                    {
                        if (item.Tag is ItemContext ctx && ctx.Modello != null && ctx.Modello.isApp)
                            item.SubItems[1].Text = allCheckedState ? "☑" : "☐";
                    }
                    lv.EndUpdate();
                }
            };
        }
        // isPopulating is true only while the rows are being rebuilt.
        isPopulating = true;
        // Clearing the items also drops all marks, so the header state is reset to match.
        lv.Items.Clear();
        allCheckedState = false;
        lv.Columns[1].Text = "☐";
        lv.BeginUpdate();
        ArrayList elencoCategorie = new ArrayList { "Start Menu" };
        foreach (TreeNode nodo in targetTV.Nodes)
            if (nodo.Parent != null && nodo.Tag is AppModel modello && !modello.isApp) elencoCategorie.Add(nodo.Text);
        // A temporary FormApp is built only to turn permission SIDs into domain and account names
        // during the walk; it is disposed and cleared right after. PopolaRicorsivo shows "-" when
        // the field is null.
        formDecodificatoreTemporaneo = new FormApp(new AppModel { Name = string.Empty }, elencoCategorie, adArrayList, LogWriter, wl, util, currentCfg.theme);
        // Every root is walked, so apps at any depth end up in one flat list in tree order.
        foreach (TreeNode root in targetTV.Nodes) PopolaRicorsivo(root);
        formDecodificatoreTemporaneo.Dispose(); formDecodificatoreTemporaneo = null;
        // Only column 7, Menu Path, is auto-sized: a width of -1 fits its longest entry, and the
        // other columns keep the widths set when the list was created.
        foreach (ColumnHeader col in lv.Columns)
        {
            bool saltaAuto = (col.Index == 0 || col.Index == 1 || col.Index == 2 || col.Index == 3 || col.Index == 4 || col.Index == 5 || col.Index == 6 || col.Index == 8 || col.Index == 9);
            if (!saltaAuto) col.Width = -1;
        }
        lv.EndUpdate();
        isPopulating = false;
        PosizionaPulsanti();
    }

    private void PopolaRicorsivo(TreeNode nodo)
    {
        // Nodes that are not apps, including folders and nodes without an AppModel Tag, add no
        // row, but their children are still visited.
        if (!(nodo.Tag is AppModel app) || !app.isApp)
        {
            foreach (TreeNode child in nodo.Nodes) PopolaRicorsivo(child);
            return;
        }
        // The context links the row to both the model and the tree node, so click edits and
        // renames update both.
        var ctx = new ItemContext { Modello = app, NodoSorgente = nodo };
        // The empty text fills the hidden column 0.
        var item = new ListViewItem(string.Empty) { Tag = ctx, ImageIndex = -1 };
        // This lets the grey background below apply to single cells instead of the whole row.
        item.UseItemStyleForSubItems = false; // Permette colorazione indipendente delle sole celle grigie
        item.SubItems.Add("☐");
        // The model keeps the SID, and the list shows the resolved name.
        string rawPermission = (app.Permission != null && formDecodificatoreTemporaneo != null) ?
                                formDecodificatoreTemporaneo.GetDomainAndSamNameFromSid(app.Permission) : "-";

        item.SubItems.Add(app.Name); // Col 2: Name
        item.SubItems.AddRange(new string[] {
            app.Enable ? "☑ Yes" : "☐ No",        // Col 3: Enabled
            app.DesktopShortcut ? "☑ Yes" : "☐ No", // Col 4: Shortcut
            rawPermission,                         // Col 5: Permission
            app.NotPermission ? "☑ Yes" : "☐ No",   // Col 6: Not User/Group
            app.menuPath,                           // Col 7: Menu Path
            app.CommandLine,                        // Col 8: Executable/Cmd
            app.Parameters                         // Col 9: Parameters
        });

        // Applica formattazione e sfondo grigio:
        // Menu Path (idx 7), Executable (idx 8), Parameters (idx 9)
        for (int idx = 7; idx <= 9; idx++)
        {
            // The guard keeps the loop from reaching past the subitems that were added, so it
            // never throws if columns change.
            if (idx < item.SubItems.Count)
                item.SubItems[idx].BackColor = Color.FromArgb(200, 200, 200);
        }

        // The item must be in the list before the icon is set, because item.Index is -1 until it
        // is added.
        lv.Items.Add(item);

        // The node's icon goes on subitem 2, the App column. An LVITEM naming the row, the subitem
        // and the image index is copied to unmanaged memory and sent with the wide or ANSI message
        // to match the platform character size. The memory is freed once SendMessage returns,
        // since that call is synchronous.
        if (nodo.ImageIndex >= 0)
        {
            var lvi = new LVITEM { mask = 0x0002, iItem = item.Index, iSubItem = 2, iImage = nodo.ImageIndex };
            int messageId = Marshal.SystemDefaultCharSize == 2 ? LVM_SETITEMW : LVM_SETITEMA;
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(lvi));
            Marshal.StructureToPtr(lvi, ptr, false);
            SendMessage(lv.Handle, messageId, IntPtr.Zero, ptr);
            Marshal.FreeHGlobal(ptr);
        }
        // Children of an app node are visited too.
        foreach (TreeNode child in nodo.Nodes) PopolaRicorsivo(child);
    }

    private void SalvaModificaTesto()
    {
        // Hiding the box first means the Leave that follows an Enter finds it invisible and
        // returns, so each edit is saved only once.
        if (!txtEditFlottante.Visible || itemInModifica == null) return;
        txtEditFlottante.Visible = false;
        // Blank or whitespace-only text is discarded, and the old name stays.
        string nuovoTesto = txtEditFlottante.Text.Trim();
        if (!String.IsNullOrEmpty(nuovoTesto) && itemInModifica.Tag is ItemContext ctx)
        {
            // The new name goes to the tree node, the model and the App cell, then datagridChanges
            // reports the change on labelStatus.
            if (ctx.NodoSorgente != null) ctx.NodoSorgente.Text = nuovoTesto;
            if (ctx.Modello != null) ctx.Modello.Name = nuovoTesto;
            itemInModifica.SubItems[2].Text = nuovoTesto;
            datagridChanges(labelStatus);
        }
    }

    private void PosizionaPulsanti()
    {
        if (this.btnSwitch != null && this.targetTV != null)
        {
            // The button sits 4 px above the tree's top-left corner, and BringToFront keeps it
            // above the list, which occupies the same area.
            this.btnSwitch.Location = new Point(this.targetTV.Location.X, this.targetTV.Location.Y - this.btnSwitch.Height - 4);
            this.btnSwitch.BringToFront();
        }
    }
    private void btnSwitch_Click(object sender, EventArgs e)
    {

        // The list is rebuilt only when switching to it, so changes made in the tree show up. The
        // visibility flags are then swapped so exactly one view is shown.
        if (!this.lv.Visible) ConfiguraEConvertiVista(this.targetTV);
        this.targetTV.Visible = this.lv.Visible;
        this.lv.Visible = !this.lv.Visible;
        // The icon shows the view you would switch to: while the list is shown, the tree icon
        // appears.
        this.btnSwitch.BackgroundImage = OttieniIconaPulsante(this.lv.Visible);
        if (targetTV?.Parent != null)
        {
            // Nomi aggiornati in modo che corrispondano alle tue proprietà .Name reali
            string[] nomiBottoni = new string[] {
                "buttonMenuImpMenuFolder",
                "buttonMenuRemove",
                "buttonMenuClone",
                "buttonMenuEdit",
                "buttonMenuNewFolder",
                "buttonMenuNewApp",
                "buttonMenuImpMenuCfg"
        };

            foreach (string nome in nomiBottoni)
            {
                Control[] controlli = targetTV.Parent.Controls.Find(nome, true);
                if (controlli.Length == 0 && targetTV.FindForm() != null)
                    controlli = targetTV.FindForm().Controls.Find(nome, true);

                foreach (Control c in controlli) if (c is Button) c.Visible = !this.lv.Visible;
            }
        }
        PosizionaPulsanti();
    }

    private void lv_MouseClick(object sender, MouseEventArgs e)
    {
        // Clicks outside any row do nothing.
        var info = lv.HitTest(e.Location);
        if (info.Item == null) return;

        // colIdx is the index of the clicked subitem, or 0 when no subitem is hit.
        int colIdx = info.SubItem != null ? info.Item.SubItems.IndexOf(info.SubItem) : 0;
        // The App name and Parameters cells ignore single clicks; the name is edited by double
        // click.
        if (colIdx == 2 || colIdx == 9) return; // Immutabili

        // Column 1 toggles only this row's mark, then rescans all app rows for the header. For
        // example, with three apps of which two are marked, marking the third makes tutti true and
        // the header shows ☑.
        if (colIdx == 1) // Toggle Enabled flag (isolato per ogni voce applicativa)
        {
            if (info.Item.Tag is ItemContext ctx && ctx.Modello != null && ctx.Modello.isApp)
            {
                info.Item.SubItems[1].Text = (info.Item.SubItems[1].Text == "☑") ? "☐" : "☑";
                bool tutti = true; int count = 0;
                foreach (ListViewItem i in lv.Items)
                {
                    if (i.Tag is ItemContext ic && ic.Modello != null && ic.Modello.isApp)
                    {
                        count++;
                        if (i.SubItems[1].Text == "☐") tutti = false;
                    }
                }
                allCheckedState = (count > 0 && tutti);
                lv.Columns[1].Text = allCheckedState ? "☑" : "☐";
            }
        }
        else // Bulk Toggle Non-Destruttivo e Chirurgico su colonne 3, 4 e 6 per tutti i selezionati
        {
            // Folder rows ignore clicks on the other columns.
            if (info.Item.Tag is ItemContext ctxClick && ctxClick.Modello != null && ctxClick.Modello.isApp)
            {
                var itemsDaModificare = new System.Collections.Generic.List<ListViewItem>();
                // If the clicked row is marked, the edit applies to every marked app; otherwise it
                // applies only to the clicked row. Clicks on Menu Path or Executable match no
                // branch below and change nothing.
                if (info.Item.SubItems[1].Text == "☑")
                {
                    foreach (ListViewItem i in lv.Items)
                    {
                        if (i.Tag is ItemContext ic && ic.Modello != null && ic.Modello.isApp && i.SubItems[1].Text == "☑")
                            itemsDaModificare.Add(i);
                    }
                }
                else
                {
                    itemsDaModificare.Add(info.Item);
                }

                // Operazioni On/Off Boolean (Enabled=3, Shortcut=4, NotPermission=6)
                if (colIdx == 3 || colIdx == 4 || colIdx == 6)
                {
                    // The new value is the clicked row's value inverted and is applied to every
                    // target, so a mixed selection ends uniform. Clicking Enabled on a disabled
                    // marked app sets Enable true on every marked app, including those already
                    // enabled.
                    bool nuovoStato = colIdx == 3 ? !ctxClick.Modello.Enable :
                                      colIdx == 4 ? !ctxClick.Modello.DesktopShortcut : !ctxClick.Modello.NotPermission;
                    string prop = colIdx == 3 ? "Enable" : colIdx == 4 ? "Shortcut" : "Not user/group";

                    foreach (ListViewItem row in itemsDaModificare)
                    {
                        if (row.Tag is ItemContext ic && ic.Modello != null && ic.Modello.isApp)
                        {
                            if (colIdx == 3) ic.Modello.Enable = nuovoStato;
                            else if (colIdx == 4) ic.Modello.DesktopShortcut = nuovoStato;
                            else ic.Modello.NotPermission = nuovoStato;

                            // The cell text is rewritten directly and the Tag reassigned, so the
                            // tree node keeps pointing at the edited model without a rebuild.
                            row.SubItems[colIdx].Text = nuovoStato ? "☑ Yes" : "☐ No";
                            if (ic.NodoSorgente != null) ic.NodoSorgente.Tag = ic.Modello;
                        }
                    }
                    LogWriter.LogWrite($"Bulk {prop} Edit ({itemsDaModificare.Count} apps) -> {nuovoStato}");
                    datagridChanges(labelStatus);
                }
                // Apertura bulk della finestra AD Search per i permessi (Col 5)
                else if (colIdx == 5)
                {
                    // Any exception while searching or resolving, such as running outside a
                    // domain, becomes a warning box, and no row is changed.
                    try
                    {
                        using (AdSearchForm adForm = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
                        {
                            if (adForm.ShowDialog() == DialogResult.OK && adForm.ReturnName != null)
                            {
                                string selectedSid = adForm.ReturnName;
                                string rawPermission = "-";
                                // A throwaway FormApp is built only to resolve the chosen SID into
                                // a display name and is disposed right after.
                                AppModel dummyModel = new AppModel();
                                ArrayList dummyList = new ArrayList(); dummyList.Add("Start Menu");
                                using (FormApp tempFormApp = new FormApp(dummyModel, dummyList, adArrayList, LogWriter, wl, util, currentCfg.theme))
                                {
                                    rawPermission = tempFormApp.GetDomainAndSamNameFromSid(selectedSid);
                                }

                                foreach (ListViewItem row in itemsDaModificare)
                                {
                                    if (row.Tag is ItemContext ic && ic.Modello != null && ic.Modello.isApp)
                                    {
                                        // Every target model stores the SID, while the cell shows
                                        // the resolved name.
                                        ic.Modello.Permission = selectedSid;
                                        row.SubItems[colIdx].Text = rawPermission;
                                        if (ic.NodoSorgente != null) ic.NodoSorgente.Tag = ic.Modello;
                                    }
                                }
                                LogWriter.LogWrite($"Bulk Permission Edit ({itemsDaModificare.Count} apps) -> SID: {selectedSid}");
                                datagridChanges(labelStatus);
                            }
                        }
                    }
                    catch (Exception ex) { MessageBox.Show("You are not in Active Directory domain context: " + ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly); }
                }
            }
        }
    }

    private void lv_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        var info = lv.HitTest(e.Location);
        if (info.Item == null) return;

        // The column index is found the same way as for single clicks.
        int colIdx = info.SubItem != null ? info.Item.SubItems.IndexOf(info.SubItem) : 0;

        // Avvio corretto editor inline solo sulla colonna App Name (Col 2)
        if (colIdx == 2 && info.Item.Tag is ItemContext ctxClick && ctxClick.Modello != null && ctxClick.Modello.isApp)
        {
            // itemInModifica tells SalvaModificaTesto which row the box belongs to.
            itemInModifica = info.Item;
            var rect = info.SubItem.Bounds;
            // The box starts 20 px right of the cell edge, past the icon drawn in that cell, and
            // sits 1 px inside vertically.
            txtEditFlottante.Bounds = new Rectangle(rect.X + 20, rect.Y + 1, rect.Width - 22, rect.Height - 2);
            txtEditFlottante.Text = info.SubItem.Text;
            txtEditFlottante.Visible = true; txtEditFlottante.Focus(); txtEditFlottante.SelectAll();
        }
        else if (info.Item.Tag is ItemContext ctxDbl && ctxDbl.Modello != null && ctxDbl.Modello.isApp)
        {
            // I double click (Enable=3, Shortcut=4, Permission=5, NotPermission=6) non fanno nulla.
            if (colIdx == 0 || colIdx == 1 || colIdx == 3 || colIdx == 4 || colIdx == 5 || colIdx == 6 || colIdx == 9) return;

            // Only Menu Path and Executable, columns 7 and 8, get here, since App is handled above
            // and the other columns returned. Double-clicking them opens the full app editor on
            // the source node.
            if (ctxDbl.NodoSorgente != null)
            {
                // After editApplication, if the node still holds an AppModel, the context takes it
                // and the whole list is rebuilt, so every column reflects the edit.
                editApplication(ctxDbl.NodoSorgente);
                if (ctxDbl.NodoSorgente.Tag is AppModel aggiornato)
                {
                    ctxDbl.Modello = aggiornato; ConfiguraEConvertiVista(this.targetTV);
                }
            }
        }
    }

    private TreeNode TrovaNodo(TreeNodeCollection nodes, AppModel target)
    {
        if (target == null) return null;
        // Depth-first search by appID that returns the first matching node; a null target or no
        // match gives null.
        foreach (TreeNode n in nodes) { if (n.Tag is AppModel m && m.appID == target.appID) return n; TreeNode f = TrovaNodo(n.Nodes, target); if (f != null) return f; }
        return null;
    }

    private void closeWithReason(string text, string caption, MessageBoxIcon icon)
    {
        // The flag is set before the modal box so the startup decision is already fixed while the
        // message is shown; the console is then asked to close.
        startupAlreadyDecided_ = true;
        MessageBox.Show(text, caption, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        InviaAChiudiConsoleDallesterno();
    }

    private bool acquireLock(string machineMyIp, String serverIp)
    {
        // The failure message and owner address are reset on every attempt, so callers read this
        // attempt's reason only.
        lockFailureMessage_ = "";
        lockOwnerAddress_ = machineMyIp;

        string lockPath = Path.Combine(configDir, lockFileName);
        // The time is taken before writing, and on success it becomes the start of the 15-minute
        // life the timer measures.
        DateTime quandoPreno = DateTime.UtcNow;

        // Write our lock locally first, so the wait below can hand OUR file over
        // instead of the one that is there.
        try
        {
            File.WriteAllText(lockPath, SyncLock.Compose(lockOwnerAddress_, quandoPreno));
            GARNELIX.TcpSyncFile.WaitFile.WaitForFile(lockPath, false);
        }
        catch (Exception ex)
        {
            // If the local write fails, the attempt ends with a folder message and nothing is sent
            // to the server.
            LogWriter.LogWrite(LogType.Error, "[LOCK] cannot write the local lock file: " + ex.Message);
            lockFailureMessage_ = "The local configuration folder is not writable.";
            return false;
        }

        // Pushes the local lock file to the server; a failed push means the lock was not claimed.
        if (!syncLockFileOnServer(serverIp))
        {
            lockFailureMessage_ = "Connection error, retry later!";
            return false;
        }

        // The only authoritative copy of the lock is on the server: another machine
        // may have taken it after we last looked at this file.
        if (!refreshLockFromServer(serverIp))
        {
            lockFailureMessage_ = "Connection error, retry later!";
            return false;
        }

        // The file now holds the server's copy, and the lock counts as ours only if it names this
        // address. Otherwise the message tells apart a free lock, where the server kept nothing of
        // ours, from one held by another address.
        SyncLock.Holder preso = readLocalLock();
        DateTime adesso = DateTime.UtcNow;

        if (preso.IsHeldBy(lockOwnerAddress_))
        {
            // lockTakenUtc_ is set only after the server confirms ownership, and the timer starts
            // only on that path.
            lockTakenUtc_ = quandoPreno;
            LogWriter.LogWrite("[LOCK] taken by this machine until " + preso.ExpiresUtc.ToLocalTime().ToString("HH:mm"));
            startLockTimer();
            return true;
        }

        LogWriter.LogWrite(LogType.Warning, "[LOCK] went to " + preso.Describe(adesso));
        lockFailureMessage_ = preso.IsFree
            ? "The lock could not be confirmed by the server. Please try again."
            : "The console has just been opened on " + preso.Address + ".";
        return false;
    }

    private bool refreshLockFromServer(string serverIp)
    {
        // Downloads the server's lock file into configDir; any exception is logged and reported as
        // false.
        try
        {
            TcpSyncSend ts = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            return TcpSyncSend.startSyncSingleFile(lockFileName, configDir, serverPortInt, serverIp, false);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "[LOCK] cannot read the lock from the server: " + ex.Message);
            return false;
        }
    }
    private SyncLock.Holder readLocalLock()
    {
        try
        {
            // A missing file is read as empty text, and a read failure yields a new default
            // Holder, so callers always get a value to test.
            string lockPath = Path.Combine(configDir, lockFileName);
            return SyncLock.Read(File.Exists(lockPath) ? File.ReadAllText(lockPath) : "");
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "[LOCK] cannot read the local lock file: " + ex.Message);
            return new SyncLock.Holder();
        }
    }
    private void startLockTimer()
    {
        // Only one timer is ever created; repeated calls return here.
        if (lockTimer_ != null) return;
        // Without a window handle the start waits for HandleCreated. The call is then moved onto
        // the UI thread, because a Forms timer raises Tick through the message loop of the thread
        // that created it.
        if (!this.IsHandleCreated)
        {
            // The window handle does not exist yet: start the timer once it has been created.
            this.HandleCreated += startLockTimerWhenWindowIsReady;
            return;
        }
        if (this.InvokeRequired) { this.BeginInvoke(new Action(startLockTimer)); return; }

        lockTimer_ = new System.Windows.Forms.Timer();
        // LockCheckSeconds is in seconds, and Interval takes milliseconds.
        lockTimer_.Interval = LockCheckSeconds * 1000;
        lockTimer_.Tick += lockTimer_Tick;
        lockTimer_.Start();
        LogWriter.LogWrite("[LOCK] expiry check every "
            + LockCheckSeconds + "s, warning " + SyncLock.WarnBeforeMinutes + " minutes before");
    }

    private void startLockTimerWhenWindowIsReady(object sender, EventArgs e)
    {
        // Unsubscribing first makes this one-shot handler run only once.
        this.HandleCreated -= startLockTimerWhenWindowIsReady;
        startLockTimer();
    }

    // While this console stays open, replication stay suspended: see SyncMarker.
    private void renewSyncMarker()
    {
        if (!syncMarkerHeld_) return;

        string path = Path.Combine(configDir, syncFileName);
        SyncMarker.Holder attuale = GARNELIX.TcpSyncFile.WaitFile.ReadSync(path);

        // If another owner now holds the marker, this console stops renewing and closes.
        if (!attuale.IsHeldBy(syncMarkerOwner_))
        {
            syncMarkerTakenOver(attuale);
            return;
        }

        bool esito = GARNELIX.TcpSyncFile.WaitFile.RenewSync(path, true, syncMarkerOwner_);
        // syncMarkerRenewedOk_ holds the last outcome, so repeated failures log once and a
        // recovery logs once.
        if (esito == syncMarkerRenewedOk_) return;

        syncMarkerRenewedOk_ = esito;
        if (esito) LogWriter.LogWrite("[SYNC] marker renewed again");
        else LogWriter.LogWrite(LogType.Warning,
            "[SYNC] cannot renew " + syncFileName + ": within " + SyncMarker.StaleMinutes
            + " minutes this machine will start replicating again while the console is open");
    }

    private void syncMarkerTakenOver(SyncMarker.Holder attuale)
    {
        // The marker flag and the timer are stopped before the modal box, because Forms timers
        // keep ticking while a modal box is open.
        syncMarkerHeld_ = false;
        if (lockTimer_ != null) lockTimer_.Stop();

        LogWriter.LogWrite(LogType.Error,
            "[SYNC] this console was given up for dead and replication resumed underneath it: "
            + syncFileName + " is now " + attuale.Describe(DateTime.UtcNow));
        string sMessage = "This console stopped responding for longer than " + SyncMarker.StaleMinutes
                + " minutes, so this machine resumed downloading its configuration.\r\n\r\n"
                + "What you see may no longer match what is on disk. The console will close: reopen it and check your changes before saving.";
        MessageBox.Show(sMessage,
            "Configuration reloaded", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

        chiudiConsole();
    }

    /// <summary>
    /// True while the expiry warning is open: the ticks meanwhile keep the sync marker alive but
    /// open no second warning.
    /// </summary>
    bool lockWarningOpen_ = false;

    private void lockTimer_Tick(object sender, EventArgs e)
    {
        // Keep the stale-sync marker alive: while this console is open we keep
        // away from every folder it may have modified without saving.
        bool markerEraTenuto = syncMarkerHeld_;
        renewSyncMarker();
        if (markerEraTenuto && !syncMarkerHeld_) return;

        try
        {
            // DateTime.MinValue means no lock is held; lockLost sets it.
            if (lockTakenUtc_ == DateTime.MinValue) return;
            if (lockWarningOpen_) return;

            DateTime adesso = DateTime.UtcNow;
            // For a lock taken at 10:00, the deadline is 10:15; at 10:12:30 minutiRimasti is 2.5,
            // which passes the three-minute threshold and triggers the server check.
            DateTime scadenza = lockTakenUtc_.AddMinutes(SyncLock.LifetimeMinutes);
            double minutiRimasti = (scadenza - adesso).TotalMinutes;

            if (minutiRimasti > SyncLock.WarnBeforeMinutes) return;                       // not yet time to warn
            // The return value is not checked; the local file is read either way.
            refreshLockFromServer(serverIp);                     // may have been taken away

            SyncLock.Holder attuale = readLocalLock();
            if (!attuale.IsHeldBy(lockOwnerAddress_))
            {
                lockLost(attuale, adesso);
                return;
            }
            // Past the deadline the lock counts as lost even if the file still names this machine.
            if (minutiRimasti <= 0) { lockLost(attuale, adesso); return; }

            // The modal warning ends with Expired, which refreshes from the server and closes
            // through lockLost, or Renew, which runs renewLock. Any other outcome leaves the lock
            // as it is.
            lockWarningOpen_ = true;
            try
            {
                using (LockExpiryDialog dlg = new LockExpiryDialog(scadenza))
                {
                    dlg.ShowDialog(this);
                    if (dlg.Outcome == LockExpiryDialog.Esito.Expired)
                    {
                        LogWriter.LogWrite(LogType.Warning, "[LOCK] nobody answered the warning, the lock has expired");
                        refreshLockFromServer(serverIp);
                        lockLost(readLocalLock(), DateTime.UtcNow);
                    }
                    else if (dlg.Outcome == LockExpiryDialog.Esito.Renew)
                    {
                        renewLock();
                    }
                }
            }
            finally
            {
                lockWarningOpen_ = false;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged only, and the timer keeps running.
            LogWriter.LogWrite(LogType.Error, "[LOCK] check failed: " + ex.Message);
        }
    }
    private void touchLock()
    {
        // Renew only once half of the lock lifetime has passed.
        if (lockTakenUtc_ == DateTime.MinValue) return;
        // 7.5 minutes is half of the 15-minute life: with the lock taken at 10:00, a push at 10:05
        // leaves it alone, and one at 10:08 renews it.
        if ((DateTime.UtcNow - lockTakenUtc_).TotalMinutes < 7.5) return;
        renewLock();
    }
    private bool pushToServer(string serverIp, string name, bool isDirectory)
    {
        TcpSyncSend ts = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
        // A successful send counts as activity and may renew the lock, so regular saving keeps the
        // lock without the warning dialog.
        bool esito = ts.singleSendForConsole(name, isDirectory);
        if (esito) touchLock();
        return esito;
    }
    private void renewLock()
    {
        // The renewal repeats the acquire steps: write locally, push, then read back the server's
        // copy.
        DateTime quando = DateTime.UtcNow;
        try
        {
            File.WriteAllText(Path.Combine(configDir, lockFileName), SyncLock.Compose(lockOwnerAddress_, quando));
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "[LOCK] cannot write the local lock file: " + ex.Message);
            return;
        }

        if (!syncLockFileOnServer(serverIp))
        {
            LogWriter.LogWrite(LogType.Error, "[LOCK] the renewal did not reach the server");
            // Keep our timer: the lock on the server is probably still ours and
            // will expire on its own if we really cannot reach it anymore.
            return;
        }

        // The start time moves only when the read-back still names this address; otherwise the
        // lock is reported lost.
        if (!refreshLockFromServer(serverIp))
        {
            LogWriter.LogWrite(LogType.Error, "[LOCK] the renewal could not be confirmed by the server");
            return;
        }
        SyncLock.Holder conferma = readLocalLock();
        if (conferma.IsHeldBy(lockOwnerAddress_))
        {
            lockTakenUtc_ = quando;
            LogWriter.LogWrite("[LOCK] renewed until " + conferma.ExpiresUtc.ToLocalTime().ToString("HH:mm"));
        }
        else
        {
            lockLost(conferma, DateTime.UtcNow);
        }
    }
    private void lockLost(SyncLock.Holder holder, DateTime nowUtc)
    {
        // Stopping the timer and clearing lockTakenUtc_ make any later tick return early, before
        // the box is shown and the console closes.
        if (lockTimer_ != null) lockTimer_.Stop();
        lockTakenUtc_ = DateTime.MinValue;

        LogWriter.LogWrite(LogType.Warning, "[LOCK] lost, now held by " + holder.Describe(nowUtc));
        MessageBox.Show(holder.IsFree
            ? "The console lock has expired and was released."
            : "The console lock has expired and was taken by " + holder.Address + ".",
            "Console lock lost", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        chiudiConsole();
    }
}
