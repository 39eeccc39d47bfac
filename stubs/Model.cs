// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: the sheet models (values, styles, selections) and data binding.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    /// <summary>The direct formatting of a cell, row or column.</summary>
    [Serializable]
    public class StyleInfo
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public ICellType CellType { get; set; }

        internal bool IsEmpty
        {
            get { return BackColor.IsEmpty && ForeColor.IsEmpty && CellType == null; }
        }

        internal StyleInfo Clone()
        {
            return (StyleInfo)MemberwiseClone();
        }
    }

    /// <summary>An old-style conditional format kept on a cell.</summary>
    [Serializable]
    public partial class ConditionalFormat
    {
        public ComparisonOperator Operator { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
    }
}

namespace FarPoint.Win.Spread.Model
{
    public interface ISheetDataModel
    {
        int RowCount { get; set; }
        int ColumnCount { get; set; }
        object GetValue(int row, int column);
        void SetValue(int row, int column, object value);
    }

    public interface IGroupSupport
    {
        ISheetDataModel TargetModel { get; }
    }

    public interface IDataSourceSupport
    {
        bool AutoGenerateColumns { get; set; }
        bool IsColumnBound(int column);
        string GetDataColumnName(int column);
        void SetModelDataColumn(int column, string name);
        int GetDataColumnFromModelColumn(int column);
    }

    public interface ISheetStyleModel
    {
        StyleInfo GetDirectInfo(int row, int column, StyleInfo info);
        void SetDirectInfo(int row, int column, StyleInfo info);
    }

    public interface ISheetSelectionModel
    {
        bool IsSelected(int row, int column);
    }

    internal static class Key
    {
        public static long Of(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }

        public static int Row(long key) { return (int)(key >> 32); }
        public static int Column(long key) { return (int)(key & 0xffffffff); }
    }

    [Serializable]
    public abstract class BaseSheetDataModel : ISheetDataModel
    {
        public abstract int RowCount { get; set; }
        public abstract int ColumnCount { get; set; }
        public abstract object GetValue(int row, int column);
        public abstract void SetValue(int row, int column, object value);
    }

    /// <summary>Values by cell, or the rows of a bound DataTable.</summary>
    [Serializable]
    public class DefaultSheetDataModel : BaseSheetDataModel, IDataSourceSupport
    {
        private Dictionary<long, object> values = new Dictionary<long, object>();
        private int rowCount;
        private int columnCount;
        [NonSerialized] private object dataSource;
        private string dataMember;
        private List<string> fields = new List<string>();
        private bool autoGenerateColumns = true;

        public DefaultSheetDataModel() { }

        public DefaultSheetDataModel(int rowCount, int columnCount)
        {
            this.rowCount = rowCount;
            this.columnCount = columnCount;
        }

        public override int RowCount { get { return rowCount; } set { rowCount = Math.Max(0, value); } }
        public override int ColumnCount { get { return columnCount; } set { columnCount = Math.Max(0, value); } }

