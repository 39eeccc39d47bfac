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
        RegistryKey software = null;
        RegistryKey vb = null;
        RegistryKey fp = null;
        RegistryKey startup = null;

        try
        {
            software = Registry.CurrentUser.OpenSubKey("Software", true);
            vb = software.OpenSubKey("VB and VBA Program Settings", true);
            if (vb == null)
            {
                software.CreateSubKey("VB and VBA Program Settings").Close();
                vb = software.OpenSubKey("VB and VBA Program Settings", true);
            }

            fp = vb.OpenSubKey("FarPoint.Win.Spread.Design", true);
            if (fp == null)
            {
                vb.CreateSubKey("FarPoint.Win.Spread.Design").Close();
                fp = vb.OpenSubKey("FarPoint.Win.Spread.Design", true);
            }

            startup = fp.OpenSubKey("Startup", true);
            if (startup == null)
            {
                fp.CreateSubKey("Startup").Close();
                startup = fp.OpenSubKey("Startup", true);
            }
        }
        catch { ;}
        finally
        {
            // The Software key and the intermediate keys are closed here. The Startup key is
            // returned open, and the caller must close it.
            if (software != null) software.Close();
            if (vb != null) vb.Close();
            if(fp != null) fp.Close();
        }
        // This is null if any step threw, for example on denied access, so callers must allow for
        // a null key.
        return startup;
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
        RegistryKey startupKey = OpenStartupKey();
        Object value = null;
        try
        {
            // A missing value yields defaultValue. A null key throws here and is swallowed, which
            // leaves value null.
            value = startupKey.GetValue(name, defaultValue);
        }
        catch { ;}
        finally
        {
            if (startupKey != null) startupKey.Close();
        }

        // A non-string registry value comes back through ToString. If the read failed,
        // defaultValue is returned.
        return (value != null) ? value.ToString() : defaultValue;
    }
}
