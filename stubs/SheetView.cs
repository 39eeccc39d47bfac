// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: a sheet, its cells, rows and columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// Keeps one sheet's state in memory. Row and column settings sit in dictionaries that are
    /// filled only when set, spans and selections sit in lists, and cell values and styles sit in
    /// the data and style models. The Cell, Row and Column wrappers are built fresh on each indexer
    /// read and write straight into that shared state. Several setters, such as SheetName,
    /// ZoomFactor and the active cell, raise PropertyChanged and then invalidate the owning
    /// control, which SheetViewCollection assigns on Add and clears on RemoveAt.
    /// </summary>
    [Serializable]
    public class PrintInfo
    {
        public bool PrintToPdf { get; set; }
        public string PdfFileName { get; set; }
        public PdfWriteMode PdfWriteMode { get; set; }
    }

    [Serializable]
    public class GridLine
    {
        public GridLine() : this(Color.LightGray) { }
        public GridLine(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class SheetViewModels
    {
        private readonly SheetView sheet;
        internal SheetViewModels(SheetView sheet) { this.sheet = sheet; }

        public ISheetDataModel Data { get { return sheet.dataModel; } set { sheet.dataModel = value; } }
        public ISheetStyleModel Style { get { return sheet.styleModel; } set { sheet.styleModel = value; } }
        public DefaultSheetSelectionModel Selection { get { return sheet.selectionModel; } }
    }

    [Serializable]
    internal class AxisInfo
    {
        public int Size = -1;
        public bool Visible = true;
        public string Label;
    }

    public class CornerAxis
    {
        private readonly SheetView sheet;
        private readonly bool rows;
        internal CornerAxis(SheetView sheet, bool rows) { this.sheet = sheet; this.rows = rows; }

        public bool Resizable
        {
            get { return rows ? sheet.cornerRowsResizable : sheet.cornerColumnsResizable; }
            set { if (rows) sheet.cornerRowsResizable = value; else sheet.cornerColumnsResizable = value; }
        }
    }

    public class SheetCorner
    {
        private readonly SheetView sheet;
        internal SheetCorner(SheetView sheet) { this.sheet = sheet; }
        public CornerAxisIndexer Rows { get { return new CornerAxisIndexer(sheet, true); } }
        public CornerAxisIndexer Columns { get { return new CornerAxisIndexer(sheet, false); } }
    }

    public class CornerAxisIndexer
    {
        private readonly SheetView sheet;
        private readonly bool rows;
        internal CornerAxisIndexer(SheetView sheet, bool rows) { this.sheet = sheet; this.rows = rows; }
        public CornerAxis this[int index] { get { return new CornerAxis(sheet, rows); } }
    }

    /// <summary>The charts of a sheet.</summary>
    [Serializable]
    public class ChartCollection : List<Chart.SpreadChart> { }

    /// <summary>The windowless shapes of a sheet.</summary>
    public class DrawingContainer
    {
        public ArrayList ContainedObjects { get; } = new ArrayList();
        public int Count { get { return ContainedObjects.Count; } }
    }

    /// <summary>One sheet: its models, row and column settings, spans and view state.</summary>
    [Serializable]
    public class SheetView
    {
        internal const int DefaultColumnWidth = 64;
        internal const int DefaultRowHeight = 20;

        [NonSerialized] internal FpSpread owner;
        private ChartCollection charts;
        [NonSerialized] private DrawingContainer drawingContainer;
        [NonSerialized] private GrapeCity.Spreadsheet.Worksheet worksheet;
        [field: NonSerialized] public event SheetViewPropertyChangeEventHandler PropertyChanged;

        internal ISheetDataModel dataModel;
        internal ISheetStyleModel styleModel = new DefaultSheetStyleModel();
        internal DefaultSheetSelectionModel selectionModel = new DefaultSheetSelectionModel();
        internal Dictionary<int, AxisInfo> rowInfo = new Dictionary<int, AxisInfo>();
        internal Dictionary<int, AxisInfo> columnInfo = new Dictionary<int, AxisInfo>();
        internal List<CellRange> spans = new List<CellRange>();
        internal bool cornerRowsResizable = true;
        internal bool cornerColumnsResizable = true;
        private string sheetName;
        private float zoomFactor = 1f;
        private bool visible = true;
        private int activeRow;
        private int activeColumn;
        private bool protect;
        private bool allowUserFormulas;

        public SheetView() : this("Sheet1") { }

        public SheetView(string name)
        {
            sheetName = name;
            dataModel = new DefaultSheetDataModel(500, 26);
        }

        [Browsable(false)]
        public SheetViewModels Models { get { return new SheetViewModels(this); } }

        public string SheetName
        {
            get { return sheetName; }
            set { sheetName = value; OnPropertyChanged("SheetName"); }
        }

        public int RowCount
        {
            get { return dataModel.RowCount; }
            set { dataModel.RowCount = value; OnPropertyChanged("RowCount"); }
        }

        public int ColumnCount
        {
            get { return dataModel.ColumnCount; }
            set { dataModel.ColumnCount = value; OnPropertyChanged("ColumnCount"); }
        }

        [DefaultValue(1f)]
        public float ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; OnPropertyChanged("ZoomFactor"); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; OnPropertyChanged("Visible"); }
        }

        public bool Protect
        {
            get { return protect; }
            set { protect = value; OnPropertyChanged("Protect"); }
        }

        public bool AllowUserFormulas
        {
            get { return allowUserFormulas; }
            set { allowUserFormulas = value; OnPropertyChanged("AllowUserFormulas"); }
        }

        public int ActiveRowIndex
        {
            get { return activeRow; }
            set { SetActiveCell(value, activeColumn); }
        }

        public int ActiveColumnIndex
        {
            get { return activeColumn; }
            set { SetActiveCell(activeRow, value); }
        }

        public void SetActiveCell(int row, int column)
        {
            activeRow = row;
            activeColumn = column;
            OnPropertyChanged("ActiveCell");
        }

        public bool SerializeModels { get; set; } = true;
        public bool DataAllowAddNew { get; set; }
        public bool DataAutoCellTypes { get; set; } = true;
        public bool DataAutoSizeColumns { get; set; } = true;
        public OperationMode OperationMode { get; set; }
        public PrintInfo PrintInfo { get; set; } = new PrintInfo();
        public Image BackgroundImage { get; set; }
        public ImageLayout BackgroundImageLayout { get; set; }
        public GridLine VerticalGridLine { get; set; } = new GridLine();
        public GridLine HorizontalGridLine { get; set; } = new GridLine();
        internal int ColumnHeaderRowCount = 1;
        internal int RowHeaderColumnCount = 1;
        internal int ColumnFooterRowCount;

        [Browsable(false)]
        public SheetCorner SheetCorner { get { return new SheetCorner(this); } }

        [Browsable(false)]
        public ChartCollection Charts { get { return charts ?? (charts = new ChartCollection()); } }

        [Browsable(false)]
        public DrawingContainer DrawingContainer { get { return drawingContainer ?? (drawingContainer = new DrawingContainer()); } }

        [Browsable(false)]
        public Cells Cells { get { return new Cells(this); } }

        [Browsable(false)]
        public Columns Columns { get { return new Columns(this); } }

        [Browsable(false)]
        public Rows Rows { get { return new Rows(this); } }

        public GrapeCity.Spreadsheet.IWorksheet AsWorksheet()
        {
            return worksheet ?? (worksheet = new GrapeCity.Spreadsheet.Worksheet(this));
        }

        // Data binding

        private DefaultSheetDataModel BindingModel
        {
            get { return dataModel as DefaultSheetDataModel; }
        }

        [Browsable(false)]
        public object DataSource
        {
            get { return BindingModel?.DataSource; }
            set
            {
                if (BindingModel == null)
                    dataModel = new DefaultSheetDataModel(RowCount, ColumnCount);
                BindingModel.DataSource = value;
                if (value != null && DataAllowAddNew)
                    dataModel.RowCount++;
                OnPropertyChanged("DataSource");
            }
        }

        public string DataMember
        {
            get { return BindingModel?.DataMember; }
            set { if (BindingModel != null) BindingModel.DataMember = value; }
        }

        public bool AutoGenerateColumns
        {
            get { return BindingModel == null || BindingModel.AutoGenerateColumns; }
            set { if (BindingModel != null) BindingModel.AutoGenerateColumns = value; }
        }

        /// <summary>
        /// The column index comes back unchanged in this stub, while Spread maps a model column to
        /// its view position, which differs once columns have been moved.
        /// </summary>
        public int GetViewColumnFromModelColumn(int column)
        {
            return column;
        }

        // Rows and columns

        internal AxisInfo Axis(Dictionary<int, AxisInfo> map, int index, bool create)
        {
            AxisInfo info;
            if (!map.TryGetValue(index, out info))
            {
                info = new AxisInfo();
                if (create)
                    map[index] = info;
            }
            return info;
        }

        public float GetColumnWidth(int column)
        {
            int size = Axis(columnInfo, column, false).Size;
            return size < 0 ? DefaultColumnWidth : size;
        }

        public void SetColumnWidth(int column, float width)
        {
            Axis(columnInfo, column, true).Size = (int)width;
            owner?.OnColumnWidthChanged(column);
        }

        public float GetRowHeight(int row)
        {
            int size = Axis(rowInfo, row, false).Size;
            return size < 0 ? DefaultRowHeight : size;
        }

        public void SetRowHeight(int row, float height)
        {
            Axis(rowInfo, row, true).Size = (int)height;
            owner?.OnRowHeightChanged(row);
        }

        public int GetVisibleColumnCount()
        {
            int n = 0;
            for (int c = 0; c < ColumnCount; c++)
                if (Axis(columnInfo, c, false).Visible) n++;
            return n;
        }

        public int GetVisibleRowCount()
        {
            int n = 0;
            for (int r = 0; r < RowCount; r++)
                if (Axis(rowInfo, r, false).Visible) n++;
            return n;
        }

        // Selections

        public int SelectionCount { get { return selectionModel.Ranges.Count; } }

        public CellRange GetSelection(int index)
        {
            return index >= 0 && index < selectionModel.Ranges.Count ? selectionModel.Ranges[index] : null;
        }

        public CellRange[] GetSelections()
        {
            return selectionModel.Ranges.ToArray();
        }

        public void AddSelection(int row, int column, int rowCount, int columnCount)
        {
            selectionModel.Ranges.Add(new CellRange(row, column, rowCount, columnCount));
        }

        public void ClearSelection()
        {
            selectionModel.Ranges.Clear();
        }

        public bool IsSelected(int row, int column)
        {
            return selectionModel.IsSelected(row, column);
        }

        // Content

        public int GetLastNonEmptyRow(NonEmptyItemFlag flag)
        {
            // The flag is ignored in this stub, so only a non-null value marks a row as used,
            // while Spread lets the flag choose which kinds of cell content count.
            int last = -1;
            for (int r = 0; r < RowCount; r++)
                for (int c = 0; c < ColumnCount; c++)
                    if (dataModel.GetValue(r, c) != null) last = r;
            return last;
        }

        public int GetLastNonEmptyColumn(NonEmptyItemFlag flag)
        {
            // The flag is ignored here as well, so only non-null values count, unlike Spread,
            // where the flag chooses what counts as content.
            int last = -1;
            for (int r = 0; r < RowCount; r++)
                for (int c = 0; c < ColumnCount; c++)
                    if (dataModel.GetValue(r, c) != null && c > last) last = c;
            return last;
        }

        /// <summary>Clears the old conditional formats of a cell (-1 for a whole column or row).</summary>
        public void ClearConditionalFormats(int row, int column)
        {
            (styleModel as DefaultSheetStyleModel)?.ClearConditionalFormats(row, column);
        }

        public void SetConditionalFormat(int row, int column, ConditionalFormat format)
        {
            (styleModel as DefaultSheetStyleModel)?.AddConditionalFormat(row, column, format);
        }

        internal CellRange GetSpan(int row, int column)
        {
            return spans.FirstOrDefault(s => s.Row == row && s.Column == column);
        }

        internal void SetSpan(int row, int column, int rowCount, int columnCount)
        {
            spans.RemoveAll(s => s.Row == row && s.Column == column);
            if (rowCount > 1 || columnCount > 1)
                spans.Add(new CellRange(row, column, rowCount, columnCount));
        }

        /// <summary>The style that shows in a cell: the cell's own, else its row's, else its column's.</summary>
        internal StyleInfo GetEffectiveStyle(int row, int column)
        {
            DefaultSheetStyleModel m = styleModel as DefaultSheetStyleModel;
            if (m == null)
                return styleModel.GetDirectInfo(row, column, null);
            if (m.HasDirectInfo(row, column)) return m.GetDirectInfo(row, column, null);
            if (m.HasDirectInfo(row, -1)) return m.GetDirectInfo(row, -1, null);
            return m.GetDirectInfo(-1, column, null);
        }

        internal void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new SheetViewPropertyChangeEventArgs(name));
            owner?.Invalidate();
        }

        public override string ToString()
        {
            return sheetName;
        }
    }

    public class SheetViewCollection : IEnumerable
    {
        private readonly FpSpread owner;
        private readonly List<SheetView> list = new List<SheetView>();

        internal SheetViewCollection(FpSpread owner)
        {
            this.owner = owner;
        }

        public event CollectionChangeEventHandler Changed;

        /// <summary>True while the collection is emptied internally, on Clear.</summary>
        public bool ClearInnerListOnly { get; private set; }

        public SheetView this[int index] { get { return list[index]; } }

        public int Count
        {
            get { return list.Count; }
            set
            {
                while (list.Count > value)
                    RemoveAt(list.Count - 1);
                while (list.Count < value)
                    Add(new SheetView(NewName()));
            }
        }

        private string NewName()
        {
            int n = list.Count + 1;
            while (Find("Sheet" + n) != null) n++;
            return "Sheet" + n;
        }

        public int Add(SheetView sheet)
        {
            sheet.owner = owner;
            list.Add(sheet);
            Changed?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, sheet));
            owner.OnSheetsChanged();
            return list.Count - 1;
        }

        public void RemoveAt(int index)
        {
            SheetView sheet = list[index];
            list.RemoveAt(index);
            sheet.owner = null;
            Changed?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, sheet));
            owner.OnSheetsChanged();
        }

        public void Clear()
        {
            ClearInnerListOnly = true;
            try
            {
                list.Clear();
                Changed?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
                owner.OnSheetsChanged();
            }
            finally
            {
                ClearInnerListOnly = false;
            }
        }

        public SheetView Find(string name)
        {
            return list.FirstOrDefault(s => string.Equals(s.SheetName, name, StringComparison.OrdinalIgnoreCase));
        }

        public int IndexOf(SheetView sheet)
        {
            return list.IndexOf(sheet);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Cells
    {
        private readonly SheetView sheet;
        internal Cells(SheetView sheet) { this.sheet = sheet; }
        public Cell this[int row, int column] { get { return new Cell(sheet, row, column, row, column); } }
        public Cell this[int row, int column, int row2, int column2] { get { return new Cell(sheet, row, column, row2, column2); } }
    }

    public class Columns
    {
        private readonly SheetView sheet;
        internal Columns(SheetView sheet) { this.sheet = sheet; }
        public Column this[int index] { get { return new Column(sheet, index, index); } }
        public Column this[int first, int last] { get { return new Column(sheet, first, last); } }
    }

    public class Rows
    {
        private readonly SheetView sheet;
        internal Rows(SheetView sheet) { this.sheet = sheet; }
        public Row this[int index] { get { return new Row(sheet, index, index); } }
        public Row this[int first, int last] { get { return new Row(sheet, first, last); } }
    }

    /// <summary>Base of Cell, Row and Column: a block whose style setters reach every member.</summary>
    public abstract class StyledRange
    {
        internal readonly SheetView sheet;
        internal readonly int row, column, row2, column2;

        internal StyledRange(SheetView sheet, int row, int column, int row2, int column2)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.row2 = row2;
            this.column2 = column2;
        }

        internal IEnumerable<Tuple<int, int>> Keys()
        {
            for (int r = row; r <= row2; r++)
                for (int c = column; c <= column2; c++)
                    yield return Tuple.Create(r, c);
        }

        internal StyleInfo Style { get { return sheet.styleModel.GetDirectInfo(row, column, null); } }

        internal void SetStyle(Action<StyleInfo> change)
        {
            foreach (var k in Keys())
            {
                StyleInfo s = sheet.styleModel.GetDirectInfo(k.Item1, k.Item2, null);
                change(s);
                sheet.styleModel.SetDirectInfo(k.Item1, k.Item2, s);
            }
            sheet.owner?.Invalidate();
        }

        public Color BackColor
        {
            get { return Style.BackColor; }
            set { SetStyle(s => s.BackColor = value); }
        }

        public Color ForeColor
        {
            get { return Style.ForeColor; }
            set { SetStyle(s => s.ForeColor = value); }
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ICellType CellType
        {
            get { return Style.CellType; }
            set { SetStyle(s => s.CellType = value); }
        }
    }

    public class Cell : StyledRange
    {
        internal Cell(SheetView sheet, int row, int column, int row2, int column2) : base(sheet, row, column, row2, column2) { }

        [TypeConverter(typeof(StringConverter))]
        public object Value
        {
            get { return sheet.dataModel.GetValue(row, column); }
            set
            {
                foreach (var k in Keys())
                    sheet.dataModel.SetValue(k.Item1, k.Item2, value);
                sheet.owner?.Invalidate();
            }
        }

        public string Text
        {
            get { return Convert.ToString(Value); }
            set { Value = value; }
        }

        public int RowSpan
        {
            get { return sheet.GetSpan(row, column)?.RowCount ?? 1; }
            set { sheet.SetSpan(row, column, value, ColumnSpan); }
        }

        public int ColumnSpan
        {
            get { return sheet.GetSpan(row, column)?.ColumnCount ?? 1; }
            set { sheet.SetSpan(row, column, RowSpan, value); }
        }

        private Cell GetCellWrapper(object owner)
        {
            return new Cell(sheet, row, column, row2, column2);
        }
    }

    public class Column : StyledRange
    {
        internal Column(SheetView sheet, int first, int last) : base(sheet, -1, first, -1, last) { }

        private IEnumerable<AxisInfo> Infos()
        {
            for (int c = column; c <= column2; c++)
                yield return sheet.Axis(sheet.columnInfo, c, true);
        }

        public string Label
        {
            get { return sheet.Axis(sheet.columnInfo, column, false).Label ?? string.Empty; }
            set { foreach (AxisInfo i in Infos()) i.Label = value; }
        }

        public float Width
        {
            get { return sheet.GetColumnWidth(column); }
            set { for (int c = column; c <= column2; c++) sheet.SetColumnWidth(c, value); }
        }

        public bool Visible
        {
            get { return sheet.Axis(sheet.columnInfo, column, false).Visible; }
            set { foreach (AxisInfo i in Infos()) i.Visible = value; sheet.owner?.Invalidate(); }
        }

        public bool AllowAutoSort { get; set; }

        private Column GetColumnWrapper()
        {
            return new Column(sheet, column, column2);
        }
    }

    public class Row : StyledRange
    {
        internal Row(SheetView sheet, int first, int last) : base(sheet, first, -1, last, -1) { }

        private IEnumerable<AxisInfo> Infos()
        {
            for (int r = row; r <= row2; r++)
                yield return sheet.Axis(sheet.rowInfo, r, true);
        }

        public string Label
        {
            get { return sheet.Axis(sheet.rowInfo, row, false).Label ?? string.Empty; }
            set { foreach (AxisInfo i in Infos()) i.Label = value; }
        }

        public float Height
        {
            get { return sheet.GetRowHeight(row); }
            set { for (int r = row; r <= row2; r++) sheet.SetRowHeight(r, value); }
        }

        public bool Visible
        {
            get { return sheet.Axis(sheet.rowInfo, row, false).Visible; }
            set { foreach (AxisInfo i in Infos()) i.Visible = value; sheet.owner?.Invalidate(); }
        }

        private Row GetRowWrapper()
        {
            return new Row(sheet, row, row2);
        }
    }
}
