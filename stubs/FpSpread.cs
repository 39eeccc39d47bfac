// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: the control. It paints the active sheet as a plain grid, selects on left clicks
// and raises BeforeRightClick before showing its context menu.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using FarPoint.Excel;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.UndoRedo;

namespace FarPoint.Win.Spread
{
    public interface IFeatures
    {
        bool AutoCreateCalculatedTableColumns { get; set; }
        bool AutoCreateHyperlink { get; set; }
        bool AutoExpandTable { get; set; }
        bool EnhancedShapeEngine { get; set; }
        bool ExcelCompatibleKeyboardShortcuts { get; set; }
        bool ExcelCompatiblePrinting { get; set; }
        bool RichClipboard { get; set; }
        bool RichText { get; set; }
        RichTextEditMode RichTextEdit { get; set; }
    }

    public class SpreadFeatures : IFeatures
    {
        public bool AutoCreateCalculatedTableColumns { get; set; }
        public bool AutoCreateHyperlink { get; set; }
        public bool AutoExpandTable { get; set; }
        public bool EnhancedShapeEngine { get; set; }
        public bool ExcelCompatibleKeyboardShortcuts { get; set; }
        public bool ExcelCompatiblePrinting { get; set; }
        public bool RichClipboard { get; set; }
        public bool RichText { get; set; }
        public RichTextEditMode RichTextEdit { get; set; }
        public override string ToString() { return string.Empty; }
    }

    public class CustomFillSeriesList : List<string[]>
    {
        public void Reset() { Clear(); }
    }

    /// <summary>What Save and Open move through a stream.</summary>
    [Serializable]
    internal class SpreadDocument
    {
        public LegacyBehaviors LegacyBehaviors;
        public List<SheetView> Sheets;
        public int ActiveSheetIndex;
    }

    public class FpSpread : Control
    {
        internal const int RowHeaderWidth = 40;
        internal const int ColumnHeaderHeight = 20;
        internal const int TabStripHeight = 20;

        private readonly SheetViewCollection sheets;
        private readonly SpreadView rootView;
        private readonly GrapeCity.Spreadsheet.Workbook workbook;
        private int activeSheetIndex;
        private object activeWindowlessObject;
        private ContextMenuStrip contextMenu;
        private LegacyBehaviors legacyBehaviors;
        internal int ViewportCount = 1;

