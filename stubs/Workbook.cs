// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: the workbook API over the control's sheets, shapes, commands and UI state events.
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;

namespace GrapeCity.Spreadsheet
{
    [Flags]
    public enum CalcFeatures { DynamicArrayFormulas = 1, ReserveFormulaWhiteSpaces = 2 }

    [Flags]
    public enum ManipulationOptions { Data = 1, Formatting = 2 }

    [Flags]
    public enum DefaultBehaviors { }

    public class WorkbookFeatures
    {
        public bool AutoFormatting { get; set; }
        public bool PasteSkipInvisibleRange { get; set; }
    }

    public class CalculationEngine
    {
        public CalcFeatures CalcFeatures { get; set; }
    }

    public class WorkbookSet
    {
        public CalculationEngine CalculationEngine { get; } = new CalculationEngine();
        public UI.UIManager UIManager { get; } = new UI.UIManager();
        public DefaultBehaviors DefaultBehaviors { get; set; }
    }

    public class Theme
    {
        public Theme(string name) { Name = name; }
        public string Name { get; }
    }

    public interface IWorkbook
    {
        string Name { get; set; }
        WorkbookFeatures Features { get; }
        WorkbookSet WorkbookSet { get; }
        IWorksheets Worksheets { get; }
        IWorksheet ActiveSheet { get; }
        Theme Theme { get; set; }
    }

