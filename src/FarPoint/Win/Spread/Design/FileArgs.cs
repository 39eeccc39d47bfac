using System;
using System.ComponentModel;

namespace FarPoint.Win.Spread.Design
{
    /// <summary>
    /// Event class for saving spread. 
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SaveArgs : EventArgs
    {
        /// <summary>
        /// Constructor for the file save
        /// </summary>
        public SaveArgs()
        {
        }

        /// <summary>
        /// Starts false so the save goes ahead unless a handler sets Cancel to true.
        /// </summary>
        bool m_Cancel = false;
        /// <summary>
        /// Cancels the save operation
        /// </summary>
        public bool Cancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }
    }
    /// <summary>
    /// Event for Opening files
    /// </summary>
    public class OpenArgs : EventArgs
    {
        /// <summary>
        /// Constructor for File Open event
        /// </summary>
        public OpenArgs()
        {
        }
        /// <summary>
        /// Starts false so the open goes ahead unless a handler sets Cancel to true.
        /// </summary>
        bool m_Cancel = false;
        /// <summary>
        /// Cancels the current open operation
        /// </summary>
        public bool Cancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }
    }
    /// <summary>
    /// Print event class for printing from Designer
    /// </summary>
    public class PrintArgs : EventArgs
    {
        /// <summary>
        /// Constructor for the Print Event
        /// </summary>
        public PrintArgs()
        {
        }
        /// <summary>
        /// Starts false so printing goes ahead unless a handler sets Cancel to true.
        /// </summary>
        bool m_Cancel = false;
        /// <summary>
        /// Cancels the current print action
        /// </summary>
        public bool Cancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        /// <summary>
        /// Unset, this holds ToPrinter, the zero value of PrintOption. The setter is protected
        /// internal, so outside handlers can read it but not change it.
        /// </summary>
        private PrintOption m_printOption;

        /// <summary>
        /// Print Option function for cases when user has both Print and Print to PDF
        /// </summary>
        public PrintOption PrintOption { get => m_printOption; protected internal set => m_printOption = value; }
    }


    /// <summary>
    /// Color Event Argument
    /// </summary>
    public class ColorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Color Event Argument
        /// </summary>
        /// <param name="color">color of the Spread object to be updated.</param>
        public ColorEventArgs(System.Drawing.Color color)
        {
            // Assigns through the property, so the Transparent initializer on the field is always
            // replaced by the argument.
            this.Color = color;
        }
        /// <summary>
        /// Represent a storage of a value depending
        /// on the color of the Spread.Spreadsheet.
        /// </summary>
        public System.Drawing.Color _color = System.Drawing.Color.Transparent;
        
        /// <summary>
        /// Color the the Spread.Spreadsheet object.
        /// </summary>
        public System.Drawing.Color Color
        {
            get { return _color; }
            set { _color = value; }
        }
    }
}
