/*
 * Shows a dialog that lists the domain's users and groups and hands back the SID of the row the
 * user picks. The first constructor queries the domain itself while a wait form runs on its own
 * thread. The second binds a list the caller supplies, and the Refresh button reloads through
 * getADentries. Each entry becomes a MyObject whose Name, Type and SID fill the grid columns of
 * the same names. Typing in the search box hides rows by name, and choosing a row by button,
 * double-click or Enter stores its SID in ReturnName, sets DialogResult to OK and closes the form.
 */
using BitsLib;
using IconExtractorLib;
using System;
using System.Collections;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using VDI.Core;

namespace BrineRio
{
    public partial class AdSearchForm : Form
    {

        /// <summary>
        /// Builds the list from a live domain query: users first, then groups, both appended to the
        /// arrayList field and then bound to the grid.
        /// </summary>
        public AdSearchForm(LogWriter _LogWriter, Whitelabel wl, string configTheme)
        {
            productName = wl.GetProgramName;
            LogWriter = _LogWriter; // Set LogWriter
            // Theming
            InitializeComponent();
            // These calls come after InitializeComponent so the form's controls already exist when
            // icons, images and the theme are applied to them.
            ProfilerServices.setProgramIcon(LogWriter, wl);
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this);

            LogWriter.LogWrite("AdSearchForm()");
            this.StartPosition = FormStartPosition.CenterParent;
            // The wait form is created on a separate thread so that it can show while this
            // constructor's thread is busy with the directory searches.
            Thread thread = new Thread(() => new WaitForm(LogWriter).ShowDialog());

            if (arrayList.Capacity != 0)
            {
                dataGridViewAd.DataSource = arrayList;
                return;
            }
            try
            {
                // Uses the domain of the current machine; if that fails, or any later search step
                // throws, control goes to the catch, which logs the message and stops the wait
                // thread.
                PrincipalContext context = new PrincipalContext(ContextType.Domain);
                int num = 1;
                thread.Start();
                using (context)
                {
                    // An empty UserPrincipal used as the query filter matches every user object in
                    // the domain.
                    using (PrincipalSearcher principalSearcher = new PrincipalSearcher(new UserPrincipal(context)))
                    {
                        foreach (Principal principal in principalSearcher.FindAll())
                        {

                            DirectoryEntry directoryEntry = principal.GetUnderlyingObject() as DirectoryEntry;
                            // ObjectToByteArray gives null unless objectSid is a byte array, so
                            // such users are left out of the list entirely.
                            byte[] objectId = ObjectToByteArray(directoryEntry.Properties["objectSid"].Value);
                            if (objectId != null)
                            {
                                // Converts the binary SID, read from offset 0, into its string
                                // form; this string is what returnResult later hands back.
                                String SID = new SecurityIdentifier(objectId, 0).ToString();
                                arrayList.Add(new MyObject(directoryEntry.Properties["samAccountName"].Value.ToString(), "User", SID));
                            }
                            num++;
                        }
                    }
                }
                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain))
                using (GroupPrincipal groupPrincipal = new GroupPrincipal(principalContext))
                using (PrincipalSearcher principalSearche = new PrincipalSearcher(groupPrincipal))
                using (PrincipalSearchResult<Principal> groupResults = principalSearche.FindAll())
                foreach (Principal principal in groupResults)
                {
                    // Groups take the principal's own Sid first and read the raw objectSid only
                    // when that is empty.
                    string sidString = principal.Sid?.Value;
                    // Fallback if Sid is null
                    if (string.IsNullOrEmpty(sidString))
                    {
                        DirectoryEntry entry = principal.GetUnderlyingObject() as DirectoryEntry;
                        if (entry.Properties.Contains("objectSid"))
                        {
                            byte[] sidBytes = (byte[])entry.Properties["objectSid"].Value;
                            sidString = new SecurityIdentifier(sidBytes, 0).ToString();
                        }
                    }

                    // Unlike users, a group is added even if no SID was found, in which case its
                    // SID cell stays empty.
                    arrayList.Add(new MyObject(principal.SamAccountName, "Group", sidString));
                    num++;

                }
                dataGridViewAd.DataSource = arrayList;

