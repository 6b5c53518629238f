/*
 * Shows a fixed, read-only checklist about cloning in a modal window that can be resized. A
 * monospace multiline TextBox fills a padded panel, and a footer panel keeps a Close button at its
 * right edge. Close serves as both the accept and the cancel button and carries DialogResult OK,
 * so Enter, Esc and a click all end the dialog the same way.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Promemoria su cosa preparare prima di clonare una macchina con l'agente installato.
/// </summary>
public class CloningHelpDialog : Form
{
    
    /// <summary>
    /// Every line ends in \r\n because a multiline TextBox starts a new line only on CRLF; the
    /// blank lines between paragraphs and sections rely on this too.
    /// </summary>
    private const string Testo =
"CLONING A MACHINE THAT HAS THE AGENT INSTALLED\r\n" +
"\r\n" +
"Deploying from a template — Parallels RAS \"deploy image from template\", or any\r\n" +
"equivalent — works, but three things need to be right. None of them shows up as an\r\n" +
"obvious error: they look like something else.\r\n" +
"\r\n" +
"\r\n" +
"1. MACHINE ACCOUNT PASSWORD — the one that actually stops replication\r\n" +
"\r\n" +
"Agents and datastore authenticate to each other with their domain machine accounts.\r\n" +
"Windows changes the machine account password every 30 days by default. A\r\n" +
"non-persistent clone that reverts to its template on reboot loses that change, the\r\n" +
"secure channel with the domain breaks, and replication stops.\r\n" +
"\r\n" +
"In the log it reads:\r\n" +
"\r\n" +
"    CLIENT: could not authenticate to <address>: ...\r\n" +
"    Check that both machines are domain members and can reach a domain controller.\r\n" +
"\r\n" +
"Fix it on the domain, not in the product: disable machine account password changes\r\n" +
"for the OU the clones live in — the policy is \"Domain member: Disable machine\r\n" +
"account password changes\". This is standard practice for non-persistent VDI.\r\n" +
"\r\n" +
"\r\n" +
"2. PREPARE THE TEMPLATE WITH REGISTRY DEFAULTS TURNED OFF\r\n" +
"\r\n" +
"When a registry default is applied, the value the machine had before is saved in the\r\n" +
"registry. That saved value is part of the image, so every clone inherits it.\r\n" +
"\r\n" +
"A clone that lands in a container which does not enable that setting will not simply\r\n" +
"skip it — it will RESTORE the value recorded on the template. Settings you tuned in\r\n" +
"the golden image can quietly revert on first boot.\r\n" +
"\r\n" +
"So: capture the template with those entries disabled, and let the container apply\r\n" +
"them afterwards. Or make sure the container the clones end up in enables what the\r\n" +
"image relies on.\r\n" +
"\r\n" +
"\r\n" +
"3. THE CONFIGURATION FOLDER TRAVELS WITH THE IMAGE\r\n" +
"\r\n" +
"Sysprep and RASPrep deal with the machine identity, not with\r\n" +
"C:\\ProgramData\\<product>\\Config. Whatever is in it when the template is captured is\r\n" +
"inherited by every clone.\r\n" +
"\r\n" +
"Before capturing, empty lock.cfg. It is harmless if you forget — the lock expires on\r\n" +
"its own — but a clone that starts believing it holds the console lock will not\r\n" +
"replicate until it does.\r\n" +
"\r\n" +
"\r\n" +
"WHAT HAPPENS ON FIRST BOOT\r\n" +
"\r\n" +
"A clone has a new name, so it does not match any entry in the agents file. Instead of\r\n" +
"falling back to the Default configuration, it keeps using the container its template\r\n" +
"belonged to: for a clone that is by far the best guess, and the user gets a sensible\r\n" +
"desktop straight away.\r\n" +
"\r\n" +
"This is provisional. In this window the machine shows as \"not assigned\" until you\r\n" +
"give it a container. Once you do, it switches over within a minute — no reboot, no\r\n" +
"service restart.\r\n" +
"\r\n" +
"\r\n" +
"ONE MORE THING\r\n" +
"\r\n" +
"Keep the whole farm on one version, template included. Not every release requires it,\r\n" +
"but some change the language agent and datastore speak to each other, and then the two\r\n" +
"sides refuse rather than risk corrupting the configuration - they say so in the log,\r\n" +
"naming both versions. The release notes flag it at the top when a release is one of\r\n" +
"those.";

    /// <summary>
    /// Builds the whole layout in code; MinimumSize keeps the text area and the footer usable when
    /// the user shrinks the window.
    /// </summary>
    public CloningHelpDialog()
    {
        Text = "Before you clone a machine";
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(660, 520);
        MinimumSize = new Size(520, 360);

        // TextBox in sola lettura e non una Label, cosi' i capoversi restano.
        var corpo = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            WordWrap = true,
            BorderStyle = BorderStyle.None,
            BackColor = SystemColors.Window,
            Font = new Font(FontFamily.GenericMonospace, 9f),
            Text = Testo,
            Dock = DockStyle.Fill,
        };

        // Dock=Fill + pannelli con padding: e' quello che impedisce al testo di
        // toccare i bordi (e alla scrollbar di finire sul margine destro).
        var riquadro = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(14, 12, 8, 8),
        };
        riquadro.Controls.Add(corpo);

        // Anchor Right alone leaves the horizontal place to be set by hand below, so the button
        // keeps a 14-pixel gap from the right edge.
        var chiudi = new Button
        {
            Text = "Close",
            DialogResult = DialogResult.OK,
            Size = new Size(96, 28),
            Anchor = AnchorStyles.Right,
        };
        var piede = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 44,
        };
        // This first placement uses the footer's width before it is docked; the Resize handler
        // below recomputes Left once docking stretches the panel, for example 660 − 96 − 14 = 550
        // at the starting client width.
        chiudi.Location = new Point(piede.ClientSize.Width - chiudi.Width - 14, 8);
        // Runs on every footer resize, so the button stays in the bottom-right corner as the
        // window is widened or narrowed.
        piede.Resize += (_, __) => chiudi.Left = piede.ClientSize.Width - chiudi.Width - 14;
        piede.Controls.Add(chiudi);

        // Order matters: docking is laid out from the last added control first, so the footer
        // takes the bottom strip and the Fill panel then gets the space that is left.
        Controls.Add(riquadro);
        Controls.Add(piede);

        // With Close as both accept and cancel button, Enter and Esc close the dialog just as a
        // click does, all returning OK.
        AcceptButton = chiudi;
        CancelButton = chiudi;

        // Inizio del testo in cima e nessuna selezione.
        Shown += (_, __) =>
        {
            // Focus goes to the Close button, which keeps the caret out of the text so the
            // checklist stays unselected from the start.
            corpo.SelectionStart = 0;
            corpo.SelectionLength = 0;
            chiudi.Focus();
        };
    }
}
