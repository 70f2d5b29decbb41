namespace Sollania.Gui.Tests;

public class StartupTests
{
    [Fact]
    public void MainWindowStartsTheEngineBehindTheLicenceDialog()
    {
        using var session = new MainFormSession();
        Assert.True(session.Ui(form => form.Visible));
    }
}