                // Stops the wait form's thread once the grid is bound.
                thread.Abort();
                thread.DisableComObjectEagerCleanup();
            }
            catch (Exception ex)
            {
                // Entries gathered before the failure remain in arrayList, but the grid is not
                // bound to them on this path.
                LogWriter.LogWrite(LogType.Error, "Error reading AD entries: " + ex.Message);
                thread.Abort();
                thread.DisableComObjectEagerCleanup();

            }
        }

        /// <summary>
        /// Skips the directory query and binds the given list; its elements need Name, Type and SID
        /// properties for the grid columns to show them.
        /// </summary>
        public AdSearchForm(ArrayList arrayList, LogWriter _LogWriter, Whitelabel wl, string configTheme)
        {

            productName = wl.GetProgramName;
            LogWriter = _LogWriter; // Set LogWriter
            // Theming
            InitializeComponent();
            ProfilerServices.setProgramIcon(LogWriter, wl);
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this);

            LogWriter.LogWrite("AdSearchForm()");
            this.StartPosition = FormStartPosition.CenterParent;

            dataGridViewAd.DataSource = arrayList;
        }

        /// <summary>
        /// These fields are static, so each new form overwrites LogWriter for every instance.
        /// </summary>
        private static string productName = "";
        public static LogWriter LogWriter = new LogWriter();



        /// <summary>
        /// Backs the grid; the Refresh button replaces it with a freshly built list.
        /// </summary>
        private ArrayList arrayList = new ArrayList();
        /// <summary>
        /// One grid row; its property names must match the columns' DataPropertyName values of
        /// Name, Type and SID.
        /// </summary>
        public class MyObject
        {
            public MyObject(string Name, string Type, string SID)
            {
                _Name = Name;
                _Type = Type;
                _SID = SID;
            }

            private string _Name;
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            private string _Type;
            public string Type
            {
                get { return _Type; }
                set { _Type = value; }
            }

            private string _SID;
            public string SID
            {
                get { return _SID; }
                set { _SID = value; }
            }

        }

        /// <summary>
        /// Repeats the constructor's user and group query without a wait form, resetting the field
        /// first; on error it logs and returns whatever was collected up to that point.
        /// </summary>
        private ArrayList getADentries()
        {
            LogWriter.LogWrite(LogType.Warning, "Loading AD...");
            arrayList = new ArrayList();
            try
            {
                PrincipalContext context = new PrincipalContext(ContextType.Domain);
                int num = 1;

                using (context)
                {
                    using (PrincipalSearcher principalSearcher = new PrincipalSearcher(new UserPrincipal(context)))
                    {
                        foreach (Principal principal in principalSearcher.FindAll())
                        {

                            DirectoryEntry directoryEntry = principal.GetUnderlyingObject() as DirectoryEntry;
                            byte[] objectId = ObjectToByteArray(directoryEntry.Properties["objectSid"].Value);
                            if (objectId != null)
                            {
                                String SID = new SecurityIdentifier(objectId, 0).ToString();
                                arrayList.Add(new MyObject(directoryEntry.Properties["samAccountName"].Value.ToString(), "User", SID));
                            }
                            num++;
                        }
                    }
                }

                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain))
                using (GroupPrincipal groupPrincipal = new GroupPrincipal(principalContext))
                using (PrincipalSearcher principalSearche = new PrincipalSearcher(groupPrincipal))
                using (PrincipalSearchResult<Principal> groupResults = principalSearche.FindAll())
                foreach (Principal principal in groupResults)
                {
                    string sidString = principal.Sid?.Value;
                    // Fallback if Sid is null
                    if (string.IsNullOrEmpty(sidString))
                    {
                        DirectoryEntry entry = principal.GetUnderlyingObject() as DirectoryEntry;
                        if (entry.Properties.Contains("objectSid"))
                        {
                            byte[] sidBytes = (byte[])entry.Properties["objectSid"].Value;
                            sidString = new SecurityIdentifier(sidBytes, 0).ToString();
                        }
                    }

                    arrayList.Add(new MyObject(principal.SamAccountName, "Group", sidString));
                    num++;
                }
                return arrayList;
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "Error reading AD entries: " + ex.Message);
                return arrayList;
            }
        }


        /// <summary>
        /// Does no conversion: a value that is already a byte array comes back as-is, and anything
        /// else, including null, yields null.
        /// </summary>
        public byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;

            var bytes = obj as byte[];
            if (bytes != null)
                return bytes;

            return null;
        }




        /// <summary>
        /// Hides each row whose first column, the name, does not contain the search text, ignoring
        /// case; for example, "adm" keeps "Administrators" and "sadmin". An empty search text
        /// matches every row.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {

            CurrencyManager currencyManager = (CurrencyManager)BindingContext[dataGridViewAd.DataSource];

            for (int x = 0; x < dataGridViewAd.Rows.Count; x++)
            {
                DataGridViewRow row = dataGridViewAd.Rows[x];
                if (row.Cells[0].Value.ToString().IndexOf(textBoxAdSearch.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Binding is suspended around each change because the grid refuses to hide the
                    // row that is current in the currency manager while binding is active.
                    currencyManager.SuspendBinding();
                    row.Selected = false;
                    row.Visible = true;
                    currencyManager.ResumeBinding();
                }
                else
                {
                    currencyManager.SuspendBinding();
                    row.Selected = false;
                    row.Visible = false;
                    currencyManager.ResumeBinding();
                }
            }
        }

        private void buttonAdSelect_Click(object sender, EventArgs e)
        {
            returnResult();
        }

        private void dataGridViewAd_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            returnResult();
        }

        /// <summary>
        /// Runs on the UI thread: the full-size overlay label and the wait cursor are shown before
        /// the blocking reload and removed once the new list is bound.
        /// </summary>
        private void buttonADRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                labelADrefresh.BringToFront();
                labelADrefresh.Text = "Loading Users and Groups...";
                labelADrefresh.Visible = true;
                this.UseWaitCursor = true;
                arrayList = getADentries();
                // Clearing the data source first drops the old binding before the new list is
                // attached.
                dataGridViewAd.DataSource = null;
                dataGridViewAd.DataSource = arrayList;
                labelADrefresh.SendToBack();
                labelADrefresh.Visible = false;
                this.UseWaitCursor = false;
            }
            catch (Exception ex)
            {

            }
        }

        private void dataGridViewAd_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// PreviewKeyDown fires before the grid handles the key, so Enter chooses the current row
        /// here.
        /// </summary>
        private void dataGridViewAd_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                returnResult();
            }
        }

        /// <summary>
        /// Holds the SID of the chosen row, or null when none could be read.
        /// </summary>
        public string ReturnName { get; set; }
        public string ReturnValue2 { get; set; }
        /// <summary>
        /// Finds the SID column through its column object, since that column is hidden, and reads
        /// it from the current cell's row. A missing current cell or an empty value throws and
        /// leaves ReturnName null, yet DialogResult is still OK, so callers must check ReturnName
        /// for null.
        /// </summary>
        public void returnResult()
        {
            try
            {
                int rowIndex = dataGridViewAd.CurrentCell.RowIndex;
                int columnIndex = dataGridViewAd.Columns.IndexOf(SID);
                ReturnName = dataGridViewAd.Rows[rowIndex].Cells[columnIndex].Value.ToString();
            }
            catch (Exception ex)
            {
                ReturnName = null;
            }

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            // Dispose is posted to the message queue, so it runs after Close has finished instead
            // of during it.
            this.BeginInvoke(new MethodInvoker(this.Dispose));
            this.Close();
        }
    }
}
