/*
 * Finds the product's help file through the registry and opens it at a topic over a form.
 * FindHelpFile gathers candidate paths, those under the current user ahead of those under the
 * local machine, and returns the first that exists on disk. DisplayHelp shows nothing when no
 * candidate exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FarPoint.Win.Spread.Design
{
    internal static class common
    {
        internal static ResourceManager rm = new ResourceManager("FarPoint.Win.Spread.Design.common", typeof(common).Assembly);

        // Opens the help file, when found, at the topic.
        internal static void DisplayHelp(Form owner, string topic)
        {
            string path = FindHelpFile();
            if (path != null)
                Help.ShowHelp(owner, path, HelpNavigator.Topic, topic);
        }

        // The first existing help file in the HTML Help folders or under the install folder, else null.
        internal static string FindHelpFile()
        {
            string name = ProductInfo.HelpFileName;
            var paths = new List<string>();
            // For each root, the two HTML Help keys hold a value named after the help file, whose
            // data is its folder. After them come two guesses under the install folder.
            foreach (string root in new[] { @"HKEY_CURRENT_USER\", @"HKEY_LOCAL_MACHINE\" })
            {
                foreach (string key in new[] { ProductInfo.HtmlHelpRegistryPath, ProductInfo.HtmlHelpRegistryPathWow64 })
                    if (Registry.GetValue(root + key, name, null) is string dir)
                        paths.Add(Path.Combine(dir, name));
                // Registry.GetValue gives null for a key that does not exist, and "is string" also
                // skips values of any other type.
                if (Registry.GetValue(root + @"Software\" + ProductInfo.InstallDirRegistryPath, "", null) is string install)
                {
                    // TrimEnd drops trailing backslashes so they do not double with HelpFolder,
                    // which is joined as it is and so must carry its own separators.
                    paths.Add(install.TrimEnd('\\') + ProductInfo.HelpFolder + name);
                    paths.Add(Path.Combine(install, ProductInfo.DocsFolder, name));
                }
            }
            // Find keeps the order the paths were added and gives null when none exists.
            return paths.Find(File.Exists);
        }
    }
}
