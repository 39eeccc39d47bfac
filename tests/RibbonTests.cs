using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Design;
using FarPoint.Win.Spread.DrawingSpace;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.UndoRedo;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Spreadsheet.WinForms.Ribbon;
using Microsoft.Win32;
using Xunit;

// Jobs J12-J21: ribbon commands that the designer handles.
public class RibbonTests
{
    static readonly ResourceManager Res = new ResourceManager(typeof(Designer));

    class DesignSite : ISite
    {
        public IComponent Component { get; set; }
        public IContainer Container => null;
        public bool DesignMode => true;
        public string Name { get; set; } = "fpSpread1";
        public object GetService(Type t) => null;
    }

    static FpSpread DesignTarget(LegacyBehaviors legacy)
    {
        var t = new FpSpread(legacy);
        t.Sheets.Count = 1;
        t.Site = new DesignSite { Component = t };
        return t;
    }

    static RibbonItem Item(Designer d, string tab, string group, string name) => TestUtil.Ribbon(d).Tabs[tab].Groups[group].Items[name];
    static RibbonMenu Prefs(Designer d) => (RibbonMenu)Item(d, "Settings", "Designer", "Preferences");
    static bool Dirty(Designer d) => TestUtil.Get<bool>(d, "dirtyFlag");

    static void Close(Form f, Designer d)
    {
        d.SetDirty(false);
        f.Close();
        f.Dispose();
    }

    /// <summary>Opens the menu view along the names as clicks do, takes the last one's items, closes the menus.</summary>
    static ToolStripItem[] MenuItems(RibbonBar r, params string[] names)
    {
        ToolStripItemCollection items = r.Controls.OfType<MenuStrip>().First().Items;
        var opened = new System.Collections.Generic.List<ToolStripMenuItem>();
        foreach (string n in names)
        {
            opened.Add((ToolStripMenuItem)items[n]);
            opened.Last().ShowDropDown();
            items = opened.Last().DropDownItems;
        }
        ToolStripItem[] result = items.Cast<ToolStripItem>().ToArray();
        opened.Reverse();
        opened.ForEach(m => m.HideDropDown());
        return result;
    }

