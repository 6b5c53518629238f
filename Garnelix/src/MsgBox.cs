/*
 * The message box the console and the licence manager show: a standard MessageBox with the
 * buttons and icon picked from this class's own small enums, returning the button pressed.
 */
using System.Windows.Forms;

/// <summary>
/// Shows a modal message box and returns the button pressed.
/// </summary>
public static class MsgBox
{
    public enum Buttons { OK, OKCancel }

    /// <summary>
    /// Info and Information are the same icon.
    /// </summary>
    public enum Icon { Error, Info, Information, Question, Stop }

    /// <summary>
    /// How the box appears. A standard message box opens at once, so the style does not change
    /// what is shown.
    /// </summary>
    public enum AnimateStyle { FadeIn }

    public static DialogResult Show(string text, string caption, Buttons buttons, Icon icon)
    {
        return MessageBox.Show(text, caption, toButtons(buttons), toIcon(icon));
    }

    public static DialogResult Show(string text, string caption, Buttons buttons, Icon icon, AnimateStyle style)
    {
        return Show(text, caption, buttons, icon);
    }

    private static MessageBoxButtons toButtons(Buttons buttons)
    {
        return buttons == Buttons.OKCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
    }

    private static MessageBoxIcon toIcon(Icon icon)
    {
        switch (icon)
        {
            case Icon.Error:
                return MessageBoxIcon.Error;
            case Icon.Question:
                return MessageBoxIcon.Question;
            case Icon.Stop:
                return MessageBoxIcon.Stop;
            default:
                // Info and Information.
                return MessageBoxIcon.Information;
        }
    }
}
