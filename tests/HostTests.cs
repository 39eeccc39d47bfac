/*
 * Checks how a designer opened on a sited spread copies it into its own book and writes edits back
 * to it. Each test builds the target with Target and opens the designer through TestUtil.Open. It
 * then edits the book that TestUtil.Book returns and either runs Apply, ApplyExit or Revert
 * through the ribbon or closes the form, and asserts what reached the target. The changes counter
 * is fed by the surface's change service and records the component-change notifications that
 * applying raises. Closing a dirty designer prompts, as J9_ClosingPrompts shows, so tests clear
 * the flag with SetDirty(false) before the form is disposed.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Design;
using FarPoint.Win.Spread.Model;
using GrapeCity.Spreadsheet.WinForms.Ribbon;
using Xunit;

// The designer opened on a host's spread, sited in a DesignSurface so that design mode is on.
public class HostTests : IDisposable
{
    /// <summary>
    /// The surface's root component is a Form. xUnit creates a new instance of the class for each
    /// test, so every test gets its own surface, container and change counter, and Dispose tears
    /// that surface down.
    /// </summary>
    readonly DesignSurface surface = new DesignSurface(typeof(Form));
    /// <summary>
    /// Incremented by the handler that Target attaches; J4_ApplyAll expects exactly 3 after one
    /// full apply.
    /// </summary>
    int changes;
    /// <summary>
    /// Looked up from the surface's services on each use rather than cached.
    /// </summary>
    IDesignerHost Host { get { return (IDesignerHost)surface.GetService(typeof(IDesignerHost)); } }

    /// <summary>
    /// Builds a two-sheet target with one marker per kind of content. Sheet 0 gets the text "a" at
    /// A1 and a red background at B2; sheet 1 gets the number 3 at C3 and a hidden fifth row.
    /// Adding the spread to the host's container under the name fpSpread1 sites it, which puts it
    /// in design mode. The change handler is attached only after the add, so the counter sees only
    /// later notifications.
    /// </summary>
    FpSpread Target(LegacyBehaviors legacy = LegacyBehaviors.None)
    {
        var s = new FpSpread(legacy) { Name = "fpSpread1" };
        s.Sheets.Count = 2;
        s.Sheets[0].Cells[0, 0].Value = "a";
        s.Sheets[0].Cells[1, 1].BackColor = Color.Red;
        s.Sheets[1].Cells[2, 2].Value = 3;
        s.Sheets[1].Rows[4].Visible = false;
        Host.Container.Add(s, "fpSpread1");
        ((IComponentChangeService)surface.GetService(typeof(IComponentChangeService))).ComponentChanged += (o, e) => changes++;
        return s;
    }

    public void Dispose() { surface.Dispose(); }

    /// <summary>
    /// Returns the command's own result, which J5 asserts is true for a data-only apply on an
    /// unsited target.
    /// </summary>
    static bool Run(Designer d, string command, object parameter) { return TestUtil.Ribbon(d).ExecuteCommand(command, parameter); }
    /// <summary>
    /// Apply, ApplyExit and Revert live in the left pane of the application menu.
    /// </summary>
    static RibbonItem Item(Designer d, string name) { return TestUtil.Ribbon(d).ApplicationMenu.LeftPaneItems[name]; }

    /// <summary>
    /// Binds the sheet to table T of a new data set that holds columns A and B and one row x, y.
    /// The data set is returned so that tests can check the same instance ends up as the book's and
    /// the target's data source.
    /// </summary>
    static DataSet Bind(SheetView sheet)
    {
        var ds = new DataSet("ds");
        ds.Tables.Add("T").Columns.AddRange(new[] { new DataColumn("A"), new DataColumn("B") });
        ds.Tables[0].Rows.Add("x", "y");
        sheet.DataMember = "T";
        sheet.DataSource = ds;
        return ds;
    }

    [Fact]
    public void J3_LoadsTheTarget()
    {
        // The book has to mirror the target: sheet names, values, formatting, hidden rows, the
        // bound data set by reference and the component name.
        FpSpread t = Target();
        DataSet ds = Bind(t.Sheets[1]);
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            FpSpread b = TestUtil.Book(d);
            Assert.Equal(new[] { "Sheet1", "Sheet2" }, b.Sheets.Cast<SheetView>().Select(s => s.SheetName));
            Assert.Equal("a", b.Sheets[0].Cells[0, 0].Value);
            Assert.Equal(Color.Red, b.Sheets[0].Cells[1, 1].BackColor);
            Assert.False(b.Sheets[1].Rows[4].Visible);
            Assert.Same(ds, b.Sheets[1].DataSource);
            Assert.Equal("fpSpread1", b.Name);
            // The three commands stay disabled until the designer is dirty, and they follow the
            // flag both ways.
            var items = new[] { "Apply", "ApplyExit", "Revert" }.Select(n => Item(d, n));
            Assert.All(items, i => Assert.False(i.Enabled));
            d.SetDirty(true);
            Assert.All(items, i => Assert.True(i.Enabled));
            d.SetDirty(false);
        }
    }

    [Fact]
    public void J4_ApplyAll()
    {
        FpSpread t = Target();
        // Two viewports on the target, with the ApplySplitBars preference saved as False, so a
        // full apply leaves the target with one viewport.
        t.ViewportCount = 2;
        RegistrySettings.SaveSetting("ApplySplitBars", "False");
        // A context menu sited in the same container and attached to a chart checks that applying
        // keeps the same menu instance and its site name.
        var menu = new ContextMenuStrip { Name = "chartMenu" };
        Host.Container.Add(menu, "chartMenu");
        t.Sheets[0].Charts.Add(new FarPoint.Win.Spread.Chart.SpreadChart { ContextMenuStrip = menu });
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            FpSpread b = TestUtil.Book(d);
            b.Sheets[0].Cells[0, 0].Value = "b";
            b.Sheets[0].Cells[3, 3].ForeColor = Color.Blue;
            // The active cell moves in the book, yet the target's active row is still 0 after the
            // apply.
            b.Sheets[0].SetActiveCell(5, 5);
            b.Sheets[1].SheetName = "Data";
            b.Features.RichText = true;
            Run(d, "Apply", ItemKind.AllChanges);
            Assert.Equal("b", t.Sheets[0].Cells[0, 0].Value);
            Assert.Equal(Color.Blue, t.Sheets[0].Cells[3, 3].ForeColor);
            Assert.Equal("Data", t.Sheets[1].SheetName);
            Assert.True(t.Features.RichText);
            Assert.Equal(0, t.ActiveSheet.ActiveRowIndex);
            Assert.Equal(1, t.ViewportCount);
            Assert.Same(menu, t.Sheets[0].Charts[0].ContextMenuStrip);
            Assert.Equal("chartMenu", menu.Site.Name);
            // One full apply raises three component-change notifications, and afterwards Apply is
            // disabled again.
            Assert.Equal(3, changes);
            Assert.False(Item(d, "Apply").Enabled);
        }
    }

    [Fact]
    public void J5_ApplyDataOnly()
    {
        FpSpread t = Target();
        // The target has "z" in row 21 of sheet 0. Shrinking the book sheet to 10 rows and
        // applying data clears that cell in the target.
        t.Sheets[0].Cells[20, 0].Value = "z";
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            FpSpread b = TestUtil.Book(d);
            b.Sheets[0].Cells[0, 0].Value = "b";
            b.Sheets[0].Cells[1, 1].BackColor = Color.Blue;
            b.Sheets[0].RowCount = 10;
            b.Sheets[1].SheetName = "Data";
            // A data-only apply moves values and the row count but leaves the blue background and
            // the new sheet name behind, so Apply stays enabled.
            Run(d, "Apply", ItemKind.DataOnly);
            Assert.Equal("b", t.Sheets[0].Cells[0, 0].Value);
            Assert.Null(t.Sheets[0].Cells[20, 0].Value);
            Assert.Equal(Color.Red, t.Sheets[0].Cells[1, 1].BackColor);
            Assert.Equal("Sheet2", t.Sheets[1].SheetName);
            Assert.True(Item(d, "Apply").Enabled);

            // A target-only sheet whose name the book has is refused.
            b.Sheets.RemoveAt(1);
            b.Sheets[0].SheetName = "Sheet2";
            b.Sheets[0].Cells[0, 0].Value = "c";
            // After the refusal message, nothing is written: the target's A1 keeps the "b" from
            // the earlier apply rather than "c".
            var shown = TestUtil.Answer(() => Run(d, "Apply", ItemKind.DataOnly), DialogResult.OK);
            Assert.Equal("A sheet with this name already exists in the book.", shown.Single());
            Assert.Equal("b", t.Sheets[0].Cells[0, 0].Value);
            d.SetDirty(false);
        }

        // Outside design mode a target with two sheets more than the book keeps them.
        var plain = new FpSpread(LegacyBehaviors.None);
        plain.Sheets.Count = 3;
        using (Form f = TestUtil.Open(plain, out Designer d))
        {
            FpSpread b = TestUtil.Book(d);
            // Removing index 2 before index 1 keeps each index valid and leaves the book with only
            // sheet 0.
            b.Sheets.RemoveAt(2);
            b.Sheets.RemoveAt(1);
            b.Sheets[0].Cells[0, 0].Value = "c";
            // The apply reports success and copies the value of the one sheet both spreads share.
            Assert.True(Run(d, "Apply", ItemKind.DataOnly));
            Assert.Equal("c", plain.Sheets[0].Cells[0, 0].Value);
            Assert.Equal(3, plain.Sheets.Count);
            d.SetDirty(false);
        }
    }

    [Theory]
    [InlineData(LegacyBehaviors.None)]
    [InlineData(LegacyBehaviors.Style)]
    public void J6_ApplyFormattingOnly(LegacyBehaviors legacy)
    {
        // Runs once for the default legacy mode and once for Style mode.
        FpSpread t = Target(legacy);
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            FpSpread b = TestUtil.Book(d);
            b.Sheets[0].Cells[0, 0].Value = "b";
            b.Sheets[0].Cells[1, 1].BackColor = Color.Blue;
            b.Sheets[1].Columns[3].ForeColor = Color.Green;
            b.Sheets[0].VerticalGridLine = new GridLine(Color.Black);
            // Only formatting moves. The cell background, the column foreground and the vertical
            // grid line reach the target, while A1 keeps "a" there and the book keeps "b".
            Run(d, "Apply", ItemKind.FormatOnly);
            Assert.Equal("a", t.Sheets[0].Cells[0, 0].Value);
            Assert.Equal(Color.Blue, t.Sheets[0].Cells[1, 1].BackColor);
            Assert.Equal(Color.Green, t.Sheets[1].Columns[3].ForeColor);
            Assert.Equal(Color.Black, t.Sheets[0].VerticalGridLine.Color);
            Assert.Equal("b", b.Sheets[0].Cells[0, 0].Value);
            d.SetDirty(false);
        }
    }

    [Fact]
    public void J6_FormattingOnlyDisabledForResizedGroup()
    {
        FpSpread t = Target();
        // Wraps the sheet's data model in a group model, the same way J11 builds its grouped
        // target.
        t.Sheets[0].Models.Data = new GroupDataModel(t.Sheets[0].Models.Data);
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            // The format-only entry is a sub-item of the Apply split button. It is enabled while
            // the designer is dirty and turns off once the book sheet's row count no longer
            // matches the grouped target's.
            var format = ((RibbonSplitButton)Item(d, "Apply")).Items["ApplyFormatOnly"];
            d.SetDirty(true);
            Assert.True(format.Enabled);
            TestUtil.Book(d).Sheets[0].RowCount = 10;
            Assert.False(format.Enabled);
            d.SetDirty(false);
        }
    }

    [Fact]
    public void J7_ApplyAndExit()
    {
        FpSpread t = Target();
        // Not in a using block, because ApplyExit hides the form and the test disposes it at the
        // end.
        Form f = TestUtil.Open(t, out Designer d);
        TestUtil.Book(d).Sheets[0].Cells[0, 0].Value = "b";
        d.SetDirty(true);
        // A Cancel answer would stop the exit, so the empty list of shown messages proves that
        // ApplyExit applied and hid the form without asking.
        Assert.Empty(TestUtil.Answer(() => Run(d, "ApplyExit", null), DialogResult.Cancel));
        Assert.False(f.Visible);
        Assert.Equal("b", t.Sheets[0].Cells[0, 0].Value);
        f.Dispose();
    }

    [Fact]
    public void J8_Revert()
    {
        FpSpread t = Target();
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            FpSpread b = TestUtil.Book(d);
            b.Sheets[0].Cells[0, 0].Value = "b";
            b.Sheets[1].SheetName = "Data";
            // Revert asks first. No keeps the edit and leaves Revert enabled; Yes reloads the book
            // from the target, restoring A1 and the sheet name, and disables Revert.
            TestUtil.Answer(() => Run(d, "Revert", null), DialogResult.No);
            Assert.Equal("b", b.Sheets[0].Cells[0, 0].Value);
            Assert.True(Item(d, "Revert").Enabled);
            TestUtil.Answer(() => Run(d, "Revert", null), DialogResult.Yes);
            Assert.Equal("a", b.Sheets[0].Cells[0, 0].Value);
            Assert.Equal("Sheet2", b.Sheets[1].SheetName);
            Assert.False(Item(d, "Revert").Enabled);
        }
    }

    [Fact]
    public void J9_ClosingPrompts()
    {
        FpSpread t = Target();
        // The width is stored before opening so that the later check sees the value written on
        // close, which must equal the form's current width.
        RegistrySettings.SaveSetting("Width", "700");
        Form f = TestUtil.Open(t, out Designer d);
        TestUtil.Book(d).Sheets[0].Cells[0, 0].Value = "b";
        d.SetDirty(true);
        // Cancel on the prompt keeps the form open; No then hides it without applying anything.
        Assert.Equal("Apply changes to the spread?", TestUtil.Answer(f.Close, DialogResult.Cancel).Single());
        Assert.True(f.Visible);
        TestUtil.Answer(f.Close, DialogResult.No);
        Assert.False(f.Visible);
        Assert.Equal("a", t.Sheets[0].Cells[0, 0].Value);
        Assert.Equal(f.Width.ToString(), RegistrySettings.LoadSetting("Width"));
        f.Dispose();

        f = TestUtil.Open(t, out d);
        TestUtil.Book(d).Sheets[0].Cells[0, 0].Value = "b";
        d.SetDirty(true);
        // In the second opening, Yes applies the edit before hiding the form.
        TestUtil.Answer(f.Close, DialogResult.Yes);
        Assert.False(f.Visible);
        Assert.Equal("b", t.Sheets[0].Cells[0, 0].Value);
        f.Dispose();

        // Standalone: Yes runs Save As; cancelling its dialog keeps the form open.
        f = TestUtil.Open(null, out d);
        d.SetDirty(true);
        // Every 50 ms the timer sets Cancel on any open form whose type is named DialogForm, which
        // dismisses the save dialog that Yes opens.
        var timer = new Timer { Interval = 50, Enabled = true };
        timer.Tick += (o, e) => Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "DialogForm").ToList().ForEach(x => x.DialogResult = DialogResult.Cancel);
        Assert.Equal("Save changes to the book?", TestUtil.Answer(f.Close, DialogResult.Cancel).Single());
        Assert.True(f.Visible);
        TestUtil.Answer(f.Close, DialogResult.Yes);
        timer.Dispose();
        Assert.True(f.Visible);
        d.SetDirty(false);
        f.Dispose();
    }

    [Fact]
    public void J10_DataBoundChecks()
    {
        FpSpread t = Target();
        DataSet ds = Bind(t.Sheets[0]);
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            SheetView b = TestUtil.Book(d).Sheets[0];
            ds.Tables[0].Columns.Add("C");
            b.SheetName = "Bound";
            // Cancel on the column warning aborts the whole apply, so the target's sheet name
            // stays Sheet1.
            var shown = TestUtil.Answer(() => Run(d, "Apply", ItemKind.AllChanges), DialogResult.Cancel);
            Assert.StartsWith("The auto-generated columns of sheet 0", shown.Single());
            Assert.Equal("Sheet1", t.Sheets[0].SheetName);
            // Yes applies: the target stops generating columns, keeps column 1 bound to field B
            // and keeps the same data set.
            TestUtil.Answer(() => Run(d, "Apply", ItemKind.AllChanges), DialogResult.Yes);
            Assert.Equal("Bound", t.Sheets[0].SheetName);
            Assert.False(t.Sheets[0].AutoGenerateColumns);
            Assert.Equal("B", ((IDataSourceSupport)t.Sheets[0].Models.Data).GetDataColumnName(1));
            Assert.Same(ds, t.Sheets[0].DataSource);

            // A cell type set on a bound column asks about the automatic cell types.
            b.Columns[1].CellType = new NumberCellType();
            // Marked dirty explicitly, since a full apply clears the flag, as J4 shows.
            d.SetDirty(true);
            shown = TestUtil.Answer(() => Run(d, "Apply", ItemKind.AllChanges), DialogResult.Cancel);
            Assert.Equal("Bound: the automatic cell types were changed. Keep the changes?", shown.Single());
            Assert.Null(t.Sheets[0].Columns[1].CellType);
            // Yes keeps the number cell type and turns off DataAutoCellTypes on the target.
            TestUtil.Answer(() => Run(d, "Apply", ItemKind.AllChanges), DialogResult.Yes);
            Assert.IsType<NumberCellType>(t.Sheets[0].Columns[1].CellType);
            Assert.False(t.Sheets[0].DataAutoCellTypes);
        }
    }

    [Fact]
    public void J11_GroupWarning()
    {
        FpSpread t = Target();
        t.Sheets[0].Models.Data = new GroupDataModel(t.Sheets[0].Models.Data);
        using (Form f = TestUtil.Open(t, out Designer d))
        {
            SheetView b = TestUtil.Book(d).Sheets[0];
            b.Cells[0, 0].Value = "b";
            d.SetDirty(true);
            // The grouping warning comes first. Cancel leaves the target untouched, and the book
            // keeps its group model.
            var shown = TestUtil.Answer(() => Run(d, "Apply", ItemKind.AllChanges), DialogResult.Cancel);
            Assert.StartsWith("Grouped sheets", shown.Single());
            Assert.Equal("a", t.Sheets[0].Cells[0, 0].Value);
            Assert.IsType<GroupDataModel>(b.Models.Data);
            // OK goes ahead: it writes the edit, keeps the book grouped and leaves Apply disabled.
            TestUtil.Answer(() => Run(d, "Apply", ItemKind.AllChanges), DialogResult.OK);
            Assert.Equal("b", t.Sheets[0].Cells[0, 0].Value);
            Assert.IsType<GroupDataModel>(b.Models.Data);
            Assert.False(Item(d, "Apply").Enabled);
        }
    }
}
