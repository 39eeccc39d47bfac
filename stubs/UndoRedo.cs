// Plain stand-in for the spreadsheet control library that the designer is built on, written for
// this project: the undo manager and its actions.
using System;
using System.Collections;
using System.Collections.Generic;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread.UndoRedo
{
    public abstract class UndoAction
    {
        public abstract bool PerformUndoAction(object sender);
        public abstract bool Undo(object sender);
    }

    public class UndoRedoEventArgs : EventArgs
    {
        public UndoRedoEventArgs(UndoAction action) { Action = action; }
        public UndoAction Action { get; }
    }

    public delegate void UndoRedoEventHandler(object sender, UndoRedoEventArgs e);

    /// <summary>Done actions in UndoList (newest last), undone ones in RedoList (next to redo last).</summary>
    public class UndoManager
    {
        private readonly FpSpread spread;

        internal UndoManager(FpSpread spread) { this.spread = spread; }

        public event UndoRedoEventHandler ActionComplete;
        public event UndoRedoEventHandler UndoComplete;
        public event UndoRedoEventHandler RedoComplete;

        public ArrayList UndoList { get; } = new ArrayList();
        public ArrayList RedoList { get; } = new ArrayList();

        public bool PerformUndoAction(UndoAction action)
        {
            if (!action.PerformUndoAction(spread))
                return false;
            UndoList.Add(action);
            RedoList.Clear();
            ActionComplete?.Invoke(this, new UndoRedoEventArgs(action));
            spread.Invalidate();
            return true;
        }

        public bool Execute(GrapeCity.Spreadsheet.Commands.Command command)
        {
            return PerformUndoAction(new CommandUndoAction(command));
        }

        public bool Undo()
        {
            if (UndoList.Count == 0) return false;
            var action = (UndoAction)UndoList[UndoList.Count - 1];
            UndoList.RemoveAt(UndoList.Count - 1);
            action.Undo(spread);
            RedoList.Add(action);
            UndoComplete?.Invoke(this, new UndoRedoEventArgs(action));
            spread.Invalidate();
            return true;
        }

        public bool Redo()
        {
            if (RedoList.Count == 0) return false;
            var action = (UndoAction)RedoList[RedoList.Count - 1];
            RedoList.RemoveAt(RedoList.Count - 1);
            action.PerformUndoAction(spread);
            UndoList.Add(action);
            RedoComplete?.Invoke(this, new UndoRedoEventArgs(action));
            spread.Invalidate();
            return true;
        }

        public void Clear()
        {
            UndoList.Clear();
            RedoList.Clear();
        }
    }

    internal class CommandUndoAction : UndoAction
    {
        private readonly GrapeCity.Spreadsheet.Commands.Command command;
        public CommandUndoAction(GrapeCity.Spreadsheet.Commands.Command command) { this.command = command; }
        public override bool PerformUndoAction(object sender) { return command.Execute(); }
        public override bool Undo(object sender) { command.Undo(); return true; }
        public override string ToString() { return command.ToString(); }
    }

    /// <summary>A column width change; the designer only tells it apart by its type.</summary>
    public abstract class ColumnResizeUndoAction : UndoAction { }

    /// <summary>A row height change; the designer only tells it apart by its type.</summary>
    public abstract class RowResizeUndoAction : UndoAction { }

    /// <summary>Clears the old conditional formats in ranges; undo puts back those it cleared.</summary>
    public class ClearConditionalFormatUndoAction : UndoAction
    {
        private readonly SheetView sheet;
        private readonly CellRange[] ranges;
        private Dictionary<long, List<ConditionalFormat>> saved;

        public ClearConditionalFormatUndoAction(SheetView sheet, params CellRange[] ranges)
        {
            this.sheet = sheet;
            this.ranges = ranges;
        }

        private DefaultSheetStyleModel Model { get { return sheet.Models.Style as DefaultSheetStyleModel; } }

        public override bool PerformUndoAction(object sender)
        {
            if (Model == null) return false;
            saved = new Dictionary<long, List<ConditionalFormat>>();
            foreach (CellRange r in ranges)
            {
                if (r.Row == -1 || r.Column == -1)
                {
                    int count = r.Row == -1 ? (r.Column == -1 ? 1 : r.ColumnCount) : r.RowCount;
                    for (int i = 0; i < count; i++)
                        Clear(r.Row == -1 ? -1 : r.Row + i, r.Column == -1 ? -1 : r.Column + i);
                }
                else
                    for (int row = r.Row; row < r.Row + r.RowCount; row++)
                        for (int column = r.Column; column < r.Column + r.ColumnCount; column++)
                            Clear(row, column);
            }
            return true;
        }

        private void Clear(int row, int column)
        {
            foreach (var cleared in Model.ClearConditionalFormats(row, column))
                saved[cleared.Key] = cleared.Value;
        }

        public override bool Undo(object sender)
        {
            Model.RestoreConditionalFormats(saved);
            return true;
        }

        public override string ToString() { return "Clear Conditional Formats"; }
    }
}
