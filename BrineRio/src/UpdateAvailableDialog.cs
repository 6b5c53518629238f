/*
 * Modal notice shown when a newer version exists, built from an UpdateCheckResult. It shows the
 * latest and current versions, an optional release date and message, a Download button, a Release
 * notes button and a Later button. Download and Release notes open their address with the shell
 * and close the window with OK. Later closes it with Cancel. SkipThisVersion reports the "don't
 * remind me" checkbox and can be read after the window closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

public class UpdateAvailableDialog : Form {
  private readonly CheckBox nonRicordare_;

  // True se l'amministratore ha spuntato "non ricordare".
  public bool SkipThisVersion {
    // True only when the box is ticked. The null check means reading the property never throws.
    get { return nonRicordare_ != null && nonRicordare_.Checked; }
  }

  public UpdateAvailableDialog(UpdateCheckResult result) {
    if (result == null) throw new ArgumentNullException("result");
    Text = "Update available";
    StartPosition = FormStartPosition.CenterParent;
    FormBorderStyle = FormBorderStyle.FixedDialog;
    MinimizeBox = false; MaximizeBox = false; ShowInTaskbar = false;
    ClientSize = new Size(470, 210);

    var lbl = new Label { Location = new Point(18, 18), Size = new Size(434, 24),
      Font = new Font(Font.FontFamily, 11f, FontStyle.Bold), Text = "Version " + result.LatestVersion + " is available" };
    var lbl2 = new Label { Location = new Point(18, 48), Size = new Size(434, 20),
      ForeColor = SystemColors.GrayText, Text = "You are running " + result.CurrentVersion +
        (string.IsNullOrEmpty(result.ReleaseDate) ? "" : "   ·   released " + result.ReleaseDate) };
    var msg = new TextBox { Location = new Point(18, 76), Size = new Size(434, 62), Multiline = true, ReadOnly = true,
      ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None, BackColor = SystemColors.Control, TabStop = false,
      Text = string.IsNullOrEmpty(result.PublishedMessage) ? "The package is available on the download site." : result.PublishedMessage };

    nonRicordare_ = new CheckBox { Location = new Point(18, 148), AutoSize = true,
      Text = "Don't remind me about this version" };

    var btnScarica = new Button { Location = new Point(18, 172), Size = new Size(110, 28), Text = "Download" };
    btnScarica.Click += (s, e) => Apri(result.DownloadUrl);
    var btnNote = new Button { Location = new Point(136, 172), Size = new Size(110, 28), Text = "Release notes",
      Enabled = !string.IsNullOrEmpty(result.ReleaseNotesUrl) };
    btnNote.Click += (s, e) => Apri(result.ReleaseNotesUrl);
    var btnDopo = new Button { Location = new Point(342, 172), Size = new Size(110, 28), Text = "Later", DialogResult = DialogResult.Cancel };

    Controls.Add(lbl); Controls.Add(lbl2); Controls.Add(msg); Controls.Add(nonRicordare_);
    Controls.Add(btnScarica); Controls.Add(btnNote); Controls.Add(btnDopo);
    AcceptButton = btnScarica;
    CancelButton = btnDopo;
    // Focus starts on Later, so a stray Enter clicks the focused Later button rather than the
    // AcceptButton, Download.
    Shown += (s, e) => { btnDopo.Focus(); };
  }

  private void Apri(string url) {
    // An empty address does nothing and leaves the window open.
    if (string.IsNullOrEmpty(url)) return;
    try {
      // Passes the address to the shell, which opens it with the default handler.
      Process.Start(url);
      // Aperto l'indirizzo, la finestra si chiude con OK.
      DialogResult = DialogResult.OK; Close();
    } catch (Exception ex) {
      // On failure the window stays open and shows the full address, so the administrator can copy
      // it by hand.
      MessageBox.Show(this,
        "Could not open the browser. The address is:\r\n\r\n" + url + "\r\n\r\n" + ex.Message,
        "Update available", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
  }
}
