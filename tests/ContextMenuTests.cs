/*
 * Xunit tests that drive the designer's right-click menu on its spreadsheet: Select All, showing
 * hidden rows and columns, cell types, header and footer items, and the chart designer item. Each
 * test opens the designer through TestUtil, gets the spreadsheet control from it and clicks menu
 * items at given cells. The tests then check the selections, cell state, undo results or the
 * status labels. Close clears the designer's dirty flag before the form is disposed, and the chart
 * tests collect designer windows through a timer that closes each one as it appears.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Chart;
using FarPoint.Win.Spread.Design;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.WinForms.Ribbon;
using Xunit;

public class ContextMenuTests
{
    /// <summary>
    /// Prints a range as "row,column,rowCount,columnCount", so a whole-sheet selection reads
    /// "-1,-1,-1,-1".
    /// </summary>
    static string Text(CellRange r) { return r.Row + "," + r.Column + "," + r.RowCount + "," + r.ColumnCount; }

    /// <summary>
    /// Joins the sheet's selections with spaces, in the order GetSelections returns them, so the
    /// assertions also check that order.
    /// </summary>
    static string Selections(SheetView sheet) { return string.Join(" ", sheet.GetSelections().Select(Text)); }

    static string Status(Designer d) { return TestUtil.Get<RibbonLabel>(d, "lblStatusSelectType").Text; }

    /// <summary>
    /// Every test in this class ends here, with the dirty flag cleared through TestUtil.Call before
    /// the form is disposed.
    /// </summary>
    static void Close(Form f, Designer d)
    {
        TestUtil.Call(d, "SetDirty", false);
        f.Dispose();
    }

    [Fact]
    public void J27_SelectAll()
    {
        // The setting is saved before TestUtil.Open so the opened designer has its property grid,
        // which GridTests.Shown reads further down.
        RegistrySettings.SaveSetting("ShowPropertyGrid", "True");
        Form f = TestUtil.Open(null, out Designer d);
        FpSpread book = TestUtil.Book(d);
        SheetView sheet = book.ActiveSheet;
        sheet.Cells[0, 0].Value = "a";
        sheet.Cells[1, 2].Value = 5;
        sheet.Cells[3, 1].Value = "x";
        // Index 2 makes the grid show the current selection (GridTests uses 0 for the spreadsheet
        // and 1 for the sheet), so the Select All results appear in the grid.
        TestUtil.Get<ComboBox>(d, "cboSelect").SelectedIndex = 2;

        TestUtil.MenuClick(book, 0, 0, "ContextMenu.SelectAll", "SelectAll.Sheet");
        // Select All > Sheet gives one range with -1 everywhere, and the status range runs from
        // column 0 to the last one; with 26 columns it reads R-1C0:R-1C25.
        Assert.Equal("-1,-1,-1,-1", Selections(sheet));
        Assert.Equal("R-1C0:R-1C" + (sheet.ColumnCount - 1), TestUtil.Get<RibbonLabel>(d, "lblStatusSelectRange").Text);

        TestUtil.MenuClick(book, 1, 1, "ContextMenu.SelectAll", "SelectAll.Cells");
        // Select All > Cells gives one block from cell 0,0 covering every row and column, and the
        // status type turns to "Cells".
        Assert.Equal("0,0," + sheet.RowCount + "," + sheet.ColumnCount, Selections(sheet));
        Assert.Equal("Cells", Status(d));

        // A click on row 0's header makes the status read "Rows", so the next checks prove that
        // Select All > Data sets it back to "Cells".
        TestUtil.Click(book, TestUtil.CellPoint(book, 0, -1));
        Assert.Equal("Rows", Status(d));
        TestUtil.MenuClick(book, 0, 0, "ContextMenu.SelectAll", "SelectAll.Data");
        // Select All > Data selects each filled cell as its own 1 x 1 range, here 0,0, then 1,2,
        // then 3,1. The grid shows each as "Cell r,c,r,c", and the status range shows the first,
        // R0C0:R0C0.
        Assert.Equal("0,0,1,1 1,2,1,1 3,1,1,1", Selections(sheet));
        Assert.Equal("Cell 0,0,0,0; Cell 1,2,1,2; Cell 3,1,3,1", GridTests.Shown(d));
        Assert.Equal(("Cells", "R0C0:R0C0"), (Status(d), TestUtil.Get<RibbonLabel>(d, "lblStatusSelectRange").Text));
        // The designer's items are added once to each rebuilt menu.
        Assert.Single(TestUtil.RightClick(book, 0, 0).Items.Find("ContextMenu.SelectAll", false));
        book.ContextMenuStrip.Close();
        Close(f, d);
    }

    [Fact]
    public void J28_ShowAllHiddenColumnsRows()
    {
        Form f = TestUtil.Open(null, out Designer d);
        FpSpread book = TestUtil.Book(d);
        SheetView sheet = book.ActiveSheet;
        sheet.Rows[2].Visible = false;
        sheet.Columns[1].Visible = false;

        // Row 2 and column 1 were hidden above. The item shows them again, and the undo manager's
        // Undo hides again exactly the rows and columns that were hidden when the item ran.
        TestUtil.MenuClick(book, 0, 0, "ShowAllHiddenColumnsRows");
        Assert.True(sheet.Rows[2].Visible && sheet.Columns[1].Visible);
        book.UndoManager.Undo();
        Assert.False(sheet.Rows[2].Visible || sheet.Columns[1].Visible);
        // The item shows only on the cells' own menu.
        Assert.False(TestUtil.RightClick(book, -1, -1).Items["ShowAllHiddenColumnsRows"].Available);
        book.ContextMenuStrip.Close();
        Close(f, d);
    }

    [Fact]
    public void J29_CellTypes()
    {
        Form f = TestUtil.Open(null, out Designer d);
        FpSpread book = TestUtil.Book(d);
        SheetView sheet = book.ActiveSheet;
        // Selects cells 1,1 and 2,1 with 1,1 active, so a cell type item applies to both cells.
        TestUtil.Call(book, "SelectRange", new CellRange(1, 1, 2, 1), 1, 1);

        TestUtil.MenuClick(book, 1, 1, "ContextMenu.CellTypes", "CheckBoxCellType");
        Assert.IsType<CheckBoxCellType>(sheet.Cells[2, 1].CellType);
        // Neither of these two items changes cell 1,1, which still holds the check box type
        // afterwards.
        TestUtil.MenuClick(book, 1, 1, "ContextMenu.CellTypes", "ButtonCellType");
        TestUtil.MenuClick(book, 1, 1, "ContextMenu.CellTypes", "GcTextBoxCellType");
        Assert.IsType<CheckBoxCellType>(sheet.Cells[1, 1].CellType);
        // Clear removes the cell type from every selected cell, so both cells end with null.
        TestUtil.MenuClick(book, 1, 1, "ContextMenu.CellTypes", "Clear");
        Assert.Null(sheet.Cells[1, 1].CellType);
        Assert.Null(sheet.Cells[2, 1].CellType);

        // With no column header rows, Header is disabled on the cells' menu, while one footer row
        // enables Footer.
        sheet.ColumnHeaderRowCount = 0;
        sheet.ColumnFooterRowCount = 1;
        ContextMenuStrip menu = TestUtil.RightClick(book, 1, 1);
        Assert.False(menu.Items["Header"].Enabled);
        Assert.True(menu.Items["Footer"].Enabled);
        menu.Close();
        // On the row header's menu, Header follows the row header's columns.
        Assert.True(TestUtil.RightClick(book, 1, -1).Items["Header"].Enabled);
        menu.Close();
        Close(f, d);
    }

    [Fact]
    public void J30_ChartDesigner()
    {
        // A control with a design-time site is passed in, and the chart designer item then
        // appears. ChartDesignerOnlyInDesignMode shows that without such a site only FormatChart
        // is listed.
        var target = new FpSpread(LegacyBehaviors.None) { Site = new TestUtil.DesignSite() };
        target.Sheets.Count = 1;
        Form f = TestUtil.Open(target, out Designer d);
        FpSpread book = TestUtil.Book(d);
        var chart = new SpreadChart { Name = "Chart1" };
        book.ActiveSheet.Charts.Add(chart);
        book.ActiveWindowlessObject = chart;

        TestUtil.RightClick(book, 0, 0).Close();
        ContextMenuStrip menu = TestUtil.RightClick(book, 0, 0);
        // With a chart as the active windowless object, the menu holds only the two chart items,
        // in this order.
        Assert.Equal(new[] { "FormatChart", "ChartDesigner" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Name));
        menu.Close();
        // The designer window's title is "Chart Designer - " followed by the chart's name.
        Assert.Equal(new[] { "Chart Designer - Chart1" }, Designers(() => TestUtil.MenuClick(book, 0, 0, "ChartDesigner")));

        // The second path uses the enhanced shape engine. The chart is found through a selected
        // chart-type GraphicFrame in the worksheet's drawing, whose ChartObject carries the
        // SpreadChart as its AssociatedObject.
        book.ActiveWindowlessObject = null;
        book.Features.EnhancedShapeEngine = true;
        var frame = new GraphicFrame { Type = ShapeType.Chart, Selected = true, GraphicObject = new GrapeCity.Spreadsheet.Charts.ChartObject { AssociatedObject = chart } };
        ((GrapeCity.Spreadsheet.Worksheet)book.ActiveSheet.AsWorksheet()).Drawing.Objects.Add(frame);
        Assert.Equal(new[] { "Chart Designer - Chart1" }, Designers(() => TestUtil.MenuClick(book, 0, 0, "ChartDesigner")));
        Close(f, d);
    }

    [Fact]
    public void ChartDesignerOnlyInDesignMode()
    {
        Form f = TestUtil.Open(null, out Designer d);
        FpSpread book = TestUtil.Book(d);
        var chart = new SpreadChart();
        book.ActiveSheet.Charts.Add(chart);
        book.ActiveWindowlessObject = chart;
        ContextMenuStrip menu = TestUtil.RightClick(book, 0, 0);
        // Without a design-time site the chart designer item is left out and only FormatChart
        // remains.
        Assert.Equal(new[] { "FormatChart" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Name));
        menu.Close();
        Close(f, d);
    }

    /// <summary>Runs an action, closing each chart designer it opens, and returns their titles.</summary>
    static string[] Designers(Action action)
    {
        var opened = new System.Collections.Generic.List<string>();
        // A Windows Forms timer ticks on the UI thread through its message loop. Its ticks
        // therefore run only while the action pumps messages, for example in a modal designer's
        // loop. Each tick closes at most one visible ChartDesigner form, after recording its
        // title.
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Name == "ChartDesigner" && x.Visible);
                if (form == null)
                    return;
                opened.Add(form.Text);
                form.Close();
            };
            timer.Start();
            // The timer is disposed when the using block ends, so no designer opened afterwards is
            // closed or recorded.
            action();
        }
        return opened.ToArray();
    }
}
