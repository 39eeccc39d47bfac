// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: the ribbon, shown as a plain menu bar whose items run ExecuteCommand, and the
// status bar.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using GrapeCity.Spreadsheet.UI;

namespace GrapeCity.Spreadsheet.WinForms.Ribbon
{
    public static class BuiltInCommands
    {
        public const string New = "New";
        public const string Open = "Open";
        public const string OpenRecentDocument = "OpenRecentDocument";
        public const string Save = "Save";
        public const string SaveAs = "SaveAs";
        public const string Exit = "Exit";
        public const string Undo = "Undo";
        public const string Redo = "Redo";
        public const string SetCellType = "SetCellType";
        public const string ClearCellType = "ClearCellType";
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string commandName, object parameter)
        {
            CommandName = commandName;
            Parameter = parameter;
        }

        public string CommandName { get; }
        public object Parameter { get; }
        public bool Handled { get; set; }
    }

    public interface IRibbonForm
    {
        void OnExecuteCommand(object sender, ExecuteCommandEventArgs e);
    }

    /// <summary>The form that hosts a ribbon; the designer's notices reach it and are dropped.</summary>
    public class RibbonForm : Form, IRibbonForm
    {
        public RibbonForm()
        {
            StartPosition = FormStartPosition.Manual;
        }

        public void OnExecuteCommand(object sender, ExecuteCommandEventArgs e) { }
    }

    public class Icon
    {
        public Size Size { get; private set; }
        public Image Image { get; private set; }

        public static Icon FromImage(Size size, Color transparent, Image image)
        {
            return new Icon { Size = size, Image = image };
        }
    }

    public class RibbonItem
    {
        private string toolTip;
        private bool enabled = true;
        private bool visible = true;
        private string text;

        /// <summary>Raised when Text, ToolTip, Enabled or Visible change, so a shown menu item or status bar follows.</summary>
        internal event EventHandler Changed;

        public string Name { get; set; }
        public string Text { get { return text; } set { text = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string ToolTip { get { return toolTip; } set { toolTip = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string KeyTip { get; set; }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Visible { get { return visible; } set { visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string CommandName { get; set; }
        public object CommandParameter { get; set; }
        public List<Icon> IconSet { get; } = new List<Icon>();
        public override string ToString() { return Text ?? Name; }
    }

    public class RibbonItemCollection : Collection<RibbonItem>
    {
        public RibbonItem this[string name] { get { return this.FirstOrDefault(i => i.Name == name); } }

        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Name == name) return i;
            return -1;
        }

        /// <summary>
        /// This stub only clears the collection and disposes nothing, unlike the library method,
        /// which also disposes the items it removes.
        /// </summary>
        public void ClearAndDisposeItems() { Clear(); }
    }

    public class RibbonButton : RibbonItem { }
    public class RibbonToggleButton : RibbonButton { public bool Pressed { get; set; } }
    public class RibbonCheckBox : RibbonItem { public bool Checked { get; set; } }
    public class RibbonSeparator : RibbonItem { }

    public class RibbonLabel : RibbonItem
    {
        public int MinTextWidth { get; set; }
    }

    public class RibbonDropDownBase : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonMenu : RibbonDropDownBase { }

    public class RibbonSplitButton : RibbonDropDownBase
    {
        public event EventHandler DropDown;
        internal void OnDropDown() { DropDown?.Invoke(this, EventArgs.Empty); }
    }

    public class RibbonGroup : RibbonDropDownBase
    {
        public void Add(RibbonItem item) { Items.Add(item); }
    }

    public class RibbonGroupCollection : Collection<RibbonGroup>
    {
        public RibbonGroup this[string name] { get { return this.FirstOrDefault(g => g.Name == name); } }
    }

    public class RibbonTab : RibbonItem
    {
        public RibbonGroupCollection Groups { get; } = new RibbonGroupCollection();
    }

    public class RibbonTabCollection : Collection<RibbonTab>
    {
        public RibbonTab this[string name] { get { return this.FirstOrDefault(t => t.Name == name); } }
    }

    public class RibbonApplicationMenu : RibbonItem
    {
        public RibbonItemCollection LeftPaneItems { get; } = new RibbonItemCollection();
    }

    public class RibbonQat
    {
        public bool Visible { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class SpreadStatusBar : Control
    {
        public SpreadStatusBar() { LeftPaneItems = new PaneItems(this); }

        public RibbonItemCollection LeftPaneItems { get; }

        /// <summary>Repaints the bar when one of its items changes.</summary>
        private class PaneItems : RibbonItemCollection
        {
            private readonly Control bar;
            public PaneItems(Control bar) { this.bar = bar; }

            protected override void InsertItem(int index, RibbonItem item)
            {
                base.InsertItem(index, item);
                item.Changed += (s, e) => bar.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int x = 4;
            foreach (RibbonItem item in LeftPaneItems.Where(i => i.Visible))
            {
                string text = item.Text ?? "";
                int w = Math.Max((item as RibbonLabel)?.MinTextWidth ?? 0, TextRenderer.MeasureText(text, Font).Width + 8);
                TextRenderer.DrawText(e.Graphics, text, Font, new Rectangle(x, 0, w, Height), ForeColor, TextFormatFlags.VerticalCenter);
                x += w;
            }
        }
    }

    /// <summary>
    /// The ribbon: tabs, groups and items shown as menus. A click runs ExecuteCommand with the
    /// item's CommandName (else Name) and CommandParameter.
    /// </summary>
    public class RibbonBar : Control
    {
        private readonly MenuStrip menu = new MenuStrip { Dock = DockStyle.Top, ShowItemToolTips = true };
        private readonly List<Action> unhook = new List<Action>();
        private readonly TextBox formulaBox = new TextBox { Dock = DockStyle.Top };
        private bool showFormulaBar = true;
        private string fileName;

        public RibbonBar()
        {
            Controls.Add(formulaBox);
            Controls.Add(menu);
            Height = GetPreferredSize(Size.Empty).Height;
        }

        public static Form CreateRibbonForm()
        {
            return new RibbonForm();
        }

        public event EventHandler<ExecuteCommandEventArgs> CommandExecuting;
        public event EventHandler<ExecuteCommandEventArgs> CommandExecuted;
        public event EventHandler<StateEventArgs> BeforeRefreshState;

        public FpSpread Spread { get; private set; }
        public RibbonQat Qat { get; } = new RibbonQat();
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
        public RibbonApplicationMenu ApplicationMenu { get; } = new RibbonApplicationMenu { Name = "ApplicationMenu", Text = "File" };
        public RibbonGroup ConfigToolBarHolder { get; } = new RibbonGroup { Name = "ConfigToolBarHolder", Text = "?" };

        public bool ShowFormulaBar
        {
            get { return showFormulaBar; }
            set
            {
                showFormulaBar = value;
                formulaBox.Visible = value;
                Height = GetPreferredSize(Size.Empty).Height;
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(Width, menu.GetPreferredSize(Size.Empty).Height + (showFormulaBar ? formulaBox.PreferredHeight : 0));
        }

        public void Attach(FpSpread spread, bool generateDefaultItems)
        {
            Spread = spread;
            spread.AsWorkbook().WorkbookSet.UIManager.StateChanged += (s, e) => NotifyStateChange(e);
            if (generateDefaultItems)
                GenerateDefaultItems();
        }

        /// <summary>Builds the default tabs, application menu and quick access items anew.</summary>
        public void GenerateDefaultItems()
        {
            ApplicationMenu.LeftPaneItems.Clear();
            foreach (string name in new[] { BuiltInCommands.New, BuiltInCommands.Open, BuiltInCommands.Save, BuiltInCommands.SaveAs, BuiltInCommands.Exit })
                ApplicationMenu.LeftPaneItems.Add(new RibbonButton { Name = name, Text = name });
            Qat.Items.Clear();
            Qat.Items.Add(new RibbonSplitButton { Name = BuiltInCommands.Undo, Text = BuiltInCommands.Undo });
            Qat.Items.Add(new RibbonSplitButton { Name = BuiltInCommands.Redo, Text = BuiltInCommands.Redo });
            Tabs.Clear();
            var styles = new RibbonGroup { Name = "Styles", Text = "Styles" };
            styles.Add(new RibbonMenu { Name = "ConditionalFormatting", Text = "Conditional Formatting" });
            var dataTools = new RibbonGroup { Name = "DataTools", Text = "Data Tools" };
            var validation = new RibbonSplitButton { Name = "DataValidation", Text = "Data Validation" };
            validation.Items.Add(new RibbonButton { Name = "CircleInvalidData", Text = "Circle Invalid Data" });
            validation.Items.Add(new RibbonButton { Name = "ClearValidationCircles", Text = "Clear Validation Circles" });
            dataTools.Add(validation);
            var zoom = new RibbonGroup { Name = "Zoom", Text = "Zoom" };
            foreach (int percent in new[] { 50, 100, 200 })
                zoom.Add(new RibbonButton { Name = "Zoom" + percent, Text = percent + "%", CommandName = "Zoom", CommandParameter = percent / 100f });
            AddTab("Home", styles);
            AddTab("Formulas");
            AddTab("Data", dataTools);
            var show = new RibbonGroup { Name = "Show", Text = "Show" };
            show.Add(new RibbonCheckBox { Name = "ShowFormulaBar", Text = "Formula Bar", Checked = showFormulaBar });
            AddTab("View", show, zoom);
            AddTab("Settings", new RibbonGroup { Name = "Appearance", Text = "Appearance" });
            BuildMenu();
        }

        private void AddTab(string name, params RibbonGroup[] groups)
        {
            var tab = new RibbonTab { Name = name, Text = name };
            foreach (RibbonGroup g in groups)
                tab.Groups.Add(g);
            Tabs.Add(tab);
        }

        /// <summary>Rebuilds the menus and refreshes the items' state for the current selection, as a cell state change does.</summary>
        public void RefreshState(bool rebuild)
        {
            BuildMenu();
            NotifyStateChange(new CellStateEventArgs());
        }

        public void NotifyStateChange(StateEventArgs e)
        {
            BeforeRefreshState?.Invoke(this, e);
        }

        /// <summary>Raises CommandExecuting, runs the built-in command unless handled, then raises CommandExecuted; false when it did not complete.</summary>
        public bool ExecuteCommand(string commandName, object parameter)
        {
            var e = new ExecuteCommandEventArgs(commandName, parameter);
            CommandExecuting?.Invoke(this, e);
            if (!e.Handled && !RunBuiltIn(commandName, parameter))
                return false;
            CommandExecuted?.Invoke(this, e);
            return true;
        }

        private bool RunBuiltIn(string name, object parameter)
        {
            FpSpread spread = Spread;
            switch (name)
            {
                case BuiltInCommands.New:
                    spread.Reset();
                    fileName = null;
                    return true;
                case BuiltInCommands.Open:
                case BuiltInCommands.OpenRecentDocument:
                    return Open(spread, parameter);
                case BuiltInCommands.Save:
                    return fileName != null ? SaveTo(spread, fileName) : RunBuiltIn(BuiltInCommands.SaveAs, null);
                case BuiltInCommands.SaveAs:
                    if (parameter is string file)
                        return SaveTo(spread, file);
                    // A PDF name is passed on as SaveAs with that file name, for the host to print.
                    using (var dialog = new SaveFileDialog { Filter = "Spread files|*.ssx|PDF files|*.pdf" })
                        return dialog.ShowDialog(FindForm()) == DialogResult.OK
                            && (dialog.FilterIndex == 2 ? ExecuteCommand(BuiltInCommands.SaveAs, dialog.FileName) : SaveTo(spread, dialog.FileName));
                case BuiltInCommands.Exit:
                    FindForm()?.Close();
                    return true;
                case "ShowFormulaBar":
                    ShowFormulaBar = !ShowFormulaBar;
                    return true;
                case "Zoom":
                    spread.ActiveSheet.ZoomFactor = Convert.ToSingle(parameter);
                    return true;
                case BuiltInCommands.Undo:
                case BuiltInCommands.Redo:
                    bool undo = name == BuiltInCommands.Undo;
                    var list = undo ? spread.UndoManager.UndoList : spread.UndoManager.RedoList;
                    int to = parameter is int index ? index : list.Count - 1;
                    while (list.Count > Math.Max(to, 0) && (undo ? spread.UndoManager.Undo() : spread.UndoManager.Redo())) { }
                    return true;
                case BuiltInCommands.SetCellType:
                case BuiltInCommands.ClearCellType:
                    Type type = name == BuiltInCommands.SetCellType ? typeof(FpSpread).Assembly.GetType("FarPoint.Win.Spread.CellType." + parameter) : null;
                    if (name == BuiltInCommands.SetCellType && type == null)
                        return false;
                    SheetView sheet = spread.ActiveSheet;
                    var cellType = type == null ? null : (FarPoint.Win.Spread.CellType.ICellType)Activator.CreateInstance(type);
                    CellRange[] ranges = sheet.SelectionCount > 0 ? sheet.GetSelections() : new[] { new CellRange(sheet.ActiveRowIndex, sheet.ActiveColumnIndex, 1, 1) };
                    foreach (CellRange r in ranges)
                    {
                        if (r.Row == -1 && r.Column == -1) sheet.Columns[0, sheet.ColumnCount - 1].CellType = cellType;
                        else if (r.Row == -1) sheet.Columns[r.Column, r.Column + r.ColumnCount - 1].CellType = cellType;
                        else if (r.Column == -1) sheet.Rows[r.Row, r.Row + r.RowCount - 1].CellType = cellType;
                        else sheet.Cells[r.Row, r.Column, r.Row + r.RowCount - 1, r.Column + r.ColumnCount - 1].CellType = cellType;
                    }
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>Opens a file (a path, or a dialog when null), or the designer's (stream, excel, calc features) tuple.</summary>
        private bool Open(FpSpread spread, object parameter)
        {
            LegacyBehaviors before = spread.LegacyBehaviors;
            if (!OpenDocument(spread, parameter))
                return false;
            // A file in the other style mode gets the default items of that mode.
            if (((spread.LegacyBehaviors ^ before) & LegacyBehaviors.Style) != 0)
                GenerateDefaultItems();
            return true;
        }

        private bool OpenDocument(FpSpread spread, object parameter)
        {
            var tuple = parameter as Tuple<GrapeCity.Core.ChunkedMemoryStream, bool, CalcFeatures>;
            if (tuple != null)
            {
                if (tuple.Item2)
                    spread.OpenExcel(tuple.Item1, FarPoint.Excel.ExcelOpenFlags.UseOOXMLFormat);
                else
                    spread.Open(tuple.Item1, false);
                spread.AsWorkbook().WorkbookSet.CalculationEngine.CalcFeatures = tuple.Item3;
                return true;
            }
            string path = parameter as string;
            if (path == null)
                using (var dialog = new OpenFileDialog { Filter = "Spread files|*.ssx" })
                {
                    if (dialog.ShowDialog(FindForm()) != DialogResult.OK) return false;
                    path = dialog.FileName;
                }
            using (var stream = File.OpenRead(path))
                spread.Open(stream, false);
            fileName = path;
            spread.AsWorkbook().Name = Path.GetFileNameWithoutExtension(path);
            return true;
        }

        private bool SaveTo(FpSpread spread, string path)
        {
            using (var stream = File.Create(path))
                spread.Save(stream, false);
            fileName = path;
            spread.AsWorkbook().Name = Path.GetFileNameWithoutExtension(path);
            return true;
        }

        // The menu view of the items

        private void BuildMenu()
        {
            unhook.ForEach(a => a());
            unhook.Clear();
            menu.Items.Clear();
            menu.Items.Add(TopItem(ApplicationMenu, ApplicationMenu.LeftPaneItems));
            foreach (RibbonItem item in Qat.Items)
                menu.Items.Add(Follow(item, item is RibbonDropDownBase d ? TopItem(item, d.Items) : MenuItem(item)));
            foreach (RibbonTab tab in Tabs)
                menu.Items.Add(TopItem(tab, null));
            menu.Items.Add(TopItem(ConfigToolBarHolder, ConfigToolBarHolder.Items));
        }

        /// <summary>Keeps a quick access menu item in step with its ribbon item until the menu is rebuilt.</summary>
        private ToolStripMenuItem Follow(RibbonItem item, ToolStripMenuItem m)
        {
            EventHandler sync = (s, e) => { m.Enabled = item.Enabled; m.Visible = item.Visible; m.ToolTipText = item.ToolTip; };
            item.Changed += sync;
            unhook.Add(() => item.Changed -= sync);
            return m;
        }

        /// <summary>A top-level menu whose drop-down is filled from the items each time it opens.</summary>
        private ToolStripMenuItem TopItem(RibbonItem owner, RibbonItemCollection items)
        {
            var top = MenuItem(owner);
            top.DropDownItems.Add(new ToolStripMenuItem());
            top.DropDownOpening += (s, e) =>
            {
                top.DropDownItems.Clear();
                if (owner is RibbonTab tab)
                    foreach (RibbonGroup g in tab.Groups)
                        top.DropDownItems.Add(Fill(MenuItem(g), g.Items));
                else
                    Fill(top, items);
            };
            return top;
        }

        private ToolStripMenuItem Fill(ToolStripMenuItem parent, RibbonItemCollection items)
        {
            foreach (RibbonItem item in items)
            {
                if (item is RibbonSeparator)
                    parent.DropDownItems.Add(new ToolStripSeparator());
                else if (item is RibbonDropDownBase d && !(item is RibbonSplitButton && d.Items.Count == 0))
                {
                    ToolStripMenuItem sub = MenuItem(item);
                    sub.DropDownOpening += (s, e) =>
                    {
                        (item as RibbonSplitButton)?.OnDropDown();
                        sub.DropDownItems.Clear();
                        Fill(sub, d.Items);
                    };
                    sub.DropDownItems.Add(new ToolStripMenuItem());
                    parent.DropDownItems.Add(sub);
                }
                else
                    parent.DropDownItems.Add(MenuItem(item));
            }
            return parent;
        }

        private ToolStripMenuItem MenuItem(RibbonItem item)
        {
            var m = new ToolStripMenuItem(item.Text ?? item.Name) { Name = item.Name, Enabled = item.Enabled, Visible = item.Visible, ToolTipText = item.ToolTip };
            m.Checked = (item as RibbonToggleButton)?.Pressed ?? (item as RibbonCheckBox)?.Checked ?? false;
            // A click that opens a split button's list (a menu item with a drop-down gets the click too) runs nothing.
            if (!(item is RibbonDropDownBase || item is RibbonLabel) || item is RibbonSplitButton)
                m.Click += (s, e) => { if (!m.HasDropDownItems || item is RibbonSplitButton b && b.Items.Count == 0) PerformItemClick(item); };
            return m;
        }

        /// <summary>Runs an item as a click does: a toggle passes its new Pressed state, a check box flips first.</summary>
        public void PerformItemClick(RibbonItem item)
        {
            if (!item.Enabled)
                return;
            object parameter = item.CommandParameter;
            if (item is RibbonToggleButton toggle)
                parameter = toggle.Pressed = !toggle.Pressed;
            else if (item is RibbonCheckBox check)
                check.Checked = !check.Checked;
            ExecuteCommand(item.CommandName ?? item.Name, parameter);
        }
    }
}
