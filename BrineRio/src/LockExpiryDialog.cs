/*
 * Modal countdown window for the console edit lock. It is built from the lock's UTC expiry, and a
 * one-second timer started when the window is shown refreshes the remaining time. Pressing Renew
 * closes the window with Outcome Renew. If the time runs out first, Outcome becomes Expired and
 * the window closes with Abort. The caller reads Outcome after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class LockExpiryDialog : Form {
  public enum Esito { Renew, Decline, Expired }
  public Esito Outcome { get; private set; }

  private readonly DateTime expiresUtc_;
  private readonly Label countdown_;
  private readonly Timer tick_;

  public LockExpiryDialog(DateTime expiresUtc) {
    expiresUtc_ = expiresUtc;
    // Decline is the starting value, so any close that is not Renew or expiry reports Decline.
    Outcome = Esito.Decline;

    Text = "Console lock";
    FormBorderStyle = FormBorderStyle.FixedDialog;
    StartPosition = FormStartPosition.CenterParent;
    MinimizeBox = false; MaximizeBox = false; ShowInTaskbar = false;
    ClientSize = new Size(520, 168); TopMost = true;
    // With no control box there is no close button in the title bar, so the window ends only
    // through Renew or expiry.
    ControlBox = false;

    var lblMsg = new Label {
      Text = "The console lock is about to expire.\r\n\r\n" +
        "Renew it to keep working. If you do not, the lock is released when the time runs out: " +
        "another machine will be able to open the console, and this one will be closed to avoid " +
        "overwriting someone else's work.",
      Location = new Point(14, 14), Size = new Size(492, 62), AutoSize = false
    };
    countdown_ = new Label {
      Location = new Point(14, 82), Size = new Size(492, 26),
      Font = new Font(Font.FontFamily, 12f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter
    };

    var btnRinnova = new Button { Text = "Renew", DialogResult = DialogResult.Yes, Location = new Point(205, 124), Size = new Size(110, 30) };
    btnRinnova.Click += (s, e) => { Outcome = Esito.Renew; };

    Controls.Add(lblMsg); Controls.Add(countdown_); Controls.Add(btnRinnova);
    AcceptButton = btnRinnova;

    tick_ = new Timer { Interval = 1000 };
    tick_.Tick += (s, e) => Aggiorna();
    // Fills the countdown label once before the first timer tick.
    Aggiorna();
  }

  protected override void OnShown(EventArgs e) { base.OnShown(e); tick_.Start(); Aggiorna(); }

  protected override void OnFormClosed(FormClosedEventArgs e) {
    // Stopping and disposing the timer here stops further ticks, which would otherwise try to
    // close a window that is already closed.
    tick_.Stop(); tick_.Dispose();
    base.OnFormClosed(e);
  }

  private void Aggiorna() {
    TimeSpan rimasto = expiresUtc_ - DateTime.UtcNow;
    if (rimasto <= TimeSpan.Zero) {
      Outcome = Esito.Expired;
      if (!IsHandleCreated) return; // not shown yet: OnShown closes it
      DialogResult = DialogResult.Abort; // scaduta mentre questa finestra era aperta
      Close();
      return;
    }
    // Minutes come from the truncated TotalMinutes, so 90.4 seconds left shows "Expires in 01:30".
    // The text turns red from 30 seconds down.
    countdown_.Text = "Expires in " + ((int)rimasto.TotalMinutes).ToString("00") + ":" + rimasto.Seconds.ToString("00");
    countdown_.ForeColor = rimasto.TotalSeconds <= 30 ? Color.Firebrick : SystemColors.ControlText;
  }
}
