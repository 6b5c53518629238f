/*
 * Modal "please wait" dialog that AdSearchForm shows on a worker thread while it queries the domain
 * for users and groups on its own thread. The dialog runs its own message loop, so it keeps
 * painting while the query blocks the caller; AdSearchForm ends it by ending that thread.
 */
using System.Drawing;
using System.Windows.Forms;

public class WaitForm : Form
{
    private readonly LogWriter LogWriter;

    public WaitForm(LogWriter _LogWriter)
    {
        LogWriter = _LogWriter;

        FormBorderStyle = FormBorderStyle.FixedSingle;
        ControlBox = false;
        ShowInTaskbar = false;
        TopMost = true;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(320, 90);
        BackColor = Color.White;
        Text = "Please wait";

        Label text = new Label();
        text.Text = "Loading users and groups...";
        text.TextAlign = ContentAlignment.MiddleCenter;
        text.Dock = DockStyle.Top;
        text.Height = 50;

        ProgressBar bar = new ProgressBar();
        bar.Style = ProgressBarStyle.Marquee;
        bar.MarqueeAnimationSpeed = 30;
        bar.Location = new Point(20, 55);
        bar.Size = new Size(280, 18);

        Controls.Add(text);
        Controls.Add(bar);

        LogWriter.LogWrite("Wait window: loading users and groups");
    }
}
