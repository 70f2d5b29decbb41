/*
 * Builds a fixed-size modal licence dialog entirely in code: a message naming the licence files
 * defined in LicensesClass, plus OK and Cancel buttons. ShowDialog returns whichever DialogResult
 * the user picks. Enter and Escape act on the same buttons through AcceptButton and CancelButton.
 */
namespace Sollania;

/// <summary>
/// Shown modally at start-up: the user accepts the licence terms with OK; any other answer closes
/// the program.
/// </summary>
public class LicenseWarningForm : Form
{
    public LicenseWarningForm()
    {
        Text = "Licence";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(460, 170);
        var message = new Label
        {
            Left = 16, Top = 16, Width = 428, Height = 90,
            Text = "This program is licensed for use under the terms in " + LicensesClass.UsageLicenseFileName +
                   " beside the program; third-party notices are in " + LicensesClass.ThirdLicenseFileName + ".\r\n\r\n" +
                   "Press OK to accept the terms and continue, or Cancel to close the program.",
        };
        // Each button's DialogResult closes the form without a click handler and becomes the
        // return value of ShowDialog.
        var ok = new Button { Name = "OkButton", Text = "OK", DialogResult = DialogResult.OK, Left = 288, Top = 124, Width = 75 };
        var cancel = new Button { Name = "CancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 369, Top = 124, Width = 75 };
        Controls.AddRange([message, ok, cancel]);
        AcceptButton = ok;
        CancelButton = cancel;
    }
}
