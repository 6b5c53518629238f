/*
 * The "Loading..." window the console shows while its constructor reads users and groups, the
 * lock file and the configuration, before the main window exists. The constructor runs before the
 * message loop, so the window is shown modeless on the calling thread and painted at once; it stays
 * on screen until Close. Show may be called again to change the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class WaitWndFun
{
    private readonly LogWriter LogWriter;
    private readonly Whitelabel wl;
    private Form window_;
    private Label text_;

    public WaitWndFun(LogWriter _LogWriter, Whitelabel _wl)
    {
        LogWriter = _LogWriter;
        wl = _wl;
    }

    /// <summary>
    /// Shows the wait window with this text, or changes the text of the one already shown.
    /// </summary>
    public void Show(string text)
    {
        if (window_ == null || window_.IsDisposed)
        {
            window_ = new Form();
            window_.FormBorderStyle = FormBorderStyle.FixedSingle;
            window_.ControlBox = false;
            window_.ShowInTaskbar = false;
            window_.StartPosition = FormStartPosition.CenterScreen;
            window_.ClientSize = new Size(320, 90);
            window_.BackColor = Color.White;
            window_.TopMost = true;
            window_.Text = wl != null ? wl.GetProgramName : "";

            text_ = new Label();
            text_.Dock = DockStyle.Fill;
            text_.TextAlign = ContentAlignment.MiddleCenter;
            text_.Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f, FontStyle.Regular);
            window_.Controls.Add(text_);
        }

        text_.Text = text;
        LogWriter.LogWrite("Wait window: " + text);
        window_.Show();
        // The caller keeps the thread busy, so the window is painted now rather than by the loop.
        window_.Refresh();
    }

    /// <summary>
    /// Closes the wait window; nothing happens when it is not shown.
    /// </summary>
    public void Close()
    {
        if (window_ == null) return;
        if (!window_.IsDisposed)
        {
            window_.Close();
            window_.Dispose();
        }
        window_ = null;
        text_ = null;
    }
}
