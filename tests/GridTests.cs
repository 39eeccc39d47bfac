/*
 * Xunit tests of the designer's property grid, its object combo and its status labels. Each test
 * opens the designer through a local Open, which first saves the window and grid settings to the
 * registry. The tests then click cells, headers or tabs, set combo indexes, or edit grid
 * properties through TestUtil. The results are read back as the grid's SelectedObjects, formatted
 * by Shown (which ContextMenuTests also uses), or as the three status labels joined by Status.
 * Each test clears the dirty flag before the form is disposed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Chart;
using FarPoint.Win.Spread.Design;
using FarPoint.Win.Spread.DrawingSpace;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Spreadsheet.WinForms.Ribbon;
using Xunit;

// Property grid, object combo and status bar, driven through the control's clicks and the grid's own edits.
public class GridTests
{
    /// <summary>Opens the designer with the grid shown and room for the cells and tabs the tests click.</summary>
    static Form Open(FpSpread target, out Designer d)
    {
        // The settings are saved before TestUtil.Open, so the designer that opens is sized 1000 by
        // 700 at the top left and shows a 300-wide grid.
        foreach (var kv in new[] { ("ShowPropertyGrid", "True"), ("Top", "0"), ("Left", "0"), ("Width", "1000"), ("Height", "700"), ("PropGridWidth", "300") })
            RegistrySettings.SaveSetting(kv.Item1, kv.Item2);
        return TestUtil.Open(target, out d);
    }

    /// <summary>
    /// A row or column of -1 aims at a header; Click(s, -1, -1) hits the corner.
    /// </summary>
    static void Click(FpSpread s, int row, int col) { TestUtil.Click(s, TestUtil.CellPoint(s, row, col)); }

    static string Status(Designer d)
    {
        // This gives the type, range and zoom labels joined by spaces, for example "Cells
        // R3C2:R3C2 100%".
        return string.Join(" ", new[] { "lblStatusSelectType", "lblStatusSelectRange", "lblStatusZoomText" }
            .Select(f => TestUtil.Get<RibbonLabel>(d, f).Text));
    }

    static PropertyGrid Grid(Designer d) { return TestUtil.Get<PropertyGrid>(d, "propGrid"); }
    static ComboBox Combo(Designer d) { return TestUtil.Get<ComboBox>(d, "cboSelect"); }

    /// <summary>The grid's objects as "Type r,c,r2,c2" (the range of a wrapper).</summary>
    internal static string Shown(Designer d)
    {
        // A StyledRange wrapper prints its type name and its row, column, row2 and column2 fields,
        // with inclusive ends. For example, columns 8 and 9 give "Column -1,8,-1,9". Any other
        // object prints only its type name.
        return string.Join("; ", Grid(d).SelectedObjects.Select(o => o is StyledRange w
            ? $"{w.GetType().Name} {w.row},{w.column},{w.row2},{w.column2}" : o.GetType().Name));
    }


    [Fact]
    public void J22_ObjectComboShowsSpreadSheetOrSelection()
    {
        using (Form f = Open(null, out Designer d))
        {
            FpSpread s = TestUtil.Book(d);
            SheetView sheet = s.ActiveSheet;
            // Combo index 0 puts the spreadsheet control in the grid, index 1 the active sheet,
            // and index 2 the current selection.
            Combo(d).SelectedIndex = 0;
            Assert.Same(s, Grid(d).SelectedObject);
            Combo(d).SelectedIndex = 1;
            Assert.Same(sheet, Grid(d).SelectedObject);

            // a merged block selected whole, two columns, two rows; the active cell lies outside them all
            sheet.Cells[5, 5].RowSpan = 2;
            sheet.Cells[5, 5].ColumnSpan = 3;
            sheet.SetActiveCell(1, 1);
            sheet.AddSelection(5, 5, 2, 3);
            sheet.AddSelection(-1, 8, -1, 2);
            sheet.AddSelection(3, -1, 2, -1);
            Combo(d).SelectedIndex = 2;
            // The merged 2 x 3 block shows as its anchor, 5,5,5,5. The two columns from 8 give
            // -1,8,-1,9 and the two rows from 3 give 3,-1,4,-1. The active cell 1,1 comes last
            // because it lies outside every selection.
            Assert.Equal("Cell 5,5,5,5; Column -1,8,-1,9; Row 3,-1,4,-1; Cell 1,1,1,1", Shown(d));

            Click(s, -1, -1);
            // A corner click selects the whole sheet, which the grid shows as a column wrapper
            // over columns 0 to 25.
            Assert.Equal("Column -1,0,-1,25", Shown(d));
            // Under LegacyBehaviors.Style the same corner click shows the sheet itself, and the
            // combo moves to index 1.
            s.LegacyBehaviors = LegacyBehaviors.Style;
            Click(s, 2, 2);
            Click(s, -1, -1);
            Assert.Same(sheet, Grid(d).SelectedObject);
            Assert.Equal(1, Combo(d).SelectedIndex);
            TestUtil.Call(d, "SetDirty", false);
        }
    }

    [Fact]
    public void J23_GridEditsMarkDirtyAndReachStatusAndRibbon()
    {
        using (Form f = Open(null, out Designer d))
        {
            FpSpread s = TestUtil.Book(d);
            PropertyGrid g = Grid(d);
            var told = new List<StateType>();
            // Records the state type of each ribbon refresh, so the checks can tell which kind of
            // change reached the ribbon.
            d.RibbonControl.BeforeRefreshState += (o, e) => told.Add(e.Type);

            Combo(d).SelectedIndex = 1;
            TestUtil.EditInGrid(g, "SheetName", "Data");
            TestUtil.EditInGrid(g, "ZoomFactor", 1.5f);
            // With the sheet selected, the type label reads "Sheet(name)", and a zoom of 1.5 shows
            // as 150%.
            Assert.Equal("Sheet(Data) R0C0:R0C0 150%", Status(d));
            Assert.True(TestUtil.Dirty(d));
            Assert.Contains(StateType.Worksheet, told);

            Combo(d).SelectedIndex = 0;
            // The menu is kept so the check below can show that editing RichClipboard on the
            // spreadsheet gives it a new ContextMenuStrip.
            ContextMenuStrip menu = s.ContextMenuStrip;
            TestUtil.Call(d, "SetDirty", false);
            TestUtil.EditInGrid(g, "RichClipboard", false);
            Assert.NotSame(menu, s.ContextMenuStrip);
            Assert.True(TestUtil.Dirty(d));
            // standalone, a Style change also resets the book
            TestUtil.EditInGrid(g, "LegacyBehaviors", LegacyBehaviors.Style);
            // The sheet renamed to "Data" above is back to "Sheet1", which shows that the book was
            // reset.
            Assert.Equal("Sheet1", s.ActiveSheet.SheetName);

            Click(s, 1, 1);
            TestUtil.Call(d, "SetDirty", false);
            told.Clear();
            // With cell 1,1 selected, the grid edits that cell; the string "7" is stored as it is
            // and a Cell state refresh follows.
            TestUtil.EditInGrid(g, "Value", "7");
            Assert.Equal("7", s.ActiveSheet.Cells[1, 1].Value);
            Assert.Contains(StateType.Cell, told);
            Assert.True(TestUtil.Dirty(d));
        }
    }

    [Fact]
    public void J24_ResetFromGridMenu()
    {
        using (Form f = Open(null, out Designer d))
        {
            FpSpread s = TestUtil.Book(d);
            PropertyGrid g = Grid(d);
            // The first item of the grid's own context menu is the reset item used in this test.
            ToolStripItem reset = TestUtil.Get<ContextMenuStrip>(d, "propGridContextMenuStrip").Items[0];
            Combo(d).SelectedIndex = 1;
            TestUtil.EditInGrid(g, "ZoomFactor", 2f);
            TestUtil.Call(d, "SetDirty", false);
            g.SelectedGridItem = TestUtil.GridItem(g, "ZoomFactor");   // as the right click on it does
            reset.PerformClick();
            // Resetting ZoomFactor brings it back to 1, which updates the status to 100% and marks
            // the designer dirty.
            Assert.Equal(1f, s.ActiveSheet.ZoomFactor);
            Assert.EndsWith(" 100%", Status(d));
            Assert.True(TestUtil.Dirty(d));

            // A click on row 2's header puts that row in the grid, so Label is the row's property.
            // Resetting it leaves an empty string on the row and in the grid.
            Click(s, 2, -1);
            TestUtil.EditInGrid(g, "Label", "L");
            Assert.Equal("L", s.ActiveSheet.Rows[2].Label);
            g.SelectedGridItem = TestUtil.GridItem(g, "Label");
            reset.PerformClick();
            Assert.Equal("", s.ActiveSheet.Rows[2].Label);
            Assert.Equal("", TestUtil.GridItem(g, "Label").Value);
            TestUtil.Call(d, "SetDirty", false);
        }
    }

    [Fact]
    public void J25_StatusFollowsClicksSheetsAndProperties()
    {
        using (Form f = Open(null, out Designer d))
        {
            FpSpread s = TestUtil.Book(d);
            s.Sheets.Count = 2;
            s.ActiveSheet.Cells[5, 5].RowSpan = 2;
            s.ActiveSheet.Cells[5, 5].ColumnSpan = 3;
            var seen = new List<string>();
            // Each point holds a row in X and a column in Y. The corner (-1,-1) gives the full
            // column span C0:C25. The merged block's anchor 5,5 shows only that cell, although the
            // block covers rows 5 to 6 and columns 5 to 7.
            foreach (var at in new[] { new Point(3, 2), new Point(-1, 3), new Point(4, -1), new Point(-1, -1), new Point(5, 5) })
            {
                Click(s, at.X, at.Y);
                seen.Add(Status(d));
            }
            Assert.Equal(new[] { "Cells R3C2:R3C2 100%", "Columns R-1C3:R-1C3 100%", "Rows R4C-1:R4C-1 100%",
                "Columns R-1C0:R-1C25 100%", "Cells R5C5:R5C5 100%" }, seen);

            // A zoom set straight on the sheet, not through the grid, still reaches the status
            // label.
            s.ActiveSheet.ZoomFactor = 0.5f;
            Assert.EndsWith(" 50%", Status(d));
            // After the tab click the status follows the second sheet: its own active cell R0C0
            // and its own zoom of 100%.
            TestUtil.Click(s, new Point(4 + 80 + 10, s.Height - 10));   // the second sheet's tab
            Assert.Equal(1, s.ActiveSheetIndex);
            Assert.Equal("Cells R0C0:R0C0 100%", Status(d));
            // Select All > Cells on a 2 x 3 sheet that is one merged block shows its anchor cell
            s.ActiveSheet.RowCount = 2;
            s.ActiveSheet.ColumnCount = 3;
            s.ActiveSheet.Cells[0, 0].RowSpan = 2;
            s.ActiveSheet.Cells[0, 0].ColumnSpan = 3;
            TestUtil.MenuClick(s, 1, 1, "ContextMenu.SelectAll", "SelectAll.Cells");
            Assert.Equal("Cells R0C0:R0C0 100%", Status(d));
            Combo(d).SelectedIndex = 0;
            // With the combo on the spreadsheet control, the type label starts with "Spread".
            Assert.StartsWith("Spread ", Status(d));
            TestUtil.Call(d, "SetDirty", false);
        }
    }

    [Fact]
    public void J26_ActiveShapeShowsInGridUntilDeactivated()
    {
        using (Form f = Open(null, out Designer d))
        {
            FpSpread s = TestUtil.Book(d);
            // The enhanced shape engine is on in the designer's book from the start, which decides
            // which windowless objects reach the grid below.
            Assert.True(s.Features.EnhancedShapeEngine);
            Click(s, 2, 2);
            var shape = new PSShape { Name = "Box" };
            // Making a PSShape the active windowless object puts it in the grid and moves the
            // combo to the selection index.
            s.ActiveWindowlessObject = shape;
            Assert.Same(shape, Grid(d).SelectedObject);
            Assert.Equal(2, Combo(d).SelectedIndex);

            // A cell click replaces the shape in the grid with the cell's wrapper.
            Click(s, 3, 3);
            Assert.Equal("Cell 3,3,3,3", Shown(d));
            Combo(d).SelectedIndex = 0;
            // The shape's MouseDown delegate is read through TestUtil.Get and raised only if one
            // is set, as a click on the shape would.
            TestUtil.Get<MouseEventHandler>(shape, "MouseDown")?.Invoke(shape, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Equal(0, Combo(d).SelectedIndex);   // released: its clicks no longer pick the combo

            Combo(d).SelectedIndex = 2;
            // While the engine is on, neither a validation note nor a SpreadChart as the active
            // windowless object changes what the grid shows.
            s.ActiveWindowlessObject = new DataValidationNote();
            Assert.Equal("Cell 3,3,3,3", Shown(d));
            s.ActiveWindowlessObject = new SpreadChart();
            Assert.Equal("Cell 3,3,3,3", Shown(d));
            s.ActiveWindowlessObject = null;
            // With the engine off, a SpreadChart set as the active windowless object is shown in
            // the grid itself.
            s.Features.EnhancedShapeEngine = false;
            var chart = new SpreadChart();
            s.ActiveWindowlessObject = chart;
            Assert.Same(chart, Grid(d).SelectedObject);
            TestUtil.Call(d, "SetDirty", false);
        }
    }

    [Fact]
    public void J26_ShapesLockedOnlyWhileBoundSheetIsRebound()
    {
        // The target sheet has DataAllowAddNew and two shapes, one of them locked. During each
        // DataSource change the listener records whether both shapes were locked at that moment.
        var target = new FpSpread(LegacyBehaviors.None);
        target.Sheets.Count = 1;
        SheetView ts = target.Sheets[0];
        ts.DataAllowAddNew = true;
        var free = new PSShape();
        var locked = new PSShape { Locked = true };
        ts.DrawingContainer.ContainedObjects.Add(free);
        ts.DrawingContainer.ContainedObjects.Add(locked);
        var during = new List<bool>();
        ts.PropertyChanged += (o, e) => { if (e.PropertyName == "DataSource") during.Add(free.Locked && locked.Locked); };
        using (Form f = Open(target, out Designer d))
        {
            TestUtil.Book(d).ActiveSheet.Cells[0, 0].Value = "x";
            // Applying data only copies the book's value into the target sheet. It sets DataSource
            // exactly once, with both shapes locked at that time. Afterwards the free shape is
            // unlocked again and the locked one keeps its lock.
            Assert.True(d.RibbonControl.ExecuteCommand("Apply", ItemKind.DataOnly));
            Assert.Equal("x", ts.Cells[0, 0].Value);
            Assert.Equal(new[] { true }, during);
            Assert.False(free.Locked);
            Assert.True(locked.Locked);
            TestUtil.Call(d, "SetDirty", false);
        }
    }
}
