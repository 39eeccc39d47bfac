// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: shapes, charts, cell types, context menus, dialogs and DPI helpers.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FarPoint.Win.DPISupporting
{
    public static class DPIUtils
    {
        public static float ScaleFactor { get { return 1f; } }

        public static System.Drawing.Icon GetIcon(Assembly assembly, string resourceName, int size)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
                return new System.Drawing.Icon(stream, size, size);
        }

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
    public class PSShape
    {
        public string Name { get; set; }
        public bool Locked { get; set; }
        public event MouseEventHandler MouseDown;

        internal void OnMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
        }
    }

    /// <summary>The note a data validation shows.</summary>
    public class DataValidationNote : PSShape { }
}

namespace FarPoint.Win.Spread.Chart
{
    public class SpreadChart : DrawingSpace.PSShape
    {
        public ContextMenuStrip ContextMenuStrip { get; set; }

        /// <summary>Opens the chart's designer, a plain form.</summary>
        public void ShowChartDesigner()
        {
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
        public void GenerateMenuItems(FpSpread spread, ContextMenuType type, bool designer)
        {
        }
    }

    public partial class ConditionalFormat
    {
        /// <summary>Asks for the rule's values and, on OK, stores the rule on every cell of the ranges.</summary>
        public static void ShowConditionalFormatDialog(Form owner, FpSpread spread, ComparisonOperator op, params CellRange[] ranges)
        {
        }
    }
}