        public FpSpread(LegacyBehaviors legacyBehaviors)
        {
            this.legacyBehaviors = legacyBehaviors;
            sheets = new SheetViewCollection(this);
            rootView = new SpreadView(this);
            workbook = new GrapeCity.Spreadsheet.Workbook(this);
            UndoManager = new UndoManager(this);
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        public event CellClickEventHandler CellClick;
        public event EnterCellEventHandler EnterCell;
        public event SelectionChangedEventHandler SelectionChanged;
        public event SelectionChangingEventHandler SelectionChanging;
        public event EventHandler ActiveSheetChanged;
        public event EventHandler<BeforeRightClickEventArgs> BeforeRightClick;
        public event EventHandler ShapeActivated;
        public event EventHandler ShapeDeactivated;
        public event EventHandler EditModeOn;
        public event EventHandler EditModeOff;
        public event ColumnWidthChangedEventHandler ColumnWidthChanged;
        public event RowHeightChangedEventHandler RowHeightChanged;
        public event ColumnViewportWidthChangedEventHandler ColumnViewportWidthChanged;
        public event RowViewportHeightChangedEventHandler RowViewportHeightChanged;
        public event CustomNameEventHandle CustomNameChanged;
        public event TableChangedEventHandler TableChanged;
        public event AutoFilteredColumnEventHandler AutoFilteredColumn;

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IFeatures Features { get; } = new SpreadFeatures();

        public LegacyBehaviors LegacyBehaviors
        {
            get { return legacyBehaviors; }
            set { legacyBehaviors = value; }
        }

        [Browsable(false)]
        public DesignerBehaviors DesignerBehaviors { get; set; }
        public ScaleMode SpreadScaleMode { get; set; }
        public string MessageBoxCaption { get; set; }
        public bool AllowUndo { get; set; } = true;

        [Browsable(false)]
        public UndoManager UndoManager { get; }

        [Browsable(false)]
        public CustomFillSeriesList CustomFillSeriesList { get; } = new CustomFillSeriesList();

        [Browsable(false)]
        public SheetViewCollection Sheets { get { return sheets; } }

        [Browsable(false)]
        public SheetView ActiveSheet
        {
            get { return activeSheetIndex >= 0 && activeSheetIndex < sheets.Count ? sheets[activeSheetIndex] : null; }
            set { ActiveSheetIndex = sheets.IndexOf(value); }
        }

        public int ActiveSheetIndex
        {
            get { return activeSheetIndex; }
            set
            {
                if (activeSheetIndex == value)
                    return;
                activeSheetIndex = value;
                ActiveSheetChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        /// <summary>The active shape or chart, or null; changes raise ShapeActivated or ShapeDeactivated.</summary>
        [Browsable(false)]
        public object ActiveWindowlessObject
        {
            get { return activeWindowlessObject; }
            set
            {
                if (activeWindowlessObject == value)
                    return;
                activeWindowlessObject = value;
                if (value != null)
                    ShapeActivated?.Invoke(this, EventArgs.Empty);
                else
                    ShapeDeactivated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Kept here rather than on Control, so the menu shows only through BeforeRightClick.</summary>
        [Browsable(false)]
        public new ContextMenuStrip ContextMenuStrip
        {
            get { return contextMenu; }
            set { contextMenu = value; }
        }

        public GrapeCity.Spreadsheet.IWorkbook AsWorkbook()
        {
            return workbook;
        }

        public SpreadView GetRootWorkbook()
        {
            return rootView;
        }

        /// <summary>
        /// The index, select and raiseEvents arguments are ignored in this stub. The new sheet is
        /// always appended and the active sheet stays as it was, unlike the library, which inserts
        /// the sheet at index.
        /// </summary>
        public SheetView AddNewSheetView(int index, string name, int rowCount, int columnCount, bool select, bool raiseEvents)
        {
            sheets.Count = sheets.Count + 1;
            SheetView sheet = sheets[sheets.Count - 1];
            if (name != null) sheet.SheetName = name;
            if (rowCount >= 0) sheet.RowCount = rowCount;
            if (columnCount >= 0) sheet.ColumnCount = columnCount;
            return sheet;
        }

        /// <summary>Back to one empty sheet with an empty undo history.</summary>
        public void Reset()
        {
            sheets.Clear();
            sheets.Count = 1;
            activeSheetIndex = 0;
            activeWindowlessObject = null;
            UndoManager.Clear();
            workbook.Name = GrapeCity.Spreadsheet.Workbook.DefaultName;
            Invalidate();
        }

        /// <summary>
        /// Both do nothing in this stub, which has no edit mode. In the library, StopCellEditing
        /// ends the cell edit and keeps the typed text, and CancelEditing ends it and drops the
        /// text.
        /// </summary>
        public void StopCellEditing() { }
        public void CancelEditing() { }

        /// <summary>
        /// The indexes are ignored and the count falls straight back to one. In the library, only
        /// the viewport at those indexes is removed.
        /// </summary>
        public void RemoveViewport(int rowViewportIndex, int columnViewportIndex)
        {
            ViewportCount = 1;
        }

        // Save and open: one binary format for both the native and the Excel calls.

        public void Save(Stream stream, bool dataOnly)
        {
            // This stub writes a BinaryFormatter graph of its own document class and ignores
            // dataOnly. The library saves its XML format instead.
            var doc = new SpreadDocument { LegacyBehaviors = legacyBehaviors, Sheets = sheets.Cast<SheetView>().ToList(), ActiveSheetIndex = activeSheetIndex };
            new BinaryFormatter().Serialize(stream, doc);
        }

        /// <summary>
        /// keepSettings is ignored. The stream must hold what Save wrote, since this stub reads no
        /// other format.
        /// </summary>
        public void Open(Stream stream, bool keepSettings)
        {
            var doc = (SpreadDocument)new BinaryFormatter().Deserialize(stream);
            legacyBehaviors = doc.LegacyBehaviors;
            activeWindowlessObject = null;
            sheets.Clear();
            foreach (SheetView sheet in doc.Sheets)
                sheets.Add(sheet);
            activeSheetIndex = -1;
            ActiveSheetIndex = Math.Min(doc.ActiveSheetIndex, sheets.Count - 1);
        }

        /// <summary>
        /// The flags are ignored, and this stub writes the same binary document as Save. The
        /// library writes an Excel file.
        /// </summary>
        public void SaveExcel(Stream stream, ExcelSaveFlags flags)
        {
            Save(stream, false);
        }

        /// <summary>
        /// This stub reads only what Save or SaveExcel wrote and always returns true, unlike the
        /// library, which reads Excel files.
        /// </summary>
        public bool OpenExcel(Stream stream, ExcelOpenFlags flags)
        {
            Open(stream, false);
            return true;
        }

        /// <summary>Prints a sheet (-1 for all); sheets set to PrintToPdf go to their PDF file.</summary>
        public void PrintSheet(int sheetIndex, bool showDialog)
        {
            // This stub sends nothing to a printer and ignores showDialog. It only writes visible
            // sheets that have PrintToPdf set, one PDF file for each distinct PdfFileName, and
            // skips every other sheet, which the library would print.
            var pdfSheets = Enumerable.Range(0, sheets.Count).Where(i => sheetIndex == -1 || i == sheetIndex)
                .Select(i => sheets[i]).Where(s => s.Visible && s.PrintInfo.PrintToPdf).ToList();
            foreach (var group in pdfSheets.GroupBy(s => s.PrintInfo.PdfFileName))
                File.WriteAllBytes(group.Key, PdfWriter.Write(group.ToList()));
        }

        // Notifications from the sheets

        internal void OnSheetsChanged()
        {
            if (activeSheetIndex >= sheets.Count)
                activeSheetIndex = sheets.Count - 1;
            if (activeSheetIndex < 0 && sheets.Count > 0)
                activeSheetIndex = 0;
            Invalidate();
        }

        internal void OnColumnWidthChanged(int column)
        {
            ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(column));
            Invalidate();
        }

        internal void OnRowHeightChanged(int row)
        {
            RowHeightChanged?.Invoke(this, new RowHeightChangedEventArgs(row));
            Invalidate();
        }

        /// <summary>Replaces the active sheet's selection, moves the active cell and raises the selection events.</summary>
        internal void SelectRange(CellRange range, int activeRow, int activeColumn)
        {
            SheetView sheet = ActiveSheet;
            SelectionChanging?.Invoke(this, new SelectionChangingEventArgs(rootView, range, activeRow, activeColumn));
            sheet.ClearSelection();
            sheet.AddSelection(range.Row, range.Column, range.RowCount, range.ColumnCount);
            sheet.SetActiveCell(activeRow, activeColumn);
            EnterCell?.Invoke(this, new EnterCellEventArgs(rootView, activeRow, activeColumn));
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(rootView, range));
            workbook.WorkbookSet.UIManager.OnStateChanged(new GrapeCity.Spreadsheet.UI.CellStateEventArgs());
            Invalidate();
        }

        // Layout

        private enum Part { None, Corner, ColumnHeader, RowHeader, Cell, Tab }

        private IEnumerable<Tuple<int, Rectangle>> VisibleColumns(SheetView sheet)
        {
            int x = RowHeaderWidth;
            for (int c = 0; c < sheet.ColumnCount && x < Width; c++)
            {
                if (!sheet.Columns[c].Visible) continue;
                int w = (int)sheet.GetColumnWidth(c);
                yield return Tuple.Create(c, new Rectangle(x, 0, w, 0));
                x += w;
            }
        }

        private IEnumerable<Tuple<int, Rectangle>> VisibleRows(SheetView sheet)
        {
            int y = ColumnHeaderHeight;
            for (int r = 0; r < sheet.RowCount && y < Height - TabStripHeight; r++)
            {
                if (!sheet.Rows[r].Visible) continue;
                int h = (int)sheet.GetRowHeight(r);
                yield return Tuple.Create(r, new Rectangle(0, y, 0, h));
                y += h;
            }
        }

        private List<SheetView> TabSheets()
        {
            bool all = (DesignerBehaviors & DesignerBehaviors.ShowHiddenSheets) != 0;
            return sheets.Cast<SheetView>().Where(s => all || s.Visible).ToList();
        }

        private Rectangle TabRectangle(int i)
        {
            return new Rectangle(4 + i * 80, Height - TabStripHeight, 78, TabStripHeight - 1);
        }

        private Part HitTest(Point p, out int row, out int column)
        {
            row = column = -1;
            SheetView sheet = ActiveSheet;
            if (p.Y >= Height - TabStripHeight)
            {
                var tabs = TabSheets();
                for (int i = 0; i < tabs.Count; i++)
                    if (TabRectangle(i).Contains(p)) { row = sheets.IndexOf(tabs[i]); return Part.Tab; }
                return Part.None;
            }
            if (sheet == null) return Part.None;
            foreach (var c in VisibleColumns(sheet))
                if (p.X >= c.Item2.X && p.X < c.Item2.Right) column = c.Item1;
            foreach (var r in VisibleRows(sheet))
                if (p.Y >= r.Item2.Y && p.Y < r.Item2.Y + r.Item2.Height) row = r.Item1;
            bool inRowHeader = p.X < RowHeaderWidth, inColumnHeader = p.Y < ColumnHeaderHeight;
            if (inRowHeader && inColumnHeader) return Part.Corner;
            if (inColumnHeader) return column >= 0 ? Part.ColumnHeader : Part.None;
            if (inRowHeader) return row >= 0 ? Part.RowHeader : Part.None;
            return row >= 0 && column >= 0 ? Part.Cell : Part.None;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int row, column;
            Part part = HitTest(e.Location, out row, out column);
            if (part == Part.Tab)
            {
                ActiveSheetIndex = row;
                if (e.Button == MouseButtons.Right) ShowContextMenu(ContextMenuType.SheetTab, e.Location);
                return;
            }
            if (part == Part.None || ActiveSheet == null)
                return;
            if (e.Button == MouseButtons.Right)
            {
                ContextMenuType type = ActiveWindowlessObject is Chart.SpreadChart || ChartFrameSelected() ? ContextMenuType.Chart
                    : part == Part.Corner ? ContextMenuType.Corner
                    : part == Part.ColumnHeader ? ContextMenuType.ColumnHeader
                    : part == Part.RowHeader ? ContextMenuType.RowHeader : ContextMenuType.Viewport;
                ShowContextMenu(type, e.Location);
                return;
            }
            // Only a single left click selects in this stub. Drag selection and Shift or Ctrl
            // clicks, which the library handles, do nothing more than select the clicked cell or
            // span.
            if (e.Button != MouseButtons.Left)
                return;
            ActiveWindowlessObject = null;
            CellClick?.Invoke(this, new CellClickEventArgs(rootView, row, column, e.Button, part == Part.Corner || part == Part.ColumnHeader, part == Part.Corner || part == Part.RowHeader, false));
            switch (part)
            {
                case Part.Corner: SelectRange(new CellRange(-1, -1, -1, -1), 0, 0); break;
                case Part.ColumnHeader: SelectRange(new CellRange(-1, column, -1, 1), 0, column); break;
                case Part.RowHeader: SelectRange(new CellRange(row, -1, 1, -1), row, 0); break;
                default:
                    CellRange span = ActiveSheet.GetSpan(row, column);
                    SelectRange(span ?? new CellRange(row, column, 1, 1), row, column);
                    break;
            }
        }

        /// <summary>Whether a chart frame is selected on the active sheet under the enhanced shape engine.</summary>
        private bool ChartFrameSelected()
        {
            var worksheet = (GrapeCity.Spreadsheet.Worksheet)ActiveSheet.AsWorksheet();
            return Features.EnhancedShapeEngine && worksheet.IsDrawingObjectAvailable() && worksheet.Drawing.GetProcessingDrawingObjects()
                .Any(o => (o as GrapeCity.Spreadsheet.Drawing.GraphicFrame)?.Type == GrapeCity.Spreadsheet.Drawing.ShapeType.Chart);
        }

        private void ShowContextMenu(ContextMenuType type, Point location)
        {
            var args = new BeforeRightClickEventArgs(type, contextMenu);
            BeforeRightClick?.Invoke(this, args);
            if (!args.Cancel && args.ContextMenuStrip != null && args.ContextMenuStrip.Items.Count > 0)
                args.ContextMenuStrip.Show(this, location);
        }

        internal static string ColumnLetter(int column)
        {
            string s = "";
            for (column++; column > 0; column = (column - 1) / 26)
                s = (char)('A' + (column - 1) % 26) + s;
            return s;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            SheetView sheet = ActiveSheet;
            if (sheet == null) return;
            var columns = VisibleColumns(sheet).ToList();
            var rows = VisibleRows(sheet).ToList();
            using (var grid = new Pen(Color.LightGray))
            using (var header = new SolidBrush(Color.FromArgb(240, 240, 240)))
            using (var selected = new SolidBrush(Color.FromArgb(60, 51, 153, 255)))
            {
                g.FillRectangle(header, 0, 0, Width, ColumnHeaderHeight);
                g.FillRectangle(header, 0, 0, RowHeaderWidth, Height);
                foreach (var c in columns)
                {
                    var rect = new Rectangle(c.Item2.X, 0, c.Item2.Width, ColumnHeaderHeight);
                    g.DrawRectangle(grid, rect);
                    string label = sheet.Columns[c.Item1].Label;
                    TextRenderer.DrawText(g, label.Length > 0 ? label : ColumnLetter(c.Item1), Font, rect, Color.Black);
                }
                foreach (var r in rows)
                {
                    var rect = new Rectangle(0, r.Item2.Y, RowHeaderWidth, r.Item2.Height);
                    g.DrawRectangle(grid, rect);
                    string label = sheet.Rows[r.Item1].Label;
                    TextRenderer.DrawText(g, label.Length > 0 ? label : (r.Item1 + 1).ToString(), Font, rect, Color.Black);
                    foreach (var c in columns)
                    {
                        // Each cell gets its own rectangle, so this stub draws a spanned block as
                        // separate cells, unlike the library, which paints a span as one merged
                        // cell.
                        var cell = new Rectangle(c.Item2.X, r.Item2.Y, c.Item2.Width, r.Item2.Height);
                        StyleInfo style = sheet.GetEffectiveStyle(r.Item1, c.Item1);
                        if (!style.BackColor.IsEmpty)
                            using (var b = new SolidBrush(style.BackColor)) g.FillRectangle(b, cell);
                        if (sheet.IsSelected(r.Item1, c.Item1))
                            g.FillRectangle(selected, cell);
                        g.DrawRectangle(grid, cell);
                        object value = sheet.Models.Data.GetValue(r.Item1, c.Item1);
                        if (value != null)
                            TextRenderer.DrawText(g, value.ToString(), Font, cell, style.ForeColor.IsEmpty ? Color.Black : style.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                        if (r.Item1 == sheet.ActiveRowIndex && c.Item1 == sheet.ActiveColumnIndex)
                            g.DrawRectangle(Pens.DarkGreen, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                    }
                }
                g.FillRectangle(header, 0, Height - TabStripHeight, Width, TabStripHeight);
                var tabs = TabSheets();
                for (int i = 0; i < tabs.Count; i++)
                {
                    Rectangle rect = TabRectangle(i);
                    if (tabs[i] == sheet) g.FillRectangle(Brushes.White, rect);
                    g.DrawRectangle(Pens.Gray, rect);
                    TextRenderer.DrawText(g, tabs[i].SheetName, Font, rect, Color.Black);
                }
            }
        }
    }

    /// <summary>Writes a minimal PDF, one page of plain text per sheet.</summary>
    internal static class PdfWriter
    {
        public static byte[] Write(IList<SheetView> sheets)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            foreach (SheetView sheet in sheets)
            {
                var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL (" + Escape(sheet.SheetName) + ") Tj");
                for (int r = 0; r <= sheet.GetLastNonEmptyRow(NonEmptyItemFlag.Data); r++)
                {
                    var cells = Enumerable.Range(0, sheet.ColumnCount).Select(c => Convert.ToString(sheet.Models.Data.GetValue(r, c)));
                    text.Append(" T* (" + Escape(string.Join("  ", cells).TrimEnd()) + ") Tj");
                }
                text.Append(" ET");
                objects.Add("<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count) + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Escape(string s)
        {
            var ascii = new string(s.Select(ch => ch < 128 ? ch : '?').ToArray());
            return ascii.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }
    }
}
