/*
 * Starts the designer as an application on its own. It first shows the startup screen modally,
 * unless the saved setting turns it off, and then runs the designer form built with no spread.
 */
using System;
using System.Windows.Forms;

namespace FarPoint.Win.Spread.Design
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ShowStartupScreen(s => s.ShowDialog());
            Application.Run(Designer.SpreadDesigner(null));
        }

        // Shows the startup screen while the saved setting asks for it and saves its two choices when it closes.
        internal static void ShowStartupScreen(Action<StartupScreen> show)
        {
            // bool.Parse accepts "True" or "False" in any case and throws a FormatException on any
            // other stored text.
            if (!bool.Parse(RegistrySettings.LoadSetting("ShowStartupScreen", "True")))
                return;
            using (var s = new StartupScreen())
            {
                // The screen appears only while this setting is on, so its box starts checked.
                s.showOnStartupCheck.Checked = true;
                s.autoLaunchCheck.Checked = bool.Parse(RegistrySettings.LoadSetting("AutoLaunchOnNewInstance", "True"));
                // The caller picks how the screen is shown, and Main shows it modally. Both
                // choices are saved only after that call returns, as bool.ToString gives "True" or
                // "False".
                show(s);
                RegistrySettings.SaveSetting("ShowStartupScreen", s.showOnStartupCheck.Checked.ToString());
                RegistrySettings.SaveSetting("AutoLaunchOnNewInstance", s.autoLaunchCheck.Checked.ToString());
            }
        }
    }
}
