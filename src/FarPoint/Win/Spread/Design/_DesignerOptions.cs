using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

namespace FarPoint.Win.Spread.Design
{
    /// <summary>
    /// This interface has a single method which returns child components. The returned objects are later added to ribbon.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IContainsRibbonComponents
    {
        /// <summary>
        /// Gets the child components.
        /// </summary>
        /// <returns>Returns the child components.</returns>
        System.Collections.Generic.IEnumerable<Component> GetAllChildComponents();
    }

    /// <summary>
    /// Where the Designer prints to.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum PrintOption
    {
        /// <summary>
        /// The values are set explicitly. Keep them fixed if they are stored or compared as
        /// integers.
        /// </summary>
        ToPrinter = 0,
        ToPDF = 1,
    }

    /// <summary>
    /// Part of the spreadsheet that is selected.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum SelectedItem
    {
        Spread = 0,
        Sheet = 1,
        /// <summary>
        /// This member has the same name as its enum, so it is written as
        /// SelectedItem.SelectedItem.
        /// </summary>
        SelectedItem = 2,
    }
}
