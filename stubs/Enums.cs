// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: enums, ranges and event argument types.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("Designer.Tests")]

namespace FarPoint.Win.Spread
{
    [Flags]
    public enum LegacyBehaviors { None = 0, Style = 1, Shape = 2 }

    [Flags]
    public enum DesignerBehaviors { AllowArrayResize = 1, DefineName = 2, AllowDragFill = 4, ShowHiddenSheets = 8, EnhancedConditionalFormatting = 16 }

    public enum ScaleMode { StyleToCharacter = 1 }
    public enum RichTextEditMode { Auto = 1 }
    public enum PdfWriteMode { Single = 2 }
    public enum NonEmptyItemFlag { Data = 1 }
    public enum OperationMode { RowMode = 2 }
    public enum CellRangeType { RangeUnknown, SheetRange, ColumnRange, RowRange }
    public enum ContextMenuType { Viewport, Corner, ColumnHeader, RowHeader, ColumnFooter, SheetTab, Chart, Shape }
    public enum ComparisonOperator { EqualTo, NotEqualTo, GreaterThan, GreaterThanOrEqualTo, LessThan, LessThanOrEqualTo, Between, NotBetween, IsTrue, IsFalse, IsEmpty }

    /// <summary>A block of cells; -1 for a row or column (with count -1) means whole columns or rows.</summary>
    [Serializable]
    public class CellRange
    {
        public CellRange(int row, int column, int rowCount, int columnCount)
        {
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int Row { get; }
        public int Column { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        public bool Contains(int row, int column)
        {
            return (Row == -1 || (row >= Row && row < Row + RowCount))
                && (Column == -1 || (column >= Column && column < Column + ColumnCount));
        }

        public override string ToString()
        {
            return Row + "," + Column + "," + RowCount + "," + ColumnCount;
        }
    }

    public class SpreadView
    {
        private readonly FpSpread spread;

        internal SpreadView(FpSpread spread)
        {
            this.spread = spread;
        }

        public SheetView GetSheetView()
        {
            return spread.ActiveSheet;
        }
    }

    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(SpreadView view, int row, int column, MouseButtons button, bool columnHeader, bool rowHeader, bool columnFooter)
        {
            View = view;
            Row = row;
            Column = column;
            Button = button;
            ColumnHeader = columnHeader;
            RowHeader = rowHeader;
            ColumnFooter = columnFooter;
        }

        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
        public MouseButtons Button { get; }
        public bool ColumnHeader { get; }
        public bool RowHeader { get; }
        public bool ColumnFooter { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(SpreadView view, CellRange range)
        {
            View = view;
            Range = range;
        }

        public SpreadView View { get; }
        public CellRange Range { get; }
    }

    public class SelectionChangingEventArgs : EventArgs
    {
        public SelectionChangingEventArgs(SpreadView view, CellRange range, int currentRow, int currentColumn)
        {
            View = view;
            Range = range;
            CurrentRow = currentRow;
            CurrentColumn = currentColumn;
        }

        public SpreadView View { get; }
        public CellRange Range { get; }
        public int CurrentRow { get; }
        public int CurrentColumn { get; }
    }

    public class EnterCellEventArgs : EventArgs
    {
        public EnterCellEventArgs(SpreadView view, int row, int column)
        {
            View = view;
            Row = row;
            Column = column;
        }

        public SpreadView View { get; }
        public int Row { get; }
        public int Column { get; }
    }

    public class BeforeRightClickEventArgs : EventArgs
    {
        public BeforeRightClickEventArgs(ContextMenuType type, ContextMenuStrip menu)
        {
            ContextMenuType = type;
            ContextMenuStrip = menu;
        }

        public ContextMenuType ContextMenuType { get; }
        public ContextMenuStrip ContextMenuStrip { get; set; }
        public bool Cancel { get; set; }
    }

    public class SheetViewPropertyChangeEventArgs : EventArgs
    {
        public SheetViewPropertyChangeEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public class ColumnWidthChangedEventArgs : EventArgs
    {
        public ColumnWidthChangedEventArgs(int column) { Column = column; }
        public int Column { get; }
    }

    public class RowHeightChangedEventArgs : EventArgs
    {
        public RowHeightChangedEventArgs(int row) { Row = row; }
        public int Row { get; }
    }

    public class ColumnViewportWidthChangedEventArgs : EventArgs { }
    public class RowViewportHeightChangedEventArgs : EventArgs { }
    public class CustomNameChangedEventArgs : EventArgs { }
    public class AutoFilteredColumnEventArgs : EventArgs { }

    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public string ErrorMessage { get; set; }
        public bool Cancel { get; set; }
    }

    public delegate void CellClickEventHandler(object sender, CellClickEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void SelectionChangingEventHandler(object sender, SelectionChangingEventArgs e);
    public delegate void EnterCellEventHandler(object sender, EnterCellEventArgs e);
    public delegate void SheetViewPropertyChangeEventHandler(object sender, SheetViewPropertyChangeEventArgs e);
    public delegate void ColumnWidthChangedEventHandler(object sender, ColumnWidthChangedEventArgs e);
    public delegate void RowHeightChangedEventHandler(object sender, RowHeightChangedEventArgs e);
    public delegate void ColumnViewportWidthChangedEventHandler(object sender, ColumnViewportWidthChangedEventArgs e);
    public delegate void RowViewportHeightChangedEventHandler(object sender, RowViewportHeightChangedEventArgs e);
    public delegate void CustomNameEventHandle(object sender, CustomNameChangedEventArgs e);
    public delegate void AutoFilteredColumnEventHandler(object sender, AutoFilteredColumnEventArgs e);
}

namespace FarPoint.Excel
{
    [Flags]
    public enum ExcelSaveFlags { UseOOXMLFormat = 1, Exchangeable = 2, DocumentCaching = 4 }

    [Flags]
    public enum ExcelOpenFlags { UseOOXMLFormat = 1 }
}

namespace GrapeCity.Core
{
    /// <summary>The memory stream the designer moves workbooks through.</summary>
    public class ChunkedMemoryStream : System.IO.MemoryStream { }
}
