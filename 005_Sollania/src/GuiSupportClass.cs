namespace Sollania;

/// <summary>Small dialogs and control helpers shared by the forms.</summary>
internal static class GuiSupportClass
{
    /// <summary>Decimal separator of the current culture, set by the main window at start-up.</summary>
    public static char DecimalSeparator { get; set; } = '.';

    /// <summary>Tells the user that the feature is not available in this demo.</summary>
    public static void DemoMessage()
        => MessageBox.Show("This feature is not available in this demo version.", "Demo", MessageBoxButtons.OK, MessageBoxIcon.Information);

    /// <summary>
    /// Asks for one line of text. The text comes in as the default answer and goes out as the
    /// entered answer when the user presses OK.
    /// </summary>
    public static DialogResult InputBox(string title, string prompt, bool password, bool multiline, ref string value)
    {
        using var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new Size(360, multiline ? 190 : 110) };
        var label = new Label { Text = prompt, Left = 12, Top = 12, Width = 336, AutoSize = false };
        var textBox = new TextBox { Text = value, Left = 12, Top = 36, Width = 336, Multiline = multiline, Height = multiline ? 100 : 23, UseSystemPasswordChar = password };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 192, Top = form.ClientSize.Height - 36, Width = 75 };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 273, Top = form.ClientSize.Height - 36, Width = 75 };
        form.Controls.AddRange([label, textBox, ok, cancel]);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        var result = form.ShowDialog();
        if (result == DialogResult.OK) value = textBox.Text;
        return result;
    }

    /// <summary>
    /// Gives every button under the root the hand cursor and takes the sizing grip off the status
    /// strip.
    /// </summary>
    public static void NormalizeButtons(Control root, StatusStrip statusStrip)
    {
        foreach (Control control in root.Controls)
        {
            if (control is Button button) button.Cursor = Cursors.Hand;

            NormalizeButtons(control, statusStrip);
        }

        statusStrip.SizingGrip = false;
    }
}
