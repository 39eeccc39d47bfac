using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Design;
using GrapeCity.Spreadsheet.WinForms.Ribbon;

// Shared helpers: open the designer as the program does, reach its private parts, answer message boxes.
internal static class TestUtil
{
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    public static T Get<T>(object o, string field)
    {
        return (T)o.GetType().GetField(field, All).GetValue(o);
    }

    public static object Call(object o, string method, params object[] args)
    {
        return o.GetType().GetMethod(method, All).Invoke(o, args);
    }

    /// <summary>Opens the designer on a target (null: standalone) and shows it, so Form_Load runs.</summary>
    public static Form Open(FpSpread target, out Designer designer)
    {
        Form form = Designer.CreateDesigner(target, out designer);
        form.Show();
        Application.DoEvents();
        return form;
    }

    public static RibbonBar Ribbon(Designer d) { return Get<RibbonBar>(d, "ribbonBar"); }
    public static FpSpread Book(Designer d) { return Get<FpSpread>(d, "bookSpread"); }

    /// <summary>
    /// Runs an action, answering each message box it shows with the next result, and returns the
    /// texts of the boxes shown.
    /// </summary>
    public static List<string> Answer(Action action, params DialogResult[] results)
    {
        var shown = new List<string>();
        var queue = new Queue<DialogResult>(results);
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
            if (box == null || queue.Count == 0)
                return;
            shown.Add((string)box.GetType().GetField("msgbox_text", All)?.GetValue(box) ?? box.Text);
            box.DialogResult = queue.Dequeue();
        };
        timer.Start();
        try
        {
            action();
        }
        finally
        {
            timer.Dispose();
        }
        return shown;
    }
}