    public interface IWorksheets
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        string Name { get; }
        int RowCount { get; }
        int ColumnCount { get; }
        object Shapes { get; }
    }

    /// <summary>The workbook face of an FpSpread.</summary>
    public class Workbook : IWorkbook, IWorksheets
    {
        internal const string DefaultName = "Book1";
        private readonly FpSpread spread;

        internal Workbook(FpSpread spread) { this.spread = spread; }

        public string Name { get; set; } = DefaultName;
        public WorkbookFeatures Features { get; } = new WorkbookFeatures();
        public WorkbookSet WorkbookSet { get; } = new WorkbookSet();
        public Theme Theme { get; set; } = new Theme("Office");
        public IWorksheets Worksheets { get { return this; } }
        public Worksheet ActiveSheet { get { return (Worksheet)spread.ActiveSheet?.AsWorksheet(); } }
        IWorksheet IWorkbook.ActiveSheet { get { return ActiveSheet; } }
        int IWorksheets.Count { get { return spread.Sheets.Count; } }
        IWorksheet IWorksheets.this[int index] { get { return spread.Sheets[index].AsWorksheet(); } }
    }

    public class HeaderArea
    {
        public int RowCount { get; internal set; }
        public int ColumnCount { get; internal set; }
    }

    /// <summary>A block of cells of a worksheet; -1 for the first row or column means whole columns or rows.</summary>
    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, column, row2, column2;

        internal Range(Worksheet sheet, int row, int column, int row2, int column2)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.row2 = row2;
            this.column2 = column2;
        }

        public void Select()
        {
            var range = new CellRange(row, column, row == -1 ? -1 : row2 - row + 1, column == -1 ? -1 : column2 - column + 1);
            sheet.Sheet.owner?.SelectRange(range, Math.Max(row, 0), Math.Max(column, 0));
        }
    }

    public class RangeIndexer
    {
        private readonly Worksheet sheet;
        internal RangeIndexer(Worksheet sheet) { this.sheet = sheet; }
        public Range this[int row, int column, int row2, int column2] { get { return new Range(sheet, row, column, row2, column2); } }

        /// <summary>Selects the whole sheet.</summary>
        public void Select() { new Range(sheet, -1, -1, -1, -1).Select(); }
    }

    public class WorksheetView
    {
        private readonly Worksheet sheet;
        internal WorksheetView(Worksheet sheet) { this.sheet = sheet; }

        public void AddSelection(int row, int column, int row2, int column2, bool activate)
        {
            sheet.Sheet.AddSelection(row, column, row2 - row + 1, column2 - column + 1);
        }
    }

    /// <summary>The worksheet face of a SheetView.</summary>
    public class Worksheet : IWorksheet
    {
        internal readonly SheetView Sheet;
        private Drawing.WorksheetDrawing drawing;

        internal Worksheet(SheetView sheet) { Sheet = sheet; }

        public string Name { get { return Sheet.SheetName; } }
        public int RowCount { get { return Sheet.RowCount; } }
        public int ColumnCount { get { return Sheet.ColumnCount; } }
        public RangeIndexer Cells { get { return new RangeIndexer(this); } }
        public WorksheetView View { get { return new WorksheetView(this); } }
        public HeaderArea ColumnHeader { get { return new HeaderArea { RowCount = Sheet.ColumnHeaderRowCount }; } }
        public HeaderArea RowHeader { get { return new HeaderArea { ColumnCount = Sheet.RowHeaderColumnCount }; } }
        public HeaderArea ColumnFooter { get { return new HeaderArea { RowCount = Sheet.ColumnFooterRowCount }; } }
        public Drawing.WorksheetDrawing Drawing { get { return drawing ?? (drawing = new Drawing.WorksheetDrawing()); } }
        public object Shapes { get { return Drawing; } }

        public bool IsDrawingObjectAvailable()
        {
            return drawing != null && drawing.Objects.Count > 0;
        }

        /// <summary>Clears values (Data) and/or direct cell, row and column styles (Formatting) in a block.</summary>
        public void Clear(int row, int column, int rowCount, int columnCount, ManipulationOptions options)
        {
            for (int r = row; r < row + rowCount; r++)
                for (int c = column; c < column + columnCount; c++)
                {
                    if ((options & ManipulationOptions.Data) != 0)
                        Sheet.Models.Data.SetValue(r, c, null);
                    if ((options & ManipulationOptions.Formatting) != 0)
                        Sheet.Models.Style.SetDirectInfo(r, c, null);
                }
            if ((options & ManipulationOptions.Formatting) != 0)
            {
                for (int r = row; r < row + rowCount; r++) Sheet.Models.Style.SetDirectInfo(r, -1, null);
                for (int c = column; c < column + columnCount; c++) Sheet.Models.Style.SetDirectInfo(-1, c, null);
            }
            Sheet.owner?.Invalidate();
        }

        /// <summary>Copies a block to the same size block of another (or this) sheet.</summary>
        public void Copy(int row, int column, int toRow, int toColumn, int rowCount, int columnCount, ManipulationOptions options, Worksheet destination)
        {
            ISheetStyleModel from = Sheet.Models.Style, to = destination.Sheet.Models.Style;
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < columnCount; c++)
                {
                    if ((options & ManipulationOptions.Data) != 0)
                        destination.Sheet.Models.Data.SetValue(toRow + r, toColumn + c, Sheet.Models.Data.GetValue(row + r, column + c));
                    if ((options & ManipulationOptions.Formatting) != 0)
                        to.SetDirectInfo(toRow + r, toColumn + c, from.GetDirectInfo(row + r, column + c, null));
                }
            if ((options & ManipulationOptions.Formatting) != 0)
            {
                for (int r = 0; r < rowCount; r++) to.SetDirectInfo(toRow + r, -1, from.GetDirectInfo(row + r, -1, null));
                for (int c = 0; c < columnCount; c++) to.SetDirectInfo(-1, toColumn + c, from.GetDirectInfo(-1, column + c, null));
            }
            destination.Sheet.owner?.Invalidate();
        }
    }
}

namespace GrapeCity.Spreadsheet.Drawing
{
    public enum ShapeType { Chart = 2 }

    public class ShapeEventArgs : EventArgs { }

    public class DrawingObject
    {
        public bool Selected { get; set; }
    }

    public class GraphicFrame : DrawingObject
    {
        public ShapeType Type { get; set; }
        public object GraphicObject { get; set; }
    }

