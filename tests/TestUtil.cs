using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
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
    public static bool Dirty(Designer d) { return Get<bool>(d, "dirtyFlag"); }

    /// <summary>A site that puts a target spread in design mode.</summary>
    public class DesignSite : ISite
    {
        public IComponent Component { get; set; }
        public IContainer Container { get { return null; } }
        public bool DesignMode { get { return true; } }
        public string Name { get; set; }
        public object GetService(Type serviceType) { return null; }
    }

    /// <summary>Presses a mouse button on the control at a point, as the mouse does.</summary>
    public static void Click(FpSpread s, Point p, MouseButtons button = MouseButtons.Left)
    {
        Call(s, "OnMouseDown", new MouseEventArgs(button, 1, p.X, p.Y, 0));
        Application.DoEvents();
    }

    /// <summary>A point inside a cell (-1 for a header), worked out from the sheet's visible widths and heights below 20 high column headers and beside 40 wide row headers.</summary>
    public static Point CellPoint(FpSpread s, int row, int column)
    {
        SheetView sheet = s.ActiveSheet;
        int x = 40 + Enumerable.Range(0, Math.Max(column, 0)).Where(c => sheet.Columns[c].Visible).Sum(c => (int)sheet.GetColumnWidth(c));
        int y = 20 + Enumerable.Range(0, Math.Max(row, 0)).Where(r => sheet.Rows[r].Visible).Sum(r => (int)sheet.GetRowHeight(r));
        return new Point(column < 0 ? 1 : x + 1, row < 0 ? 1 : y + 1);
    }

    public static ContextMenuStrip RightClick(FpSpread s, int row, int column)
    {
        Click(s, CellPoint(s, row, column), MouseButtons.Right);
        return s.ContextMenuStrip;
    }

    /// <summary>Right-clicks a cell and clicks the item at the end of a path through the menu's submenus.</summary>
    public static void MenuClick(FpSpread s, int row, int column, params string[] path)
    {
        ContextMenuStrip menu = RightClick(s, row, column);
        ToolStrip strip = menu;
        ToolStripItem item = null;
        foreach (string name in path)
        {
            if (item is ToolStripMenuItem parent)
            {
                parent.ShowDropDown();
                strip = parent.DropDown;
            }
            item = strip.Items[name];
        }
        // The mouse, not PerformClick: under Mono PerformClick does not raise the strip's ItemClicked.
        var e = new MouseEventArgs(MouseButtons.Left, 1, item.Bounds.X + 2, item.Bounds.Y + 2, 0);
        Call(strip, "OnMouseMove", e);
        Call(strip, "OnMouseUp", e);
        menu.Close();
        Application.DoEvents();
    }

    /// <summary>The grid's entry for a property, found by its label.</summary>
    public static GridItem GridItem(PropertyGrid g, string label)
    {
        GridItem root = g.SelectedGridItem;
        while (root.Parent != null)
            root = root.Parent;
        return Find(root, label);
    }

    private static GridItem Find(GridItem i, string label)
    {
        if (i.Label == label && i.PropertyDescriptor != null)
            return i;
        return i.GridItems.Cast<GridItem>().Select(c => Find(c, label)).FirstOrDefault(r => r != null);
    }

    /// <summary>Sets a property as the grid's editor does: its entry's SetValue (Mono's), which raises PropertyValueChanged.</summary>
    public static void EditInGrid(PropertyGrid g, string label, object value)
    {
        GridItem item = GridItem(g, label);
        g.SelectedGridItem = item;
        Xunit.Assert.True((bool)item.GetType().GetMethod("SetValue").Invoke(item, new[] { value, null }), label);
        Application.DoEvents();
    }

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