        public bool AutoGenerateColumns
        {
            get { return autoGenerateColumns; }
            set { autoGenerateColumns = value; }
        }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                if (value == null && dataSource != null)
                    CaptureBoundValues();
                dataSource = value;
                DataTable table = GetDataTable();
                if (table != null && autoGenerateColumns)
                    fields = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                if (table != null)
                {
                    rowCount = table.Rows.Count;
                    columnCount = fields.Count;
                }
            }
        }

        public string DataMember
        {
            get { return dataMember; }
            set { dataMember = value; }
        }

        /// <summary>The bound table: a DataTable, a DataSet's member (or first) table, or a BindingSource's table.</summary>
        public DataTable GetDataTable()
        {
            object source = dataSource;
            if (source is BindingSource bs)
                return (bs.List as DataView)?.Table;
            if (source is DataSet ds)
                return string.IsNullOrEmpty(dataMember) ? (ds.Tables.Count > 0 ? ds.Tables[0] : null) : ds.Tables[dataMember];
            if (source is DataView dv)
                return dv.Table;
            return source as DataTable;
        }

        public bool IsColumnBound(int column)
        {
            DataTable table = GetDataTable();
            return table != null && column >= 0 && column < fields.Count && fields[column] != null && table.Columns.Contains(fields[column]);
        }

        public string GetDataColumnName(int column)
        {
            return column >= 0 && column < fields.Count ? fields[column] : null;
        }

        public void SetModelDataColumn(int column, string name)
        {
            while (fields.Count <= column)
                fields.Add(null);
            fields[column] = name;
        }

        public int GetDataColumnFromModelColumn(int column)
        {
            DataTable table = GetDataTable();
            return IsColumnBound(column) ? table.Columns.IndexOf(fields[column]) : -1;
        }

        public override object GetValue(int row, int column)
        {
            DataTable table = GetDataTable();
            if (table != null && IsColumnBound(column))
            {
                if (row < 0 || row >= table.Rows.Count)
                    return null;
                object v = table.Rows[row][fields[column]];
                return v == DBNull.Value ? null : v;
            }
            object value;
            return values.TryGetValue(Key.Of(row, column), out value) ? value : null;
        }

        public override void SetValue(int row, int column, object value)
        {
            DataTable table = GetDataTable();
            if (table != null && IsColumnBound(column) && row >= 0 && row < table.Rows.Count)
            {
                table.Rows[row][fields[column]] = value ?? DBNull.Value;
                return;
            }
            if (value == null)
                values.Remove(Key.Of(row, column));
            else
                values[Key.Of(row, column)] = value;
        }

        private void CaptureBoundValues()
        {
            DataTable table = GetDataTable();
            if (table == null)
                return;
            for (int c = 0; c < fields.Count; c++)
                if (IsColumnBound(c))
                    for (int r = 0; r < table.Rows.Count; r++)
                    {
                        object v = table.Rows[r][fields[c]];
                        values[Key.Of(r, c)] = v == DBNull.Value ? null : v;
                    }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            CaptureBoundValues();
        }
    }

    /// <summary>A grouping view over another data model.</summary>
    [Serializable]
    public class GroupDataModel : BaseSheetDataModel, IGroupSupport
    {
        private readonly ISheetDataModel target;

        public GroupDataModel(ISheetDataModel target)
        {
            this.target = target;
        }

        public ISheetDataModel TargetModel { get { return target; } }
        public override int RowCount { get { return target.RowCount; } set { target.RowCount = value; } }
        public override int ColumnCount { get { return target.ColumnCount; } set { target.ColumnCount = value; } }
        /// <summary>
        /// This stub passes every read and write straight to the target model at the same row and
        /// column, so rows are never grouped or reordered here. The library's GroupDataModel, in
        /// contrast, presents its rows in their grouped arrangement.
        /// </summary>
        public override object GetValue(int row, int column) { return target.GetValue(row, column); }
        public override void SetValue(int row, int column, object value) { target.SetValue(row, column, value); }
    }

    /// <summary>Direct styles by cell (row or column -1 for a whole column or row) and old conditional formats.</summary>
    [Serializable]
    public class DefaultSheetStyleModel : ISheetStyleModel
    {
        private Dictionary<long, StyleInfo> styles = new Dictionary<long, StyleInfo>();
        private Dictionary<long, List<ConditionalFormat>> conditionalFormats = new Dictionary<long, List<ConditionalFormat>>();

        public StyleInfo GetDirectInfo(int row, int column, StyleInfo info)
        {
            StyleInfo stored;
            return styles.TryGetValue(Key.Of(row, column), out stored) ? stored.Clone() : (info ?? new StyleInfo());
        }

        public void SetDirectInfo(int row, int column, StyleInfo info)
        {
            if (info == null || info.IsEmpty)
                styles.Remove(Key.Of(row, column));
            else
                styles[Key.Of(row, column)] = info.Clone();
        }

        internal bool HasDirectInfo(int row, int column)
        {
            return styles.ContainsKey(Key.Of(row, column));
        }

        public bool HaveOldConditionalFormat()
        {
            return conditionalFormats.Values.Any(l => l.Count > 0);
        }

        internal void AddConditionalFormat(int row, int column, ConditionalFormat format)
        {
            long key = Key.Of(row, column);
            if (!conditionalFormats.ContainsKey(key))
                conditionalFormats[key] = new List<ConditionalFormat>();
            conditionalFormats[key].Add(format);
        }

        /// <summary>Clears the formats of a cell (-1 for the row or column clears a whole column or row, both -1 the sheet) and returns those it removed.</summary>
        internal Dictionary<long, List<ConditionalFormat>> ClearConditionalFormats(int row, int column)
        {
            var removed = conditionalFormats.Where(p => (row == -1 || Key.Row(p.Key) == row) && (column == -1 || Key.Column(p.Key) == column))
                .ToDictionary(p => p.Key, p => p.Value);
            foreach (long key in removed.Keys)
                conditionalFormats.Remove(key);
            return removed;
        }

        /// <summary>Puts back the formats of the cells that a clear removed.</summary>
        internal void RestoreConditionalFormats(Dictionary<long, List<ConditionalFormat>> saved)
        {
            foreach (var cell in saved)
                conditionalFormats[cell.Key] = cell.Value;
        }
    }

    /// <summary>The selected ranges of a sheet.</summary>
    [Serializable]
    public class DefaultSheetSelectionModel : ISheetSelectionModel
    {
        internal readonly List<CellRange> Ranges = new List<CellRange>();

        public bool IsSelected(int row, int column)
        {
            foreach (CellRange r in Ranges)
            {
                if (row == -1 && column == -1)
                {
                    if (r.Row == -1 && r.Column == -1)
                        return true;
                }
                else if (row == -1)
                {
                    if (r.Row == -1 && (r.Column == -1 || (column >= r.Column && column < r.Column + r.ColumnCount)))
                        return true;
                }
                else if (column == -1)
                {
                    if (r.Column == -1 && (r.Row == -1 || (row >= r.Row && row < r.Row + r.RowCount)))
                        return true;
                }
                else if (r.Contains(row, column))
                    return true;
            }
            return false;
        }
    }

    public class TableChangedEventArgs : EventArgs { }
    public delegate void TableChangedEventHandler(object sender, TableChangedEventArgs e);
}
