/*
 * Colours a form and all its controls after the theme named in the settings (Settings/Theme/Value,
 * ConfigSettings.theme). "Default", and an empty or unknown name, keeps the colours the designer
 * gave; "Dark" turns the system colours dark. Only colours that are still system colours are
 * replaced, so a colour a form sets on purpose (a red warning label) stays. When the console hands
 * over its theme combo, it is filled with the theme names and the current one is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Applies the configured colour theme to WinForms windows.
/// </summary>
public static class ThemeModeWinForms
{
    /// <summary>
    /// The colours of one theme. Empty colours leave the form as designed.
    /// </summary>
    private class Theme
    {
        public string Name;
        /// <summary>Forms, panels, labels, buttons.</summary>
        public Color Back;
        public Color Fore;
        /// <summary>Text boxes, lists, combos, spinners, trees and grids.</summary>
        public Color InputBack;
        public Color InputFore;
    }

    /// <summary>
    /// The first theme is the one used for an empty or unknown name.
    /// </summary>
    private static readonly Theme[] Themes = new Theme[]
    {
        new Theme { Name = "Default" },
        new Theme
        {
            Name = "Dark",
            Back = Color.FromArgb(45, 45, 48),
            Fore = Color.FromArgb(241, 241, 241),
            InputBack = Color.FromArgb(30, 30, 30),
            InputFore = Color.FromArgb(241, 241, 241)
        }
    };

    /// <summary>
    /// Colours <paramref name="form"/> and every control in it after <paramref name="theme"/>, and
    /// fills <paramref name="comboTheme"/>, when given, with the theme names, selecting the one
    /// applied.
    /// </summary>
    public static void LoadThemeToWinForm(LogWriter logWriter, string theme, ComboBox comboTheme, Form form)
    {
        Theme chosen = find(theme);
        if (chosen == null)
        {
            chosen = Themes[0];
            // An empty name is simply "not set"; only a name that means nothing here is reported.
            if (!string.IsNullOrWhiteSpace(theme))
            {
                logWriter.LogWrite(LogType.Warning, "Unknown theme '" + theme + "', using " + chosen.Name);
            }
        }
        logWriter.LogWrite("Theme: " + chosen.Name);

        if (comboTheme != null)
        {
            comboTheme.Items.Clear();
            foreach (Theme t in Themes)
            {
                comboTheme.Items.Add(t.Name);
            }
            comboTheme.SelectedIndex = Array.IndexOf(Themes, chosen);
        }

        if (!chosen.Back.IsEmpty)
        {
            apply(form, chosen);
        }
    }

    private static Theme find(string name)
    {
        foreach (Theme t in Themes)
        {
            // The console matches stored names without regard to case (FindStringExact).
            if (string.Equals(t.Name, (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// Colours one control, then its children. Parents come first, so a child that takes its
    /// colour from its parent already shows the new one and is left alone.
    /// </summary>
    private static void apply(Control control, Theme theme)
    {
        bool input = control is TextBoxBase || control is ComboBox || control is ListBox || control is UpDownBase
                     || control is TreeView || control is ListView || control is DataGridView;
        Color back = input ? theme.InputBack : theme.Back;
        Color fore = input ? theme.InputFore : theme.Fore;

        // A button drawn with the visual style keeps a light face whatever its parent, so it takes
        // the theme's colour itself (which also turns the visual-style face off).
        ButtonBase button = control as ButtonBase;
        if (control.BackColor.IsSystemColor || (button != null && button.UseVisualStyleBackColor))
        {
            control.BackColor = back;
        }
        if (control.ForeColor.IsSystemColor)
        {
            control.ForeColor = fore;
        }

        // A grid paints its cells and headers from its own styles, not from BackColor/ForeColor.
        DataGridView grid = control as DataGridView;
        if (grid != null)
        {
            if (grid.BackgroundColor.IsSystemColor)
            {
                grid.BackgroundColor = theme.Back;
            }
            grid.EnableHeadersVisualStyles = false;
            recolour(grid.DefaultCellStyle, back, fore);
            recolour(grid.ColumnHeadersDefaultCellStyle, theme.Back, theme.Fore);
            recolour(grid.RowHeadersDefaultCellStyle, theme.Back, theme.Fore);
        }

        foreach (Control child in control.Controls)
        {
            apply(child, theme);
        }
    }

    private static void recolour(DataGridViewCellStyle style, Color back, Color fore)
    {
        if (style.BackColor.IsEmpty || style.BackColor.IsSystemColor)
        {
            style.BackColor = back;
        }
        if (style.ForeColor.IsEmpty || style.ForeColor.IsSystemColor)
        {
            style.ForeColor = fore;
        }
    }
}