    /// <summary>Runs an action; when the named form shows, fills it and answers OK.</summary>
    static void AnswerForm(Action action, string name, Action<Form> fill)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Name == name && x.Visible);
            if (f == null) return;
            fill(f);
            f.DialogResult = DialogResult.OK;
        };
        timer.Start();
        try { action(); } finally { timer.Dispose(); }
    }

    static string SaveFile(LegacyBehaviors legacy, Action<SheetView> fill)
    {
        var s = new FpSpread(legacy);
        s.Sheets.Count = 1;
        fill(s.Sheets[0]);
        string path = Path.Combine(Path.GetTempPath(), "ribbon" + legacy + ".ssx");
        using (var stream = File.Create(path))
            s.Save(stream, false);
        return path;
    }

    [Fact]
    public void J12_SaveAsPdfHoldsVisibleSheets()
    {
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            FpSpread book = TestUtil.Book(d);
            book.Sheets.Count = 3;
            book.Sheets[0].Cells[0, 0].Value = "Alpha";
            book.Sheets[1].Cells[0, 0].Value = "Hidden";
            book.Sheets[1].Visible = false;
            book.Sheets[2].Cells[1, 1].Value = "Gamma";
            string pdf = Path.Combine(Path.GetTempPath(), "ribbon.pdf");
            File.Delete(pdf);
            Assert.True(TestUtil.Ribbon(d).ExecuteCommand("SaveAs", pdf));
            var p = Process.Start(new ProcessStartInfo("pdftotext", pdf + " -") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("Alpha", text);
            Assert.Contains("Gamma", text);
            Assert.DoesNotContain("Hidden", text);
            Assert.All(book.Sheets.Cast<SheetView>(), s => Assert.False(s.PrintInfo.PrintToPdf || s.PrintInfo.PdfFileName != null));
            Close(f, d);
        }
    }

    [Fact]
    public void J13_HelpFileFoundThroughRegistry()
    {
        const string key = @"HKEY_CURRENT_USER\" + ProductInfo.HtmlHelpRegistryPath;
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ribbonhelp")).FullName;
        string file = Path.Combine(dir, ProductInfo.HelpFileName);
        File.WriteAllText(file, "");
        Registry.SetValue(key, ProductInfo.HelpFileName, dir);
        try
        {
            Assert.Equal(file, common.FindHelpFile());
            using (Form f = TestUtil.Open(null, out Designer d))
            {
                RibbonBar r = TestUtil.Ribbon(d);
                r.PerformItemClick(r.ConfigToolBarHolder.Items["Help"]);
                Assert.False(Dirty(d));
                Close(f, d);
            }
        }
        finally
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProductInfo.HtmlHelpRegistryPath, true))
                k.DeleteValue(ProductInfo.HelpFileName);
        }
        Assert.Null(common.FindHelpFile());
    }

    [Fact]
    public void J14_PreferencesChangeHideAndPersist()
    {
        foreach (string s in new[] { "DesignerAllowDragFill", "ApplySplitBars", "ShowAllConditionalFormat", "ShowHiddenSheets" })
            RegistrySettings.SaveSetting(s, "False");
        RegistrySettings.SaveSetting("ShowPropertyGrid", "True");
        string[] names = { "AllowDragFill", "SaveSplitBar", "ShowPropertyGrid", "ShowAllTypeConditionalFormat", "ShowHiddenSheets" };
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            Assert.Equal(new[] { false, false, true, true, false }, names.Select(n => Prefs(d).Items["Settings.Designer.Preferences." + n].Visible));
            Close(f, d);
        }
        using (Form f = TestUtil.Open(DesignTarget(LegacyBehaviors.Style), out Designer d))
        {
            Assert.All(Prefs(d).Items, i => Assert.True(i.Visible));
            foreach (string n in names)
                TestUtil.Ribbon(d).PerformItemClick(Prefs(d).Items["Settings.Designer.Preferences." + n]);
            Assert.Equal(DesignerBehaviors.AllowDragFill | DesignerBehaviors.ShowHiddenSheets, TestUtil.Book(d).DesignerBehaviors & (DesignerBehaviors.AllowDragFill | DesignerBehaviors.ShowHiddenSheets));
            Assert.True(TestUtil.Get<bool>(d, "ignoreApplySplitBars"));
            Assert.True(TestUtil.Get<SplitContainer>(d, "splitContainer1").Panel2Collapsed);
            Assert.True(TestUtil.Get<bool>(d, "showAllConditionWithFormat"));
            Assert.False(Dirty(d));
            f.Close();
        }
        using (Form f = TestUtil.Open(DesignTarget(LegacyBehaviors.Style), out Designer d))
        {
            Assert.Equal(new[] { true, true, false, true, true }, names.Select(n => ((RibbonToggleButton)Prefs(d).Items["Settings.Designer.Preferences." + n]).Pressed));
            Assert.Equal(DesignerBehaviors.AllowDragFill | DesignerBehaviors.ShowHiddenSheets, TestUtil.Book(d).DesignerBehaviors & (DesignerBehaviors.AllowDragFill | DesignerBehaviors.ShowHiddenSheets));
            Assert.True(TestUtil.Get<SplitContainer>(d, "splitContainer1").Panel2Collapsed);
            Close(f, d);
        }
        RegistrySettings.SaveSetting("ShowPropertyGrid", "True");
    }

    [Fact]
    public void J15_CalculationEngineFlags()
    {
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            var engine = TestUtil.Book(d).AsWorkbook().WorkbookSet.CalculationEngine;
            engine.CalcFeatures = CalcFeatures.FormulaNames;
            RibbonBar r = TestUtil.Ribbon(d);
            r.PerformItemClick(Item(d, "Formulas", "CalculationEngine", "DynamicArray"));
            r.PerformItemClick(Item(d, "Formulas", "CalculationEngine", "ReserveFormulaWhiteSpaces"));
            Assert.Equal(CalcFeatures.FormulaNames | CalcFeatures.DynamicArrayFormulas | CalcFeatures.ReserveFormulaWhiteSpaces, engine.CalcFeatures);
            r.PerformItemClick(Item(d, "Formulas", "CalculationEngine", "DynamicArray"));
            Assert.Equal(CalcFeatures.FormulaNames | CalcFeatures.ReserveFormulaWhiteSpaces, engine.CalcFeatures);
            Assert.True(Dirty(d));
            Close(f, d);
        }
    }

    [Fact]
    public void J16_OldConditionalFormatting()
    {
        RegistrySettings.SaveSetting("ShowAllConditionalFormat", "True");
        string path = SaveFile(LegacyBehaviors.Style, s => s.SetConditionalFormat(0, 0, new ConditionalFormat { Operator = ComparisonOperator.IsEmpty }));
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            RibbonBar r = TestUtil.Ribbon(d);
            Assert.True(r.ExecuteCommand("Open", path));
            RibbonItemCollection styles = r.Tabs["Home"].Groups["Styles"].Items;
            var menu = (RibbonMenu)styles["OldConditionalFormatting"];
            Assert.Equal(styles.IndexOf("ConditionalFormatting") + 1, styles.IndexOf(menu));
            Assert.True(menu.Visible);
            SheetView sheet = TestUtil.Book(d).ActiveSheet;
            var model = (DefaultSheetStyleModel)sheet.Models.Style;
            sheet.AddSelection(1, 1, 2, 1);
            sheet.AddSelection(-1, 3, -1, 1);
            AnswerForm(() => r.PerformItemClick(menu.Items["OldCfBetween"]), "ConditionalFormatDialog", dlg =>
            {
                dlg.Controls["value1"].Text = "1";
                dlg.Controls["value2"].Text = "9";
            });
            foreach (var cell in new[] { (1, 1), (2, 1), (-1, 3) })
            {
                ConditionalFormat cf = model.GetConditionalFormats(cell.Item1, cell.Item2).Single();
                Assert.Equal((ComparisonOperator.Between, "1", "9"), (cf.Operator, cf.Value1, cf.Value2));
            }
            Assert.Empty(model.GetConditionalFormats(3, 1));
            Assert.True(Dirty(d));

            r.PerformItemClick(menu.Items["OldCfClearRules"]);
            Assert.IsType<ClearConditionalFormatUndoAction>(TestUtil.Book(d).UndoManager.UndoList[0]);
            Assert.Empty(model.GetConditionalFormats(2, 1));
            Assert.Empty(model.GetConditionalFormats(-1, 3));
            Assert.Single(model.GetConditionalFormats(0, 0));

            TestUtil.Book(d).AllowUndo = false;
            sheet.ClearSelection();
            sheet.SetActiveCell(0, 0);
            r.PerformItemClick(menu.Items["OldCfClearRules"]);
            Assert.False(model.HaveOldConditionalFormat());
            Assert.Single(TestUtil.Book(d).UndoManager.UndoList);

            sheet.SetActiveCell(-1, -1);
            Assert.Single(TestUtil.Answer(() => r.PerformItemClick(menu.Items["OldCfIsTrue"]), DialogResult.OK));
            Close(f, d);
        }
    }

    [Fact]
    public void J17_UndoRedoLists()
    {
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            RibbonBar r = TestUtil.Ribbon(d);
            SheetView sheet = TestUtil.Book(d).ActiveSheet;
            UndoManager undo = TestUtil.Book(d).UndoManager;
            undo.PerformUndoAction(new ColumnResizeUndoAction(sheet, 0, 100));
            undo.PerformUndoAction(new RowResizeUndoAction(sheet, 0, 50));
            undo.PerformUndoAction(new ColumnResizeUndoAction(sheet, 1, 30));
            var undoButton = (RibbonSplitButton)r.Qat.Items["Undo"];
            var redoButton = (RibbonSplitButton)r.Qat.Items["Redo"];
            Assert.Equal(new[] { "Column Width", "Row Height", "Column Width" }, undoButton.Items.Take(3).Select(i => i.Text));
            Assert.Equal(string.Format(Res.GetString("QAT.Uno.ToolTip"), "Column Width"), undoButton.ToolTip);
            Assert.Equal(Res.GetString("QAT.CanNotRedo.ToolTip"), redoButton.ToolTip);
            Assert.False(redoButton.Enabled);

            r.PerformItemClick(undoButton.Items[1]);
            Assert.Single(undo.UndoList);
            Assert.Equal(new[] { "Row Height", "Column Width" }, redoButton.Items.Take(2).Select(i => i.Text));
            Assert.Equal(20, sheet.GetRowHeight(0));
            Assert.Equal(string.Format(Res.GetString("QAT.Redo.ToolTip"), "Row Height"), redoButton.ToolTip);

            r.PerformItemClick(redoButton.Items[1]);
            Assert.Equal(30, sheet.GetColumnWidth(1));
            Assert.False(redoButton.Enabled);
            Assert.Equal(3, undo.UndoList.Count);
            Close(f, d);
        }
    }

    [Fact]
    public void J18_DirtyTitleAndZoom()
    {
        string path = SaveFile(LegacyBehaviors.None, s => { });
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            RibbonBar r = TestUtil.Ribbon(d);
            r.ExecuteCommand("Open", path);
            Assert.StartsWith(Path.GetFileNameWithoutExtension(path) + " - ", f.Text);
            r.ExecuteCommand("New", null);
            Assert.StartsWith("Book1 - ", f.Text);
            Close(f, d);
        }
        using (Form f = TestUtil.Open(new FpSpread(LegacyBehaviors.None) { Sheets = { Count = 1 } }, out Designer d))
        {
            RibbonBar r = TestUtil.Ribbon(d);
            RibbonItem apply = r.ApplicationMenu.LeftPaneItems["Apply"];
            r.ExecuteCommand("Copy", null);
            Assert.False(apply.Enabled);
            r.ExecuteCommand("SetCellType", "TextCellType");
            Assert.True(apply.Enabled);
            d.SetDirty(false);
            TestUtil.Book(d).ActiveSheet.SheetName = "Other";
            Assert.True(apply.Enabled);
            d.SetDirty(false);
            TestUtil.Book(d).AsWorkbook().WorkbookSet.UIManager.OnStateChanged(new CellStateEventArgs { DataChanged = true });
            Assert.True(apply.Enabled);
            r.PerformItemClick(Item(d, "View", "Zoom", "Zoom200"));
            Assert.Equal("200%", TestUtil.Get<RibbonLabel>(d, "lblStatusZoomText").Text);
            Close(f, d);
        }
    }

    static void EditInGrid(Designer d, string label, object value)
    {
        TestUtil.Get<ComboBox>(d, "cboSelect").SelectedIndex = 0;
        GridItem item = TestUtil.Get<PropertyGrid>(d, "propGrid").SelectedGridItem;
        while (item.Parent != null) item = item.Parent;
        Func<GridItem, System.Collections.Generic.IEnumerable<GridItem>> all = null;
        all = g => new[] { g }.Concat(g.GridItems.Cast<GridItem>().SelectMany(all));
        item = all(item).First(g => g.Label == label);
        item.GetType().GetMethod("SetValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
            new[] { typeof(object), typeof(string).MakeByRefType() }, null).Invoke(item, new object[] { value, null });
    }

    [Fact]
    public void J19_StyleModeChangeRebuildsOnce()
    {
        string path = SaveFile(LegacyBehaviors.None, s => { });
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            RibbonBar r = TestUtil.Ribbon(d);
            FpSpread book = TestUtil.Book(d);
            object menu = book.ContextMenuStrip;
            book.ActiveSheet.Cells[0, 0].Value = "x";
            EditInGrid(d, "LegacyBehaviors", LegacyBehaviors.Style);
            Assert.Equal(LegacyBehaviors.Style, book.LegacyBehaviors);
            Assert.Null(book.ActiveSheet.Cells[0, 0].Value);
            Assert.NotSame(menu, book.ContextMenuStrip);
            Func<string[]> appearance = () => r.Tabs["Settings"].Groups["Appearance"].Items.Select(i => i.Name).ToArray();
            Assert.Equal(new[] { "ManageStyle", "AlternatingRow" }, appearance());
            Assert.Single(r.ConfigToolBarHolder.Items, i => i.Name == "Help");

            r.ExecuteCommand("Open", path);
            Assert.Empty(appearance());
            Assert.Single(r.Tabs["Formulas"].Groups, g => g.Name == "CalculationEngine");
            Assert.Single(r.Tabs["Settings"].Groups, g => g.Name == "Designer");
            Assert.Single(((RibbonSplitButton)Item(d, "Data", "DataTools", "DataValidation")).Items, i => i.Name == "CellValidators");
            Assert.Single(r.ConfigToolBarHolder.Items, i => i.Name == "Help");
            Close(f, d);
        }
    }

    [Fact]
    public void J20_CellValidatorsFirstAndOffForShapes()
    {
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            ToolStripItem[] items = MenuItems(TestUtil.Ribbon(d), "Data", "DataTools", "DataValidation");
            Assert.Equal(new[] { "CellValidators", "CircleInvalidData", "ClearValidationCircles" }, items.Select(i => i.Name));
            Assert.True(items[0].Enabled);
            TestUtil.Book(d).ActiveWindowlessObject = new PSShape();
            Assert.False(MenuItems(TestUtil.Ribbon(d), "Data", "DataTools", "DataValidation")[0].Enabled);
            Close(f, d);
        }
    }

    [Fact]
    public void J21_FormulaBarDivider()
    {
        RegistrySettings.SaveSetting("FormulaBar", "True");
        using (Form f = TestUtil.Open(null, out Designer d))
        {
            RibbonBar r = TestUtil.Ribbon(d);
            var divider = TestUtil.Get<Splitter>(d, "barDivider");
            var e = new SplitterEventArgs(0, 0, 0, 5);
            TestUtil.Call(divider, "OnSplitterMoving", e);
            Assert.Equal(r.GetPreferredSize(Size.Empty).Height, e.SplitY);
            Assert.True(divider.Visible);
            r.PerformItemClick(Item(d, "View", "Show", "ShowFormulaBar"));
            Assert.False(divider.Visible);
            Close(f, d);
        }
    }
}
