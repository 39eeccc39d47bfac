/*
 * Checks how the standalone designer starts up. Each test first writes window bounds or start-up
 * choices to the registry settings. It then opens the designer with no target spread, or runs the
 * startup dialog, and compares the title, ribbon groups, window bounds or saved settings with what
 * it wrote.
 */
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread.Design;
using GrapeCity.Spreadsheet.WinForms.Ribbon;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Top is fixed at 0, and left, width and height come from the caller. The later checks on
    /// f.Bounds depend on these saved values.
    /// </summary>
    static Form Start(out Designer d, int left, int width, int height)
    {
        RegistrySettings.SaveSetting("Top", "0");
        RegistrySettings.SaveSetting("Left", left.ToString());
        RegistrySettings.SaveSetting("Width", width.ToString());
        RegistrySettings.SaveSetting("Height", height.ToString());
        return TestUtil.Open(null, out d);
    }

    [Fact]
    public void J1_StandaloneWindow()
    {
        using (Form f = Start(out Designer d, 10, 800, 600))
        {
            Assert.Equal(TestUtil.Book(d).AsWorkbook().Name + " - Spread Designer", f.Text);
            Assert.Equal(3, ((ComboBox)f.Controls.Find("cboSelect", true)[0]).Items.Count);
            RibbonBar r = TestUtil.Ribbon(d);
            Assert.NotNull(r.Tabs["Settings"].Groups["Designer"]);
            Assert.NotNull(r.Tabs["Formulas"].Groups["CalculationEngine"]);
            Assert.NotNull(((RibbonSplitButton)r.Tabs["Data"].Groups["DataTools"].Items["DataValidation"]).Items["CellValidators"]);
            Assert.Equal(new Rectangle(10, 0, 800, 600), f.Bounds);
        }
    }

    [Fact]
    public void J1_BadBoundsFallBack()
    {
        // A width and height of -1 are expected to give a 640 by 480 window at the right edge of
        // the working area. With a right edge of 1920, X would be 1280.
        using (Form f = Start(out _, 5000, -1, -1))
            Assert.Equal(new Rectangle(Screen.PrimaryScreen.WorkingArea.Right - 640, 0, 640, 480), f.Bounds);
    }

    [Fact]
    public void J2_StartupScreenChoiceIsSaved()
    {
        RegistrySettings.SaveSetting("ShowStartupScreen", "True");
        RegistrySettings.SaveSetting("AutoLaunchOnNewInstance", "False");
        int shown = 0;
        Program.ShowStartupScreen(s =>
        {
            shown++;
            Assert.True(s.showOnStartupCheck.Checked);
            Assert.False(s.autoLaunchCheck.Checked);
            // Once the dialog is up, this handler flips both boxes and clicks OK, so ShowDialog
            // returns without a user.
            s.Shown += (o, e) => { s.showOnStartupCheck.Checked = false; s.autoLaunchCheck.Checked = true; s.okButton.PerformClick(); };
            s.ShowDialog();
        });
        Assert.Equal("False", RegistrySettings.LoadSetting("ShowStartupScreen"));
        Assert.Equal("True", RegistrySettings.LoadSetting("AutoLaunchOnNewInstance"));
        // ShowStartupScreen is now saved as False, so this callback must not run and shown stays
        // 1.
        Program.ShowStartupScreen(s => shown++);
        Assert.Equal(1, shown);
    }
}
