using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace FarPoint.Win.Spread.Design.Wizard
{
    /// <summary>
    /// Provides methods which open a form for a component.
    /// </summary>
    public interface ICustomUIService
    {
        /// <summary>
        /// Opens the form.
        /// </summary>
        /// <param name="form">The UI form.</param>
        /// <param name="component">Component.</param>
        /// <param name="callBackWhenClosed">Event when dialog is closed..</param>
        void ShowModal(Form form, IComponent component, Action<Form> callBackWhenClosed = null);
        /// <summary>
        /// Opens a form
        /// </summary>
        /// <param name="form">The UI form.</param>
        /// <param name="component">Component.</param>
        /// <returns>Returns the dialog.</returns>
        DialogResult ShowDialog(Form form, IComponent component, Action<Form> callBackWhenClosed = null);
    }
}