    /// <summary>The drawing objects of a worksheet under the enhanced shape engine.</summary>
    public class WorksheetDrawing
    {
        public List<DrawingObject> Objects { get; } = new List<DrawingObject>();
        public int SelectedDrawingObjectCount { get { return Objects.Count(o => o.Selected); } }
        public bool ContainsSelectedDrawingObjects { get { return SelectedDrawingObjectCount > 0; } }
        public void StopEditingShape() { }

        public DrawingObject[] GetProcessingDrawingObjects()
        {
            return Objects.Where(o => o.Selected).ToArray();
        }
    }
}

namespace GrapeCity.Spreadsheet.Charts
{
    public class ChartObject
    {
        public object AssociatedObject { get; set; }
    }
}

namespace GrapeCity.Spreadsheet.Commands
{
    public abstract class Command
    {
        public abstract bool Execute();
        public abstract void Undo();
    }

    /// <summary>Row and column actions; Unhide shows every hidden row and column of a sheet.</summary>
    public class RowColumnActionsCommand : Command
    {
        private readonly SheetView sheet;
        private List<int> rows, columns;

        private RowColumnActionsCommand(SheetView sheet) { this.sheet = sheet; }

        public static Command Unhide(Worksheet worksheet)
        {
            return new RowColumnActionsCommand(worksheet.Sheet);
        }

        public override bool Execute()
        {
            rows = Enumerable.Range(0, sheet.RowCount).Where(r => !sheet.Rows[r].Visible).ToList();
            columns = Enumerable.Range(0, sheet.ColumnCount).Where(c => !sheet.Columns[c].Visible).ToList();
            rows.ForEach(r => sheet.Rows[r].Visible = true);
            columns.ForEach(c => sheet.Columns[c].Visible = true);
            return true;
        }

        public override void Undo()
        {
            rows.ForEach(r => sheet.Rows[r].Visible = false);
            columns.ForEach(c => sheet.Columns[c].Visible = false);
        }

        public override string ToString() { return "Unhide"; }
    }
}

namespace GrapeCity.Spreadsheet.UI
{
    public enum StateType { Cell = 1, Worksheet, Workbook, Shape, User, All }

    public interface IStateChangedSupport
    {
        bool DataChanged { get; }
    }

    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(StateType type) { Type = type; }
        public StateType Type { get; }
        public bool DataChanged { get; set; }

        public static StateEventArgs GetFullUpdateEventArgs(StateType type)
        {
            return new StateEventArgs(type);
        }
    }

    public class CellStateEventArgs : StateEventArgs
    {
        public CellStateEventArgs() : base(StateType.Cell) { }
        public static CellStateEventArgs FullUpdateEventArgs { get { return new CellStateEventArgs(); } }
    }

    public class ShapeStateEventArgs : StateEventArgs
    {
        public ShapeStateEventArgs() : base(StateType.Shape) { }
        public static ShapeStateEventArgs FullUpdateEventArgs { get { return new ShapeStateEventArgs(); } }
    }

    public class WorksheetStateEventArgs : StateEventArgs
    {
        public WorksheetStateEventArgs() : base(StateType.Worksheet) { }
        public bool Dimensions { get; set; }
        public bool Selection { get; set; }
        public static WorksheetStateEventArgs FullUpdateEventArgs { get { return new WorksheetStateEventArgs(); } }
    }

    public class WorkbookStateEventArgs : StateEventArgs
    {
        public WorkbookStateEventArgs() : base(StateType.Workbook) { }
    }

    public class UserStateEventArgs : StateEventArgs
    {
        public UserStateEventArgs() : base(StateType.User) { }
        public bool LegacyStyles { get; set; }
    }

    /// <summary>Carries the workbook's state and shape change notices.</summary>
    public class UIManager
    {
        public event EventHandler<Drawing.ShapeEventArgs> ShapeChanged;
        public event EventHandler<StateEventArgs> StateChanged;

        public void OnStateChanged(StateEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }
    }
}
