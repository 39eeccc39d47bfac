/*
 * Exercises ribbon commands handled by the designer, mostly with a standalone designer opened on a
 * null target. Run opens the designer, hands the body the designer, the ribbon, the book and the
 * form, then clears the dirty flag and closes. Preferences are written with RegistrySettings
 * before opening, because the designer picks them up when it opens; J14 shows clicked preferences
 * coming back in a later opening. SaveFile writes temporary files that the Open command loads.
 * AnswerForm and Rules let tests drive the conditional-format dialog and read its results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Design;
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
    /// <summary>
    /// A one-sheet target. With design set, it gets a test site pointing back at itself, and J14
    /// shows that a sited target makes every preference item visible.
    /// </summary>
    static FpSpread Target(LegacyBehaviors legacy, bool design)
    {
        var t = new FpSpread(legacy) { Sheets = { Count = 1 } };
        if (design) t.Site = new TestUtil.DesignSite { Component = t };
        return t;
    }

    // Opens the designer (standalone when target is null), runs the body, closes it clean.
    static void Run(FpSpread target, Action<Designer, RibbonBar, FpSpread, Form> body)
    {
        using (Form f = TestUtil.Open(target, out Designer d))
        {
            body(d, TestUtil.Ribbon(d), TestUtil.Book(d), f);
            d.SetDirty(false);
            f.Close();
        }
    }

    static RibbonItem Item(RibbonBar r, string tab, string group, string name) => r.Tabs[tab].Groups[group].Items[name];
    /// <summary>
    /// The toggle items of the Designer group's Preferences menu, in menu order.
    /// </summary>
    static RibbonItemCollection Prefs(RibbonBar r) => ((RibbonMenu)Item(r, "Settings", "Designer", "Preferences")).Items;

    // Runs an action; when the named form shows, fills it and answers OK.
    static void AnswerForm(Action action, string name, Action<Form> fill)
    {
        // A Windows Forms timer ticks through the message loop, so it can fill and close a dialog
        // while the action is still running. Matching on Name and Visible picks only the dialog
        // that is actually shown.
        using (var timer = new Timer { Interval = 50, Enabled = true })
        {
            timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(x => x.Name == name && x.Visible).ToList()
                .ForEach(x => { fill(x); x.DialogResult = DialogResult.OK; });
            action();
        }
    }

    // The old conditional formats of a sheet, "row,column:Operator Value1 Value2" a cell.
    static string Rules(SheetView sheet)
    {
        // Reads the style model's private conditionalFormats field. Each key packs the row into
        // the high 32 bits and the column into the low 32 bits, so the key (1L << 32) | 1 prints
        // as "1,1". Empty lists are dropped and keys are sorted. TrimEnd removes the spaces left
        // by null values, so a default format prints as "EqualTo".
        var formats = TestUtil.Get<Dictionary<long, List<ConditionalFormat>>>(sheet.Models.Style, "conditionalFormats");
        return string.Join("; ", formats.Where(p => p.Value.Count > 0).OrderBy(p => p.Key)
            .Select(p => (p.Key >> 32) + "," + (int)p.Key + ":" + string.Join(" ", p.Value.Select(c => $"{c.Operator} {c.Value1} {c.Value2}".TrimEnd()))));
    }

    static string SaveFile(LegacyBehaviors legacy, Action<SheetView> fill)
    {
        FpSpread s = Target(legacy, false);
        fill(s.Sheets[0]);
        // The file name carries the legacy mode, so the None and Style files do not overwrite each
        // other.
        string path = Path.Combine(Path.GetTempPath(), "ribbon" + legacy + ".ssx");
        using (var stream = File.Create(path)) s.Save(stream, false);
        return path;
    }

    [Fact]
    public void J12_SaveAsPdfHoldsVisibleSheets()
    {
        string pdf = Path.Combine(Path.GetTempPath(), "ribbon.pdf");
        File.Delete(pdf);
        Run(null, (d, r, b, f) =>
        {
            b.Sheets.Count = 3;
            b.Sheets[0].Cells[0, 0].Value = "Alpha";
            b.Sheets[1].Cells[0, 0].Value = "Hidden";
            b.Sheets[1].Visible = false;
            b.Sheets[2].Cells[1, 1].Value = "Gamma";
            // Saving as PDF must not leave PDF settings behind in any sheet's PrintInfo.
            Assert.True(r.ExecuteCommand("SaveAs", pdf));
            Assert.All(b.Sheets.Cast<SheetView>(), s => Assert.False(s.PrintInfo.PrintToPdf || s.PrintInfo.PdfFileName != null));
        });
        // Extracts the PDF's text with the external pdftotext program, which has to be on the
        // path. The hidden sheet's text must be absent while both visible sheets' text is present.
        var p = Process.Start(new ProcessStartInfo("pdftotext", pdf + " -") { UseShellExecute = false, RedirectStandardOutput = true });
        string text = p.StandardOutput.ReadToEnd();
        Assert.Contains("Alpha", text);
        Assert.Contains("Gamma", text);
        Assert.DoesNotContain("Hidden", text);
    }

    [Fact]
    public void J13_HelpFileFoundThroughRegistry()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ribbonhelp")).FullName;
        string file = Path.Combine(dir, ProductInfo.HelpFileName);
        File.WriteAllText(file, "");
        // Registers the temporary folder under the current user's help registry key, with a value
        // named after the help file, so FindHelpFile resolves to the empty file just written. The
        // finally block deletes that value again.
        Registry.SetValue(@"HKEY_CURRENT_USER\" + ProductInfo.HtmlHelpRegistryPath, ProductInfo.HelpFileName, dir);
        try
        {
            Assert.Equal(file, common.FindHelpFile());
            // Clicking Help must not mark the designer dirty.
            Run(null, (d, r, b, f) => { r.PerformItemClick(r.ConfigToolBarHolder.Items["Help"]); Assert.False(TestUtil.Dirty(d)); });
        }
        finally
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ProductInfo.HtmlHelpRegistryPath, true)) k.DeleteValue(ProductInfo.HelpFileName);
        }
    }

    [Fact]
    public void J14_PreferencesChangeHideAndPersist()
    {
        foreach (string s in new[] { "DesignerAllowDragFill", "ApplySplitBars", "ShowAllConditionalFormat", "ShowHiddenSheets" })
            RegistrySettings.SaveSetting(s, "False");
        RegistrySettings.SaveSetting("ShowPropertyGrid", "True");
        const DesignerBehaviors both = DesignerBehaviors.AllowDragFill | DesignerBehaviors.ShowHiddenSheets;
        // Standalone, only some preference items are visible.
        Run(null, (d, r, b, f) => Assert.Equal(new[] { false, false, true, true, false }, Prefs(r).Select(i => i.Visible)));
        Run(Target(LegacyBehaviors.Style, true), (d, r, b, f) =>
        {
            Assert.All(Prefs(r), i => Assert.True(i.Visible));
            // Clicking every item sets drag-fill and hidden-sheet behaviors on the book, turns on
            // split-bar saving, collapses the property-grid panel and sets the show-all flag, all
            // without dirtying the designer.
            Prefs(r).ToList().ForEach(r.PerformItemClick);
            Assert.Equal(both, b.DesignerBehaviors & both);
            Assert.Equal((true, true, true, false), (TestUtil.Get<bool>(d, "saveSplitBars"),
                TestUtil.Get<SplitContainer>(d, "splitContainer1").Panel2Collapsed, TestUtil.Get<bool>(d, "showAllConditionWithFormat"), TestUtil.Dirty(d)));
        });
        // A second opening reads the pressed states back from the saved settings.
        Run(Target(LegacyBehaviors.Style, true), (d, r, b, f) =>
            Assert.Equal(new[] { true, true, false, true, true }, Prefs(r).Select(i => ((RibbonToggleButton)i).Pressed)));
        // Restores the property-grid setting that the clicks above changed.
        RegistrySettings.SaveSetting("ShowPropertyGrid", "True");
    }

    [Fact]
    public void J15_CalculationEngineFlags()
    {
        Run(null, (d, r, b, f) =>
        {
            var engine = b.AsWorkbook().WorkbookSet.CalculationEngine;
            var seen = new List<CalcFeatures>();
            // DynamicArray is clicked twice, so the sequence shows each click toggling one flag:
            // first DynamicArrayFormulas on, then ReserveFormulaWhiteSpaces added, then
            // DynamicArrayFormulas off again.
            foreach (string n in new[] { "DynamicArray", "ReserveFormulaWhiteSpaces", "DynamicArray" })
            {
                r.PerformItemClick(Item(r, "Formulas", "CalculationEngine", n));
                seen.Add(engine.CalcFeatures);
            }
            Assert.Equal("DynamicArrayFormulas; DynamicArrayFormulas, ReserveFormulaWhiteSpaces; ReserveFormulaWhiteSpaces", string.Join("; ", seen));
            Assert.True(TestUtil.Dirty(d));
        });
    }

    [Fact]
    public void J16_OldConditionalFormatting()
    {
        RegistrySettings.SaveSetting("ShowAllConditionalFormat", "True");
        // The file holds one default rule at A1, which Rules prints as "0,0:EqualTo".
        string path = SaveFile(LegacyBehaviors.Style, s => s.SetConditionalFormat(0, 0, new ConditionalFormat()));
        Run(null, (d, r, b, f) =>
        {
            r.ExecuteCommand("Open", path);
            RibbonItemCollection styles = r.Tabs["Home"].Groups["Styles"].Items;
            var menu = (RibbonMenu)styles["OldConditionalFormatting"];
            // The old menu sits right after ConditionalFormatting and is visible because
            // ShowAllConditionalFormat is True.
            Assert.Equal((styles.IndexOf("ConditionalFormatting") + 1, true), (styles.IndexOf(menu), menu.Visible));
            var model = (DefaultSheetStyleModel)b.ActiveSheet.Models.Style;
            // Selects two rows and one column starting at row 1, column 1, so the Between rule
            // lands on cells 1,1 and 2,1.
            b.ActiveSheet.AddSelection(1, 1, 2, 1);
            AnswerForm(() => r.PerformItemClick(menu.Items["OldCfBetween"]), "ConditionalFormatDialog", x => { x.Controls["value1"].Text = "1"; x.Controls["value2"].Text = "9"; });
            Assert.Equal(("0,0:EqualTo; 1,1:Between 1 9; 2,1:Between 1 9", true), (Rules(b.ActiveSheet), TestUtil.Dirty(d)));

            // Clearing with a selection removes only the selected rules, keeps A1's rule and
            // records a clear action at the head of the undo list.
            r.PerformItemClick(menu.Items["OldCfClearRules"]);
            Assert.IsType<ClearConditionalFormatUndoAction>(b.UndoManager.UndoList[0]);
            Assert.Equal("0,0:EqualTo", Rules(b.ActiveSheet));

            // With undo off and no selection, the clear falls on the active cell A1, removes the
            // last old rule and adds nothing to the undo list.
            b.AllowUndo = false;
            b.ActiveSheet.ClearSelection();
            r.PerformItemClick(menu.Items["OldCfClearRules"]);
            Assert.Equal((false, 1), (model.HaveOldConditionalFormat(), b.UndoManager.UndoList.Count));

            // With no active cell, the IsTrue command shows exactly one message instead of opening
            // the dialog.
            b.ActiveSheet.SetActiveCell(-1, -1);
            Assert.Single(TestUtil.Answer(() => r.PerformItemClick(menu.Items["OldCfIsTrue"]), DialogResult.OK));
        });
    }

    [Fact]
    public void J17_UndoRedoLists()
    {
        var res = new ResourceManager(typeof(Designer));
        RegistrySettings.SaveSetting("ShowAllConditionalFormat", "True");
        string path = SaveFile(LegacyBehaviors.Style, s =>
        {
            for (int i = 0; i < 3; i++)
                s.SetConditionalFormat(i, i, new ConditionalFormat { Operator = ComparisonOperator.IsTrue });
            s.Rows[5].Visible = false;
        });
        Run(null, (d, r, b, f) =>
        {
            r.ExecuteCommand("Open", path);
            SheetView sheet = b.ActiveSheet;
            UndoManager undo = b.UndoManager;
            var menu = (RibbonMenu)r.Tabs["Home"].Groups["Styles"].Items["OldConditionalFormatting"];
            r.PerformItemClick(menu.Items["OldCfClearRules"]);   // A1, the active cell
            TestUtil.MenuClick(b, 0, 0, "ShowAllHiddenColumnsRows");
            var undoButton = (RibbonSplitButton)r.Qat.Items["Undo"];
            var redoButton = (RibbonSplitButton)r.Qat.Items["Redo"];
            // The undo list is newest first, and the button's tooltip names the latest action.
            Assert.Equal(new[] { "Unhide", "Clear Conditional Formats" }, undoButton.Items.Take(2).Select(i => i.Text));
            Assert.Equal(string.Format(res.GetString("QAT.Uno.ToolTip"), "Unhide"), undoButton.ToolTip);
            Assert.Equal((false, res.GetString("QAT.CanNotRedo.ToolTip")), (redoButton.Enabled, redoButton.ToolTip));

            // a rule added after the clear survives its undo
            sheet.SetActiveCell(3, 3);
            AnswerForm(() => r.PerformItemClick(menu.Items["OldCfBetween"]), "ConditionalFormatDialog", x => { x.Controls["value1"].Text = "1"; x.Controls["value2"].Text = "9"; });
            // Clicking item 1 undoes both entries. Undo is disabled afterwards, so the rule added
            // through the dialog made no undo entry and survives the undo, while the rule at A1
            // returns and row 6 is hidden again.
            r.PerformItemClick(undoButton.Items[1]);
            Assert.Equal("0,0:IsTrue; 1,1:IsTrue; 2,2:IsTrue; 3,3:Between 1 9", Rules(sheet));
            Assert.False(sheet.Rows[5].Visible);
            Assert.Equal((false, res.GetString("QAT.CanNotUndo.ToolTip")), (undoButton.Enabled, undoButton.ToolTip));
            Assert.Equal(new[] { "Clear Conditional Formats", "Unhide" }, redoButton.Items.Take(2).Select(i => i.Text));

            // Redoing through item 1 replays both actions: A1's rule goes again, the rule at 3,3
            // stays, and two entries return to the undo list.
            r.PerformItemClick(redoButton.Items[1]);
            Assert.Equal((2, false, "1,1:IsTrue; 2,2:IsTrue; 3,3:Between 1 9"), (undo.UndoList.Count, redoButton.Enabled, Rules(sheet)));
        });
    }

    [Fact]
    public void J18_DirtyTitleAndZoom()
    {
        string path = SaveFile(LegacyBehaviors.None, s => { });
        Run(null, (d, r, b, f) =>
        {
            r.ExecuteCommand("Open", path);
            // The title starts with the opened file's name, and New resets it to Book1.
            Assert.StartsWith(Path.GetFileNameWithoutExtension(path) + " - ", f.Text);
            r.ExecuteCommand("New", null);
            Assert.StartsWith("Book1 - ", f.Text);
        });
        Run(Target(LegacyBehaviors.None, false), (d, r, b, f) =>
        {
            RibbonItem apply = r.ApplicationMenu.LeftPaneItems["Apply"];
            // Copy does not change the book, so Apply stays disabled.
            r.ExecuteCommand("Copy", null);
            Assert.False(apply.Enabled);
            foreach (Action change in new Action[] { () => r.ExecuteCommand("SetCellType", "TextCellType"), () => b.ActiveSheet.SheetName = "Other",
                () => b.AsWorkbook().WorkbookSet.UIManager.OnStateChanged(new CellStateEventArgs { DataChanged = true }) })
            {
                // Each change starts from a clean flag, so every one of them on its own must
                // re-enable Apply.
                d.SetDirty(false);
                change();
                Assert.True(apply.Enabled);
            }
            r.PerformItemClick(Item(r, "View", "Zoom", "Zoom200"));
            // The status bar's zoom label follows the ribbon's zoom command.
            Assert.Equal("200%", TestUtil.Get<RibbonLabel>(d, "lblStatusZoomText").Text);
        });
    }

    [Fact]
    public void J19_StyleModeChangeRebuildsOnce()
    {
        string path = SaveFile(LegacyBehaviors.None, s => { });
        Run(null, (d, r, b, f) =>
        {
            object menu = b.ContextMenuStrip;
            b.ActiveSheet.Cells[0, 0].Value = "x";
            // Selects the first object in the selector so that the property grid edits the book's
            // LegacyBehaviors.
            TestUtil.Get<ComboBox>(d, "cboSelect").SelectedIndex = 0;
            TestUtil.EditInGrid(TestUtil.Get<PropertyGrid>(d, "propGrid"), "LegacyBehaviors", LegacyBehaviors.Style);
            // Switching to Style mode rebuilds the book: A1 is emptied and the context menu is
            // replaced.
            Assert.Equal((null, false), (b.ActiveSheet.Cells[0, 0].Value, menu == b.ContextMenuStrip));
            Func<string[]> appearance = () => r.Tabs["Settings"].Groups["Appearance"].Items.Select(i => i.Name).ToArray();
            Assert.Equal(new[] { "ManageStyle", "AlternatingRow" }, appearance());
            Assert.Single(r.ConfigToolBarHolder.Items, i => i.Name == "Help");

            r.ExecuteCommand("Open", path);
            // Opening a None-mode file empties the appearance group. The calculation-engine group
            // and the Help item each appear once, so the rebuild adds no duplicates.
            Assert.Empty(appearance());
            Assert.Single(r.Tabs["Formulas"].Groups, g => g.Name == "CalculationEngine");
            Assert.Single(r.ConfigToolBarHolder.Items, i => i.Name == "Help");
        });
    }

    [Fact]
    public void J20_CellValidatorsFirstAndOffForShapes()
    {
        Run(null, (d, r, b, f) =>
        {
            var validation = (RibbonSplitButton)Item(r, "Data", "DataTools", "DataValidation");
            // The drop-down is rebuilt on opening, listing the cell validators first.
            validation.OnDropDown();
            Assert.Equal(new[] { "CellValidators", "CircleInvalidData", "ClearValidationCircles" }, validation.Items.Select(i => i.Name));
            Assert.True(validation.Items[0].Enabled);
            // With a shape as the active windowless object, the cell validators entry is disabled.
            b.ActiveWindowlessObject = new FarPoint.Win.Spread.DrawingSpace.PSShape();
            validation.OnDropDown();
            Assert.False(validation.Items[0].Enabled);
        });
    }

    [Fact]
    public void J21_FormulaBarDivider()
    {
        RegistrySettings.SaveSetting("FormulaBar", "True");
        Run(null, (d, r, b, f) =>
        {
            var divider = TestUtil.Get<Splitter>(d, "barDivider");
            // A drag to y = 5 is sent through the protected OnSplitterMoving, and the divider
            // clamps it to the ribbon's preferred height.
            var e = new SplitterEventArgs(0, 0, 0, 5);
            TestUtil.Call(divider, "OnSplitterMoving", e);
            Assert.Equal((r.GetPreferredSize(Size.Empty).Height, true), (e.SplitY, divider.Visible));
            // Hiding the formula bar hides the divider as well.
            r.PerformItemClick(Item(r, "View", "Show", "ShowFormulaBar"));
            Assert.False(divider.Visible);
        });
    }
}
