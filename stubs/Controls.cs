// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: shapes, charts, cell types, context menus, dialogs and DPI helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace FarPoint.Win.DPISupporting
{
    public static class DPIUtils
    {
        /// <summary>
        /// This stub always reports a scale of 1, so nothing grows on high-DPI screens, unlike the
        /// library, which reports the screen's DPI scale.
        /// </summary>
        public static float ScaleFactor { get { return 1f; } }

        public static System.Drawing.Icon GetIcon(Assembly assembly, string resourceName, int size)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
                return new System.Drawing.Icon(stream, size, size);
        }

        /// <summary>
        /// scaleFactor is ignored here, and the image keeps the size it was stored at, unlike the
        /// library, which sizes it by the factor.
        /// </summary>
        public static Image GetImage(Assembly assembly, string resourceName, float scaleFactor)
        {
            var stream = assembly.GetManifestResourceStream(resourceName);
            return stream == null ? null : Image.FromStream(stream);
        }
    }
}

namespace FarPoint.Win.Spread.DrawingSpace
{
    /// <summary>A windowless shape on a sheet.</summary>
    [Serializable]
    public class PSShape
    {
        public string Name { get; set; }
        public bool Locked { get; set; }
        [field: NonSerialized] public event MouseEventHandler MouseDown;
    }

    /// <summary>The note a data validation shows.</summary>
    public class DataValidationNote : PSShape { }
}

namespace FarPoint.Win.Spread.Chart
{
    [Serializable]
    public class SpreadChart : DrawingSpace.PSShape
    {
        [NonSerialized] private ContextMenuStrip contextMenu;
        public ContextMenuStrip ContextMenuStrip { get { return contextMenu; } set { contextMenu = value; } }

        /// <summary>Opens the chart's designer, a plain form.</summary>
        public void ShowChartDesigner()
        {
            // This stub only opens an empty form titled with the chart's name. The library opens
            // its chart designer, where the chart can be edited.
            using (var f = new Form { Text = "Chart Designer - " + Name, Name = "ChartDesigner" })
                f.ShowDialog();
        }
    }

    public class SpreadChartContextMenuStrip : Controls.ContextMenuStripEx { }
}

namespace FarPoint.Win.Spread.Controls
{
    public class ContextMenuStripEx : ContextMenuStrip
    {
        public ToolStripMenuItem AddTallMenuItem(string text, Image image, EventHandler onClick, string name, ToolStripMenuItem parent)
        {
            var item = new ToolStripMenuItem(text, image, onClick, name);
            parent.DropDownItems.Add(item);
            return item;
        }
    }
}

namespace FarPoint.Win.Spread.CellType
{
    public interface ICellType { }

    [Serializable] public class GeneralCellType : ICellType { }
    [Serializable] public class TextCellType : ICellType { }
    [Serializable] public class NumberCellType : ICellType { }
    [Serializable] public class CheckBoxCellType : ICellType { }
}

namespace FarPoint.Win.Spread
{
    /// <summary>The context menu the control builds per right click.</summary>
    public class SpreadContextMenuStrip : Controls.ContextMenuStripEx
    {
        private static readonly string[] CellTypeNames = { "GeneralCellType", "TextCellType", "NumberCellType", "CheckBoxCellType", "ButtonCellType", "GcTextBoxCellType" };

        /// <summary>Replaces the items with the library's items for a menu type (none for tabs and shapes).</summary>
        public void GenerateMenuItems(FpSpread spread, ContextMenuType type, bool designer)
        {
            Items.Clear();
            if (type == ContextMenuType.Chart)
            {
                Items.Add(new ToolStripMenuItem("Format Chart...", null, null, "FormatChart"));
                return;
            }
            if (type == ContextMenuType.SheetTab || type == ContextMenuType.Shape)
                return;
            foreach (string name in new[] { "Delete", "DefineName", "Header", "Footer" })
                Items.Add(new ToolStripMenuItem(name, null, null, name));
            var cellTypes = new ToolStripMenuItem("Cell Types", null, null, "ContextMenu.CellTypes");
            foreach (string name in CellTypeNames)
                cellTypes.DropDownItems.Add(new ToolStripMenuItem(name, null, null, name));
            cellTypes.DropDownItems.Add(new ToolStripMenuItem("Clear", null, null, "Clear"));
            // Clicks in this strip's own submenu reach its ItemClicked.
            cellTypes.DropDownItemClicked += (s, e) => OnItemClicked(e);
            Items.Add(cellTypes);
        }
    }

    public partial class ConditionalFormat
    {
        /// <summary>Asks for the rule's values and, on OK, stores the rule on every cell of the ranges.</summary>
        public static void ShowConditionalFormatDialog(Form owner, FpSpread spread, ComparisonOperator op, params CellRange[] ranges)
        {
            int count = op == ComparisonOperator.Between || op == ComparisonOperator.NotBetween ? 2
                : op == ComparisonOperator.IsTrue || op == ComparisonOperator.IsFalse || op == ComparisonOperator.IsEmpty ? 0 : 1;
            using (var f = new Form { Name = "ConditionalFormatDialog", Text = op.ToString(), ClientSize = new Size(260, 110), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var boxes = new TextBox[count];
                for (int i = 0; i < count; i++)
                    f.Controls.Add(boxes[i] = new TextBox { Name = "value" + (i + 1), Bounds = new Rectangle(10, 10 + 30 * i, 240, 20) });
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(90, 75, 75, 25) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(175, 75, 75, 25) };
                f.Controls.AddRange(new Control[] { ok, cancel });
                f.AcceptButton = ok;
                f.CancelButton = cancel;
                if (f.ShowDialog(owner) != DialogResult.OK)
                    return;
                // -1 stands for a whole row or column, as the style model keeps it.
                Func<int, int, IEnumerable<int>> indexes = (start, n) => start == -1 ? new[] { -1 } : Enumerable.Range(start, n);
                foreach (CellRange r in ranges)
                    foreach (int row in indexes(r.Row, r.RowCount))
                        foreach (int column in indexes(r.Column, r.ColumnCount))
                            spread.ActiveSheet.SetConditionalFormat(row, column, new ConditionalFormat { Operator = op, Value1 = count > 0 ? boxes[0].Text : null, Value2 = count > 1 ? boxes[1].Text : null });
                spread.AsWorkbook().WorkbookSet.UIManager.OnStateChanged(new GrapeCity.Spreadsheet.UI.CellStateEventArgs { DataChanged = true });
            }
        }
    }
}
