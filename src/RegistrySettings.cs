using System;
using Microsoft.Win32;

/// <summary>
///  Handle the storage and retrieval of settings information to and from the registry for Spread Designer
/// </summary>
internal static class RegistrySettings
{
    /// <summary>
    /// Gets the Designer's registry key (Found at HKEY_CURRENT_USER\Software\VB and VBA Program Settings\FarPoint.Win.Spread.Design\Startup)
    /// </summary>
    static RegistryKey OpenStartupKey()
    {
        // All four keys start as null so the finally block can close whichever ones were opened
        // before a failure.
        RegistryKey app = null;
        RegistryKey vb = null;
        RegistryKey fp = null;
        RegistryKey design = null;

        try
        {
            app = Registry.CurrentUser.OpenSubKey("Software", true);
            vb = app.OpenSubKey("VB and VBA Program Settings", true);
            if (vb == null)
            {
                app.CreateSubKey("VB and VBA Program Settings").Close();
                vb = app.OpenSubKey("VB and VBA Program Settings", true);
            }

            fp = vb.OpenSubKey("FarPoint.Win.Spread.Design", true);
            if (fp == null)
            {
                vb.CreateSubKey("FarPoint.Win.Spread.Design").Close();
                fp = vb.OpenSubKey("FarPoint.Win.Spread.Design", true);
            }

            design = fp.OpenSubKey("Startup", true);
            if (design == null)
            {
                fp.CreateSubKey("Startup").Close();
                design = fp.OpenSubKey("Startup", true);
            }
        }
        catch { ;}
        finally
        {
            // The Software key and the intermediate keys are closed here. The Startup key is
            // returned open, and the caller must close it.
            if (app != null) app.Close();
            if (vb != null) vb.Close();
            if(fp != null) fp.Close();
        }
        // This is null if any step threw, for example on denied access, so callers must allow for
        // a null key.
        return design;
    }

    /// <summary>
    /// Saves setting information to the registry.
    /// </summary>
    /// <param name="name">The name of the item being saved.</param>
    /// <param name="value">The information to save.</param>
    public static void SaveSetting(string name, string value)
    {
        RegistryKey saveKey = OpenStartupKey();
        try
        {
            // If the key is null, this call throws and the empty catch swallows it, so a failed
            // save gives no sign.
            saveKey.SetValue(name, value, RegistryValueKind.String);
        }
        catch { ;}
        finally
        {
            if (saveKey != null) saveKey.Close();
        }
    }

    /// <summary>
    /// Gets setting information from the registry
    /// </summary>
    /// <param name="name">The name of the registry key to retrieve</param>
    /// <param name="defaultValue">A defualt value if the key is not found</param>
    public static string LoadSetting(string name, string defaultValue = "")
    {
        RegistryKey saveKey = OpenStartupKey();
        Object value = null;
        try
        {
            // A missing value yields defaultValue. A null key throws here and is swallowed, which
            // leaves value null.
            value = saveKey.GetValue(name, defaultValue);
        }
        catch { ;}
        finally
        {
            if (saveKey != null) saveKey.Close();
        }

        // A non-string registry value comes back through ToString. If the read failed,
        // defaultValue is returned.
        return (value != null) ? value.ToString() : defaultValue;
    }
}
