/*
 * Runs a ribbon-based spreadsheet designer form around an internal workbook control, bookSpread,
 * which the user edits with the ribbon, a property grid and a status bar. When a target spread is
 * given, Form_Load copies it into bookSpread through a stream, and ApplyChanged later writes
 * bookSpread back into the target, either all of it, data only or formatting only. Event handlers
 * hooked by HandlersAdd keep three things in step: the property grid, the three-entry selection
 * combo (Spread, Sheet, Selected item) and the status labels, and they set the shared dirty flag.
 * RibbonBar_CommandExecuting runs the designer's own commands. RibbonBar_CommandExecuted decides
 * which commands mark the workbook changed. Preferences and window bounds are read from registry
 * settings at construction and written back in Form_FormClosing.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Excel;
using FarPoint.Win.Spread.DrawingSpace;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.UndoRedo;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Spreadsheet.WinForms.Ribbon;
using Icon = GrapeCity.Spreadsheet.WinForms.Ribbon.Icon;

namespace FarPoint.Win.Spread.Design
{
    /// <summary>
    /// Represents the spreadsheet designer.
    /// </summary>
    public class Designer
	{
        #region Fields

        /// <summary>
        /// True when the constructor got no target spread. In that mode the Apply, Apply and Exit
        /// and Revert items are never built, closing with changes offers Save As instead of Apply,
        /// and the save split bar preference is hidden.
        /// </summary>
        private bool standAlone;

        /// <summary>
        /// The spread being designed. It is null in standalone mode. Form_Load and Revert copy it
        /// into bookSpread, and ApplyChanged writes bookSpread back into it.
        /// </summary>
        private FpSpread designSpread;

        /// <summary>
        /// The ribbon form this designer fills. It must be set before InitializeComponent runs,
        /// because that method lays out controls on it.
        /// </summary>
        private Form form;

        /// <summary>
        /// Loaded from the "ApplySplitBars" setting. When false, ApplyChanged removes the target's
        /// viewports after applying. When true, viewport width and height changes in the book mark
        /// the designer dirty.
        /// </summary>
        private bool saveSplitBars;

        /// <summary>
        /// Loaded from the "DesignerAllowDragFill" setting and updated by the preference command.
        /// SetDesignerBehaviors turns it into a DesignerBehaviors bit only when the target is sited
        /// in design mode.
        /// </summary>
        private bool allowDragFill;

        /// <summary>
        /// Loaded from the "ShowHiddenSheets" setting. Like allowDragFill, it reaches
        /// bookSpread.DesignerBehaviors through SetDesignerBehaviors only in design mode, or
        /// directly through its preference command.
        /// </summary>
        private bool showHiddenSheets;

        /// <summary>
        /// Backing value of ShowPropertyGrid. While it is false, UpdateStatus returns at once and
        /// RibbonBar_BeforeRefreshState skips grid refreshes.
        /// </summary>
        private bool showPropertyGridFlag;

        /// <summary>
        /// Preference that allows the legacy conditional formatting menu.
        /// ShowConditionsWithFormatting shows that menu only when this is true, the book uses
        /// legacy style and some sheet still has old-style conditional formats.
        /// </summary>
        private bool showAllConditionWithFormat;

        /// <summary>
        /// The one shape whose MouseDown is currently hooked by SelectShape. ReleaseSelectedShape
        /// unhooks it and sets this back to null, so at most one shape carries the handler.
        /// </summary>
        private PSShape selectedShape;

        /// <summary>
        /// Names of the preference toggle buttons. Each string is both the button's Name and its
        /// CommandName, so the same constants appear as cases in RibbonBar_CommandExecuting and
        /// RibbonBar_CommandExecuted. The first two appear only in the list of commands that leave
        /// the dirty flag alone.
        /// </summary>
        private const string ShowStartupScreenItem = "Settings.Designer.Preferences.ShowStartupScreen";
        private const string AutoLaunchOnNewInstanceItem = "Settings.Designer.Preferences.AutoLaunchOnNewInstance";
        private const string AllowDragFillItem = "Settings.Designer.Preferences.AllowDragFill";
        private const string SaveSplitBarItem = "Settings.Designer.Preferences.SaveSplitBar";
        private const string ShowPropertyGridItem = "Settings.Designer.Preferences.ShowPropertyGrid";
        private const string ShowAllTypeConditionalFormatItem = "Settings.Designer.Preferences.ShowAllTypeConditionalFormat";
        private const string ShowHiddenSheetsItem = "Settings.Designer.Preferences.ShowHiddenSheets";

        /// <summary>
        /// True while bookSpread has changes that have not been applied or saved. Change it only
        /// through SetDirty, which also enables or disables the apply items. Form_FormClosing reads
        /// it to decide whether to prompt.
        /// </summary>
        private bool dirtyFlag;

        /// <summary>
        /// Prefix of the embedded icon resource names. It is joined with names such as "Help.ico"
        /// before the icon is loaded at the scaled size.
        /// </summary>
        private const string RES = "FarPoint.Win.Spread.Design.Resources.Images.";
        private const string SWITCH_DISABLE_NOTIFICATION = "Switch.System.Windows.Forms.AccessibleObject.NoClientNotifications";

        /// <summary>
        /// Cached reflection handles for the non-public wrapper getters on Cell, Column and Row.
        /// They are static, so the first lookup is shared by every designer instance and reused
        /// afterwards.
        /// </summary>
        private static MethodInfo cellWrapperGetter;
        private static MethodInfo columnWrapperGetter;
        private static MethodInfo rowWrapperGetter;

        /// <summary>
        /// Maps each book chart to the name and context menu of the target chart at the same sheet
        /// and chart index. CollectCharts fills it, and RefreshDesignSpread uses it to give the
        /// menus back to the target's new chart objects after a full apply.
        /// </summary>
        private Dictionary<FarPoint.Win.Spread.Chart.SpreadChart, Tuple<string, ContextMenuStrip>> popupEntries;

        /// <summary>
        /// Form title text from resources. UpdateFormTitle puts the workbook name in front of it.
        /// </summary>
        private string formTitle;

        /// <summary>
        /// Names of the application menu items built in UpdateRibbonBar and the designer's own
        /// calculation engine checkboxes. The two command handlers switch on these same strings.
        /// </summary>
        private const string ApplyCommand = "Apply";
        private const string ApplyExitCommand = "ApplyExit";
        private const string RevertCommand = "Revert";
        private const string ExitCommand = "Exit";
        private const string HelpCommand = "Help";
        private const string DynamicArrayCommand = "DynamicArray";
        private const string ReserveFormulaWhiteSpacesCommand = "ReserveFormulaWhiteSpaces";

        /// <summary>
        /// LegacyBehaviors of bookSpread as last seen. PropertyGridPropertyValueChanged and the
        /// Open command compare the current value against it with XOR to see whether the Style or
        /// Shape bits changed.
        /// </summary>
        private LegacyBehaviors currentLegacyBehaviors;

        /// <summary>
        /// Last splitter Y accepted while dragging the divider. SplitterMoved uses it as the height
        /// request for the ribbon.
        /// </summary>
        private int expectedHeight;

        /// <summary>
        /// The designer's own context menu for bookSpread. It is replaced with a fresh instance
        /// after EnhancedShapeEngine or RichClipboard changes, but only if the book still uses this
        /// instance.
        /// </summary>
        private SpreadContextMenuStrip contextMenu1;

        /// <summary>
        /// While false, TreeCombo_SelectedIndexChanged returns at once. SelectShape and
        /// SelectedShapeCallBack clear it around grid changes, because those changes move the combo
        /// through propGrid_SelectedObjectsChanged. They set it back in a finally block.
        /// </summary>
        private bool comboSelectionEnabled = true;

        /// <summary>
        /// Set by View_CellClick for header and corner clicks. The next BookSpread_EnterCell clears
        /// it and returns early, so the header's status label is not overwritten with the cells
        /// label.
        /// </summary>
        private bool ignoreCellClick;

        /// <summary>
        /// Controls created in InitializeComponent. bookSpread is the workbook the user actually
        /// edits. cboSelect picks whether the grid shows the spread, the active sheet or the
        /// current selection.
        /// </summary>
        private RibbonBar ribbonBar;
        private FpSpread bookSpread;
        private PropertyGrid propGrid;
        private SplitContainer splitContainer1;
        private Panel propGridContainerPanel;
        private Panel selectContainerPanel;
        private Panel rightPanel;
        private ComboBox cboSelect;
        private ContextMenuStrip propGridContextMenuStrip;
        private ToolStripMenuItem pGContextResetMenuItem;
        private Splitter barDivider;
        private Panel StatusBarPanel;
        private SpreadStatusBar statusBar1;
        private RibbonLabel lblStatusState;
        private RibbonLabel lblStatusSelectRange;
        private RibbonLabel lblStatusSelectType;
        private RibbonLabel lblStatusZoomText;

        /// <summary>
        /// Signature used to marshal EnableItem onto the form's thread through form.Invoke in
        /// SetItemEnabled.
        /// </summary>
        private delegate void EnableItemHandler(RibbonItem item, bool enabled);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates an instance of the spreadsheet designer form.
        /// </summary>
        /// <param name="spread"></param>
        /// <returns></returns>
        public static Form SpreadDesigner(FpSpread spread)
        {
            // The designer is not returned. It stays reachable through the handlers it hooks on
            // the form during construction.
            Form f = RibbonBar.CreateRibbonForm();
            new Designer(f, spread);

            return f;
        }

        /// <summary>
        /// Same as SpreadDesigner, but also hands the Designer instance to the internal caller.
        /// </summary>
        internal static Form CreateDesigner(FpSpread spread, out Designer designer)
        {
            Form f = RibbonBar.CreateRibbonForm();
            designer = new Designer(f, spread);

            return f;
        }

        /// <summary>
        /// Constructor for the Spreadsheet designer.
        /// </summary>
        /// <param name="form"></param>
        /// <param name="spread">If null then the designer is run as a standalone, otherwise the design is run against the spreadsheet object in the constructor.</param>
        private Designer(Form form, FpSpread spread)
        {
            // form must be assigned before InitializeComponent, which adds every control to it.
            // Load and FormClosing are hooked first, so the later setup steps do not depend on
            // their order.
            this.form = form;
            form.Load += Form_Load;
            form.FormClosing += Form_FormClosing;
            // Creates bookSpread and every other control. All the steps below use them.
            InitializeComponent();

            this.ribbonBar.Qat.Visible = true;
            this.ribbonBar.BeforeRefreshState += this.RibbonBar_BeforeRefreshState;
            // The Tag keeps the ribbon's preferred height at startup. barDivider_SplitterMoving
            // uses it as the lowest split position.
            this.barDivider.Tag = ribbonBar.GetPreferredSize(Size.Empty).Height;
            barDivider.SplitterMoving += barDivider_SplitterMoving;
            barDivider.SplitterMoved += barDivider_SplitterMoved;
            ribbonBar.SizeChanged += ribbonBar_SizeChanged;

            lblStatusState.Text = common.rm.GetString("lblStatusState.Text");

            // when designer is opened
            if (standAlone = (spread == null))
            {
                // Standalone mode has no target to copy features from, so the book gets a fixed
                // set of features turned on. The assignment in the condition above is what sets
                // standAlone.
                IFeatures f = bookSpread.Features;

                f.AutoCreateCalculatedTableColumns = true;
                f.AutoCreateHyperlink = true;
                f.AutoExpandTable = true;

                f.EnhancedShapeEngine = true;
                f.ExcelCompatibleKeyboardShortcuts = true;
                f.ExcelCompatiblePrinting = true;
                f.RichClipboard = true;
                f.RichText = true;
                f.RichTextEdit = RichTextEditMode.Auto;

                // Workbook-level features live on the IWorkbook view of the control rather than on
                // FpSpread.Features.
                GrapeCity.Spreadsheet.IWorkbook w = bookSpread.AsWorkbook();

                w.Features.AutoFormatting = true;
                w.Features.PasteSkipInvisibleRange = true;
            }
            else
            {
                // when opened the designer from Designer menu item of FpSpread control  
                designSpread = spread;
                // Copies the target's legacy behaviors, features, calculation features and theme
                // into the book. Passing false sends no state-change notification, since nothing
                // is shown yet.
                SetSpreadFeatures(spread, bookSpread, false);
            }

            // This runs after the feature setup because LoadUserSettings records
            // bookSpread.LegacyBehaviors as the starting baseline and also sizes and places the
            // form.
            LoadUserSettings();

            // A designer-owned context menu. Spread_BeforeRightClick fills it with items for each
            // menu type when it is about to open.
            contextMenu1 = new SpreadContextMenuStrip();
            bookSpread.ContextMenuStrip = contextMenu1;
        }

		#endregion Constructors

        #region Properties

        /// <summary>
        /// True when the caller is not on the form's UI thread. UpdateUndoRedoButtons then does
        /// nothing, and SetItemEnabled marshals through form.Invoke.
        /// </summary>
        private bool IsInvokeRequired
        {
            get { return form.InvokeRequired; }
        }

        /// <summary>
        /// Gets the designer bar.
        /// </summary>
        internal RibbonBar RibbonControl
        {
            get
            {
                return ribbonBar;
            }
        }

        /// <summary>
        /// Gets whether the designer runs without a target spread.
        /// </summary>
        public bool StandAlone
        {
            get { return standAlone; }
        }

        /// <summary>
        /// Drawingshape accessor, call it to obtain the range drawingshape array
        /// </summary>
        private GrapeCity.Spreadsheet.Drawing.DrawingObject[] ProcessingDrawingObjects
        {
            get
            {
                if (ActiveSheet != null)
                {
                    GrapeCity.Spreadsheet.IWorksheet worksheet = ActiveSheet.AsWorksheet();
                    return ((GrapeCity.Spreadsheet.Drawing.WorksheetDrawing)worksheet.Shapes).GetProcessingDrawingObjects();
                }

                return null;
            }
        }

        private string ZoomPercentageText
        {
            // Example: a ZoomFactor of 1.25 gives 125, then the current culture's percent sign, so
            // "125%". It throws when there is no active sheet, which is why callers check
            // ActiveSheet first.
            get
            {
                return (this.bookSpread.ActiveSheet.ZoomFactor * 100f).ToString() + CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;
            }
        }

        private SheetView ActiveSheet
        {
            get
            {
                return bookSpread.ActiveSheet;
            }
        }

        /// <summary>
        /// True only with the enhanced shape engine on and at least one drawing object selected on
        /// the active worksheet. Callers then clear the property grid instead of showing cell
        /// objects.
        /// </summary>
        private bool IsApplyDrawingMode
        {
            get
            {
                if (bookSpread.Features.EnhancedShapeEngine)
                {
                    GrapeCity.Spreadsheet.Worksheet ws = SelectedWorkbookSheet;
                    if (ws != null)
                        return ws.IsDrawingObjectAvailable() && ws.Drawing.ContainsSelectedDrawingObjects;
                }
                return false;
            }
        }

        /// <summary>
        /// Active worksheet from the workbook view. It can be null, so callers test it before use.
        /// </summary>
        private GrapeCity.Spreadsheet.Worksheet SelectedWorkbookSheet
        {
            get
            {
                return ((GrapeCity.Spreadsheet.Workbook)bookSpread.AsWorkbook()).ActiveSheet;
            }
        }

        /// <summary>
        /// True when a drawing object is selected (enhanced shape engine only) or a windowless
        /// object is active. False when there is no active worksheet. DataValidation_DropDown uses
        /// it to disable Cell Validators while an object is selected.
        /// </summary>
        private bool HasSelectedObject
        {
            get
            {
                GrapeCity.Spreadsheet.Worksheet ws = SelectedWorkbookSheet;
                if (ws != null)
                {
                    if (bookSpread.Features.EnhancedShapeEngine)
                    {
                        if (ws.IsDrawingObjectAvailable() && ws.Drawing.SelectedDrawingObjectCount > 0)
                            return true;
                    }
                    return bookSpread.ActiveWindowlessObject != null;
                }
                return false;
            }
        }

        /// <summary>
        /// Displays property grid panel
        /// </summary>
        private bool ShowPropertyGrid
        {
            get
            {
                return showPropertyGridFlag;
            }

            set
            {
                // The flag is always stored. The panel is touched only when its collapsed state
                // actually differs.
                showPropertyGridFlag = value;
                if (splitContainer1.Panel2Collapsed == !value) return;
                splitContainer1.Panel2Collapsed = !value;
            }
        }

        #endregion Properties

        #region Methods

        private void ribbonBar_SizeChanged(object sender, EventArgs e)
        {
            // Runs on every ribbon resize, so the divider's visibility follows the formula bar
            // setting.
            barDivider.Visible = this.ribbonBar.ShowFormulaBar;
        }

        /// <summary>
        /// Writes the status labels for a selection. With adjusted false, the type label comes from
        /// the -1 counts and the range label from the raw range. With adjusted true, the range is
        /// first collapsed to its merged anchor by GetCurrentSelectionRange, and the label's shape
        /// depends on what kind of object the property grid holds.
        /// </summary>
        private void SelectCellOrRow(CellRange range, bool adjusted)
        {
            if (!adjusted)
            {
                // A count of -1 means the range spans every row or every column. Both counts at -1
                // means the whole sheet.
                if (range.RowCount == -1 && range.ColumnCount == -1)
                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSheet") +
                                                        "(" + bookSpread.ActiveSheet.SheetName + ")";
                else if (range.RowCount == -1)
                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionColumns");
                else if (range.ColumnCount == -1)
                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionRows");
                else
                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");

                // The end index is start + count - 1. For example Row 2, RowCount 4, Column 3,
                // ColumnCount 1 gives the arguments 2, 3, 5, 3. A start of -1 stays -1 for both
                // bounds.
                lblStatusSelectRange.Text = string.Format(
                                                    common.rm.GetString("sbpRange.Text"),
                                                    range.Row, range.Column,
                                                    range.Row == -1 ? -1 : range.Row + (range.RowCount - 1),
                                                    range.Column == -1 ? -1 : range.Column + (range.ColumnCount - 1));
            }
            else
            {
                // Works on a copy. The original range's counts still decide below whether the cell
                // label is updated.
                CellRange cr = new CellRange(range.Row, range.Column, range.RowCount, range.ColumnCount);
                cr = this.GetCurrentSelectionRange(this.bookSpread, cr, false, false);

                // The label's form follows the type of the grid's object, not the range. For cells
                // it changes only when neither original count is -1.
                if (this.propGrid.SelectedObject is Cell)
                {
                    // For cells, the range label changes only when both counts are real.
                    if (!(range.RowCount == -1 | range.ColumnCount == -1))
                    {
                        lblStatusSelectRange.Text = string.Format(
                                                                common.rm.GetString("sbpRange.Text"),
                                                                cr.Row, cr.Column,
                                                                cr.Row + (cr.RowCount - 1),
                                                                cr.Column + (cr.ColumnCount - 1));
                    }
                }
                else if (this.propGrid.SelectedObject is Column)
                {
                    // Column objects show -1 for both row bounds and the normalized column span.
                    lblStatusSelectRange.Text = string.Format(
                                                            common.rm.GetString("sbpRange.Text"),
                                                            -1, cr.Column,
                                                            -1,
                                                            cr.Column + (cr.ColumnCount - 1));
                }
                else if (this.propGrid.SelectedObject is Row)
                {
                    // Row objects show -1 for both column bounds.
                    lblStatusSelectRange.Text = string.Format(
                                                            common.rm.GetString("sbpRange.Text"),
                                                            cr.Row, -1,
                                                            cr.Row + (cr.RowCount - 1),
                                                            -1);
                }
                else
                {
                    // Any other grid object shows only the start cell, as both start and end.
                    lblStatusSelectRange.Text = string.Format(
                                                            common.rm.GetString("sbpRange.Text"),
                                                            cr.Row, cr.Column,
                                                            cr.Row, cr.Column);
                }
            }
        }

		private void barDivider_SplitterMoved(object sender, SplitterEventArgs e)
		{
			// Asks the ribbon for its preferred height at the current width and the dragged
			// height, so the ribbon settles on a height it supports.
			this.ribbonBar.Height = this.ribbonBar.GetPreferredSize(new Size(this.ribbonBar.Width, this.expectedHeight)).Height;
		}

		private void barDivider_SplitterMoving(object sender, SplitterEventArgs e)
		{
			// Clamps the drag to at least the starting ribbon height kept in Tag and remembers it.
			// With Tag 120, dragging to 90 gives 120.
			e.SplitY = this.expectedHeight = Math.Max(e.SplitY, (int)((Splitter)sender).Tag);
		}

        /// <summary>
        /// With unapplied or unsaved changes, the user is asked first. Standalone offers Save,
        /// where Yes runs Save As. Designer mode offers Apply, where Yes runs ApplyChanged for all
        /// changes. In both, No closes without keeping the changes. If the close goes ahead,
        /// settings and history are saved.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            ResourceManager rm = new ResourceManager(typeof(Designer));

            if (this.dirtyFlag)
            {
                DialogResult res;
                if (this.standAlone)
                {
                    res = MessageBox.Show(rm.GetString("SaveChangesPrompt"), bookSpread.MessageBoxCaption,
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (res == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                    else if (res == DialogResult.Yes)
                    {
                        // The close is cancelled when the SaveAs command reports that it did not
                        // complete.
                        e.Cancel = !ribbonBar.ExecuteCommand(BuiltInCommands.SaveAs, null);
                    }
                }
                else
                {
                    res = MessageBox.Show(rm.GetString("ApplyChangesPrompt"), bookSpread.MessageBoxCaption,
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (res == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        if (res == DialogResult.Yes)
                        {
                            // ApplyChanged returns false when the user cancels one of its prompts
                            // or a data-only sheet name clashes. The form then stays open.
                            if (!ApplyChanged(ItemKind.AllChanges))
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }

                if (e.Cancel)
                {
                    // A cancelled close skips saving settings and history.
                    return;
                }
            }

            try
            {
                // Bounds are stored only in the Normal window state, so maximized or minimized
                // bounds never become the saved size.
                if (form.WindowState == FormWindowState.Normal)
                {
                    RegistrySettings.SaveSetting("Top", form.Top.ToString());
                    RegistrySettings.SaveSetting("Left", form.Left.ToString());
                    RegistrySettings.SaveSetting("Height", form.Height.ToString());
                    RegistrySettings.SaveSetting("Width", form.Width.ToString());
                }
                // Key names match what LoadUserSettings reads. The drag fill and hidden sheets
                // values are taken from the book's current DesignerBehaviors bits rather than from
                // the fields.
                RegistrySettings.SaveSetting("PropGridWidth", splitContainer1.Panel2.Width.ToString());
                RegistrySettings.SaveSetting("ShowPropertyGrid", ShowPropertyGrid.ToString());
                RegistrySettings.SaveSetting("ShowAllConditionalFormat", showAllConditionWithFormat.ToString());
                RegistrySettings.SaveSetting("ShowHiddenSheets", ((bookSpread.DesignerBehaviors & DesignerBehaviors.ShowHiddenSheets) != 0).ToString());
                RegistrySettings.SaveSetting("FormulaBar", ribbonBar.ShowFormulaBar.ToString());
                RegistrySettings.SaveSetting("ApplySplitBars", saveSplitBars.ToString());
                RegistrySettings.SaveSetting("DesignerAllowDragFill", ((bookSpread.DesignerBehaviors & DesignerBehaviors.AllowDragFill) != 0).ToString());
            }
            catch (ArgumentException)
            {
                // If a setting cannot be written, the user sees a message and the close still goes
                // ahead.
                MessageBox.Show(rm.GetString("SaveSettingsError"));
            }

            // Pairs with the LoadHistory command run in Form_Load.
            ribbonBar.ExecuteCommand("SaveHistory", null);
        }

		private void Form_Load(object sender, EventArgs e)
		{
			// DesignerBehaviors are set and the ribbon attached before the target is copied in.
			// The Open command run by UpdateWorkbook therefore goes through an attached ribbon.
			SetDesignerBehaviors();
			UpdateRibbonBar();
            ribbonBar.ExecuteCommand("LoadHistory", null);

			if (!standAlone)
			{
				// The command handlers are hooked only after this copy, so the Open run inside
				// UpdateWorkbook neither updates currentLegacyBehaviors nor marks the designer
				// dirty. ChangeDataSource rebinds data sources after the open. CollectCharts must
				// come last because it keys on the book's newly created charts.
				UpdateWorkbook(designSpread);
				ChangeDataSource(designSpread);
                CollectCharts();
			}

            // From here on, ribbon commands go through the designer's handlers.
            ribbonBar.CommandExecuting += RibbonBar_CommandExecuting;
            ribbonBar.CommandExecuted += RibbonBar_CommandExecuted;

            // Fills the combo before its SelectedIndex is used below.
            ChangeTreeComboItems();

            // for initializing ActiveCell and MergeInformation in Status Bar
            if (bookSpread.ActiveSheet == null
                || bookSpread.ActiveSheet.RowCount == 0
                || bookSpread.ActiveSheet.ColumnCount == 0
                || bookSpread.ActiveSheet.GetVisibleColumnCount() == 0
                || bookSpread.ActiveSheet.GetVisibleRowCount() == 0)
            {
                // If the sheet is missing, empty or fully hidden, there is no cell to show.
                // Choosing Spread fires TreeCombo_SelectedIndexChanged, which puts the spread in
                // the grid.
                cboSelect.SelectedIndex = (int)SelectedItem.Spread;
            }
            else
            {
                SetStatusBarActiveCellAndMergeInformation(ActiveSheet.ActiveRowIndex, ActiveSheet.ActiveColumnIndex);
            }
            // Gives the grid its Reset context menu.
            propGrid.ContextMenuStrip = propGridContextMenuStrip;
            if (showAllConditionWithFormat)
            {
                ShowConditionsWithFormatting();
            }

            // Runs after the ribbon exists, because the toggles are found through the Settings
            // tab.
            UpdatePreferencesItems();
            UpdateUndoRedoButtons();
            // Clears any dirtiness left from loading. HandlersAdd comes after it, so the setup
            // above never reached the dirty-marking handlers.
            SetDirty(false);
            HandlersAdd();
            if (this.bookSpread.ActiveSheet != null)
            {
                this.lblStatusZoomText.Text = this.ZoomPercentageText;
            }
            this.UpdateSelectionStatus();
        }

        /// <summary>
        /// Refreshes the selection status labels. An empty or missing sheet shows the spread label.
        /// Otherwise the selection holding the active cell (or the only selection) is shown,
        /// falling back to the active cell when no selection qualifies.
        /// </summary>
        private void UpdateSelectionStatus()
        {
            if (ActiveSheet == null || ActiveSheet.RowCount == 0 || ActiveSheet.ColumnCount == 0)
            {
                this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSpread");
            }
            else
            {
                CellRange cr = null;
                CellRange[] selections = this.bookSpread.ActiveSheet.GetSelections();
                int cnt = selections.Length;
                // With several selections, the one containing the active cell wins. If none
                // contains it, cr stays null and the active-cell branch runs.
                if (cnt > 1)
                {
                    int activeRow = this.bookSpread.ActiveSheet.ActiveRowIndex;
                    int activeCol = this.bookSpread.ActiveSheet.ActiveColumnIndex;

                    for (int i = 0; i < cnt; i++)
                    {
                        CellRange ra = selections[i];
                        if (ra.Contains(activeRow, activeCol))
                        {
                            cr = ra;
                            break;
                        }
                    }
                }
                else
                {
                    // GetSelection(0) can be null when the sheet has no selection, which also
                    // leads to the active-cell branch.
                    cr = this.bookSpread.ActiveSheet.GetSelection(0);
                }

                if (cr != null)
                {
                    // Only real cell ranges set the cells label here. Header selections keep their
                    // earlier type label.
                    if (cr.Row >= 0 && cr.Column >= 0)
                    {
                        this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");
                    }

                    cr = this.GetCurrentSelectionRange(this.bookSpread, cr, false, false);
                    this.SelectCellOrRow(cr, true);
                }
                else
                {
                    this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");
                    // A 1x1 range at the active cell, for example (4, 2, 1, 1).
                    CellRange acr = new CellRange(this.bookSpread.ActiveSheet.ActiveRowIndex, this.bookSpread.ActiveSheet.ActiveColumnIndex, 1, 1);
                    this.SelectCellOrRow(acr, true);
                }
            }
        }

        /// <summary>
        /// Gives book sheets the target's BindingSource or DataSet sources at the same indices,
        /// because the copy made through a stream does not carry them. The book's row and column
        /// counts are captured first and put back after binding. The row count is reduced by one
        /// when the source sheet allows adding new rows, so 11 rows become 10. Indices pair the
        /// sheets one to one, so the source needs at least as many sheets as the book.
        /// </summary>
        private void ChangeDataSource(FpSpread source)
        {
            for (int i = bookSpread.Sheets.Count, j = 0; j < i; j++)
            {
                if (source.Sheets[j].DataSource is System.Windows.Forms.BindingSource
                   || source.Sheets[j].DataSource is System.Data.DataSet)
                {
                    int rowCount = bookSpread.Sheets[j].RowCount;
                    if (source.Sheets[j].DataAllowAddNew)
                    {
                        rowCount--;
                    }

                    int columnCount = bookSpread.Sheets[j].ColumnCount;
                    bookSpread.Sheets[j].DataSource = source.Sheets[j].DataSource;

                    bookSpread.Sheets[j].RowCount = rowCount;
                    bookSpread.Sheets[j].ColumnCount = columnCount;
                }
            }
        }

        private void CollectCharts()
        {
            // Each call starts a new map. Each target chart that has a context menu is recorded
            // under the book chart at the same sheet and chart index, which lines up right after
            // UpdateWorkbook copied the target.
            this.popupEntries = new Dictionary<FarPoint.Win.Spread.Chart.SpreadChart, Tuple<string, ContextMenuStrip>>();
            for (int i = 0; i <= designSpread.Sheets.Count - 1; i++)
            {
                for (int j = 0; j <= designSpread.Sheets[i].Charts.Count - 1; j++)
                {
                    var menu = designSpread.Sheets[i].Charts[j].ContextMenuStrip;
                    if (menu != null)
                    {
                        var tuple = new Tuple<string, ContextMenuStrip>(menu.Name, menu);
                        popupEntries.Add(bookSpread.Sheets[i].Charts[j], tuple);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a full apply. The charts created in the target by the apply get back the
        /// context menus recorded by CollectCharts, matched by index. When the target is sited in a
        /// design host, each menu is removed from the host container and added again, under its
        /// recorded name when there is one.
        /// </summary>
        private void RefreshDesignSpread()
        {
            bool isSite = (designSpread != null && designSpread.Site != null && designSpread.Site.DesignMode);
            System.ComponentModel.Design.IDesignerHost designerHost = null;

            if (isSite)
            {
                // The designer host exists only when the target's site is in design mode.
                // Otherwise menus are reassigned without any container work.
                designerHost = (System.ComponentModel.Design.IDesignerHost)designSpread.Site.GetService(typeof(System.ComponentModel.Design.IDesignerHost));
            }

            for (int i = 0; i <= designSpread.Sheets.Count - 1; i++)
            {
                for (int j = 0; j <= designSpread.Sheets[i].Charts.Count - 1; j++)
                {
                    string containerName = "";
                    ContextMenuStrip cm = null;

                    Tuple<string, ContextMenuStrip> tuple;
                    // Looked up by the book chart at the same indices, because popupEntries is
                    // keyed on the book's charts.
                    if (popupEntries != null && popupEntries.TryGetValue(bookSpread.Sheets[i].Charts[j], out tuple))
                    {
                        containerName = tuple.Item1;
                        cm = tuple.Item2;

                        designSpread.Sheets[i].Charts[j].ContextMenuStrip = cm;
                    }
                    else
                    {
                        // Charts without a recorded entry keep their current menu, which still
                        // goes through the container step below.
                        cm = designSpread.Sheets[i].Charts[j].ContextMenuStrip;
                    }

                    if (cm != null)
                    {
                        if (designerHost != null)
                        {
                            designerHost.Container.Remove(cm);
                            if (string.IsNullOrEmpty(containerName))
                            {
                                designerHost.Container.Add(cm);
                            }
                            else
                            {
                                designerHost.Container.Add(cm, containerName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the chosen grid property and then runs the same follow-up as a normal edit. Reset
        /// errors are shown in the grid's error dialog rather than passed on.
        /// </summary>
        private void pGContextResetMenuItem_Click(object sender, EventArgs e)
        {
            GridItem selectedItem = propGrid.SelectedGridItem;

            if (selectedItem == null)
            {
                return;
            }

            try
            {
                propGrid.ResetSelectedProperty();
            }
            catch (Exception ex)
            {
                ShowPropertyGridException(ex);
            }

            // For the Label property, each selected Column or Row gets an explicit empty label
            // after the reset.
            if(selectedItem.Label.Equals("Label"))
            {
                for (int i = 0; i <= propGrid.SelectedObjects.Length - 1; i++)
                {
                    if (propGrid.SelectedObjects[i] is Column)
                        ((Column)propGrid.SelectedObjects[i]).Label = string.Empty;
                    else if (propGrid.SelectedObjects[i] is Row)
                        ((Row)propGrid.SelectedObjects[i]).Label = string.Empty;

                }
            }

            // Reselects the cell, row or column objects so the grid shows the values after the
            // reset. A shape or other windowless object keeps its own selection.
            if (bookSpread.ActiveWindowlessObject == null)
            {
                propGrid.SelectedObjects = GetSelectedDesignerObject(cboSelect.SelectedIndex);
            }

            PropertyValueChangedEventArgs e2 = new PropertyValueChangedEventArgs(propGrid.SelectedGridItem, selectedItem);
            // Calls the value-changed handler directly, so dirty marking and ribbon notification
            // follow a reset just as they follow an edit.
            PropertyGridPropertyValueChanged(sender, e2);
        }

        /// <summary>
        /// Shows the property grid error dialog for the given exception.
        /// </summary>
        public void ShowPropertyGridException(Exception exception)
        {
            // show a dialog using reflection because the needed Protoype dialog is internal to framework
            string dialogTypeName = "System.Windows.Forms.PropertyGridInternal.GridErrorDialog";
            // The error dialog type is looked up by name in the Windows Forms assembly and created
            // through its constructor, which takes a PropertyGrid, so a new throwaway grid is
            // passed.
            Type errDlgInfo = typeof(Form).Assembly.GetType(dialogTypeName);
            Form dlg = (Form)errDlgInfo.GetConstructor(new Type[] { typeof(PropertyGrid) }).Invoke(new object[] { new PropertyGrid() });
            dlg.Text = "Properties Windows";
            // When there is an inner exception, its message is shown as the summary, since a
            // wrapping exception (such as one raised through reflection) carries the real cause
            // there. Details always hold the full ToString of the outer exception.
            if(exception.InnerException == null)
                errDlgInfo.GetProperty("Message").SetValue(dlg, exception.Message, null);
            else
                errDlgInfo.GetProperty("Message").SetValue(dlg, exception.InnerException.Message, null);
            errDlgInfo.GetProperty("Details").SetValue(dlg, exception.ToString(), null);
            // The dialog is modal and disposed as soon as it closes.
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void Shape_Changed(object sender, GrapeCity.Spreadsheet.Drawing.ShapeEventArgs e)
        {
            // Shape changes on sheets other than the active worksheet do not touch the status or
            // the grid.
            if (sender != bookSpread.AsWorkbook().ActiveSheet)
            {
                return;
            }

            UpdateStatus();
        }

        /// <summary>
        /// Reads every preference and the window bounds, using defaults for missing values. A
        /// stored value that is not valid text for bool.Parse or int.Parse makes those calls throw
        /// FormatException.
        /// </summary>
        private void LoadUserSettings()
        {
            ResourceManager rm = new ResourceManager(typeof(Designer));
            formTitle = rm.GetString("Form.Title");

            // The title is set before any saved setting is read.
            UpdateFormTitle();

            // Read setting from saved values.
            ribbonBar.ShowFormulaBar = bool.Parse(RegistrySettings.LoadSetting("FormulaBar", "True"));
            // Goes through the ShowPropertyGrid property, so the grid panel is collapsed at once
            // when the setting is False.
            ShowPropertyGrid = bool.Parse(RegistrySettings.LoadSetting("ShowPropertyGrid", "True"));

            // SetDesignerBehaviors turns drag fill on when the saved AllowDragFill preference is
            // true.
            allowDragFill = bool.Parse(RegistrySettings.LoadSetting("DesignerAllowDragFill", "False"));
            showAllConditionWithFormat = bool.Parse(RegistrySettings.LoadSetting("ShowAllConditionalFormat", "True"));
            showHiddenSheets = bool.Parse(RegistrySettings.LoadSetting("ShowHiddenSheets", "False"));
            // When the "save split bar" preference is true, viewport size changes mark the designer
            // dirty and viewports are kept on apply.
            saveSplitBars = bool.Parse(RegistrySettings.LoadSetting("ApplySplitBars", "False"));

            // Starting baseline for the legacy behavior comparisons.
            currentLegacyBehaviors = bookSpread.LegacyBehaviors;
            int top, left, height, width;
            top = int.Parse(RegistrySettings.LoadSetting("Top", "0"));
            left = int.Parse(RegistrySettings.LoadSetting("Left", "0"));
            height = int.Parse(RegistrySettings.LoadSetting("Height", "480"));
            width = int.Parse(RegistrySettings.LoadSetting("Width", "640"));

            if (width < 0)  // Check the invalid value after setting user dpi.
                width = 640;
            if (height < 0) // Check the invalid value after setting user dpi.
                height = 480;

            // Rectangle takes x, y, width, height, so left and top come first here.
            Rectangle setting = new Rectangle(left, top, width, height);

            Rectangle overallBounds = GetOverallScreenBounds();
            // The saved bounds are checked against the union of all screens' working areas before
            // the form is placed.
            PlaceDesktopWindow(setting, overallBounds);

            // The property grid width is kept by putting the splitter that far from the right
            // edge, but never nearer the left edge than the splitter's own width. Example:
            // container width 1239, splitter width 4, saved width 180 gives 1239 - 184 = 1055.
            splitContainer1.SplitterDistance = Math.Max(splitContainer1.SplitterWidth,
                splitContainer1.Width - (splitContainer1.SplitterWidth + int.Parse(RegistrySettings.LoadSetting("PropGridWidth", "180"))));
        }

        /// <summary>
        /// Union of every screen's working area. Because it starts from Rectangle.Empty, the result
        /// always contains the origin. Example: screens (0,0,1920,1040) and (1920,0,1280,984) give
        /// (0,0,3200,1040). Gaps between screens are inside the union.
        /// </summary>
        private Rectangle GetOverallScreenBounds()
        {
            Rectangle overallBounds = Rectangle.Empty;
            foreach (Screen s in Screen.AllScreens)
            {
                overallBounds = Rectangle.Union(s.WorkingArea, overallBounds);
            }

            return overallBounds;
        }

        /// <summary>
        /// A window that fits fully inside the bounds keeps its position. Otherwise each
        /// overflowing edge is pulled in, one pixel inside the top or left edge, and an overflow at
        /// the bottom or right wins over the top or left fix. Example: bounds (0,0,1920,1040) and
        /// saved (-50,900,640,480) give left 1 and top max(1, 1040-480) = 560. The saved size is
        /// always kept, even when it is larger than the bounds.
        /// </summary>
        private void PlaceDesktopWindow(Rectangle setting, Rectangle desktopScreenBounds)
        {
            int top = setting.Top;
            int left = setting.Left;

            if (!desktopScreenBounds.Contains(setting) || desktopScreenBounds.IntersectsWith(setting) != true)
            {
                if (setting.Top < desktopScreenBounds.Top)
                {
                    top = desktopScreenBounds.Top + 1;
                }

                if (setting.Bottom > desktopScreenBounds.Bottom)
                {
                    top = System.Math.Max(desktopScreenBounds.Top + 1, desktopScreenBounds.Bottom - setting.Height);
                }

                if (setting.Left < desktopScreenBounds.Left)
                {
                    left = desktopScreenBounds.Left + 1;
                }

                if (setting.Right > desktopScreenBounds.Right)
                {
                    left = System.Math.Max(desktopScreenBounds.Left + 1, desktopScreenBounds.Right - setting.Width);
                }
            }

            // Location and size are set separately from the computed position and the saved size.
            this.form.Location = new System.Drawing.Point(left, top);
            this.form.Size = setting.Size;
        }

        private void propGrid_SelectedObjectsChanged(object sender, System.EventArgs e)
        {
            // The combo is synced only when it holds its three items, in the order Spread, Sheet,
            // Selected item. Any other selected object picks Selected item, and null clears the
            // selection.
            if (cboSelect.Items.Count == 3)
            {
                if (propGrid.SelectedObject is SheetView)
                    cboSelect.SelectedIndex = (int)SelectedItem.Sheet;
                else if (propGrid.SelectedObject is FpSpread)
                    cboSelect.SelectedIndex = (int)SelectedItem.Spread;
                else if (propGrid.SelectedObject != null)
                    cboSelect.SelectedIndex = (int)SelectedItem.SelectedItem;
                else
                    cboSelect.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Runs after any grid edit and after a Reset. Some property names get special handling
        /// first. Then the ribbon is told which kind of state changed, based on the selected
        /// object's type, and the designer is marked dirty. The LegacyBehaviors and feature cases
        /// return early after marking dirty themselves.
        /// </summary>
        private void PropertyGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            GridItem item = e.ChangedItem;
            if (item == null)
                return;
            switch (item.PropertyDescriptor.Name)
            {
                case "LegacyBehaviors":
                    // XOR keeps only the bits that changed, and the mask keeps Style and Shape.
                    // Example: old None and new Style leaves Style, so this branch runs. In
                    // standalone mode the book is reset. Then the EnhancedShapeEngine case
                    // rebuilds the ribbon, because the available items depend on these modes.
                    if (((bookSpread.LegacyBehaviors ^ currentLegacyBehaviors) & (LegacyBehaviors.Style | LegacyBehaviors.Shape)) != LegacyBehaviors.None)
                    {
                        currentLegacyBehaviors = bookSpread.LegacyBehaviors;

                        if (designSpread == null)
                        {
                            bookSpread.Reset();
                        }
                        goto case "EnhancedShapeEngine";
                    }
                    // Changes to other legacy bits only move the baseline and mark dirty.
                    currentLegacyBehaviors = bookSpread.LegacyBehaviors;
                    SetDirty(true);
                    return;

                case "EnhancedShapeEngine":
                case "RichClipboard":

                    // The ribbon and preference toggles are rebuilt for the new feature set. A
                    // fresh designer context menu replaces the old one only when the book still
                    // uses the designer's own instance.
                    UpdateRibbonBar();
                    UpdatePreferencesItems();

                    if (contextMenu1 == bookSpread.ContextMenuStrip)
                    {
                        contextMenu1 = new SpreadContextMenuStrip();
                        bookSpread.ContextMenuStrip = contextMenu1;
                    }
                    SetDirty(true);
                    return;

                case "AllowUserFormulas":
                    // Refreshes ribbon item states so formula-related items follow the new
                    // setting.
                    ribbonBar.RefreshState(false);
                    SetDirty(true);
                    return;
                case "SheetName":
                    // A non-empty new name is echoed into the sheet selection label. The break
                    // then falls through to the ribbon notice and dirty marking below.
                    if ((e.ChangedItem.Value != null) && (e.ChangedItem.Value.ToString().Length > 0))
                    {
                        this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSheet") +
                                                            "(" + bookSpread.ActiveSheet.SheetName + ")";
                    }
                    break;
                case "ZoomFactor":
                    // Updates the zoom label right away. The general notice below still follows.
                    lblStatusZoomText.Text = ZoomPercentageText;
                    break;
            }

            object obj = propGrid.SelectedObject;
            // Cell wrappers come back typed as Cell from GetCellWrapper, so edits to them reach
            // the cell branch.
            if (obj is PSShape)
            {
                ribbonBar.NotifyStateChange(ShapeStateEventArgs.FullUpdateEventArgs);
            }
            else if (obj is Cell || obj is Column || obj is Row)
            {
                ribbonBar.NotifyStateChange(CellStateEventArgs.FullUpdateEventArgs);
            }
            else if (obj is SheetView)
            {
                WorksheetStateEventArgs args;
                // For a sheet, a row or column count change sends a worksheet notice with only
                // Dimensions set. Visible sends a full update for all state types and nothing
                // more. Any other sheet property sends a full worksheet update.
                switch (e.ChangedItem.Label)
                {
                    case "RowCount":
                    case "ColumnCount":
                        args = new WorksheetStateEventArgs();
                        args.Dimensions = true;
                        break;
                    case "Visible":
                        ribbonBar.NotifyStateChange(StateEventArgs.GetFullUpdateEventArgs(StateType.All));
                        args = null;
                        break;
                    default:
                        args = WorksheetStateEventArgs.FullUpdateEventArgs;
                        break;
                }
                if (args != null)
                    ribbonBar.NotifyStateChange(args);
            }

            SetDirty(true);
        }

        /// <summary>
        /// Fills the combo with its three resource strings only when it does not already hold
        /// exactly three items. Their order must match the SelectedItem values used as indices
        /// everywhere. Setting SelectedIndex at the end fires TreeCombo_SelectedIndexChanged.
        /// </summary>
        private void ChangeTreeComboItems()
        {
            if (this.cboSelect.Items.Count != 3)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(Designer));
                this.cboSelect.Items.Clear();
                this.cboSelect.Items.AddRange(new object[]
                    {resources.GetString("cboSelect.Items"), resources.GetString("cboSelect.Items1"),
                        resources.GetString("cboSelect.Items2")});
                this.cboSelect.SelectedIndex = (int)SelectedItem.SelectedItem;
            }
        }

        /// <summary>
        /// Puts into the grid what the combo's entry asks for. Spread shows the control. Sheet
        /// shows the active sheet. Selected item shows the current selection's cell, row or column
        /// objects, or the active shape, or the active cell. With no active sheet, the combo falls
        /// back to Spread, which runs this handler again.
        /// </summary>
        private void TreeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Suppressed while SelectShape or SelectedShapeCallBack is changing the grid itself.
            if (!comboSelectionEnabled) return;
            SheetView currentSheetView = this.bookSpread.ActiveSheet;
            // A sheet without a worksheet behind it cannot show cells. The Selected item entry
            // then shows its first chart instead.
            bool hasWorksheet = currentSheetView?.AsWorksheet() != null;
            int index = this.cboSelect.SelectedIndex;

            switch (index)
            {
                case (int)SelectedItem.Spread:
                    this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSpread");
                    if (currentSheetView != null)
                    {
                        // Choosing Spread clears the sheet's selection as well as switching the
                        // grid.
                        currentSheetView.ClearSelection();
                    }
                    SetPropertyGridSelectItem(SelectedItem.Spread);
                    break;

                case (int)SelectedItem.Sheet:
                    if (currentSheetView != null)
                    {
                        // Several selections that include the whole sheet are cleared, leaving the
                        // sheet as the focus.
                        if ((currentSheetView.SelectionCount != 1) && (currentSheetView.IsSelected(-1, -1)))
                        {
                            currentSheetView.ClearSelection();
                        }

                        if (currentSheetView.SelectionCount != 1 && currentSheetView.IsSelected(-1, -1))
                        {
                            currentSheetView.ClearSelection();
                        }
                        // The sheet is put in the grid, and the type label shows the sheet name,
                        // for example "(Sheet1)" appended to the sheet label.
                        SetPropertyGridSelectItem(SelectedItem.Sheet);
                        this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSheet") + "(" + currentSheetView.SheetName + ")";
                    }
                    else
                    {
                        cboSelect.SelectedIndex = (int)SelectedItem.Spread;
                    }
                    break;

                case (int)SelectedItem.SelectedItem:
                    CellRange cr = null;
                    // When no legacy style is in effect, a whole-sheet selection is shown as
                    // columns, and as the sheet otherwise.
                    bool excelMode = (bookSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None;
                    if (currentSheetView != null)
                    {
                        if (hasWorksheet)
                        {
                            if (currentSheetView.SelectionCount > 0)
                            {
                                // The most recent selection, which is last in the list, decides
                                // the grid object.
                                cr = currentSheetView.GetSelection(currentSheetView.SelectionCount - 1);
                                // Row and Column both -1 is a whole-sheet selection. Row -1 alone
                                // picks a column, Column -1 alone picks a row, and otherwise the
                                // top-left cell is used.
                                if (cr.Row == -1 && cr.Column == -1)
                                {
                                    if (!excelMode)
                                        SetPropertyGridSelectItem(SelectedItem.Sheet);
                                    else
                                        SetPropertyGridSelectItem(SelectedItem.SelectedItem, currentSheetView.Columns[cr.Column]);
                                }
                                else if (cr.Row == -1)
                                {
                                    SetPropertyGridSelectItem(SelectedItem.SelectedItem, currentSheetView.Columns[cr.Column]);
                                }
                                else if (cr.Column == -1)
                                {
                                    SetPropertyGridSelectItem(SelectedItem.SelectedItem, currentSheetView.Rows[cr.Row]);
                                }
                                else
                                {
                                    SetPropertyGridSelectItem(SelectedItem.SelectedItem, currentSheetView.Cells[cr.Row, cr.Column]);
                                }

                                // For everything except a whole-sheet selection, the single object
                                // is then replaced by one object per selection from
                                // GetSelectedDesignerObject. In drawing mode the grid is cleared
                                // instead, and the break leaves the switch early.
                                if (!(cr.Row == -1 && cr.Column == -1))
                                {
                                    if (IsApplyDrawingMode)
                                    {
                                        this.propGrid.SelectedObject = null;
                                        break;
                                    }
                                    this.propGrid.SelectedObjects = GetSelectedDesignerObject(cboSelect.SelectedIndex);
                                }
                            }
                            else
                            {
                                // With no selection, the active cell is shown, unless a legacy
                                // shape is active, drawing objects are selected or the sheet has
                                // no visible rows or columns.
                                object obj = this.bookSpread.ActiveWindowlessObject;
                                if (!(obj is PSShape) && !IsApplyDrawingMode && ActiveSheetHasColumnsAndRows())
                                {
                                    if (currentSheetView == null || currentSheetView.Equals(bookSpread.ActiveSheet))
                                    {
                                        // SetPropertyGridSelectItem syncs the combo but sets the
                                        // grid only for Spread and Sheet, so the cell wrapper is
                                        // assigned directly on the next line.
                                        SetPropertyGridSelectItem(SelectedItem.SelectedItem, bookSpread.ActiveSheet.Cells[bookSpread.ActiveSheet.ActiveRowIndex, bookSpread.ActiveSheet.ActiveColumnIndex]);
                                        propGrid.SelectedObject = GetCellWrapper(bookSpread.ActiveSheet.Cells[bookSpread.ActiveSheet.ActiveRowIndex, bookSpread.ActiveSheet.ActiveColumnIndex]);
                                        SetStatusBarActiveCellAndMergeInformation(bookSpread.ActiveSheet.ActiveRowIndex, bookSpread.ActiveSheet.ActiveColumnIndex);
                                    }
                                    else
                                    {
                                        // The active cell is shown only when both indices are
                                        // valid.
                                        if (currentSheetView.ActiveColumnIndex >= 0 && currentSheetView.ActiveRowIndex >= 0)
                                        {
                                            propGrid.SelectedObject = GetCellWrapper(currentSheetView.Cells[currentSheetView.ActiveRowIndex, currentSheetView.ActiveColumnIndex]);
                                            SetStatusBarActiveCellAndMergeInformation(currentSheetView.ActiveRowIndex, currentSheetView.ActiveColumnIndex);
                                        }
                                    }
                                }
                                else
                                {
                                    if (obj is PSShape)
                                    {
                                        // A legacy shape goes to the grid as is.
                                        propGrid.SelectedObject = obj;
                                    }
                                    else if (IsApplyDrawingMode)
                                    {
                                        this.propGrid.SelectedObject = null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (currentSheetView.Charts.Count > 0)
                            {
                                // A sheet without a worksheet shows its first chart, if it has
                                // any.
                                propGrid.SelectedObject = currentSheetView.Charts[0];
                            }
                        }
                    }
                    else
                    {
                        // No active sheet, so Spread is selected and the handler runs again with
                        // that index.
                        cboSelect.SelectedIndex = (int)SelectedItem.Spread;
                    }
                    break;
            }
        }

        /// <summary>
        /// True only when the active sheet has rows and columns and at least one of each is
        /// visible. It reads the active sheet without a null check, so callers must make sure a
        /// sheet exists.
        /// </summary>
        private bool ActiveSheetHasColumnsAndRows()
        {
            return bookSpread.ActiveSheet.RowCount > 0 && bookSpread.ActiveSheet.ColumnCount > 0 && bookSpread.ActiveSheet.GetVisibleColumnCount() > 0 && bookSpread.ActiveSheet.GetVisibleRowCount() > 0;
        }

        /// <summary>
        /// Chooses the grid object for a row and column pair. (-1, -1) shows the sheet, a column of
        /// -1 shows the row, a row of -1 shows the column, and anything else shows the cell.
        /// Nothing happens when there is no sheet or it is empty.
        /// </summary>
        private void SetStatusBarActiveCellAndMergeInformation(int row, int col)
        {
            if (this.bookSpread.ActiveSheet == null || this.ActiveSheet.RowCount == 0 || this.ActiveSheet.ColumnCount == 0)
            {
                return;
            }

            if ((col == -1 && row == -1))
            {
                SetPropertyGridSelectItem(SelectedItem.Sheet);
                return;
            }
            else
            {
                if (col == -1)
                {
                    SetPropertyGridSelectItem(SelectedItem.SelectedItem, ActiveSheet.Rows[row]);
                    return;
                }
                if (row == -1)
                {
                    SetPropertyGridSelectItem(SelectedItem.SelectedItem, ActiveSheet.Columns[col]);
                    return;
                }
                SetPropertyGridSelectItem(SelectedItem.SelectedItem, ActiveSheet.Cells[row, col]);
            }
        }

        /// <summary>
        /// Builds the objects the grid should show for a combo index. Spread gives the control.
        /// Sheet gives the active sheet, or the control when there is none. Selected item gives
        /// nothing in drawing mode, only the active legacy shape when a windowless object is
        /// active, and otherwise one wrapper per selection plus the active cell when no selection
        /// covers it.
        /// </summary>
        private object[] GetSelectedDesignerObject(int selectedIndex)
        {
            List<object> objs = new List<object>();
            switch (selectedIndex)
            {
                case (int)SelectedItem.Spread:
                    objs.Add(bookSpread);
                    return objs.ToArray();
                case (int)SelectedItem.Sheet:
                    if (bookSpread.ActiveSheet == null)
                        goto case (int)SelectedItem.Spread;
                    objs.Add(bookSpread.ActiveSheet);
                    return objs.ToArray();
                default:
                    // Do not select PropertyGrid for shapes in EditMode
                    if (IsApplyDrawingMode)
                        return objs.ToArray();
                    // A windowless object that is not a PSShape yields an empty array.
                    object obj = bookSpread.ActiveWindowlessObject;

                    if (obj != null)
                    {
                        if (obj is PSShape)
                        {
                            objs.Add(obj);
                        }
                    }
                    else
                    {
                        SheetView shView = bookSpread.ActiveSheet;
                        // A missing sheet counts as zero selections.
                        int selCount = shView == null ? 0 : shView.SelectionCount;
                        bool contains = false;
                        int r, c;
                        if (selCount > 0)
                        {
                            r = shView.ActiveRowIndex;
                            c = shView.ActiveColumnIndex;

                            for (int i = 0; i <= selCount - 1; i++)
                            {
                                CellRange range = shView.GetSelection(i);
                                range = GetCurrentSelectionRange(bookSpread, range, false, false);
                                // Once any selection holds the active cell, later selections are
                                // not tested again.
                                if (!contains)
                                    contains = range.Contains(r, c);
                                // Ranges GetSelectedObject cannot map, such as mixed -1 forms, add
                                // nothing.
                                object selectedObj = GetSelectedObject(range);
                                if (selectedObj != null)
                                    objs.Add(selectedObj);
                            }
                        }
                        else
                            r = c = -1;

                        // Example: selections A1:B2 and D4 with the active cell at F6 give two
                        // range wrappers plus F6's cell wrapper. With no selections r and c are
                        // -1, so the array is empty and UpdateSelectedPropset falls back to the
                        // Sheet entry.
                        if (!contains && r != -1 && c != -1)
                        {
                            object selectedObj = GetSelectedObject(new CellRange(r, c, 1, 1));
                            if (selectedObj != null)
                                objs.Add(selectedObj);
                        }
                    }
                    return objs.ToArray();
            }
        }

        private CellRange GetCurrentSelectionRange(FpSpread spread, CellRange range, bool allowSpanTest = false,
            bool allowWholeSheetSelectOnLegacyMode = false)
        {
            // Only reorders the arguments for the worker overload.
            return GetCurrentSelectionRange(range, spread, allowSpanTest, allowWholeSheetSelectOnLegacyMode);
        }

        /// <summary>
        /// Normalizes a selection for merged cells. A range that starts on a span's anchor and fits
        /// inside the span becomes the 1x1 anchor cell. Header ranges, ranges starting past the
        /// sheet's end, unspanned starts, and any call with allowSpanTest come back unchanged. A
        /// null range returns null.
        /// </summary>
        private CellRange GetCurrentSelectionRange(CellRange rg, FpSpread book,
           bool allowSpanTest = false, bool allowWholeSheetSelectOnLegacyMode = false)
        {
            if (rg == null)
                return null;

            CellRange range = null;

            if (rg.Row == -1 && rg.Column == -1 && !allowWholeSheetSelectOnLegacyMode &&
                (book.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None)
            {
                // Without legacy style, a whole-sheet range is turned into a range over every
                // column. With 10 columns that is (-1, 0, -1, 10), which the -1 test below then
                // returns.
                rg = new CellRange(-1, 0, -1, book.ActiveSheet.ColumnCount
                );
            }

            int rr = rg.Row;
            int rc = rg.Column;
            int rrc = rg.RowCount;
            int rcc = rg.ColumnCount;

            if ((rr == -1) | (rc == -1))
                return rg;

            // A start outside the current rows or columns cannot be looked up, so it is returned
            // as given.
            if (rr >= book.ActiveSheet.RowCount | rc >= book.ActiveSheet.ColumnCount)
                return rg;

            // Span of the start cell. It is 1x1 unless that cell anchors a merge.
            int rowSpan = book.ActiveSheet.Cells[rr, rc].RowSpan;
            int columnSpan = book.ActiveSheet.Cells[rr, rc].ColumnSpan;
            if (rowSpan == 1 & columnSpan == 1)
                return rg;

            if (!allowSpanTest)
            {
                // Example: B2 anchors a 2-row by 3-column merge. A 2x3 selection at B2 becomes the
                // 1x1 cell B2. A 3x3 selection at B2 is returned unchanged.
                if (rrc <= rowSpan & rcc <= columnSpan)
                    range = new CellRange(rr, rc, 1, 1);
                else
                    range = rg;
                return range;
            }
            else
            {
                return rg;
            }
        }

        /// <summary>
        /// Normalizes each range in order, keeping the count, with the same rules as the
        /// single-range overload. A null array gives null.
        /// </summary>
        private CellRange[] GetCurrentSelectionRange(FpSpread spread, CellRange[] sl)
        {
            if (sl == null)
                return null;

            CellRange range;
            List<CellRange> list = new List<CellRange>();

            for (int i = 0; i <= sl.Length - 1; i++)
            {
                range = GetCurrentSelectionRange(spread, sl[i], false, false);
                list.Add(range);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Maps a normalized range to the object the grid edits: a cell wrapper over a block of
        /// cells, a column or row wrapper over a span, or the sheet itself. Any other mix of -1
        /// values gives null.
        /// </summary>
        private object GetSelectedObject(CellRange range)
        {
            // A block with no -1 values becomes a wrapper over its cells. Example: (3, 1, 2, 2)
            // covers rows 3 to 4 and columns 1 to 2.
            if (range.Row != -1 && range.RowCount != -1 && range.Column != -1 &&
                range.ColumnCount != -1)
                return GetCellWrapper(bookSpread.ActiveSheet.Cells[range.Row, range.Column,
                    range.Row + range.RowCount - 1, range.Column + range.ColumnCount - 1]);

            if (range.Row == -1 && range.RowCount == -1 && range.Column == -1 &&
                range.ColumnCount == -1)
            {
                // Without legacy style, a whole sheet with columns is edited as all its columns.
                // In legacy style, or with no columns, the SheetView itself is returned.
                if ((bookSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None && bookSpread.ActiveSheet.ColumnCount > 0)
                    return GetColumnWrapper(bookSpread.ActiveSheet.Columns[0, bookSpread.ActiveSheet.ColumnCount - 1]);
                else
                    return bookSpread.ActiveSheet;
            }

            if (range.Row == -1 && range.RowCount == -1)
            {
                // A column range with a zero count falls back to all rows, when there are any.
                if (range.ColumnCount > 0)
                    return GetColumnWrapper(bookSpread.ActiveSheet.Columns[range.Column,
                        range.Column + range.ColumnCount - 1]);
                else if (bookSpread.ActiveSheet.RowCount > 0)
                    return GetRowWrapper(bookSpread.ActiveSheet.Rows[0, bookSpread.ActiveSheet.RowCount - 1]);
            }

            else if (range.Column == -1 && range.ColumnCount == -1)
            {
                // A row range with a zero count falls back to all columns, when there are any.
                if (range.RowCount > 0)
                    return GetRowWrapper(bookSpread.ActiveSheet.Rows[range.Row,
                        range.Row + range.RowCount - 1]);
                else if (bookSpread.ActiveSheet.ColumnCount > 0)
                    return GetColumnWrapper(bookSpread.ActiveSheet.Columns[0, bookSpread.ActiveSheet.ColumnCount - 1]);
            }

            return null;
        }

        /// <summary>
        /// Shows the spread or the active sheet for those two entries. For Selected item only the
        /// combo moves, because the two-argument overload changes the grid only for Spread and
        /// Sheet.
        /// </summary>
        private void SetPropertyGridSelectItem(SelectedItem selectItem)
        {
            if (selectItem == SelectedItem.Spread)
            {
                SetPropertyGridSelectItem(selectItem, bookSpread);
            }
            else if (selectItem == SelectedItem.Sheet)
            {
                SetPropertyGridSelectItem(selectItem, bookSpread.ActiveSheet);
            }
            else
            {
                SetPropertyGridSelectItem(selectItem, bookSpread);
            }
        }

        private void SetPropertyGridSelectItem(SelectedItem selectItem, object objValue)
        {
            // converting Cell object to CellWrapper object (for making readonly property)
            if (objValue != null)
            {
                Type objType = objValue.GetType();
                // GetType equality converts only exact Cell, Column and Row instances. Objects
                // that are already wrappers pass through unchanged.
                if (objType == typeof(Cell))
                    objValue = GetCellWrapper((Cell)objValue);
                else if (objType == typeof(Column))
                    objValue = GetColumnWrapper((Column)objValue);
                else if (objType == typeof(Row))
                    objValue = GetRowWrapper((Row)objValue);
            }

            if (this.cboSelect.SelectedIndex != (int)selectItem)
            {
                // Clamped to the last entry, so an index of 2 on a combo with fewer items picks
                // its last one. Changing the index fires TreeCombo_SelectedIndexChanged unless
                // comboSelectionEnabled is false.
                this.cboSelect.SelectedIndex = Math.Min(cboSelect.Items.Count - 1, (int)selectItem);
            }

            // For Selected item the grid is left as it is. Callers assign it themselves, or rely
            // on the combo handler fired above.
            if (selectItem == SelectedItem.Spread)
            {
                this.propGrid.SelectedObject = objValue;
            }
            else if (selectItem == SelectedItem.Sheet)
            {
                this.propGrid.SelectedObject = objValue;
            }
        }

        /// <summary>
        /// Replaces the book's whole DesignerBehaviors value. Array resizing and enhanced
        /// conditional formatting are always on. Defining names and the drag fill and hidden sheet
        /// preferences are added only when the target is sited in design mode, so standalone mode
        /// never gets them here. Form_Load and Revert call it.
        /// </summary>
        private void SetDesignerBehaviors()
        {
            DesignerBehaviors beh = DesignerBehaviors.AllowArrayResize;
            bool designMode = designSpread != null && designSpread.Site != null && designSpread.Site.DesignMode;
            if (designMode)
            {
                beh |= DesignerBehaviors.DefineName;
                if (allowDragFill)
                    beh |= DesignerBehaviors.AllowDragFill;
                if (showHiddenSheets)
                    beh |= DesignerBehaviors.ShowHiddenSheets;
            }
            beh |= DesignerBehaviors.EnhancedConditionalFormatting;
            bookSpread.DesignerBehaviors = beh;
        }

        /// <summary>
        /// Presses each preference toggle to match its field. The conditional format toggle is
        /// enabled only in legacy style. The drag fill and hidden sheet toggles are hidden outside
        /// design mode. Nothing happens when there is no Settings tab.
        /// </summary>
        private void UpdatePreferencesItems()
        {
            RibbonMenu prefItems = GetPreferencesMenu();
            if (prefItems != null)
            {
                bool designMode = designSpread != null && designSpread.Site != null && designSpread.Site.DesignMode;

                SetToggleButtonPressed(prefItems, AllowDragFillItem, allowDragFill);
                SetToggleButtonPressed(prefItems, SaveSplitBarItem, saveSplitBars);
                SetToggleButtonPressed(prefItems, ShowPropertyGridItem, ShowPropertyGrid);
                RibbonToggleButton cbTypeCondition = SetToggleButtonPressed(prefItems, ShowAllTypeConditionalFormatItem, showAllConditionWithFormat);
                cbTypeCondition.Enabled = ((bookSpread.LegacyBehaviors & LegacyBehaviors.Style) != LegacyBehaviors.None);
                SetToggleButtonPressed(prefItems, ShowHiddenSheetsItem, showHiddenSheets);

                if (!designMode)
                {
                    prefItems.Items[AllowDragFillItem].Visible = false;
                    prefItems.Items[ShowHiddenSheetsItem].Visible = false;
                }
            }
        }

        /// <summary>
        /// Builds the legacy conditional formatting menu with twelve buttons: ten comparisons,
        /// IsEmpty and ClearRules. It inserts the menu just after the group's ConditionalFormatting
        /// item. The button names match the cases handled in RibbonBar_CommandExecuting.
        /// </summary>
        private void LoadConditionFormatting(ResourceManager rm, RibbonGroup grp)
        {
            // Icon size is 32 pixels times the DPI scale factor, rounded half away from zero. A
            // scale of 1.25 gives 40 and 1.5 gives 48.
            int size = (int)Math.Round(FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor * 32, MidpointRounding.AwayFromZero);
            Assembly assembly = typeof(Designer).Assembly;

            RibbonMenu conditions = new RibbonMenu();
            conditions.Name = "OldConditionalFormatting";
            conditions.KeyTip = rm.GetString("Home.Styles.OldConditionalFormatting.KeyTip");
            conditions.ToolTip = rm.GetString("Home.Styles.OldConditionalFormatting.ToolTip");
            Icon icon = Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormat.ico", size).ToBitmap());
            conditions.IconSet.Add(icon);
            conditions.Text = rm.GetString("Home.Styles.OldConditionalFormatting.Text");

            RibbonButton cfGreaterThan = new RibbonButton();
            cfGreaterThan.Name = "OldCfGreaterThan";
            cfGreaterThan.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfGreaterThan.Text");
            cfGreaterThan.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfGreaterThan.ico", size).ToBitmap()));

            RibbonButton cfGreaterThanOrEqualTo = new RibbonButton();
            cfGreaterThanOrEqualTo.Name = "OldCfGreaterThanOrEqualTo";
            cfGreaterThanOrEqualTo.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfGreaterThanOrEqualTo.Text");
            cfGreaterThanOrEqualTo.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfGreaterThanOrEqualTo.ico", size).ToBitmap()));

            RibbonButton cfLessThan = new RibbonButton();
            cfLessThan.Name = "OldCfLessThan";
            cfLessThan.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfLessThan.Text");
            cfLessThan.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfLessThan.ico", size).ToBitmap()));

            RibbonButton cfLessThanOrEqualTo = new RibbonButton();
            cfLessThanOrEqualTo.Name = "OldCfLessThanOrEqualTo";
            cfLessThanOrEqualTo.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfLessThanOrEqualTo.Text");
            cfLessThanOrEqualTo.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfLessThanOrEqualTo.ico", size).ToBitmap()));

            RibbonButton cfBetween = new RibbonButton();
            cfBetween.Name = "OldCfBetween";
            cfBetween.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfBetween.Text");
            cfBetween.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfBetween.ico", size).ToBitmap()));

            RibbonButton cfNotBetween = new RibbonButton();
            cfNotBetween.Name = "OldCfNotBetween";
            cfNotBetween.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfNotBetween.Text");
            cfNotBetween.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfNotBetween.ico", size).ToBitmap()));

            RibbonButton cfEqualTo = new RibbonButton();
            cfEqualTo.Name = "OldCfEqualTo";
            cfEqualTo.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfEqualTo.Text");
            cfEqualTo.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfEqualTo.ico", size).ToBitmap()));

            RibbonButton cfNotEqualTo = new RibbonButton();
            cfNotEqualTo.Name = "OldCfNotEqualTo";
            cfNotEqualTo.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfNotEqualTo.Text");
            cfNotEqualTo.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfNotEqualTo.ico", size).ToBitmap()));

            RibbonButton cfIsTrue = new RibbonButton();
            cfIsTrue.Name = "OldCfIsTrue";
            cfIsTrue.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfIsTrue.Text");
            cfIsTrue.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfIsTrue.ico", size).ToBitmap()));

            RibbonButton cfIsFalse = new RibbonButton();
            cfIsFalse.Name = "OldCfIsFalse";
            cfIsFalse.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfIsFalse.Text");
            cfIsFalse.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfIsFalse.ico", size).ToBitmap()));

            RibbonButton cfIsEmpty = new RibbonButton();
            cfIsEmpty.Name = "OldCfIsEmpty";
            cfIsEmpty.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfIsEmpty.Text");
            cfIsEmpty.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfIsEmpty.ico", size).ToBitmap()));

            RibbonButton cfClearRules = new RibbonButton();
            cfClearRules.Name = "OldCfClearRules";
            cfClearRules.Text = rm.GetString("Home.Styles.OldConditionalFormatting.OldCfClearRules.Text");
            cfClearRules.IconSet.Add(Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, RES + "OldConditionalFormatting.OldCfClearRules.ico", size).ToBitmap()));

            //Highlight Cells Rules
            conditions.Items.Add(cfGreaterThan);
            conditions.Items.Add(cfGreaterThanOrEqualTo);
            conditions.Items.Add(cfLessThan);
            conditions.Items.Add(cfLessThanOrEqualTo);
            conditions.Items.Add(cfBetween);
            conditions.Items.Add(cfNotBetween);
            conditions.Items.Add(cfEqualTo);
            conditions.Items.Add(cfNotEqualTo);
            conditions.Items.Add(cfIsTrue);
            conditions.Items.Add(cfIsFalse);
            conditions.Items.Add(cfIsEmpty);
            conditions.Items.Add(cfClearRules);

            // The new menu goes directly after the built-in ConditionalFormatting item.
            int index = grp.Items.IndexOf("ConditionalFormatting");
            grp.Items.Insert(index + 1, conditions);
        }

        /// <summary>
        /// Opens the legacy conditional format dialog for the clicked operator. The targets are all
        /// current selections, each collapsed to its merge anchor, or else the active cell. If
        /// there is neither, a message is shown. The method reads bookSpread.ActiveSheet directly,
        /// so a sheet must be active.
        /// </summary>
        private void ConditionalItem_ItemClicked(string itemName)
        {
            CellRange[] ranges = null;
            CellRange range = null;

            if (bookSpread.ActiveSheet.SelectionCount >= 1)
            {
                ranges = bookSpread.ActiveSheet.GetSelections();
                ranges = GetCurrentSelectionRange(bookSpread, ranges);
            }
            else if (bookSpread.ActiveSheet.ActiveRowIndex != -1 &&
                       bookSpread.ActiveSheet.ActiveColumnIndex != -1)
            {
                range = new CellRange(bookSpread.ActiveSheet.ActiveRowIndex,
                    bookSpread.ActiveSheet.ActiveColumnIndex, 1, 1);
                range = GetCurrentSelectionRange(bookSpread, range, false, false);
            }
            if (ranges == null && range == null)
            {
                MessageBox.Show("Before you clear conditional format. you need select a cell range first!", bookSpread.MessageBoxCaption,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // IsTrue is kept for any name the switch does not list.
            ComparisonOperator comparisonOperator = ComparisonOperator.IsTrue;
            switch (itemName)
            {
                case "OldCfGreaterThan":
                    comparisonOperator = ComparisonOperator.GreaterThan;
                    break;
                case "OldCfGreaterThanOrEqualTo":
                    comparisonOperator = ComparisonOperator.GreaterThanOrEqualTo;
                    break;
                case "OldCfLessThan":
                    comparisonOperator = ComparisonOperator.LessThan;
                    break;
                case "OldCfLessThanOrEqualTo":
                    comparisonOperator = ComparisonOperator.LessThanOrEqualTo;
                    break;
                case "OldCfEqualTo":
                    comparisonOperator = ComparisonOperator.EqualTo;
                    break;
                case "OldCfNotEqualTo":
                    comparisonOperator = ComparisonOperator.NotEqualTo;
                    break;
                case "OldCfIsTrue":
                    comparisonOperator = ComparisonOperator.IsTrue;
                    break;
                case "OldCfIsFalse":
                    comparisonOperator = ComparisonOperator.IsFalse;
                    break;
                case "OldCfIsEmpty":
                    comparisonOperator = ComparisonOperator.IsEmpty;
                    break;
                case "OldCfBetween":
                    comparisonOperator = ComparisonOperator.Between;
                    break;
                case "OldCfNotBetween":
                    comparisonOperator = ComparisonOperator.NotBetween;
                    break;
            }
            // The array overload is used for selections and the single-range overload for the
            // active cell.
            if (range == null)
            {
                ConditionalFormat.ShowConditionalFormatDialog(form, bookSpread, comparisonOperator, ranges);
            }
            else
            {
               ConditionalFormat.ShowConditionalFormatDialog(form, bookSpread, comparisonOperator, range);
            }
        }

        /// <summary>
        /// Clears legacy conditional formats from the selections, or else from the active cell.
        /// When undo is on, an undo action does the clearing so it can be undone. Otherwise each
        /// range is cleared by kind: the whole sheet, every cell of a block, or each row or column
        /// of a header range.
        /// </summary>
        private void ClearConditional_ItemClicked()
        {
            CellRange[] ranges = null;
            CellRange range = null;

            if (bookSpread.ActiveSheet.SelectionCount >= 1)
            {
                ranges = bookSpread.ActiveSheet.GetSelections();
                ranges = GetCurrentSelectionRange(bookSpread, ranges);
            }
            else if (bookSpread.ActiveSheet.ActiveRowIndex != -1 &&
                       bookSpread.ActiveSheet.ActiveColumnIndex != -1)
            {
                range = new CellRange(bookSpread.ActiveSheet.ActiveRowIndex,
                    bookSpread.ActiveSheet.ActiveColumnIndex, 1, 1);
            }
            if (ranges == null && range == null)
            {
                MessageBox.Show("Before you clear conditional format. you need select a cellrange first!", bookSpread.MessageBoxCaption,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The undo action covers the clear completely, so the manual loop below runs only
            // without undo.
            if (bookSpread.AllowUndo)
            {
                ClearConditionalFormatUndoAction ccfUndoAction = null;
                if (ranges != null)
                {
                    ccfUndoAction = new ClearConditionalFormatUndoAction(bookSpread.ActiveSheet, ranges);
                }
                else if (range != null)
                {
                    ccfUndoAction = new ClearConditionalFormatUndoAction(bookSpread.ActiveSheet, range);
                }

                if (ccfUndoAction != null)
                {
                    bookSpread.UndoManager.PerformUndoAction(ccfUndoAction);
                    return;
                }
            }

            if (range != null)
            {
                // The active cell alone is cleared directly.
                bookSpread.ActiveSheet.ClearConditionalFormats(range.Row, range.Column);
                return;
            }
            CellRangeType rangetype;
            Int32 rowCount;
            Int32 columnCount;
            int r, c;
            // convert seletions collection to conditonal formatting wrapper class and append it
            foreach (CellRange currentRange in ranges)
            {
                rowCount = -1;
                columnCount = -1;
                r = 0;
                c = 0;

                rangetype = CellRangeType.RangeUnknown;
                // A whole-sheet range is marked by zero counts with no range type, and is cleared
                // by one call with its own -1 row and column.
                if (currentRange.Row == -1 && currentRange.Column == -1)
                {
                    rowCount = 0;
                    columnCount = 0;
                }
                else if (currentRange.Row == -1 && currentRange.Column != -1)
                {
                    rangetype = CellRangeType.ColumnRange;
                    c = currentRange.Column;
                    columnCount = currentRange.ColumnCount;
                }
                else if (currentRange.Row != -1 && currentRange.Column == -1)
                {
                    rangetype = CellRangeType.RowRange;
                    r = currentRange.Row;
                    rowCount = currentRange.RowCount;
                }
                else if (currentRange.Row >= 0 && currentRange.Column >= 0)
                {
                    rangetype = CellRangeType.SheetRange;
                    r = currentRange.Row;
                    c = currentRange.Column;
                    rowCount = currentRange.RowCount;
                    columnCount = currentRange.ColumnCount;
                }

                if ((rowCount == 0 & columnCount == 0))
                {
                    if (rangetype == CellRangeType.RangeUnknown)
                    {
                        bookSpread.ActiveSheet.ClearConditionalFormats(currentRange.Row, currentRange.Column);
                    }
                }
                else if ((rowCount > 0 & columnCount > 0))
                {
                    for (int rowOffset = 0; rowOffset <= rowCount - 1; rowOffset++)
                    {
                        for (int columnOffset = 0; columnOffset <= columnCount - 1; columnOffset++)
                        {
                            if (rangetype == CellRangeType.SheetRange)
                            {
                                bookSpread.ActiveSheet.ClearConditionalFormats(
                                                             r + rowOffset,
                                                             c + columnOffset);
                            }
                        }
                    }
                }
                else
                {
                    // Header ranges have one count of -1, so the larger count is the span to walk.
                    // Example: a column range at 2 with count 3 clears (-1,2), (-1,3) and (-1,4).
                    int rr = -1;
                    int cc = -1;
                    int rangeMax = 0;
                    if (rowCount > columnCount)
                    {
                        rangeMax = rowCount;
                    }
                    else
                    {
                        rangeMax = columnCount;
                    }

                    for (int offset = 0; offset <= rangeMax - 1; offset++)
                    {
                        if (rangetype == CellRangeType.ColumnRange)
                        {
                            rr = -1;
                            cc = currentRange.Column + offset;
                        }
                        else if (rangetype == CellRangeType.RowRange)
                        {
                            rr = currentRange.Row + offset;
                            cc = -1;
                        }
                        bookSpread.ActiveSheet.ClearConditionalFormats(rr, cc);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the legacy conditional formatting menu only when the preference is on, the book
        /// uses legacy style and some sheet's style model still has old-style conditional formats.
        /// The menu is built the first time it is needed and only hidden afterwards. This needs the
        /// Home tab's Styles group.
        /// </summary>
        private void ShowConditionsWithFormatting()
        {
            bool showSheetMenu = false;
            if (showAllConditionWithFormat && ((bookSpread.LegacyBehaviors & LegacyBehaviors.Style) != LegacyBehaviors.None))
            {
                for (int i = 0; i <= bookSpread.Sheets.Count - 1; i++)
                {
                    SheetView sv = bookSpread.Sheets[i];
                    // Sheets whose style model is not the default one are skipped in the search.
                    DefaultSheetStyleModel ssm = sv.Models.Style as DefaultSheetStyleModel;
                    if (ssm != null)
                    {
                        if (ssm.HaveOldConditionalFormat())
                        {
                            showSheetMenu = true;
                            break;
                        }
                    }
                }
            }

            RibbonTab homeTab = this.ribbonBar.Tabs["Home"];
            RibbonGroup grpStyle = homeTab.Groups["Styles"];
            RibbonItem cfTypes = grpStyle.Items["OldConditionalFormatting"];

            if (showSheetMenu)
            {
                ResourceManager rm = new ResourceManager(typeof(Designer));
                if (cfTypes == null)
                {
                    LoadConditionFormatting(rm, grpStyle);
                    cfTypes = grpStyle.Items["OldConditionalFormatting"];
                }

                cfTypes.Visible = true;
            }
            else
            {
                if (cfTypes != null)
                {
                    cfTypes.Visible = false;
                }
            }
        }

        /// <summary>
        /// Adds the designer-specific ribbon content: the calculation engine group, the cell
        /// validators item, the legacy appearance buttons and the Settings preferences.
        /// </summary>
        private void UpdateApplicationMenuAndRibbonSettings(ResourceManager rm)
        {
            UpdateCalculationEngineMenu(rm);
            AddCellValidatorsItem(rm);
            AddAppearanceItems(rm);
            UpdateSettings(rm);
        }

        /// <summary>
        /// Attaches the ribbon to the book on first use. Later calls regenerate the default items
        /// and refresh their state. Then the designer's own items are added. In designer mode the
        /// Apply, Apply and Exit and Revert items are put at the top of the application menu,
        /// disabled until SetDirty enables them. A Help button is added to the configuration
        /// toolbar if it is not there yet.
        /// </summary>
        private void UpdateRibbonBar()
        {
            Type resources = typeof(Designer);
            ResourceManager rm = new ResourceManager(resources);

            // Message boxes raised by the book use the designer's caption from resources.
            this.bookSpread.MessageBoxCaption = rm.GetString("DesignerMain");

            if (ribbonBar.Spread == null)
            {
                this.ribbonBar.Attach(this.bookSpread, true);
            }
            else
            {
                this.ribbonBar.GenerateDefaultItems();
                this.ribbonBar.RefreshState(true);
            }

            UpdateApplicationMenuAndRibbonSettings(rm);

            RibbonButton helpButton;
            Icon icon16x16 = null;
            int sizeHelpItem;

            if (!standAlone)
            {
                RibbonApplicationMenu appMenu = ribbonBar.ApplicationMenu;

                // The apply items are built only when the application menu lacks an Apply item.
                if (appMenu.LeftPaneItems[ApplyCommand] == null)
                {
                    int size = (int)Math.Round(FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor * 32, MidpointRounding.AwayFromZero);
                    RibbonSplitButton apply = new RibbonSplitButton();
                    apply.Name = ApplyCommand;
                    // The split button and the three sub-buttons share the Apply command name. The
                    // command's ItemKind parameter tells RibbonBar_CommandExecuting what to apply.
                    apply.CommandParameter = ItemKind.AllChanges;
                    apply.Text = rm.GetString("ApplicationMenu.LeftPaneItems.Apply.Text");

                    RibbonLabel applyChange = new RibbonLabel();

                    RibbonButton applyAll = new RibbonButton();
                    applyAll.Name = "ApplyAllChanges";
                    applyAll.CommandName = ApplyCommand;
                    applyAll.CommandParameter = ItemKind.AllChanges;

                    RibbonButton applyData = new RibbonButton();
                    applyData.Name = "ApplyDataOnly";
                    applyData.CommandName = ApplyCommand;
                    applyData.CommandParameter = ItemKind.DataOnly;

                    RibbonButton applyFormat = new RibbonButton();
                    applyFormat.Name = "ApplyFormatOnly";
                    applyFormat.CommandName = ApplyCommand;
                    applyFormat.CommandParameter = ItemKind.FormatOnly;

                    applyChange.Text = rm.GetString("ApplicationMenu.ApplyChangeTitle.Text");
                    applyAll.Text = rm.GetString("ApplicationMenu.ApplyAllChanges.Text");
                    applyData.Text = rm.GetString("ApplicationMenu.ApplyDataOnly.Text");
                    applyFormat.Text = rm.GetString("ApplicationMenu.ApplyFormatOnly.Text");

                    apply.IconSet.Add(GetIcon(resources.Assembly, RES + "ApplicationMenu.Apply.ico", size));
                    applyAll.IconSet.Add(GetIcon(resources.Assembly, RES + "ApplicationMenu.ApplyAllChanges.ico", size));
                    applyData.IconSet.Add(GetIcon(resources.Assembly, RES + "ApplicationMenu.ApplyDataOnly.ico", size));
                    applyFormat.IconSet.Add(GetIcon(resources.Assembly, RES + "ApplicationMenu.ApplyFormatOnly.ico", size));

                    apply.Items.Add(applyChange);
                    apply.Items.Add(new RibbonSeparator());
                    apply.Items.Add(applyAll);
                    apply.Items.Add(applyData);
                    apply.Items.Add(applyFormat);
                    // Final order is Apply at 0, Apply and Exit at 1, Revert at 2 and a separator
                    // at 3. The loop below disables the first three.
                    appMenu.LeftPaneItems.Insert(0, apply);

                    RibbonButton applyExit = new RibbonButton();
                    applyExit.Name = ApplyExitCommand;
                    applyExit.IconSet.Add(GetIcon(resources.Assembly, RES + "ApplicationMenu.ApplyExit.ico", size));
                    applyExit.Text = rm.GetString("ApplicationMenu.LeftPaneItems.ApplyExit.Text");
                    appMenu.LeftPaneItems.Insert(1, applyExit);

                    RibbonButton revert = new RibbonButton();
                    revert.Name = RevertCommand;
                    revert.IconSet.Add(GetIcon(resources.Assembly, RES + "ApplicationMenu.Revert.ico", size));
                    revert.Text = rm.GetString("ApplicationMenu.LeftPaneItems.Revert.Text");
                    appMenu.LeftPaneItems.Insert(2, revert);

                    appMenu.LeftPaneItems.Insert(3, new RibbonSeparator());

                    for (int i = 0; i < 3; i++)
                    {
                        appMenu.LeftPaneItems[i].Enabled = false;
                    }
                }
            }

            // The help button is added once; regenerating the default items leaves it in place.
            if (ribbonBar.ConfigToolBarHolder.Items[HelpCommand] != null)
                return;
            // The Help button uses a 16-pixel base size, so a scale of 1.5 gives a 24-pixel icon.
            helpButton = new RibbonButton();
            sizeHelpItem = (int)Math.Round(FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor * 16, MidpointRounding.AwayFromZero);
            icon16x16 = Icon.FromImage(new Size(sizeHelpItem, sizeHelpItem), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(typeof(Designer).Assembly, RES + "Help.ico", sizeHelpItem).ToBitmap());
            helpButton.IconSet.Add(icon16x16);
            helpButton.Name = HelpCommand;
            helpButton.ToolTip = rm.GetString("Help.ToolTip");
            ribbonBar.ConfigToolBarHolder.Items.Add(helpButton);
        }

        /// <summary>
        /// Adds a Calculation Engine group to the Formulas tab with checkboxes for dynamic arrays
        /// and keeping formula white space. Their names are the command names handled in
        /// RibbonBar_CommandExecuting.
        /// </summary>
        private void UpdateCalculationEngineMenu(ResourceManager rm)
        {
            RibbonTab tab = this.ribbonBar.Tabs["Formulas"];

            RibbonGroup group = new RibbonGroup();
            group.Name = "CalculationEngine";
            group.Text = rm.GetString("Formulas.CalculationEngine.Text");

            RibbonCheckBox dynamicArray = new RibbonCheckBox();
            dynamicArray.Name = DynamicArrayCommand;
            dynamicArray.Text = rm.GetString("Formulas.CalculationEngine.DynamicArray.Text");
            dynamicArray.ToolTip = rm.GetString("Formulas.CalculationEngine.DynamicArray.ToolTip");
            dynamicArray.KeyTip = rm.GetString("Formulas.CalculationEngine.DynamicArray.KeyTip");

            RibbonCheckBox reserveFormulaWhiteSpaces = new RibbonCheckBox();
            reserveFormulaWhiteSpaces.Name = ReserveFormulaWhiteSpacesCommand;
            reserveFormulaWhiteSpaces.Text = rm.GetString("Formulas.CalculationEngine.ReserveFormulaWhiteSpaces.Text");
            reserveFormulaWhiteSpaces.ToolTip = rm.GetString("Formulas.CalculationEngine.ReserveFormulaWhiteSpaces.ToolTip");
            reserveFormulaWhiteSpaces.KeyTip = rm.GetString("Formulas.CalculationEngine.ReserveFormulaWhiteSpaces.KeyTip");

            group.Add(dynamicArray);
            group.Add(reserveFormulaWhiteSpaces);

            tab.Groups.Add(group);
        }

        /// <summary>
        /// Sets or clears one calculation feature bit from its checkbox's Checked state, leaving
        /// the other bits as they were. Example: Checked for dynamic arrays ORs in
        /// DynamicArrayFormulas, unchecked ANDs it out. The workbook is then marked dirty.
        /// </summary>
        private void CheckCalculationEngineMenuChecked(bool isDynamicArray = true)
        {
            RibbonGroup group = this.ribbonBar.Tabs["Formulas"].Groups["CalculationEngine"];
            var elm = (RibbonCheckBox)group.Items[isDynamicArray ? DynamicArrayCommand : ReserveFormulaWhiteSpacesCommand];
            var calcFeatures = (isDynamicArray ? GrapeCity.Spreadsheet.CalcFeatures.DynamicArrayFormulas : GrapeCity.Spreadsheet.CalcFeatures.ReserveFormulaWhiteSpaces);
            var workbookSet = bookSpread.AsWorkbook().WorkbookSet;

            workbookSet.CalculationEngine.CalcFeatures = elm.Checked
                ? (workbookSet.CalculationEngine.CalcFeatures | calcFeatures)
                : (workbookSet.CalculationEngine.CalcFeatures & ~calcFeatures);

            SetDirty(true);
        }

        /// <summary>
        /// Adds a Designer group with a Preferences menu to the Settings tab. The menu holds five
        /// toggle buttons whose Name, CommandName and resource text key are all the preference
        /// constant. The save split bar toggle is shown only when a target spread exists.
        /// </summary>
        private void UpdateSettings(ResourceManager rm)
        {
            float scaleFactorSettings = FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor;
            int sizeSettings = (int)Math.Round(scaleFactorSettings * 32, MidpointRounding.AwayFromZero);

            Icon settingsIcon = Icon.FromImage(new Size(sizeSettings, sizeSettings), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(typeof(Designer).Assembly, RES + "Settings.ico", sizeSettings).ToBitmap());

            RibbonGroup grp = new RibbonGroup();
            grp.IconSet.Add(settingsIcon);
            grp.Name = "Designer";
            grp.Text = rm.GetString("Settings.Designer.Text");

            // Sub Menu
            RibbonMenu preferences = new RibbonMenu();
            preferences.Name = "Preferences";
            preferences.IconSet.Add(settingsIcon);
            preferences.Text = rm.GetString("Settings.Designer.Preferences.Text");
            preferences.ToolTip = rm.GetString("Settings.Designer.Preferences.ToolTip");
            preferences.KeyTip = "P";

            string[] subItems = { AllowDragFillItem,
                                  SaveSplitBarItem,
                                  ShowPropertyGridItem,
                                  ShowAllTypeConditionalFormatItem,
                                  ShowHiddenSheetsItem};
            for (int i = 0; i < subItems.Length; i++)
            {
                RibbonToggleButton btn = new RibbonToggleButton();
                string menuName = subItems[i];
                btn.Name = menuName;
                btn.Text = rm.GetString(menuName);
                preferences.Items.Add(btn);
                btn.CommandName = menuName;
                if (menuName == SaveSplitBarItem)
                {
                    btn.Visible = !standAlone;
                }
            }
            grp.Add(preferences);

            RibbonTab tab = this.ribbonBar.Tabs["Settings"];
            tab.Groups.Add(grp);
        }

        /// <summary>
        /// Sets the changed state of the designer and updates the apply commands.
        /// </summary>
        public void SetDirty(bool dirtyFlag)
        {
            if (bookSpread == null)
            {
                return;
            }

            if (this.dirtyFlag != dirtyFlag)
            {
                this.dirtyFlag = dirtyFlag;
                if (!standAlone)
                {
                    RibbonApplicationMenu appMenu = ribbonBar.ApplicationMenu;
                    RibbonItem apply = appMenu.LeftPaneItems[ApplyCommand];
                    RibbonItem applyExit = appMenu.LeftPaneItems[ApplyExitCommand];
                    RibbonItem revert = appMenu.LeftPaneItems[RevertCommand];
                    apply.Enabled = dirtyFlag;
                    applyExit.Enabled = dirtyFlag;
                    revert.Enabled = dirtyFlag;
                }
            }

            // Apply Format Only is re-checked on every dirty call, because sheet data models can
            // change between edits.
            if (this.dirtyFlag && !standAlone)
            {
                RibbonApplicationMenu appMenu = ribbonBar.ApplicationMenu;
                RibbonItem apply = appMenu.LeftPaneItems[ApplyCommand];
                RibbonItem applyFormat = ((RibbonDropDownBase)apply).Items["ApplyFormatOnly"];
                applyFormat.Enabled = CanApplyFormatOnly();
            }
        }

        /// <summary>
        /// Builds a square ribbon icon from an embedded icon resource at the given pixel size.
        /// </summary>
        private Icon GetIcon(Assembly assembly, string resourceName, int size)
        {
            return Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(assembly, resourceName, size).ToBitmap());
        }

        /// <summary>
        /// Only in legacy style mode, adds Manage Style and Alternating Row buttons to the Settings
        /// tab's Appearance group. Each button gets a 32-pixel and a 16-pixel icon at the current
        /// scale.
        /// </summary>
        private void AddAppearanceItems(ResourceManager rm)
        {
            bool excelMode = (bookSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None;
            if (!excelMode)
            {
                RibbonTab tab = ribbonBar.Tabs["Settings"];
                RibbonGroup group = tab.Groups["Appearance"];

                RibbonButton button = new RibbonButton();
                button.Name = "ManageStyle";
                button.CommandName = "StyleSettings";
                button.Text = rm.GetString("Settings.Appearance.ManageStyle.Text");
                button.KeyTip = rm.GetString("Settings.Appearance.ManageStyle.KeyTip");
                button.ToolTip = rm.GetString("Settings.Appearance.ManageStyle.ToolTip");

                Type resources = typeof(Designer);
                int size = (int)Math.Round(FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor * 32, MidpointRounding.AwayFromZero);
                int smallSize = (int)Math.Round(FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor * 16, MidpointRounding.AwayFromZero);

                Icon icon = Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(resources.Assembly, RES + "ManageStyle.ico", size).ToBitmap());
                button.IconSet.Add(icon);
                icon = Icon.FromImage(new Size(smallSize, smallSize), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(resources.Assembly, RES + "ManageStyle.ico", smallSize).ToBitmap());
                button.IconSet.Add(icon);
                group.Add(button);

                button = new RibbonButton();
                button.Name = "AlternatingRow";
                button.CommandName = "AlternatingRowSettings";
                button.Text = rm.GetString("Settings.Appearance.AlternatingRow.Text");
                button.KeyTip = rm.GetString("Settings.Appearance.AlternatingRow.KeyTip");
                button.ToolTip = rm.GetString("Settings.Appearance.AlternatingRow.ToolTip");

                icon = Icon.FromImage(new Size(size, size), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(resources.Assembly, RES + "AlternatingRow.ico", size).ToBitmap());
                button.IconSet.Add(icon);
                icon = Icon.FromImage(new Size(smallSize, smallSize), Color.Empty, FarPoint.Win.DPISupporting.DPIUtils.GetIcon(resources.Assembly, RES + "AlternatingRow.ico", smallSize).ToBitmap());
                button.IconSet.Add(icon);
                group.Add(button);
            }
        }

        /// <summary>
        /// Inserts a Cell Validators item at the top of the Data Validation split button. It runs
        /// the DataValidation command with the parameter "CellValidators". A DropDown handler
        /// disables it while an object is selected.
        /// </summary>
        private void AddCellValidatorsItem(ResourceManager rm)
        {
            RibbonTab tab = ribbonBar.Tabs["Data"];
            RibbonSplitButton dataValidation = (RibbonSplitButton)tab.Groups["DataTools"].Items["DataValidation"];
            dataValidation.DropDown += new EventHandler(DataValidation_DropDown);

            RibbonButton cellValidators = new RibbonButton();
            cellValidators.Name = "CellValidators";
            cellValidators.Text = rm.GetString("DataTools.DataValidation.CellValidators.Text");
            cellValidators.CommandName = "DataValidation";
            cellValidators.CommandParameter = "CellValidators";

            Type resources = typeof(Designer);
            int size = (int)Math.Round(FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor * 16, MidpointRounding.AwayFromZero);
            cellValidators.IconSet.Add(GetIcon(resources.Assembly, RES + "CellValidators.ico", size));
            dataValidation.Items.Insert(0, cellValidators);
        }

        private void DataValidation_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton dataValidation = (RibbonSplitButton)sender;
            // Cell validators apply to cells, so the item is off while a shape or other windowless
            // object is selected.
            dataValidation.Items["CellValidators"].Enabled = !HasSelectedObject;
        }

        /// <summary>
        /// Returns null without a Settings tab. When the tab exists, its Designer group must exist
        /// too.
        /// </summary>
        private RibbonMenu GetPreferencesMenu()
        {
            RibbonTab tab = ribbonBar.Tabs["Settings"];
            if (tab == null)
            {
                return null;
            }

            return tab.Groups["Designer"].Items["Preferences"] as RibbonMenu;
        }

        /// <summary>
        /// Returns the button so callers can set more properties on it. The cast requires the item
        /// to be a toggle button.
        /// </summary>
        private RibbonToggleButton SetToggleButtonPressed(RibbonMenu menu, string name, bool pressed)
        {
            RibbonToggleButton button = (RibbonToggleButton)menu.Items[name];
            button.Pressed = pressed;
            return button;
        }

        private void UpdateFormTitle()
        {
            // Example: a workbook named "Book1" gives "Book1 - " followed by the resource title.
            form.Text = bookSpread.AsWorkbook().Name + " - " + formTitle;
        }

        /// <summary>
        /// Brings the grid and status labels up to date after edits. It does nothing when the grid
        /// is hidden, there is no active sheet or the sheet list is being cleared. In drawing mode
        /// the grid is only cleared.
        /// </summary>
        private void UpdateStatus()
        {
            if (!ShowPropertyGrid) return;
            if (bookSpread == null || bookSpread.ActiveSheet == null || bookSpread.Sheets.ClearInnerListOnly) return;

            // for DrawingSpace object selection, propgrid should be clear
            if (IsApplyDrawingMode)
            {
                propGrid.SelectedObject = null;
                return;
            }

            UpdateSelectedPropset();

            //show cell/range coordinates
            UpdateSelectionStatus();

            // An explicit refresh runs when the combo is not on Selected item or the grid shows a
            // shape.
            if (this.cboSelect.SelectedIndex != (int)SelectedItem.SelectedItem ||
                this.propGrid.SelectedObject is PSShape)
            {
                propGrid.Refresh();
            }
        }

        /// <summary>
        /// Called just before a ribbon command executes; handles the designer's own commands.
        /// </summary>
        private void RibbonBar_CommandExecuting(object sender, ExecuteCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "SaveAs":
                    // A SaveAs carrying a non-empty file name is handled here as a PDF export.
                    // Without a name, the ribbon's own Save As runs.
                    var fileName = e.Parameter as string;
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        e.Handled = true;
                        SaveToPdf(e.Parameter as string);
                        break;
                    }
                    break;

                case HelpCommand:
                    e.Handled = true;
                    common.DisplayHelp(ribbonBar.FindForm(), "spwin-designerguide.html");
                    break;

                case ApplyCommand:
                    e.Handled = true;
                    // Data-only or format-only applies leave the designer dirty so the rest can
                    // still be applied. Only a successful apply of all changes clears it.
                    if (ApplyChanged((ItemKind)e.Parameter))
                    {
                        if ((ItemKind)e.Parameter != ItemKind.AllChanges)
                        {
                            break;
                        }
                        SetDirty(false);
                    }
                    break;

                case ApplyExitCommand:
                    e.Handled = true;
                    // The form is closed later in RibbonBar_CommandExecuted. If this apply failed,
                    // the still-dirty designer prompts again while closing.
                    if (ApplyChanged(ItemKind.AllChanges))
                    {
                        SetDirty(false);
                    }
                    break;

                case RevertCommand:
                    e.Handled = true;
                    // Revert's work runs in RibbonBar_CommandExecuted, and Exit's close happens
                    // there too. Marking them handled here stops the ribbon from acting on them.
                    break;

                case ExitCommand:
                    e.Handled = true;
                    break;

                case AllowDragFillItem:
                    e.Handled = true;
                    // The assignment inside the condition stores the preference and decides which
                    // way the flag is set.
                    if (allowDragFill = Convert.ToBoolean(e.Parameter))
                    {
                        bookSpread.DesignerBehaviors |= DesignerBehaviors.AllowDragFill;
                    }
                    else
                    {
                        bookSpread.DesignerBehaviors &= ~DesignerBehaviors.AllowDragFill;
                    }

                    break;

                case SaveSplitBarItem:
                    e.Handled = true;
                    saveSplitBars = Convert.ToBoolean(e.Parameter);
                    break;

                case ShowPropertyGridItem:
                    e.Handled = true;
                    // Goes through the property, so the grid panel collapses or expands at once.
                    ShowPropertyGrid = Convert.ToBoolean(e.Parameter);

                    break;

                case ShowAllTypeConditionalFormatItem:
                    e.Handled = true;
                    showAllConditionWithFormat = Convert.ToBoolean(e.Parameter);

                    ShowConditionsWithFormatting();

                    break;

                case ShowHiddenSheetsItem:
                    {
                        e.Handled = true;
                        showHiddenSheets = Convert.ToBoolean(e.Parameter);
                        if (showHiddenSheets)
                        {
                            bookSpread.DesignerBehaviors |= DesignerBehaviors.ShowHiddenSheets;
                        }
                        else
                        {
                            bookSpread.DesignerBehaviors &= ~DesignerBehaviors.ShowHiddenSheets;
                        }

                        // Rebuilds the combo only if it no longer holds its three entries.
                        ChangeTreeComboItems();
                        break;
                    }

                case "OldCfGreaterThanOrEqualTo":
                case "OldCfLessThan":
                case "OldCfGreaterThan":
                case "OldCfLessThanOrEqualTo":
                case "OldCfEqualTo":
                case "OldCfIsFalse":
                case "OldCfIsEmpty":
                case "OldCfBetween":
                case "OldCfNotEqualTo":
                case "OldCfNotBetween":
                case "OldCfIsTrue":
                    e.Handled = true;
                    // All legacy comparison buttons go to one handler, which maps the command name
                    // to an operator.
                    ConditionalItem_ItemClicked(e.CommandName);
                    break;

                case "OldCfClearRules":
                    e.Handled = true;
                    ClearConditional_ItemClicked();
                    break;

                case DynamicArrayCommand:
                    e.Handled = true;
                    CheckCalculationEngineMenuChecked(true);
                    break;

                case ReserveFormulaWhiteSpacesCommand:
                    e.Handled = true;
                    CheckCalculationEngineMenuChecked(false);
                    break;

                case nameof(BuiltInCommands.Open):
                case nameof(BuiltInCommands.OpenRecentDocument):
                    // Records the legacy behaviors before the open, so RibbonBar_CommandExecuted
                    // can tell whether the file changed the style mode.
                    this.currentLegacyBehaviors = bookSpread.LegacyBehaviors;
                    break;
            }
        }

        /// <summary>
        /// Called after a ribbon command has executed; marks the designer as changed unless the command does not modify the workbook.
        /// </summary>
        private void RibbonBar_CommandExecuted(object sender, ExecuteCommandEventArgs e)
        {
            // Commands in this first list leave the dirty flag alone: help, dialogs, views,
            // preference toggles, and commands whose effects are tracked elsewhere. A command that
            // reaches the end of the method marks the designer dirty and refreshes the status.
            switch (e.CommandName)
            {
                case HelpCommand:
                case "Copy":
                case "Find":
                case "GoTo":
                case "Sort":
                case ApplyCommand:
                case "About":
                case "Print":
                case "Group":
                case ShowStartupScreenItem:
                case AutoLaunchOnNewInstanceItem:
                case AllowDragFillItem:
                case SaveSplitBarItem:
                case ShowPropertyGridItem:
                case ShowHiddenSheetsItem:
                case ShowAllTypeConditionalFormatItem:
                case DynamicArrayCommand:
                case "PrintPreview":
                case "SpecialCells":
                case "NewCellStyle":
                case "InsertSlicer":
                case "OldCfEqualTo":
                case "OldCfIsFalse":
                case "OldCfIsEmpty":
                case "OldCfBetween":
                case ReserveFormulaWhiteSpacesCommand:
                case "EnhancedSparklineSettings":
                case "SparklineVerticalMinValue":
                case "SparklineVerticalMaxValue":
                case "OldCfGreaterThanOrEqualTo":
                case "PrintPdf":
                case "GoalSeek":
                case "GroupInfoSettings":
                case "InsertFormControl":
                case "SheetSkinSettings":
                case "InsertChartDialog":
                case "SparklineEditData":
                case "SparklineAxisType":
                case "Camera":
                case "InsertFunction":
                case "ReplacePicture":
                case "ConvertToRange":
                case "DataValidation":
                case "ClearRecentDocuments":
                case "ShapeTextPictureFill":
                case "ThicknessLegacyShape":
                case "InsertComment":
                case "TextToColumns":
                case "ForecastSheet":
                case "ManageCfRules":
                case "SheetSettings":
                case "PictureInCell":
                case "NewTableStyle":
                case "OldCfLessThan":
                case "CreateLink":
                case "DefineName":
                case "Properties":
                case "NameManager":
                case "ShowComment":
                case "ColumnWidth":
                case "ResizeTable":
                case "DeleteShape":
                case "CreateTable":
                case "DeleteCells":
                case "BrowseTheme":
                case "FormatCells":
                case "InsertCells":
                case "OldCfIsTrue":
                case "Outline":
                case "Ungroup":
                case "Picture":
                case "NavigateComment":
                case "ShapeEditPoints":
                case "CreateSparkline":
                case "OldCfNotEqualTo":
                case "OldCfNotBetween":
                case "OldCfClearRules":
                case "NewCfRule":
                case "RowHeight":
                case "AddSymbol":
                case "DataTable":
                case "DefaultColumnWidth":
                case "SpreadSkinSettings":
                case "TabStripSettings":
                case "RemoveDuplicates":
                case "ShapePictureFill":
                case "OldCfGreaterThan":
                case "CreateEnhancedSparkline":
                case "DropShadowLegacyShape":
                case "OldCfLessThanOrEqualTo":
                    return;

                case "CfRule":
                    {
                        // Condition rule names that open a dialog return without marking dirty.
                        // Any other rule, or a missing parameter, falls through to SetDirty.
                        string rule = e.Parameter as string;
                        if (rule != null)
                        {
                            switch (rule)
                            {
                                case "GreaterThan":
                                case "LessThan":
                                case "Between":
                                case "EqualTo":
                                case "TextThatContains":
                                case "ADateOccurring":
                                case "DuplicateValues":
                                case "Top10Percentage":
                                case "Top10Items":
                                case "Bottom10Items":
                                case "Bottom10Percentage":
                                    return;
                            }
                        }

                        break;
                    }

                case "Zoom":
                    {
                        // Zoom only updates the status label and does not mark the workbook
                        // changed.
                        if (this.ActiveSheet != null)
                        {
                            this.lblStatusZoomText.Text = this.ZoomPercentageText;
                        }

                        return;
                    }

                case RevertCommand:
                    {
                        // Revert unhooks every handler while it reloads, so they are hooked again
                        // here after a confirmed revert, and the designer is no longer dirty.
                        if (Revert())
                        {
                            UpdateUndoRedoButtons();
                            HandlersAdd();
                            UpdateSelectionStatus();
                            UpdateFormTitle();
                            SetDirty(false);
                            if (this.ActiveSheet != null)
                            {
                                this.lblStatusZoomText.Text = this.ZoomPercentageText;
                            }
                        }

                        return;
                    }

                case "InsertShape":
                    {
                        // With the enhanced shape engine, shape changes reach the dirty flag
                        // through state events. Only legacy shape inserts fall through to SetDirty
                        // here.
                        if (this.bookSpread.Features.EnhancedShapeEngine)
                        {
                            return;
                        }

                        break;
                    }

                case "Open":
                case "OpenRecentDocument":
                    {
                        // If legacyMode is changed, update settings
                        if (((bookSpread.LegacyBehaviors ^ currentLegacyBehaviors) & LegacyBehaviors.Style) != LegacyBehaviors.None)
                        {
                            // Re-adds the designer's ribbon items and refreshes the preference
                            // toggles when the opened file switched between legacy and non-legacy
                            // style.
                            ResourceManager rm = new ResourceManager(typeof(Designer));
                            UpdateApplicationMenuAndRibbonSettings(rm);
                            UpdatePreferencesItems();
                        }
                        if (showAllConditionWithFormat)
                        {
                            ShowConditionsWithFormatting();
                        }
                        UpdateUndoRedoButtons();
                        // HandlersAdd removes every subscription before adding it, so running it
                        // again never doubles a handler. The break lets an opened file mark the
                        // designer dirty.
                        HandlersAdd();
                        UpdateSelectionStatus();
                        UpdateFormTitle();
                        break;
                    }

                case "New":
                    {
                        UpdateUndoRedoButtons();
                        HandlersAdd();
                        UpdateSelectionStatus();
                        UpdateFormTitle();
                        break;
                    }

                case "Save":
                case "SaveAs":
                    // Saving only updates the title and leaves the dirty flag as it is.
                    UpdateFormTitle();
                    return;

                case ExitCommand:
                case ApplyExitCommand:
                    // Closing goes through Form_FormClosing, which prompts if changes remain.
                    form.Close();
                    return;
            }

            SetDirty(true);
            UpdateStatus();
        }

        private void checkValue(object sender, ErrorEventArgs e)
        {
            if (!(e.Exception is OutOfMemoryException))
            {
                MessageBox.Show(e.ErrorMessage, bookSpread.MessageBoxCaption, MessageBoxButtons.OK);
                e.Cancel = true;
            }
        }

        //prior to saving in pdf check for different pdf settings
        private void SaveToPdf(string fileName)
        {
            // The active sheet's PDF print settings are saved, every visible sheet is set to
            // single-file PDF output at the given path, and the book is printed. The settings are
            // restored in the finally block even if printing throws.
            var activeSheet = bookSpread.ActiveSheet;
            var activePrintInfo = activeSheet.PrintInfo;
            bool isPrintToPdf = activePrintInfo.PrintToPdf;
            string pdfFileName = activePrintInfo.PdfFileName;
            PdfWriteMode pdfWriteMode = activePrintInfo.PdfWriteMode;

            ChangeActivePrintInfo(true, fileName, PdfWriteMode.Single);
             
            try
            {
                bookSpread.PrintSheet(-1, false);
            }
            finally
            {
                ChangeActivePrintInfo(isPrintToPdf, pdfFileName, pdfWriteMode);
            }
        }

        /// <summary>
        /// Applies the same PDF settings to each visible sheet in order.
        /// </summary>
        private void ChangeActivePrintInfo(bool isPrintToPdf, string pdfFilename, PdfWriteMode pdfWriteMode)
        {
            for (int sheetindex = 0, sheetCount = bookSpread.Sheets.Count; sheetindex < sheetCount; sheetindex++)
            {
                SheetView sheetView = bookSpread.Sheets[sheetindex];
                if (!sheetView.Visible) continue;  // Don't print hidden sheet (Ex. Excel)
                sheetView.PrintInfo.PrintToPdf = isPrintToPdf;
                sheetView.PrintInfo.PdfFileName = pdfFilename;
                sheetView.PrintInfo.PdfWriteMode = pdfWriteMode;
            }
        }

        /// <summary>
        /// Handles the Apply and Apply and Exit commands when Apply takes place.
        /// This method is called when changes are applied in the "Designer".
        /// </summary>
        private bool ApplyChanged(ItemKind applyKind)
        {
            //This temporary value indicates when to potentially flash up the group warning dialog.
            bool groupDataModelWarning = designSpread.Site != null && designSpread.Site.DesignMode;
            //This indicates if the book spread uses no legacy style and so goes through Excel files.
            bool excelMode = (bookSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None;
            // Set only for data-only applies. It is passed to bookSpread.Save in the legacy path.
            bool serializedTarget = false;
            // One data source per book sheet, in order. It is padded with nulls later and
            // reassigned to the target's sheets after the copy.
            System.Collections.ArrayList dataSourceList = new System.Collections.ArrayList();
            // Each book sheet's SerializeModels flag, reapplied to the target sheet at the same
            // index.
            object[] serialization = null;

            // Applying data only (ItemKind.DataOnly) refuses to run when a sheet that exists only on
            // the target has a name the book spread already uses. Copying would then give two
            // sheets the same name.
            if (applyKind == ItemKind.DataOnly)
            {
                // Example: target 4 sheets and book 3 means only target sheet 3's name is looked
                // up in the book.
                int targetSheetCount = designSpread.Sheets.Count;
                int bookSheetCount = bookSpread.Sheets.Count;

                if (targetSheetCount > bookSheetCount)
                {
                    for (int i = bookSheetCount; i <= targetSheetCount - 1; i++)
                    {
                        if (bookSpread.Sheets.Find(designSpread.Sheets[i].SheetName) != null)
                        {
                            MessageBox.Show(common.rm.GetString("DuplicatedSheetName"), bookSpread.MessageBoxCaption, MessageBoxButtons.OK);
                            return false;
                        }
                    }
                }

                serializedTarget = true;
            }

            // Holds the book's serialized content for the copy. It is closed in the finally block.
            GrapeCity.Core.ChunkedMemoryStream cbuf = new GrapeCity.Core.ChunkedMemoryStream();
            // Ends any cell or shape edit so its pending value is included in what is copied.
            bookSpread.StopCellEditing();
            if (SelectedWorkbookSheet != null && bookSpread.Features.EnhancedShapeEngine)
                SelectedWorkbookSheet.Drawing.StopEditingShape();
            // Both spreads get this index back at the end.
            int oldSheetIndex = bookSpread.ActiveSheetIndex;

            // origSheetModels keeps copies of the target's data models so a legacy format-only
            // apply can put the target's own data back after the open. dstSheetModels keeps copies
            // of the book's models, which the finally block restores after they were replaced with
            // empty ones.
            FarPoint.Win.Spread.Model.ISheetDataModel[] origSheetModels = null;
            FarPoint.Win.Spread.Model.ISheetDataModel[] dstSheetModels = null;

            // for group
            Hashtable groupSheets = null;

            // Everything from here to the finally block can swap data models on the book spread,
            // so the finally block must put back the emptied models and every group model stored
            // in groupSheets, even when the method returns false partway through.
            try
            {
                // Paired with ResumeLayout in the finally block.
                bookSpread.SuspendLayout();

                if (applyKind == ItemKind.FormatOnly)
                {
                    if (!excelMode)
                    {
                        if (designSpread.Sheets != null && designSpread.Sheets.Count > 0)
                        {
                            origSheetModels = new FarPoint.Win.Spread.Model.ISheetDataModel[designSpread.Sheets.Count];

                            for (int srcIdx = 0; srcIdx <= designSpread.Sheets.Count - 1; srcIdx++)
                            {
                                origSheetModels[srcIdx] = designSpread.Sheets[srcIdx].Models.Data;

                                // Default and group data models are deep-copied through
                                // serialization. Any other model kind is kept by reference.
                                if (origSheetModels[srcIdx] is FarPoint.Win.Spread.Model.DefaultSheetDataModel || origSheetModels[srcIdx] is FarPoint.Win.Spread.Model.GroupDataModel)
                                {
                                    FarPoint.Win.Spread.Model.BaseSheetDataModel m = (FarPoint.Win.Spread.Model.BaseSheetDataModel)origSheetModels[srcIdx];
                                    origSheetModels[srcIdx] = GetSheetDataModelClone(m);
                                }
                            }
                        }

                        if (bookSpread.Sheets != null && bookSpread.Sheets.Count > 0)
                        {
                            dstSheetModels = new FarPoint.Win.Spread.Model.ISheetDataModel[bookSpread.Sheets.Count];

                            for (int idx = 0; idx <= bookSpread.Sheets.Count - 1; idx++)
                            {
                                dstSheetModels[idx] = bookSpread.Sheets[idx].Models.Data;

                                if (dstSheetModels[idx] is FarPoint.Win.Spread.Model.DefaultSheetDataModel || dstSheetModels[idx] is FarPoint.Win.Spread.Model.GroupDataModel)
                                {
                                    FarPoint.Win.Spread.Model.BaseSheetDataModel m = (FarPoint.Win.Spread.Model.BaseSheetDataModel)dstSheetModels[idx];
                                    dstSheetModels[idx] = GetSheetDataModelClone(m);
                                }

                                // The book sheet gets an empty model of the same size, so the
                                // legacy Save writes formatting but no cell data.
                                bookSpread.Sheets[idx].Models.Data = new DefaultSheetDataModel(bookSpread.Sheets[idx].RowCount, bookSpread.Sheets[idx].ColumnCount);
                            }
                        }
                    }
                }
                else if (groupDataModelWarning)
                {
                    // In design mode, each grouped book sheet has its group model set aside in
                    // groupSheets and is given its underlying target model for the copy. The
                    // finally block reinstates the group models, including when the warning is
                    // cancelled.
                    bool warningGroup = false;

                    for (int idx = 0; idx <= bookSpread.Sheets.Count - 1; idx++)
                    {
                        if (bookSpread.Sheets[idx].Models.Data is FarPoint.Win.Spread.Model.IGroupSupport)
                        {
                            if (groupSheets == null)
                            {
                                groupSheets = new Hashtable();
                            }

                            warningGroup = true;
                            groupSheets.Add(idx, bookSpread.Sheets[idx].Models.Data);
                            FarPoint.Win.Spread.Model.ISheetDataModel originalModel = ((FarPoint.Win.Spread.Model.IGroupSupport)bookSpread.Sheets[idx].Models.Data).TargetModel;
                            bookSpread.Sheets[idx].Models.Data = originalModel;
                        }
                    }

                    if (warningGroup)
                    {
                        if (MessageBox.Show(common.rm.GetString("GroupWarning"), bookSpread.MessageBoxCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                        {
                            return false;
                        }
                    }
                }

                // Wait cursor for the rest of the apply. It is reset near the end of the method.
                Cursor.Current = Cursors.WaitCursor;

                // check the condition before applying changes: auto-generate columns and auto-cell types
                if (CheckDataAutoGenerateColumns())
                {
                    // A Cancel in either data check stops the apply. The finally block still
                    // restores the models.
                    return false;
                }

                if (CheckDataAutoCellTypes())
                {
                    return false;
                }

                // collect the data sets of the design spread
                ArrayList designDataSets = new ArrayList();
                // In design mode, DataSet sources of the target are collected so a book sheet
                // bound to a DataSet with the same name gets the target's instance. Example: book
                // sheet bound to a DataSet named "Orders" while the target also has "Orders" means
                // the target's object is reused.
                if (groupDataModelWarning)
                {
                    for (int srcIdx = 0; srcIdx <= designSpread.Sheets.Count - 1; srcIdx++)
                    {
                        if (designSpread.Sheets[srcIdx].DataSource != null)
                        {
                            if (designSpread.Sheets[srcIdx].DataSource is System.Data.DataSet)
                                designDataSets.Add(designSpread.Sheets[srcIdx].DataSource);
                        }
                    }
                }

                for (int idx = 0; idx <= bookSpread.Sheets.Count - 1; idx++)
                {
                    bool found = false;
                    if (bookSpread.Sheets[idx].DataSource != null)
                    {
                        // check whether there are the dataset with same name
                        if (bookSpread.Sheets[idx].DataSource is System.Data.DataSet)
                        {
                            foreach (var ds in designDataSets)
                            {
                                if (ds is System.Data.DataSet)
                                {
                                    if (((System.Data.DataSet)ds).DataSetName == ((System.Data.DataSet)bookSpread.Sheets[idx].DataSource).DataSetName)
                                    {
                                        dataSourceList.Add(ds);
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Otherwise the book sheet's own source, possibly null, is kept in the list.
                    if (!found)
                        dataSourceList.Add(bookSpread.Sheets[idx].DataSource);
                }

                serialization = new object[bookSpread.Sheets.Count];
                for (int idx = 0; idx <= bookSpread.Sheets.Count - 1; idx++)
                {
                    serialization[idx] = bookSpread.Sheets[idx].SerializeModels;
                }

                if (groupDataModelWarning)
                {
                    // remove the design spread's sheets which do not exist in the book spread
                    int targetSheetCount = designSpread.Sheets.Count;
                    // Extra target sheets are removed from the end down. With target 5 and book 3,
                    // indices 4 and 3 are removed.
                    int bookSheetCount = bookSpread.Sheets.Count;
                    if (bookSheetCount < targetSheetCount)
                    {
                        for (int idx = targetSheetCount - 1; idx >= bookSheetCount; idx--)
                            designSpread.Sheets.RemoveAt(idx);
                    }
                }

                (form as IRibbonForm)?.OnExecuteCommand(this, new ExecuteCommandEventArgs("SpreadDesigner_Applying", null));

                if (!standAlone)
                {
                    // Copies features from the book to the target before the content. Passing true
                    // tells the target's UI manager when the legacy style mode changed.
                    this.SetSpreadFeatures(this.bookSpread, this.designSpread, true);
                }

                if (excelMode)
                {
                    if (applyKind == ItemKind.AllChanges)
                    {
                        // The full copy writes the book as an OOXML stream and rewinds it, so the
                        // default case can open it in the target.
                        bookSpread.SaveExcel(cbuf, ExcelSaveFlags.UseOOXMLFormat | ExcelSaveFlags.Exchangeable | ExcelSaveFlags.DocumentCaching);
                        cbuf.Seek(0, System.IO.SeekOrigin.Begin);
                    }

                    FpSpread source;
                    GrapeCity.Spreadsheet.IWorksheets sourceSheets;
                    switch (applyKind)
                    {
                        case ItemKind.DataOnly:
                            source = bookSpread;
                            sourceSheets = source.AsWorkbook().Worksheets;
                            // Covers only sheets both spreads have. Each target sheet has its data
                            // cleared, then the overlapping block is copied. Example: source
                            // 100x10 and target 50x20 copy 50x10, leaving the rest of the target
                            // empty.
                            for (int i = 0, n = Math.Min(sourceSheets.Count, designSpread.Sheets.Count); i < n; i++)
                            {
                                GrapeCity.Spreadsheet.Worksheet src = (GrapeCity.Spreadsheet.Worksheet)sourceSheets[i];
                                GrapeCity.Spreadsheet.Worksheet dst = (GrapeCity.Spreadsheet.Worksheet)designSpread.AsWorkbook().Worksheets[i];
                                int rows = Math.Min(src.RowCount, dst.RowCount);
                                int columns = Math.Min(src.ColumnCount, dst.ColumnCount);
                                dst.Clear(0, 0, dst.RowCount, dst.ColumnCount, GrapeCity.Spreadsheet.ManipulationOptions.Data);
                                if (rows != 0 && columns != 0)
                                {
                                    src.Copy(0, 0, 0, 0, rows, columns, GrapeCity.Spreadsheet.ManipulationOptions.Data, dst);
                                }
                            }
                            break;

                        case ItemKind.FormatOnly:
                            source = bookSpread;
                            sourceSheets = source.AsWorkbook().Worksheets;
                            for (int i = 0, n = Math.Min(sourceSheets.Count, designSpread.Sheets.Count); i < n; i++)
                            {
                                GrapeCity.Spreadsheet.Worksheet src = (GrapeCity.Spreadsheet.Worksheet)sourceSheets[i];
                                GrapeCity.Spreadsheet.Worksheet dst = (GrapeCity.Spreadsheet.Worksheet)designSpread.AsWorkbook().Worksheets[i];
                                int rows = Math.Min(src.RowCount, dst.RowCount);
                                int columns = Math.Min(src.ColumnCount, dst.ColumnCount);
                                // The format-only copy clears and copies formatting the same way.
                                // It also carries the background image, layout and grid lines for
                                // each sheet and for the spread.
                                dst.Clear(0, 0, dst.RowCount, dst.ColumnCount, GrapeCity.Spreadsheet.ManipulationOptions.Formatting);
                                if (rows != 0 && columns != 0)
                                {
                                    src.Copy(0, 0, 0, 0, rows, columns, GrapeCity.Spreadsheet.ManipulationOptions.Formatting, dst);
                                }
                                designSpread.Sheets[i].BackgroundImage = source.Sheets[i].BackgroundImage;
                                designSpread.Sheets[i].BackgroundImageLayout = source.Sheets[i].BackgroundImageLayout;
                                designSpread.Sheets[i].VerticalGridLine = source.Sheets[i].VerticalGridLine;
                                designSpread.Sheets[i].HorizontalGridLine = source.Sheets[i].HorizontalGridLine;
                            }
                            designSpread.BackgroundImage = source.BackgroundImage;
                            designSpread.BackgroundImageLayout = source.BackgroundImageLayout;
                            break;

                        default:
                            // Reached only for a full apply, using the stream written above.
                            designSpread.OpenExcel(cbuf, ExcelOpenFlags.UseOOXMLFormat);
                            break;
                    }
                }
                else
                {
                    // Legacy path: the book is saved natively, with serializedTarget for
                    // data-only, and opened into the target. For format-only the book's models
                    // were emptied above, so no cell data travels.
                    bookSpread.Save(cbuf, serializedTarget);
                    cbuf.Seek(0, System.IO.SeekOrigin.Begin);
                    designSpread.Open(cbuf, false);
                }

                // Pads the list with nulls so every target sheet has an entry. Extra sheets end up
                // unbound.
                if (designSpread.Sheets.Count > dataSourceList.Count)
                {
                    for (int i = dataSourceList.Count; i < designSpread.Sheets.Count; i++)
                    {
                        dataSourceList.Add(null);
                    }
                }

                if (designSpread.Sheets.Count > serialization.Length)
                {
                    // Array.Resize fills the new slots with null, and Convert.ToBoolean(null) is
                    // false, so extra sheets get SerializeModels false.
                    Array.Resize<object>(ref serialization, designSpread.Sheets.Count);
                }

                for (int i = 0; i <= designSpread.Sheets.Count - 1; i++)
                {
                    // The row count is taken before rebinding and reduced by one when new rows are
                    // allowed. It is written back after the source is set. Unlocked shapes are
                    // locked around the rebinding by GetShapeList and unlocked by SetShapeList.
                    int rowCount = designSpread.Sheets[i].RowCount;
                    if (designSpread.Sheets[i].DataAllowAddNew)
                    {
                        rowCount--;
                    }

                    System.Collections.ArrayList shapeList = null;
                    if (designSpread.Sheets[i].DataAllowAddNew)
                    {
                        shapeList = GetShapeList(designSpread.Sheets[i]);
                    }

                    designSpread.Sheets[i].DataSource = dataSourceList[i];
                    designSpread.Sheets[i].RowCount = rowCount;
                    if (designSpread.Sheets[i].DataAllowAddNew && shapeList != null)
                    {
                        SetShapeList(shapeList);
                    }

                    designSpread.Sheets[i].SerializeModels = System.Convert.ToBoolean(serialization[i]);
                }

                // For a legacy format-only apply, the target's saved data models are put back so
                // the target keeps its own data under the new formatting.
                if (applyKind == ItemKind.FormatOnly)
                {
                    if ((designSpread.Sheets != null) && origSheetModels != null)
                    {
                        // here to clear back data content for different count of row and column.
                        List<String> sheetNames = new List<String>();
                        for (var n = 0; n <= designSpread.Sheets.Count - 1; n++)
                        {
                            sheetNames.Add(designSpread.Sheets[n].SheetName);
                            // Sheets get unique temporary names such as "_TEMP_SHEETNAME_APPLY_0"
                            // during the model swap and their real names back afterwards.
                            designSpread.Sheets[n].SheetName = "_TEMP_SHEETNAME_APPLY_" + n;
                        }

                        SheetView orgSheet = null;
                        bool protectState = false;

                        for (int i = 0; i <= designSpread.Sheets.Count - 1; i++)
                        {
                            // Only sheets that had a saved model get one back. Protection is
                            // lifted just for the swap and set back as it was.
                            if (i < origSheetModels.Length)
                            {
                                orgSheet = designSpread.Sheets[i];
                                protectState = orgSheet.Protect;
                                orgSheet.Protect = false;
                                orgSheet.Models.Data = origSheetModels[i];
                                orgSheet.Protect = protectState;
                            }
                        }

                        for (var n = 0; n <= designSpread.Sheets.Count - 1; n++)
                        {
                            designSpread.Sheets[n].SheetName = sheetNames[n];
                        }
                    }
                }
            }
            finally
            {
                // Restores the book's original data models saved before a legacy format-only
                // apply. Protection is lifted around each swap.
                if ((bookSpread.Sheets != null))
                {
                    bool protect = false;

                    // here get back the origional sheets
                    if (dstSheetModels != null)
                    {
                        SheetView dstSheet = null;

                        for (int i = 0; i <= bookSpread.Sheets.Count - 1; i++)
                        {
                            dstSheet = bookSpread.Sheets[i];
                            protect = dstSheet.Protect;
                            dstSheet.Protect = false;
                            dstSheet.Models.Data = dstSheetModels[i];
                            dstSheet.Protect = protect;
                        }
                    }
                }

                // A Hashtable returns null for a missing key, so only grouped sheets get their
                // group model back.
                if (groupSheets != null)
                {
                    for (int idx = 0; idx <= bookSpread.Sheets.Count - 1; idx++)
                    {
                        if (groupSheets[idx] != null)
                        {
                            bookSpread.Sheets[idx].Models.Data = (FarPoint.Win.Spread.Model.ISheetDataModel)groupSheets[idx];
                        }
                    }
                }

                bookSpread.ResumeLayout();
                cbuf.Close();
            }

            if (designSpread.ActiveSheet != null)
            {
                // The target's selection is cleared, and the split layout is removed unless the
                // save split bar preference is on.
                designSpread.ActiveSheet.ClearSelection();
                // The target's active cell always ends up at row 0, column 0.
                designSpread.ActiveSheet.ActiveColumnIndex = 0;
                designSpread.ActiveSheet.ActiveRowIndex = 0;

                if (!standAlone && !saveSplitBars)
                {
                    designSpread.RemoveViewport(-1, -1);
                }
            }

            if (applyKind == ItemKind.AllChanges)
            {
                // Only a full apply replaces the target's charts, so only then do their context
                // menus need reattaching.
                RefreshDesignSpread();
            }

            (form as IRibbonForm)?.OnExecuteCommand(this, new ExecuteCommandEventArgs("SpreadDesigner_Applied", null));

            Cursor.Current = Cursors.Default;
            // Restores the active sheet index from before the apply on both spreads, which assumes
            // the target has a sheet at that index.
            bookSpread.ActiveSheetIndex = oldSheetIndex;
            designSpread.ActiveSheetIndex = oldSheetIndex;

            // after finishing applying. should update the spread to call to propgrid.
            if (designSpread.Site != null && designSpread.Sheets.Count > 0)
            {
                // When the target is sited, the change service is told that the spread and each of
                // its sheets changed, so the host records the new state.
                System.ComponentModel.Design.IComponentChangeService changeService = (System.ComponentModel.Design.IComponentChangeService)designSpread.Site.GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
                if (changeService != null)
                {
                    changeService.OnComponentChanged(designSpread, null, null, null);
                    for (var i = 0; i <= designSpread.Sheets.Count - 1; i++)
                    {
                        changeService.OnComponentChanged(designSpread.Sheets[i], null, null, null);
                    }
                }
            }

            if (designSpread.Sheets.Count > 0)
            {
                for (int i = 0; i <= designSpread.Sheets.Count - 1; i++)
                {
                    // On each worksheet-backed target sheet, the sheet corner's header row and
                    // column are made non-resizable.
                    if (designSpread.Sheets[i].AsWorksheet() != null)
                    {
                        designSpread.Sheets[i].SheetCorner.Rows[-1].Resizable = false;
                        designSpread.Sheets[i].SheetCorner.Columns[-1].Resizable = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Locks the unlocked shapes of the sheet temporarily and returns them.
        /// </summary>
        private System.Collections.ArrayList GetShapeList(SheetView sheetView)
        {
            if (sheetView.DrawingContainer != null && sheetView.DrawingContainer.Count > 0)
            {
                System.Collections.ArrayList shapeList = new System.Collections.ArrayList();

                for (int n = 0; n <= sheetView.DrawingContainer.Count - 1; n++)
                {
                    PSShape shape = (PSShape)sheetView.DrawingContainer.ContainedObjects[n];
                    if (shape != null && !shape.Locked)
                    {
                        shape.Locked = true;
                        shapeList.Add(shape);
                    }
                }

                return shapeList;
            }

            return null;
        }

        /// <summary>
        /// Format-only apply needs the paired sheets to agree on grouping. It is refused when one
        /// sheet is grouped and its partner is not, or when grouped partners differ in row or
        /// column count (target 100x5 against book 100x6 gives false). Zero paired sheets gives
        /// true, and missing sheet collections give false.
        /// </summary>
        private bool CanApplyFormatOnly()
        {
            if (designSpread.Sheets != null && bookSpread.Sheets != null)
            {
                for (int count = Math.Min(designSpread.Sheets.Count, bookSpread.Sheets.Count), i = 0; i < count; i++)
                {
                    if (designSpread.Sheets[i].Models.Data is FarPoint.Win.Spread.Model.GroupDataModel ^ bookSpread.Sheets[i].Models.Data is FarPoint.Win.Spread.Model.GroupDataModel)
                    {
                        return false;
                    }

                    if (designSpread.Sheets[i].Models.Data is FarPoint.Win.Spread.Model.GroupDataModel)
                    {
                        if (designSpread.Sheets[i].RowCount != bookSpread.Sheets[i].RowCount || designSpread.Sheets[i].ColumnCount != bookSpread.Sheets[i].ColumnCount)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlocks the shapes that were locked by <see cref="GetShapeList"/>.
        /// </summary>
        private void SetShapeList(System.Collections.ArrayList shapeList)
        {
            for (int n = 0; n <= shapeList.Count - 1; n++)
            {
                PSShape shape = (PSShape)shapeList[n];
                if (shape != null && shape.Locked)
                {
                    shape.Locked = false;
                }
            }
        }

        /// <summary>
        /// This function check spread sheets, and if there some sheet is not dataaccess.getdatatable type.
        /// show auto generated window.
        /// </summary>
        /// <returns>true: some error occured, false: no problem occured.</returns>
        private bool CheckDataAutoGenerateColumns()
        {
            DialogResult dr = DialogResult.None;
            SheetView sheetView = null;
            System.Data.DataTable table = null;

            for (int k = 0; k <= bookSpread.Sheets.Count - 1; k++)
            {
                sheetView = bookSpread.Sheets[k];
                if (sheetView.DataSource != null && sheetView.AutoGenerateColumns)
                {
                    table = ((FarPoint.Win.Spread.Model.DefaultSheetDataModel)sheetView.Models.Data).GetDataTable();

                    if (table != null && sheetView.Models.Data is FarPoint.Win.Spread.Model.IDataSourceSupport)
                    {
                        FarPoint.Win.Spread.Model.IDataSourceSupport data = (FarPoint.Win.Spread.Model.IDataSourceSupport)sheetView.Models.Data;

                        for (int i = 0; i <= table.Columns.Count - 1; i++)
                        {
                            // Example: table column 2 is named "Price" but model column 2 is bound
                            // to "Cost", so the prompt is shown.
                            if (!data.IsColumnBound(i) || table.Columns[i].ColumnName != data.GetDataColumnName(i))
                            {
                                dr = MessageBox.Show(common.rm.GetString("AutoGenColumnsPrompt1") + k.ToString() + common.rm.GetString("AutoGenColumnsPrompt2"),
                                 bookSpread.MessageBoxCaption, MessageBoxButtons.YesNoCancel);

                                if (dr == DialogResult.Yes)
                                {
                                    // Column names are captured before auto-generation is turned
                                    // off and then written back column by column, so the bindings
                                    // stay where they are.
                                    string[] names = new string[sheetView.ColumnCount + 1];
                                    for (int i2 = 0; i2 <= sheetView.ColumnCount - 1; i2++)
                                    {
                                        names[i2] = data.GetDataColumnName(i2);
                                    }

                                    data.AutoGenerateColumns = false;
                                    for (int i3 = 0; i3 <= sheetView.ColumnCount - 1; i3++)
                                    {
                                        data.SetModelDataColumn(i3, names[i3]);
                                    }
                                }
                                else if (dr != DialogResult.No)
                                {
                                    return true;
                                }

                                break;
                            }
                        }
                    }
                }
            }

            // True only if the last prompt answer was Cancel.
            return dr == DialogResult.Cancel;
        }

        /// <summary>
        /// Binds a temporary spread to each bound sheet's data source to see the cell types and
        /// widths automatic binding would produce. When automatic cell types are on and a bound
        /// column's type differs by full type name, the user is asked. Yes turns them off while
        /// keeping column widths, and Cancel aborts. In legacy style it also compares widths for
        /// auto-sized columns and offers to turn auto-sizing off.
        /// </summary>
        private bool CheckDataAutoCellTypes()
        {
            DialogResult dr = DialogResult.None;
            for (int k = 0; k <= bookSpread.Sheets.Count - 1; k++)
            {
                SheetView sheetView = bookSpread.Sheets[k];
                if (sheetView.DataSource != null)
                {
                    bool isChanged = false;
                    bool isSizeChanged = false;

                    // A throwaway spread is bound to the same source to see the cell types and
                    // widths that automatic binding would produce. It is disposed at the end of
                    // the sheet, or before a Cancel returns.
                    FpSpread tempBook = new FpSpread(bookSpread.LegacyBehaviors);
                    SheetView newSheetView = tempBook.AddNewSheetView(-1, null, -1, -1, true, false);
                    newSheetView.DataSource = sheetView.DataSource;
                    newSheetView.DataMember = sheetView.DataMember;

                    FarPoint.Win.Spread.CellType.ICellType originalCellType = null;
                    FarPoint.Win.Spread.CellType.ICellType targetCellType = null;
                    StyleInfo styleInfo1 = null;
                    StyleInfo styleInfo2 = null;

                    FarPoint.Win.Spread.Model.IDataSourceSupport dataColumns = (FarPoint.Win.Spread.Model.IDataSourceSupport)sheetView.Models.Data;
                    for (int j = 0; j <= sheetView.ColumnCount; j++)
                    {
                        if (dataColumns.IsColumnBound(j))
                        {
                            int nColumn = dataColumns.GetDataColumnFromModelColumn(j);

                            styleInfo1 = sheetView.Models.Style.GetDirectInfo(-1, j, null);
                            styleInfo2 = newSheetView.Models.Style.GetDirectInfo(-1, nColumn, null);

                            if (styleInfo1 != null)
                            {
                                originalCellType = styleInfo1.CellType;
                            }
                            else
                            {
                                originalCellType = null;
                            }

                            if (styleInfo2 != null)
                            {
                                targetCellType = styleInfo2.CellType;
                            }
                            else
                            {
                                targetCellType = null;
                            }

                            // Only the first differing column matters. The break stops the scan
                            // and a single prompt follows.
                            if (!isChanged && sheetView.DataAutoCellTypes)
                            {
                                if (originalCellType != null || targetCellType != null)
                                {
                                    if (originalCellType == null && targetCellType != null || originalCellType != null && targetCellType == null || originalCellType.GetType().FullName != targetCellType.GetType().FullName)
                                    {
                                        isChanged = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (isChanged)
                    {
                        dr = MessageBox.Show(sheetView.SheetName + common.rm.GetString("DataAutoCellTypesWarning"), bookSpread.MessageBoxCaption, MessageBoxButtons.YesNoCancel);
                        if (DialogResult.Yes == dr)
                        {
                            // Widths are taken before DataAutoCellTypes is switched off and then
                            // set again, so the change keeps each column's width.
                            int[] widths = new int[sheetView.ColumnCount + 1];
                            for (int i = 0; i <= sheetView.ColumnCount - 1; i++)
                            {
                                widths[i] = Convert.ToInt32(sheetView.GetColumnWidth(i));
                            }

                            sheetView.DataAutoCellTypes = false;

                            for (int i = 0; i <= sheetView.ColumnCount - 1; i++)
                            {
                                sheetView.SetColumnWidth(i, widths[i]);
                            }
                        }
                        else if (dr == DialogResult.Cancel)
                        {
                            newSheetView.DataSource = null;
                            tempBook.Dispose();
                            return true;
                        }
                    }

                    // For columns whose automatic types are off, the temporary column is given the
                    // sheet's own cell type before widths are compared.
                    if ((bookSpread.LegacyBehaviors & LegacyBehaviors.Style) != LegacyBehaviors.None)
                    {
                        for (int j = 0; j <= sheetView.ColumnCount; j++)
                        {
                            if (dataColumns.IsColumnBound(j))
                            {
                                int nColumn = dataColumns.GetDataColumnFromModelColumn(j);

                                if (!sheetView.DataAutoCellTypes)
                                {
                                    styleInfo1 = sheetView.Models.Style.GetDirectInfo(-1, j, null);
                                    styleInfo2 = newSheetView.Models.Style.GetDirectInfo(-1, nColumn, null);

                                    if (styleInfo1 != null)
                                    {
                                        originalCellType = styleInfo1.CellType;
                                    }
                                    else
                                    {
                                        originalCellType = null;
                                    }

                                    if (styleInfo2 != null)
                                    {
                                        targetCellType = styleInfo2.CellType;
                                    }
                                    else
                                    {
                                        targetCellType = null;
                                    }

                                    if (originalCellType != null || targetCellType != null)
                                    {
                                        if (originalCellType == null && targetCellType != null || originalCellType != null && targetCellType == null || originalCellType.GetType().FullName != targetCellType.GetType().FullName)
                                        {
                                            styleInfo2.CellType = originalCellType;
                                            newSheetView.DataAutoCellTypes = true;
                                            newSheetView.Models.Style.SetDirectInfo(-1, nColumn, styleInfo2);
                                            newSheetView.DataAutoCellTypes = false;
                                        }
                                    }
                                }

                                // Any width difference between the temporary binding and the sheet
                                // sets isSizeChanged, which leads to one prompt for the sheet.
                                if (!isSizeChanged && sheetView.DataAutoSizeColumns)
                                {
                                    if (newSheetView.GetColumnWidth(nColumn) != sheetView.GetColumnWidth(sheetView.GetViewColumnFromModelColumn(j)))
                                    {
                                        isSizeChanged = true;
                                    }
                                }
                            }
                        }

                        if (isSizeChanged)
                        {
                            dr = MessageBox.Show(sheetView.SheetName + common.rm.GetString("DataAutoSizeWarning"), bookSpread.MessageBoxCaption, MessageBoxButtons.YesNoCancel);

                            if (DialogResult.Yes == dr)
                            {
                                sheetView.DataAutoSizeColumns = false;
                            }
                            else if (dr == DialogResult.Cancel)
                            {
                                newSheetView.DataSource = null;
                                tempBook.Dispose();
                                return true;
                            }
                        }
                    }

                    // The temporary spread is unbound and disposed before moving to the next
                    // sheet.
                    newSheetView.DataSource = null;
                    tempBook.Dispose();
                }
            }

            // The last prompt answer carries across sheets, so this is true only when the final
            // answer was Cancel.
            return dr == DialogResult.Cancel;
        }

        /// <summary>
        /// Makes an independent deep copy of a data model by writing it to a memory stream and
        /// reading it back. Every object the model reaches must be serializable.
        /// </summary>
        private FarPoint.Win.Spread.Model.BaseSheetDataModel GetSheetDataModelClone(FarPoint.Win.Spread.Model.BaseSheetDataModel baseDataModel)
        {
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter format = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            format.Serialize(mStream, baseDataModel);
            mStream.Seek(0, System.IO.SeekOrigin.Begin);

            FarPoint.Win.Spread.Model.BaseSheetDataModel cloneDataModel = (FarPoint.Win.Spread.Model.BaseSheetDataModel)format.Deserialize(mStream);
            mStream.Close();
            mStream.Dispose();
            return cloneDataModel;
        }

        /// <summary>
        /// hook up the event handlers of the book spread and the property grid.
        /// </summary>
        private void HandlersAdd()
        {
            HandlersRemove();
            bookSpread.ColumnViewportWidthChanged += new ColumnViewportWidthChangedEventHandler(this.Design_ColumnWidthChanged);
            bookSpread.RowViewportHeightChanged += new RowViewportHeightChangedEventHandler(this.Design_RowHeightChanged);
            bookSpread.UndoManager.ActionComplete += new FarPoint.Win.Spread.UndoRedo.UndoRedoEventHandler(this.UndoManager_ActionComplete);
            bookSpread.UndoManager.UndoComplete += new FarPoint.Win.Spread.UndoRedo.UndoRedoEventHandler(this.UndoManager_ActionComplete);
            bookSpread.UndoManager.RedoComplete += new FarPoint.Win.Spread.UndoRedo.UndoRedoEventHandler(this.UndoManager_ActionComplete);
            UIManager uiManager = bookSpread.AsWorkbook().WorkbookSet.UIManager;
            uiManager.ShapeChanged += new EventHandler<GrapeCity.Spreadsheet.Drawing.ShapeEventArgs>(this.Shape_Changed);
            uiManager.StateChanged += new EventHandler<StateEventArgs>(UIManager_StateChanged);
            bookSpread.ShapeActivated += new EventHandler(SelectedShapeCallBack);
            bookSpread.ShapeDeactivated += new EventHandler(ElementWindowlessCallBack);
            bookSpread.CellClick += new CellClickEventHandler(this.View_CellClick);
            bookSpread.Sheets.Changed += new CollectionChangeEventHandler(Sheets_Changed);
            bookSpread.SelectionChanged += new SelectionChangedEventHandler(View_SelectionChanged);
            bookSpread.ActiveSheetChanged += new EventHandler(BookSpread_ActiveSheetChanged);
            bookSpread.BeforeRightClick += new EventHandler<BeforeRightClickEventArgs>(Spread_BeforeRightClick);
            bookSpread.EditModeOn += new EventHandler(editor_EditModeOn);
            bookSpread.EditModeOff += new EventHandler(editor_EditModeOff);
            bookSpread.CustomNameChanged += new CustomNameEventHandle(this.BookSpread_CustomNameChanged);
            bookSpread.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.BookSpread_ColumnWidthChanged);
            bookSpread.RowHeightChanged += new RowHeightChangedEventHandler(this.BookSpread_RowHeightChanged);
            bookSpread.TableChanged += new FarPoint.Win.Spread.Model.TableChangedEventHandler(this.BookSpread_TableChanged);
            bookSpread.SelectionChanging += new SelectionChangingEventHandler(View_SelectionChanging);
            bookSpread.EnterCell += new EnterCellEventHandler(BookSpread_EnterCell);
            bookSpread.AutoFilteredColumn += new AutoFilteredColumnEventHandler(BookSpread_AutoFilteredColumn);

            propGrid.SelectedObjectsChanged += new EventHandler(this.propGrid_SelectedObjectsChanged);

            propGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.PropertyGridPropertyValueChanged);

            AddSheetPropertyHandlers();
        }

        private void BookSpread_AutoFilteredColumn(Object sender, AutoFilteredColumnEventArgs e)
        {
            // Filtering a column counts as a change.
            SetDirty(true);
        }

        private void BookSpread_EnterCell(object sender, EnterCellEventArgs e)
        {
            // Consumes the flag set by a header click in View_CellClick and keeps that header's
            // label.
            if (ignoreCellClick)
            {
                ignoreCellClick = false;
                return;
            }

            SheetView sheetView = e.View.GetSheetView();
            if (sheetView.RowCount == 0 || sheetView.ColumnCount == 0)
            {
                return;
            }

            if (sheetView.ActiveRowIndex == -1 || sheetView.ActiveColumnIndex == -1)
            {
                return;
            }

            // Entering a real cell switches the type label to cells.
            if (e.Row >= 0 && e.Column >= 0)
            {
                this.lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");
            }
        }

        private void UIManager_StateChanged(Object sender, StateEventArgs e)
        {
            // Shape and cell state events mark the designer dirty only when they report a data
            // change. Workbook state events always do, and other types are ignored.
            switch (e.Type)
            {
                case StateType.Shape:
                    var args = (ShapeStateEventArgs)e;
                    if (args.DataChanged)
                        SetDirty(true);
                    return;

                case StateType.Cell:
                    var args2 = (CellStateEventArgs)e;
                    if (args2.DataChanged)
                        SetDirty(true);
                    return;

                case StateType.Workbook:
                    SetDirty(true);
                    return;

                default:
                    return;
            }
        }

        private void BookSpread_TableChanged(object sender, FarPoint.Win.Spread.Model.TableChangedEventArgs e)
        {
            SetDirty(true);
        }

        private void BookSpread_RowHeightChanged(object sender, RowHeightChangedEventArgs e)
        {
            // A row height change refreshes the status only while the grid shows Row objects in
            // Selected item mode.
            if (ShowPropertyGrid && cboSelect.SelectedIndex == (int)SelectedItem.SelectedItem)
            {
                foreach (object obj in propGrid.SelectedObjects)
                {
                    if (obj is Row)
                    {
                        UpdateStatus();
                        return;
                    }
                }
            }
        }

        private void BookSpread_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // A column width change refreshes the status only while the grid shows Column objects
            // in Selected item mode.
            if (ShowPropertyGrid && cboSelect.SelectedIndex == (int)SelectedItem.SelectedItem)
            {
                foreach (object obj in propGrid.SelectedObjects)
                {
                    if (obj is Column)
                    {
                        UpdateStatus();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs before the ribbon refreshes its state. Each state type marks dirty when it reports
        /// a data change. Whether the grid refreshes depends on the combo: Cell needs Selected
        /// item, Worksheet needs Sheet (or an active shape after a selection change), Workbook
        /// needs Spread. Shape and All always refresh, and unknown types do nothing.
        /// </summary>
        private void RibbonBar_BeforeRefreshState(object sender, StateEventArgs e)
        {
            bool isShowPropertyGrid = ShowPropertyGrid;
            switch (e.Type)
            {
                case StateType.Cell:
                    var cell = (CellStateEventArgs)e;
                    if (cell.DataChanged)
                        SetDirty(true);
                    if (!isShowPropertyGrid)
                        break;
                    if (cboSelect.SelectedIndex != (int)SelectedItem.SelectedItem)
                        return;
                    UpdateStatus();
                    break;

                case StateType.Worksheet:
                    var wksht = (WorksheetStateEventArgs)e;
                    if (wksht.DataChanged)
                        SetDirty(true);
                    if (!isShowPropertyGrid)
                        break;
                    // A selection change with a windowless object active goes through the shape
                    // callback, so the grid follows the shape.
                    if (wksht.Selection && bookSpread.ActiveWindowlessObject != null)
                    {
                        SelectedShapeCallBack(null, null);
                        break;
                    }
                    if (cboSelect.SelectedIndex == (int)SelectedItem.Sheet)
                        break;
                    return;

                case StateType.Workbook:
                    var wkbk = (WorkbookStateEventArgs)e;
                    if (wkbk.DataChanged)
                        SetDirty(true);
                    if (!isShowPropertyGrid || cboSelect.SelectedIndex == (int)SelectedItem.Spread)
                        break;
                    return;

                case StateType.Shape:
                    var shape = (ShapeStateEventArgs)e;
                    if (shape.DataChanged)
                        SetDirty(true);
                    break;

                case StateType.All:
                    break;

                default:
                    return;
            }
            if (isShowPropertyGrid)
                propGrid.Refresh();
        }

        private void BookSpread_CustomNameChanged(object sender, CustomNameChangedEventArgs e)
        {
            SetDirty(true);
        }

        private void editor_EditModeOff(object sender, EventArgs e)
        {
            // After editing ends, the grid is enabled again and, in Selected item mode, reloaded
            // with the edited objects.
            if (cboSelect.SelectedIndex == (int)SelectedItem.SelectedItem)
            {
                UpdateStatus();
            }
            propGrid.Enabled = true;
        }

        private void editor_EditModeOn(object sender, EventArgs e)
        {
            // The grid is disabled while a cell editor is open.
            propGrid.Enabled = false;
        }

        /// <summary>
        /// Runs before each context menu opens. A SpreadContextMenuStrip regenerates its items for
        /// the menu type. Designer-only items are added once per menu: Chart Designer for chart
        /// menus in design mode, and for cell menus Select All with its submenu plus Show All
        /// Hidden Columns and Rows. Header and Footer items are then enabled only when the sheet
        /// has such areas.
        /// </summary>
        private void Spread_BeforeRightClick(object sender, BeforeRightClickEventArgs e)
        {
            ContextMenuType menuType = e.ContextMenuType;
            SpreadContextMenuStrip spreadMenu = e.ContextMenuStrip as SpreadContextMenuStrip;
            if (spreadMenu != null)
            {
                spreadMenu.GenerateMenuItems(bookSpread, menuType, true);
            }

            FarPoint.Win.Spread.Controls.ContextMenuStripEx menu = e.ContextMenuStrip as FarPoint.Win.Spread.Controls.ContextMenuStripEx;
            if (menu == null || menu.Items.Count == 0)
            {
                return;
            }

            // Menus for the viewport, corner, column and row headers, and column footer count as
            // cell menus.
            bool isCellMenu = menuType == ContextMenuType.Viewport || menuType == ContextMenuType.Corner
                || menuType == ContextMenuType.ColumnHeader || menuType == ContextMenuType.RowHeader
                || menuType == ContextMenuType.ColumnFooter;
            // The show-hidden item is added for viewport and corner menus, but is visible only on
            // the viewport.
            bool canShowHidden = menuType == ContextMenuType.Viewport || menuType == ContextMenuType.Corner;

            if (!isCellMenu)
            {
                if (menuType == ContextMenuType.Chart && (bookSpread.DesignerBehaviors & DesignerBehaviors.DefineName) != 0 && menu.Items.IndexOfKey("ChartDesigner") < 0)
                {
                    int index = menu.Items.IndexOfKey("FormatChart");
                    if (index != -1)
                    {
                        // Chart Designer is inserted right after Format Chart. The ItemClicked
                        // handler is removed before being added so the menu has it once.
                        index++;
                        float scaleFactor = FarPoint.Win.DPISupporting.DPIUtils.ScaleFactor;
                        Assembly chartAssembly = typeof(FarPoint.Win.Spread.Chart.SpreadChartContextMenuStrip).Assembly;
                        ResourceManager strings = new ResourceManager("FarPoint.Win.Spread.OtherStrings", typeof(FpSpread).Assembly);
                        ToolStripMenuItem chartDesigner = new ToolStripMenuItem(strings.GetString("FpSpread.ChartContextMenu.ChartDesigner"), FarPoint.Win.DPISupporting.DPIUtils.GetImage(chartAssembly, "FarPoint.Win.Spread.SpreadResources.Chart.ChartDesigner.png", scaleFactor), null, "ChartDesigner");
                        menu.Items.Insert(index, chartDesigner);
                        menu.ItemClicked -= new ToolStripItemClickedEventHandler(ContextMenu_ItemClicked);
                        menu.ItemClicked += new ToolStripItemClickedEventHandler(ContextMenu_ItemClicked);
                    }
                }
                return;
            }

            ResourceManager rm = new ResourceManager(typeof(Designer));
            ToolStripMenuItem item;
            // No Select All item yet means the designer items have not been added to this menu.
            int itemIndex = menu.Items.IndexOfKey("ContextMenu.SelectAll");
            if (itemIndex < 0)
            {
                menu.ItemClicked -= new ToolStripItemClickedEventHandler(ContextMenu_ItemClicked);
                menu.ItemClicked += new ToolStripItemClickedEventHandler(ContextMenu_ItemClicked);

                if (canShowHidden)
                {
                    itemIndex = menu.Items.IndexOfKey("DefineName");
                    // IndexOfKey returns -1 when DefineName is missing, so the item then goes to
                    // the top of the menu.
                    itemIndex++;
                    item = new ToolStripMenuItem(rm.GetString("ContextMenu.ShowAllHiddenColumnsRows"), null, null, "ShowAllHiddenColumnsRows");
                    item.Visible = menuType == ContextMenuType.Viewport;
                    menu.Items.Insert(itemIndex, item);
                }

                itemIndex = menu.Items.IndexOfKey("Delete");
                if (itemIndex >= 0)
                {
                    // The Select All submenu sits after Delete. Its drop-down clicks go to the
                    // same handler, which tells them apart by their OwnerItem.
                    ToolStripMenuItem selectAll = new ToolStripMenuItem(rm.GetString("ContextMenu.SelectAll"), null, null, "ContextMenu.SelectAll");
                    selectAll.DropDownItemClicked -= new ToolStripItemClickedEventHandler(ContextMenu_ItemClicked);
                    selectAll.DropDownItemClicked += new ToolStripItemClickedEventHandler(ContextMenu_ItemClicked);
                    menu.Items.Insert(itemIndex + 1, selectAll);
                    menu.AddTallMenuItem(rm.GetString("ContextMenu.SelectAll.Sheet"), null, null, "SelectAll.Sheet", selectAll);
                    item = new ToolStripMenuItem(rm.GetString("ContextMenu.SelectAll.Cells"), null, null, "SelectAll.Cells");
                    selectAll.DropDownItems.Add(item);
                    item = new ToolStripMenuItem(rm.GetString("ContextMenu.SelectAll.Data"), null, null, "SelectAll.Data");
                    selectAll.DropDownItems.Add(item);
                }
            }
            else if (canShowHidden)
            {
                itemIndex = menu.Items.IndexOfKey("ShowAllHiddenColumnsRows");
                if (itemIndex >= 0)
                {
                    menu.Items[itemIndex].Visible = menuType == ContextMenuType.Viewport;
                }
            }

            GrapeCity.Spreadsheet.Worksheet sheet = SelectedWorkbookSheet;
            foreach (ToolStripItem menuItem in e.ContextMenuStrip.Items)
            {
                switch (menuItem.Name)
                {
                    case "ContextMenu.CellTypes":
                        menuItem.Enabled = true;
                        break;
                    case "Header":
                        // Row header menus check the row header's columns. Other menus check the
                        // column header's rows.
                        if (menuType != ContextMenuType.RowHeader)
                            menuItem.Enabled = sheet.ColumnHeader.RowCount > 0;
                        else
                            menuItem.Enabled = sheet.RowHeader.ColumnCount > 0;
                        break;
                    case "Footer":
                        menuItem.Enabled = sheet.ColumnFooter.RowCount > 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the designer's menu items. Sub-items are handled by their parent: cell types are
        /// set only when the type name resolves, and Select All offers sheet, cells or data.
        /// Top-level items unhide rows and columns or open the chart designer. An unhide command
        /// runs through the undo manager.
        /// </summary>
        private void ContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            GrapeCity.Spreadsheet.Commands.Command command = null;
            ToolStripItem item = e.ClickedItem;
            string name = item.Name;
            if (item.OwnerItem != null)
            {
                if (name == "Clear")
                {
                    // A Clear sub-item clears the cell type whichever parent it sits under.
                    ribbonBar.ExecuteCommand(BuiltInCommands.ClearCellType, name);
                }
                else
                {
                    switch (item.OwnerItem.Name)
                    {
                        case "ContextMenu.CellTypes":
                            string typeName;
                            // Names starting with "Gc" are resolved in the plugin assembly, and
                            // others in the spread's CellType namespace. Example: "TextCellType"
                            // becomes "FarPoint.Win.Spread.CellType.TextCellType," plus the spread
                            // assembly's full name. Type.GetType with throwOnError false returns
                            // null rather than throwing, so an unknown name does nothing.
                            if (name.StartsWith("Gc", StringComparison.Ordinal))
                            {
                                typeName = "GrapeCity.Win.Spread.InputMan.CellType." + name + ",GrapeCity.Win.PluginInputMan";
                            }
                            else
                            {
                                typeName = "FarPoint.Win.Spread.CellType." + name + "," + typeof(FpSpread).Assembly.FullName;
                            }
                            if (Type.GetType(typeName, false, false) != null)
                            {
                                ribbonBar.ExecuteCommand(BuiltInCommands.SetCellType, name);
                            }
                            break;

                        case "ContextMenu.SelectAll":
                            switch (name)
                            {
                                case "SelectAll.Sheet":
                                    SelectedWorkbookSheet.Cells.Select();
                                    return;
                                case "SelectAll.Cells":
                                    GrapeCity.Spreadsheet.Worksheet sheet = SelectedWorkbookSheet;
                                    int rowCount = sheet.RowCount;
                                    int columnCount = sheet.ColumnCount;
                                    // Selects from the first row and column to the last. A sheet
                                    // with zero rows uses -1 as the row start. Example: 0 rows and
                                    // 5 columns selects Cells[-1, 0, -1, 4].
                                    sheet.Cells[rowCount == 0 ? -1 : 0, columnCount == 0 ? -1 : 0, rowCount - 1, columnCount - 1].Select();
                                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");
                                    SelectCellOrRow(new CellRange(0, 0, bookSpread.ActiveSheet.RowCount, bookSpread.ActiveSheet.ColumnCount), true);
                                    return;
                                case "SelectAll.Data":
                                    SelectAllData();
                                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");
                                    return;
                            }
                            break;
                    }
                }
            }
            else
            {
                switch (name)
                {
                    case "ShowAllHiddenColumnsRows":
                        command = GrapeCity.Spreadsheet.Commands.RowColumnActionsCommand.Unhide(SelectedWorkbookSheet);
                        break;

                    case "ChartDesigner":
                        // A legacy chart opens its designer directly. With the enhanced shape
                        // engine, the first drawing object being processed is used if it is a
                        // chart frame, and the designer of its associated chart opens.
                        FarPoint.Win.Spread.Chart.SpreadChart chart = bookSpread.ActiveWindowlessObject as FarPoint.Win.Spread.Chart.SpreadChart;
                        if (chart != null)
                        {
                            chart.ShowChartDesigner();
                            return;
                        }

                        if (bookSpread.Features.EnhancedShapeEngine)
                        {
                            var shapes = SelectedWorkbookSheet.Drawing.GetProcessingDrawingObjects();
                            if (shapes == null || shapes.Length == 0)
                            {
                                return;
                            }

                            GrapeCity.Spreadsheet.Drawing.GraphicFrame frame = shapes[0] as GrapeCity.Spreadsheet.Drawing.GraphicFrame;
                            if (frame != null && frame.Type == GrapeCity.Spreadsheet.Drawing.ShapeType.Chart)
                            {
                                GrapeCity.Spreadsheet.Charts.ChartObject chartObject = (GrapeCity.Spreadsheet.Charts.ChartObject)frame.GraphicObject;
                                FarPoint.Win.Spread.Chart.SpreadChart spreadChart = chartObject.AssociatedObject as FarPoint.Win.Spread.Chart.SpreadChart;
                                spreadChart.ShowChartDesigner();
                            }
                        }
                        return;
                }
            }

            if (command != null)
            {
                // Runs through the undo manager so the action can be undone.
                bookSpread.UndoManager.Execute(command);
            }
        }

        /// <summary>
        /// Selects every cell with a non-null value inside the block from (0,0) to the last row and
        /// column that hold data, one 1x1 selection per cell. Example: values at A1 and C2 give
        /// last row 1 and last column 2, so six cells are checked and A1 and C2 are selected.
        /// Nothing happens on an empty sheet.
        /// </summary>
        private void SelectAllData()
        {
            SheetView sheetView = ActiveSheet;
            if (sheetView == null || sheetView.RowCount == 0 || sheetView.ColumnCount == 0)
            {
                return;
            }

            int lastRow = sheetView.GetLastNonEmptyRow(NonEmptyItemFlag.Data);
            int lastColumn = sheetView.GetLastNonEmptyColumn(NonEmptyItemFlag.Data);
            if (lastRow == -1 | lastColumn == -1)
            {
                return;
            }

            GrapeCity.Spreadsheet.Worksheet worksheet = SelectedWorkbookSheet;
            sheetView.ClearSelection();
            for (int r = 0; r <= lastRow; r++)
            {
                for (int c = 0; c <= lastColumn; c++)
                {
                    if (sheetView.Cells[r, c].Value != null)
                    {
                        worksheet.View.AddSelection(r, c, r, c, false);
                    }
                }
            }

            // The ribbon state and the control are refreshed once after all selections are added.
            ribbonBar.RefreshState(false);
            bookSpread.Invalidate(false);
        }

        private void AddSheetPropertyHandlers()
        {
            // Uses the sheets present now. Sheets added or removed later are handled in
            // Sheets_Changed.
            for (int i = 0, count = bookSpread.Sheets.Count; i < count; i++)
            {
                bookSpread.Sheets[i].PropertyChanged += new SheetViewPropertyChangeEventHandler(Sheet_PropertyChanged);
            }
        }

        private void RemoveSheetPropertyHandlers()
        {
            for (int i = 0, count = bookSpread.Sheets.Count; i < count; i++)
            {
                bookSpread.Sheets[i].PropertyChanged -= new SheetViewPropertyChangeEventHandler(Sheet_PropertyChanged);
            }
        }

        /// <summary>
        /// Refreshes the combo, grid and labels for the newly active sheet. Nothing happens while
        /// the sheet list is being cleared. No sheet shows the spread. A worksheet shows the
        /// selection (non-legacy) or the sheet (legacy). Any other sheet goes through the combo
        /// handler with blank labels.
        /// </summary>
        private void BookSpread_ActiveSheetChanged(object sender, EventArgs e)
        {
            if (bookSpread.Sheets.ClearInnerListOnly)
            {
                return;
            }

            ChangeTreeComboItems();

            if (ActiveSheet == null)
            {
                SetPropertyGridSelectItem(SelectedItem.Spread);
                return;
            }

            if (ActiveSheet.AsWorksheet() != null)
            {
                bool excelMode = (bookSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None;
                SelectedItem item = excelMode ? SelectedItem.SelectedItem : SelectedItem.Sheet;
                SetPropertyGridSelectItem(item);
                if (item == SelectedItem.Sheet)
                {
                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSheet") + "(" + ActiveSheet.SheetName + ")";
                }

                // Non-legacy mode labels the first selection or the active cell. Legacy mode uses
                // the last selection or the active cell.
                CellRange range = bookSpread.ActiveSheet.GetSelection(0);
                UpdateSelectedPropset();
                if (excelMode)
                {
                    if (range != null)
                    {
                        SelectCellOrRow(range, false);
                    }
                    else
                    {
                        CellRange activeRange = new CellRange(bookSpread.ActiveSheet.ActiveRowIndex, bookSpread.ActiveSheet.ActiveColumnIndex, 1, 1);
                        SelectCellOrRow(activeRange, false);
                    }
                }
                else
                {
                    int count = bookSpread.ActiveSheet.SelectionCount;
                    if (count > 0)
                    {
                        range = bookSpread.ActiveSheet.GetSelection(count - 1);
                    }
                    else
                    {
                        range = new CellRange(bookSpread.ActiveSheet.ActiveRowIndex, bookSpread.ActiveSheet.ActiveColumnIndex, 1, 1);
                    }
                    SelectCellOrRow(range, false);
                }

                lblStatusZoomText.Text = ZoomPercentageText;
                return;
            }

            TreeCombo_SelectedIndexChanged(null, null);
            lblStatusZoomText.Text = ZoomPercentageText;
            lblStatusSelectRange.Text = lblStatusSelectType.Text = "";
        }

        private void Sheet_PropertyChanged(object sender, SheetViewPropertyChangeEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Moving the active cell updates only the range label and does not mark the
                // designer dirty.
                case "ActiveCell":
                    if (ActiveSheet != null)
                    {
                        SelectCellOrRow(new CellRange(ActiveSheet.ActiveRowIndex, ActiveSheet.ActiveColumnIndex, 1, 1), true);
                    }
                    return;
                case "ZoomFactor":
                    if (bookSpread.ActiveSheet != null)
                    {
                        lblStatusZoomText.Text = ZoomPercentageText;
                    }
                    break;
            }

            // Zoom and every other sheet property change mark the designer dirty.
            SetDirty(true);
        }

        /// <summary>
        /// Updates labels and grid objects for a new selection. A whole-sheet range of all -1
        /// values is ignored unless the view is the root workbook. A wait cursor is shown around
        /// very large selections, more than 100 rows or columns, so 150 columns qualifies.
        /// </summary>
        private void View_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CellRange range = GetCurrentSelectionRange(bookSpread, e.Range, false, false);
            if (range.Row == -1 && range.Column == -1 && range.RowCount == -1 && range.ColumnCount == -1 && !e.View.Equals(bookSpread.GetRootWorkbook()))
            {
                return;
            }

            if (e.Range.ColumnCount > 100 || e.Range.RowCount > 100)
            {
                form.Cursor = Cursors.WaitCursor;
            }

            SelectCellOrRow(range, true);
            UpdateSelectedPropset();

            if (e.Range.ColumnCount > 100 || e.Range.RowCount > 100)
            {
                form.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Keeps per-sheet property handlers in step with the sheet list. An added sheet is
        /// unhooked before being hooked so it has the handler once. Then undo buttons are updated,
        /// the designer is marked dirty, and the combo handler and grid selection run again.
        /// </summary>
        private void Sheets_Changed(object sender, CollectionChangeEventArgs e)
        {
            switch (e.Action)
            {
                case CollectionChangeAction.Add:
                    ((SheetView)e.Element).PropertyChanged -= new SheetViewPropertyChangeEventHandler(Sheet_PropertyChanged);
                    ((SheetView)e.Element).PropertyChanged += new SheetViewPropertyChangeEventHandler(Sheet_PropertyChanged);
                    break;
                case CollectionChangeAction.Remove:
                    ((SheetView)e.Element).PropertyChanged -= new SheetViewPropertyChangeEventHandler(Sheet_PropertyChanged);
                    break;
            }

            UpdateUndoRedoButtons();
            SetDirty(true);
            TreeCombo_SelectedIndexChanged(cboSelect, EventArgs.Empty);
            UpdateSelectedPropset();
        }

        /// <summary>
        /// Sets the selection type label by where the click landed and decides whether the
        /// following EnterCell should be ignored. A corner click, column header plus row header,
        /// means the sheet in legacy style or when there are no columns, and all columns otherwise.
        /// </summary>
        private void View_CellClick(object sender, CellClickEventArgs e)
        {
            bool isSelected = false;
            bool excelMode = (bookSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None;

            if (e.ColumnHeader || e.ColumnFooter)
            {
                if (e.RowHeader)
                {
                    if (!excelMode || ActiveSheet.ColumnCount < 1)
                    {
                        // If the sheet is not already wholly selected, the combo switches to
                        // Sheet, the range label is blanked and the next EnterCell is ignored.
                        if (!ActiveSheet.Models.Selection.IsSelected(-1, -1))
                        {
                            lblStatusSelectRange.Text = "";
                            cboSelect.SelectedIndex = (int)SelectedItem.Sheet;
                            ignoreCellClick = true;
                        }
                        lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionSheet") + "(" + ActiveSheet.SheetName + ")";
                        return;
                    }

                    lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionColumns");
                    ignoreCellClick = true;
                    return;
                }
            }

            if (e.ColumnHeader)
            {
                // Alt plus a click on an unselected, sortable column header selects that column
                // with row 0 active and reloads the grid.
                if (!ActiveSheet.Models.Selection.IsSelected(-1, e.Column) && Control.ModifierKeys == Keys.Alt && ActiveSheet.Columns[e.Column].AllowAutoSort)
                {
                    ActiveSheet.SetActiveCell(0, e.Column);
                    ActiveSheet.AddSelection(-1, e.Column, -1, 1);
                    UpdateSelectedPropset();
                }

                lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionColumns");
                // When the clicked column is unselected but already holds the active cell at row
                // 0, the next EnterCell is allowed to update the label.
                if (!ActiveSheet.Models.Selection.IsSelected(-1, e.Column) && e.Column == ActiveSheet.ActiveColumnIndex && ActiveSheet.ActiveRowIndex == 0)
                {
                    isSelected = true;
                }

                if (!isSelected)
                {
                    ignoreCellClick = true;
                }
            }
            else if (e.ColumnFooter)
            {
                lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionColumns");
            }
            else if (e.RowHeader)
            {
                // When the clicked row is selected and already holds the active cell at column 0,
                // the next EnterCell is allowed to update the label.
                if (ActiveSheet.Models.Selection.IsSelected(e.Row, -1) && e.Row == ActiveSheet.ActiveRowIndex && ActiveSheet.ActiveColumnIndex == 0)
                {
                    isSelected = true;
                }

                if (!isSelected)
                {
                    ignoreCellClick = true;
                }

                lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionRows");
            }
            else
            {
                lblStatusSelectType.Text = common.rm.GetString("statusBar_SelectionCells");
            }
        }

        /// <summary>
        /// Loads the grid with the current selection's objects and points the combo at Selected
        /// item. No sheet shows the spread, and an empty result shows the sheet. While a windowless
        /// object is active the grid is left as it is.
        /// </summary>
        private void UpdateSelectedPropset()
        {
            SheetView sheetView = ActiveSheet;
            if (sheetView == null)
            {
                SetPropertyGridSelectItem(SelectedItem.Spread);
                return;
            }

            if (bookSpread.ActiveWindowlessObject == null)
            {
                object[] objs = GetSelectedDesignerObject((int)SelectedItem.SelectedItem);
                if (objs.Length == 0)
                {
                    SetPropertyGridSelectItem(SelectedItem.Sheet);
                    return;
                }

                propGrid.SelectedObjects = objs;
                SetPropertyGridSelectItem(SelectedItem.SelectedItem);
            }
        }

        /// <summary>
        /// The wrappers come from non-public instance methods found by reflection. The first
        /// instance's runtime type fixes the cached MethodInfo for every later call.
        /// </summary>
        private object GetColumnWrapper(Column column)
        {
            if (columnWrapperGetter == null)
                columnWrapperGetter = column.GetType().GetMethod("GetColumnWrapper", BindingFlags.Instance | BindingFlags.NonPublic);
            return columnWrapperGetter.Invoke(column, null);
        }

        private object GetRowWrapper(Row row)
        {
            if (rowWrapperGetter == null)
                rowWrapperGetter = row.GetType().GetMethod("GetRowWrapper", BindingFlags.Instance | BindingFlags.NonPublic);
            return rowWrapperGetter.Invoke(row, null);
        }

        internal static Cell GetCellWrapper(Cell cell)
        {
            if (cellWrapperGetter == null)
                cellWrapperGetter = cell.GetType().GetMethod("GetCellWrapper", BindingFlags.Instance | BindingFlags.NonPublic);
            // The cell getter takes one argument, passed as null through a one-element array.
            return (Cell)cellWrapperGetter.Invoke(cell, new object[1]);
        }

        /// <summary>
        /// Shows a legacy shape in the grid and hooks its MouseDown. The combo handler is
        /// suppressed meanwhile, because changing the grid moves the combo through
        /// propGrid_SelectedObjectsChanged. Enhanced-engine charts and an active data validation
        /// note leave the grid as it is. The previously hooked shape is released first.
        /// </summary>
        private void SelectShape(PSShape shape)
        {
            try
            {
                comboSelectionEnabled = false;
                bool enhancedShapeEngine = bookSpread.Features.EnhancedShapeEngine;
                if (!enhancedShapeEngine || !(shape is FarPoint.Win.Spread.Chart.SpreadChart))
                {
                    if (!(bookSpread.ActiveWindowlessObject is DataValidationNote))
                    {
                        propGrid.SelectedObject = shape;
                    }
                }

                ReleaseSelectedShape();
                selectedShape = shape;
                shape.MouseDown += new MouseEventHandler(SelectedShape_MouseDown);
            }
            finally
            {
                comboSelectionEnabled = true;
            }
        }

        private void ReleaseSelectedShape()
        {
            if (selectedShape != null)
            {
                selectedShape.MouseDown -= new MouseEventHandler(SelectedShape_MouseDown);
                selectedShape = null;
            }
        }

        private void SelectedShape_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicking the selected shape points the combo at Selected item, and the combo handler
            // then shows the shape.
            cboSelect.SelectedIndex = (int)SelectedItem.SelectedItem;
        }

        private void ElementWindowlessCallBack(object sender, EventArgs e)
        {
            // When a shape is deactivated, its hook is dropped and the grid goes back to the cell
            // selection.
            ReleaseSelectedShape();
            UpdateStatus();
        }

        /// <summary>
        /// Shows the active legacy shape. If none is active but the grid still shows a shape in
        /// Selected item mode, the grid is reloaded with the selection's objects while the combo
        /// handler is suppressed.
        /// </summary>
        private void SelectedShapeCallBack(object sender, EventArgs e)
        {
            PSShape shape = bookSpread.ActiveWindowlessObject as PSShape;
            if (shape != null)
            {
                SelectShape(shape);
                return;
            }

            if (propGrid.SelectedObject is PSShape && cboSelect.SelectedIndex == (int)SelectedItem.SelectedItem)
            {
                try
                {
                    comboSelectionEnabled = false;
                    propGrid.SelectedObjects = GetSelectedDesignerObject((int)SelectedItem.SelectedItem);
                }
                finally
                {
                    comboSelectionEnabled = true;
                }
            }
        }

        /// <summary>
        /// Undoes HandlersAdd. Removing a handler that is not attached has no effect, so this runs
        /// before every add and during Revert.
        /// </summary>
        private void HandlersRemove()
        {
            bookSpread.ColumnViewportWidthChanged -= new ColumnViewportWidthChangedEventHandler(this.Design_ColumnWidthChanged);
            bookSpread.RowViewportHeightChanged -= new RowViewportHeightChangedEventHandler(this.Design_RowHeightChanged);
            bookSpread.UndoManager.ActionComplete -= new FarPoint.Win.Spread.UndoRedo.UndoRedoEventHandler(this.UndoManager_ActionComplete);
            bookSpread.UndoManager.UndoComplete -= new FarPoint.Win.Spread.UndoRedo.UndoRedoEventHandler(this.UndoManager_ActionComplete);
            bookSpread.UndoManager.RedoComplete -= new FarPoint.Win.Spread.UndoRedo.UndoRedoEventHandler(this.UndoManager_ActionComplete);
            UIManager uiManager = bookSpread.AsWorkbook().WorkbookSet.UIManager;
            uiManager.ShapeChanged -= new EventHandler<GrapeCity.Spreadsheet.Drawing.ShapeEventArgs>(this.Shape_Changed);
            uiManager.StateChanged -= new EventHandler<StateEventArgs>(UIManager_StateChanged);
            bookSpread.ShapeActivated -= new EventHandler(SelectedShapeCallBack);
            bookSpread.ShapeDeactivated -= new EventHandler(ElementWindowlessCallBack);
            bookSpread.CellClick -= new CellClickEventHandler(this.View_CellClick);
            bookSpread.Sheets.Changed -= new CollectionChangeEventHandler(Sheets_Changed);
            bookSpread.SelectionChanged -= new SelectionChangedEventHandler(View_SelectionChanged);
            bookSpread.ActiveSheetChanged -= new EventHandler(BookSpread_ActiveSheetChanged);
            bookSpread.BeforeRightClick -= new EventHandler<BeforeRightClickEventArgs>(Spread_BeforeRightClick);
            bookSpread.EditModeOn -= new EventHandler(editor_EditModeOn);
            bookSpread.EditModeOff -= new EventHandler(editor_EditModeOff);
            bookSpread.CustomNameChanged -= new CustomNameEventHandle(this.BookSpread_CustomNameChanged);
            bookSpread.ColumnWidthChanged -= new ColumnWidthChangedEventHandler(this.BookSpread_ColumnWidthChanged);
            bookSpread.RowHeightChanged -= new RowHeightChangedEventHandler(this.BookSpread_RowHeightChanged);
            bookSpread.TableChanged -= new FarPoint.Win.Spread.Model.TableChangedEventHandler(this.BookSpread_TableChanged);
            bookSpread.AutoFilteredColumn -= new AutoFilteredColumnEventHandler(BookSpread_AutoFilteredColumn);
            bookSpread.EnterCell -= new EnterCellEventHandler(BookSpread_EnterCell);
            bookSpread.SelectionChanging -= new SelectionChangingEventHandler(View_SelectionChanging);

            propGrid.SelectedObjectsChanged -= new EventHandler(this.propGrid_SelectedObjectsChanged);
            propGrid.PropertyValueChanged -= new PropertyValueChangedEventHandler(this.PropertyGridPropertyValueChanged);

            RemoveSheetPropertyHandlers();
        }

        /// <summary>
        /// Updates the labels while a selection is changing. A missing range is rebuilt from the
        /// current position: a whole row in row mode, so row 5 becomes (5, -1, 1, -1), or else the
        /// single cell. With Ctrl or Shift held on a cell range, the update is skipped when the
        /// grid has no selected objects.
        /// </summary>
        private void View_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            CellRange range = GetCurrentSelectionRange(bookSpread, e.Range, false, false);
            if (range == null)
            {
                if (bookSpread.ActiveSheet.OperationMode == OperationMode.RowMode)
                {
                    range = new CellRange(e.CurrentRow, -1, 1, -1);
                }
                else
                {
                    range = new CellRange(e.CurrentRow, e.CurrentColumn, 1, 1);
                }
            }

            if (range.ColumnCount == -1 | range.RowCount == -1)
            {
                SelectCellOrRow(range, true);
                return;
            }

            if (!(Control.ModifierKeys == Keys.Control | Control.ModifierKeys == Keys.Shift))
            {
                SelectCellOrRow(range, true);
                return;
            }

            if (propGrid.SelectedObjects == null)
            {
                return;
            }

            SelectCellOrRow(range, true);
        }

        /// <summary>
        /// Only in designer mode, and after the user confirms (the default button is No), reloads
        /// bookSpread from the target. It unhooks handlers, resets the book, copies features,
        /// content and data sources again, reapplies behaviors, rebuilds ribbon items if the style
        /// mode changed, recollects charts and reloads the grid. RibbonBar_CommandExecuted hooks
        /// the handlers again when this returns true.
        /// </summary>
        private bool Revert()
        {
            if (!standAlone)
            {
                ResourceManager rm = new ResourceManager(typeof(Designer));
                if (MessageBox.Show(rm.GetString("RevertPrompt"), bookSpread.MessageBoxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    bookSpread.CancelEditing();
                    HandlersRemove();
                    Cursor.Current = Cursors.WaitCursor;
                    bookSpread.SuspendLayout();
                    LegacyBehaviors oldBehaviors = bookSpread.LegacyBehaviors;
                    bookSpread.Reset();
                    SetSpreadFeatures(designSpread, bookSpread, false);
                    UpdateWorkbook(designSpread);
                    ChangeDataSource(designSpread);
                    SetDesignerBehaviors();
                    if (((bookSpread.LegacyBehaviors ^ oldBehaviors) & LegacyBehaviors.Style) != LegacyBehaviors.None)
                    {
                        UpdateRibbonBar();
                        UpdatePreferencesItems();
                    }

                    CollectCharts();
                    if (showAllConditionWithFormat)
                    {
                        ShowConditionsWithFormatting();
                    }

                    bookSpread.ResumeLayout();
                    ribbonBar.RefreshState(false);
                    propGrid.SelectedObjects = GetSelectedDesignerObject(cboSelect.SelectedIndex);
                    Cursor.Current = Cursors.Default;
                    bookSpread.Focus();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// After any undo, redo or new action, the undo and redo buttons are updated. The status is
        /// refreshed except for column and row resizes. The designer is marked dirty unless the
        /// action reports that no data changed.
        /// </summary>
        private void UndoManager_ActionComplete(object sender, UndoRedoEventArgs e)
        {
            UpdateUndoRedoButtons();
            if (!(e.Action is ColumnResizeUndoAction) && !(e.Action is RowResizeUndoAction))
            {
                UpdateStatus();
            }

            IStateChangedSupport stateChanged = e.Action as IStateChangedSupport;
            if (stateChanged != null && !stateChanged.DataChanged)
            {
                return;
            }

            SetDirty(true);
        }

        /// <summary>
        /// Rebuilds the quick access toolbar's undo and redo drop-downs and tooltips from the undo
        /// manager's lists. Nothing happens off the UI thread or when the toolbar is hidden. The
        /// tooltip names the newest action, the last in the list. An empty list disables the
        /// button.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            if (IsInvokeRequired)
            {
                return;
            }

            RibbonQat qat = ribbonBar.Qat;
            if (!qat.Visible)
            {
                return;
            }

            RibbonSplitButton undo = (RibbonSplitButton)qat.Items["Undo"];
            RibbonSplitButton redo = (RibbonSplitButton)qat.Items["Redo"];
            ResourceManager rm = new ResourceManager(typeof(Designer));
            ArrayList actions;

            if (undo != null)
            {
                actions = bookSpread.UndoManager.UndoList;
                if (actions != null && actions.Count > 0)
                {
                    PopulateUndoRedoList(actions, ref undo, true);
                    UndoAction lastAction = (UndoAction)actions[actions.Count - 1];
                    if (lastAction != null)
                    {
                        undo.ToolTip = string.Format(rm.GetString("QAT.Uno.ToolTip"), lastAction.ToString());
                        SetItemEnabled(undo, true);
                    }
                }
                else
                {
                    undo.ToolTip = rm.GetString("QAT.CanNotUndo.ToolTip");
                    undo.Items.ClearAndDisposeItems();
                    SetItemEnabled(undo, false);
                }
            }

            if (redo != null)
            {
                actions = bookSpread.UndoManager.RedoList;
                if (actions != null && actions.Count > 0)
                {
                    PopulateUndoRedoList(actions, ref redo, false);
                    UndoAction lastAction = (UndoAction)actions[actions.Count - 1];
                    if (lastAction != null)
                    {
                        redo.ToolTip = string.Format(rm.GetString("QAT.Redo.ToolTip"), lastAction.ToString());
                        SetItemEnabled(redo, true);
                    }
                }
                else
                {
                    redo.ToolTip = rm.GetString("QAT.CanNotRedo.ToolTip");
                    redo.Items.ClearAndDisposeItems();
                    SetItemEnabled(redo, false);
                }
            }
        }

        /// <summary>
        /// Lists actions newest first, each button carrying its list index as the command
        /// parameter. With three actions the parameters are 2, 1 and 0 from the top. A separator
        /// and a button with the cancel text close the list.
        /// </summary>
        private void PopulateUndoRedoList(ArrayList actions, ref RibbonSplitButton button, bool isUndo = true)
        {
            RibbonItemCollection items = button.Items;
            items.ClearAndDisposeItems();
            int count = actions.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                UndoAction action = (UndoAction)actions[i];
                RibbonButton actionButton = new RibbonButton();
                if (isUndo)
                {
                    actionButton.CommandName = "Undo";
                }
                else
                {
                    actionButton.CommandName = "Redo";
                }

                actionButton.CommandParameter = i;
                actionButton.Text = action.ToString();
                items.Add(actionButton);
            }

            RibbonButton description = new RibbonButton();
            description.Name = "btnDescription";
            description.Text = common.rm.GetString("HeaderCancelBtn");
            items.Add(new RibbonSeparator());
            items.Add(description);
        }

        private void EnableItem(RibbonItem item, bool enabled)
        {
            // Target of EnableItemHandler when a call is marshaled to the form's thread.
            item.Enabled = enabled;
        }

        /// <summary>
        /// Sets an item's Enabled on the form's thread, invoking across threads when needed. Any
        /// exception from the invoke or the setter is ignored.
        /// </summary>
        private void SetItemEnabled(RibbonItem item, bool enabled)
        {
            try
            {
                if (IsInvokeRequired)
                {
                    form.Invoke(new EnableItemHandler(EnableItem), new object[] { item, enabled });
                }
                else
                {
                    item.Enabled = enabled;
                }
            }
            catch
            {
            }
        }

        private void Design_RowHeightChanged(object sender, RowViewportHeightChangedEventArgs e)
        {
            // Viewport row height changes count as edits only when split bars are kept on apply.
            if (saveSplitBars)
            {
                SetDirty(true);
            }
        }

        private void Design_ColumnWidthChanged(object sender, ColumnViewportWidthChangedEventArgs e)
        {
            // Viewport column width changes count as edits only when split bars are kept on apply.
            if (saveSplitBars)
            {
                SetDirty(true);
            }
        }

        /// <summary>
        /// Loads the target into the book. The target is serialized to a stream, as OOXML in
        /// non-legacy style or in its native form otherwise. The book's fill series and sheets are
        /// cleared, and the ribbon's Open command receives the stream, the mode and the target's
        /// calculation features. The name and workbook-set default behaviors are copied afterwards.
        /// </summary>
        private void UpdateWorkbook(FpSpread targetSpread)
        {
            GrapeCity.Core.ChunkedMemoryStream cbuf = new GrapeCity.Core.ChunkedMemoryStream();
            bool excelMode = (targetSpread.LegacyBehaviors & LegacyBehaviors.Style) == LegacyBehaviors.None;
            if (excelMode)
                targetSpread.SaveExcel(cbuf, ExcelSaveFlags.UseOOXMLFormat | ExcelSaveFlags.Exchangeable | ExcelSaveFlags.DocumentCaching);
            else
                targetSpread.Save(cbuf, false);
            cbuf.Seek(0, System.IO.SeekOrigin.Begin);
            bookSpread.CustomFillSeriesList.Reset();
            bookSpread.Sheets.Clear();
            var args = new Tuple<GrapeCity.Core.ChunkedMemoryStream, bool, GrapeCity.Spreadsheet.CalcFeatures>(cbuf, excelMode, targetSpread.AsWorkbook().WorkbookSet.CalculationEngine.CalcFeatures);
            ribbonBar.ExecuteCommand(BuiltInCommands.Open, args);
            bookSpread.Name = targetSpread.Name;
            bookSpread.AsWorkbook().WorkbookSet.DefaultBehaviors = targetSpread.AsWorkbook().WorkbookSet.DefaultBehaviors;
        }

        /// <summary>
        /// Copies legacy behaviors, clipboard, rich text, shape, keyboard, printing and table
        /// features, calculation features and the theme from source to target. The theme is copied
        /// only when the names differ. With a null source nothing happens.
        /// </summary>
        private void SetSpreadFeatures(FpSpread source, FpSpread target, bool fireShapesUpdated = false)
        {
            // copy the features of the first spread to the second one
            if (source != null)
            {
                LegacyBehaviors oldBehaviors = target.LegacyBehaviors;
                target.LegacyBehaviors = source.LegacyBehaviors;

                target.Features.RichClipboard = source.Features.RichClipboard;
                target.Features.RichText = source.Features.RichText;
                target.Features.RichTextEdit = source.Features.RichTextEdit;

                target.Features.EnhancedShapeEngine = source.Features.EnhancedShapeEngine;

                target.Features.ExcelCompatibleKeyboardShortcuts = source.Features.ExcelCompatibleKeyboardShortcuts;
                target.Features.ExcelCompatiblePrinting = source.Features.ExcelCompatiblePrinting;

                target.Features.AutoCreateHyperlink = source.Features.AutoCreateHyperlink;
                target.Features.AutoExpandTable = source.Features.AutoExpandTable;
                target.Features.AutoCreateCalculatedTableColumns = source.Features.AutoCreateCalculatedTableColumns;

                target.AsWorkbook().WorkbookSet.CalculationEngine.CalcFeatures = source.AsWorkbook().WorkbookSet.CalculationEngine.CalcFeatures;

                if (target.AsWorkbook().Theme.Name != source.AsWorkbook().Theme.Name)
                {
                    target.AsWorkbook().Theme = source.AsWorkbook().Theme;
                }

                // XOR of the new and old behaviors, masked to Style, tells whether the legacy
                // style mode changed.
                bool diffLegacyStyles = ((target.LegacyBehaviors ^ oldBehaviors) & LegacyBehaviors.Style) != LegacyBehaviors.None;

                if (fireShapesUpdated && diffLegacyStyles)
                {
                    UIManager uiManager = target.AsWorkbook().WorkbookSet.UIManager;
                    if (uiManager != null)
                    {
                        UserStateEventArgs args = new UserStateEventArgs();
                        args.LegacyStyles = diffLegacyStyles;
                        uiManager.OnStateChanged(args);
                    }
                }
            }
        }

        /// <summary>
        /// Creates and lays out all controls. bookSpread starts with no legacy behaviors and one
        /// sheet. WinForms docks the last-added controls first, so the status panel takes the
        /// bottom, the ribbon and then the divider stack at the top, and the split container with
        /// the book and property grid fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Designer));
            this.ribbonBar = new GrapeCity.Spreadsheet.WinForms.Ribbon.RibbonBar();
            this.barDivider = new System.Windows.Forms.Splitter();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.propGridContainerPanel = new System.Windows.Forms.Panel();
            this.StatusBarPanel = new System.Windows.Forms.Panel();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.propGrid = new System.Windows.Forms.PropertyGrid();
            this.cboSelect = new System.Windows.Forms.ComboBox();
            this.selectContainerPanel = new System.Windows.Forms.Panel();
            this.propGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            this.pGContextResetMenuItem = new System.Windows.Forms.ToolStripMenuItem();

            this.statusBar1 = new GrapeCity.Spreadsheet.WinForms.Ribbon.SpreadStatusBar();
            this.lblStatusSelectRange = new GrapeCity.Spreadsheet.WinForms.Ribbon.RibbonLabel();
            this.lblStatusSelectType = new GrapeCity.Spreadsheet.WinForms.Ribbon.RibbonLabel();
            this.lblStatusState = new GrapeCity.Spreadsheet.WinForms.Ribbon.RibbonLabel();
            this.lblStatusZoomText = new GrapeCity.Spreadsheet.WinForms.Ribbon.RibbonLabel();

            this.bookSpread = new FpSpread(LegacyBehaviors.None);
            this.bookSpread.SpreadScaleMode = ScaleMode.StyleToCharacter;
            this.bookSpread.Sheets.Count = 1;

            ((System.ComponentModel.ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.propGridContainerPanel.SuspendLayout();
            this.StatusBarPanel.SuspendLayout();
            this.selectContainerPanel.SuspendLayout();
            this.form.SuspendLayout();
            //
            // splitContainer1
            //
            this.splitContainer1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.splitContainer1, "pnlControl");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            this.splitContainer1.Name = "pnlControl";
            this.splitContainer1.Size = new System.Drawing.Size(1239, 390);
            this.splitContainer1.SplitterDistance = 943;
            this.splitContainer1.TabStop = false;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.TabIndex = 0;
            //
            // splitContainer1.Panel1
            //
            this.splitContainer1.Panel1.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel1.Controls.Add(this.bookSpread);            
            this.splitContainer1.Panel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            //
            // splitContainer1.Panel2
            //
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
            this.splitContainer1.Panel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            //
            // rightPanel
            //
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanel.Location = new System.Drawing.Point(0, 0);
            this.rightPanel.Margin = new System.Windows.Forms.Padding(0);
            this.rightPanel.Size = new System.Drawing.Size(290, 30);
            this.rightPanel.TabIndex = 0;
            this.rightPanel.BackColor = System.Drawing.Color.White;
            this.rightPanel.Controls.Add(propGridContainerPanel);
            this.rightPanel.Controls.Add(selectContainerPanel);
            this.rightPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            this.rightPanel.Name = "pnlRightControl";
            // statusbar Panel
            this.StatusBarPanel.Name = "pnlBottomControl";
            this.StatusBarPanel.Dock = DockStyle.Bottom;
            this.StatusBarPanel.Size = new System.Drawing.Size(200, 22);
            this.StatusBarPanel.Controls.Add(this.statusBar1);
            //
            // propGridContainerPanel
            //
            this.propGridContainerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGridContainerPanel.Location = new System.Drawing.Point(0, 25);
            this.propGridContainerPanel.Size = new System.Drawing.Size(290, 365);
            this.propGridContainerPanel.BackColor = System.Drawing.Color.White;
            this.propGridContainerPanel.Controls.Add(this.propGrid);
            this.propGridContainerPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            this.propGridContainerPanel.Name = "pnlPropgridContainer";
            //
            // propGrid
            //
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.propGrid.CommandsBackColor = System.Drawing.Color.White;
            this.propGrid.HelpBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.propGrid.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propGrid.Name = "propGrid";
            //
            // cboSelect
            //
            this.cboSelect.Dock = System.Windows.Forms.DockStyle.Top;
            this.cboSelect.ItemHeight = 13;
            this.cboSelect.Location = new System.Drawing.Point(0, 0);
            this.cboSelect.Size = new System.Drawing.Size(290, 21);
            this.cboSelect.TabIndex = 0;
            this.cboSelect.BackColor = System.Drawing.Color.White;
            this.cboSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSelect.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            this.cboSelect.Name = "cboSelect";
            this.cboSelect.SelectedIndexChanged += new System.EventHandler(this.TreeCombo_SelectedIndexChanged);
            //
            // selectContainerPanel
            //
            this.selectContainerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.selectContainerPanel.Location = new System.Drawing.Point(0, 0);
            this.selectContainerPanel.Size = new System.Drawing.Size(290, 25);
            this.selectContainerPanel.TabIndex = 0;
            this.selectContainerPanel.BackColor = System.Drawing.Color.White;
            this.selectContainerPanel.Controls.Add(this.cboSelect);
            this.selectContainerPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            this.selectContainerPanel.Name = "pnlSelectContainer";
            // 
            // ribbonBar
            // 
            this.ribbonBar.Dock = DockStyle.Top;
            this.ribbonBar.Location = new System.Drawing.Point(0, 0);
            this.ribbonBar.Name = "ribbonBar1";
            this.ribbonBar.TabIndex = 0;
            // 
            // barDivider
            // 
            this.barDivider.Dock = DockStyle.Top;
            //
            // bookSpread
            //
            this.bookSpread.AccessibleDescription = "";
            this.bookSpread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bookSpread.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.bookSpread.Name = "Book1";
            this.bookSpread.TabIndex = 0;
            //
            // statusBar1
            //
            this.statusBar1.LeftPaneItems.Add(lblStatusState);
            this.statusBar1.LeftPaneItems.Add(lblStatusSelectType);
            this.statusBar1.LeftPaneItems.Add(lblStatusSelectRange);
            this.statusBar1.LeftPaneItems.Add(lblStatusZoomText);
            this.statusBar1.Location = new System.Drawing.Point(0, 0);
            this.statusBar1.Name = "barStatus";
            this.statusBar1.Size = new System.Drawing.Size(1239, 22);
            this.statusBar1.Dock = DockStyle.Fill;
            // lblStatusState
            this.lblStatusState.Name = "lblStatusState";
            this.lblStatusState.MinTextWidth = 100;

            // lblStatusSelectType
            this.lblStatusSelectType.Name = "lblStatusSelectType";
            this.lblStatusSelectType.MinTextWidth = 100;

            // lblStatusSelectRange
            this.lblStatusSelectRange.Name = "lblStatusSelectRange";
            this.lblStatusSelectRange.MinTextWidth = 150;

            // lblStatusZoomText
            this.lblStatusZoomText.Name = "lblStatusZoomText";
            
            //
            //form
            //
            this.form.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.form.ClientSize = new System.Drawing.Size(700, 500);
            this.form.Controls.Add(this.splitContainer1);
            this.form.Controls.Add(this.barDivider);
            this.form.Controls.Add(this.ribbonBar);
            this.form.Controls.Add(this.StatusBarPanel);
            this.form.Margin = new System.Windows.Forms.Padding(12, 12, 12, 12);
            this.form.Name = "Designer";
            this.form.Text = "Designer";
            this.form.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

            //
            //pGContextResetMenuItem
            //
            this.pGContextResetMenuItem.Click += new System.EventHandler(this.pGContextResetMenuItem_Click);
            this.propGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
              this.pGContextResetMenuItem});
            resources.ApplyResources(this.pGContextResetMenuItem, "PGContextReset");

            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.propGridContainerPanel.ResumeLayout(false);
            this.selectContainerPanel.ResumeLayout(false);
            this.StatusBarPanel.ResumeLayout(false);
            this.form.ResumeLayout(false);
        }

        #endregion Methods
    }
}
