namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Class to hold formfields change record.
    /// </summary>
    internal class FormFieldChangeRecord
    {
        #region Internal Properties

        /// <summary>
        /// Get the FormField of the change record.
        /// </summary>
        internal FormField FormField { get; }

        /// <summary>
        /// Get or sets the old value of the change record.
        /// </summary>
        internal object OldValue { get; set; }

        /// <summary>
        /// Get or sets the new value of the change record.
        /// </summary>
        internal object NewValue { get; set; }

        /// <summary>
        /// Get or sets the FormField property name..
        /// </summary>
        internal string PropertyName { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes new instance for FormFieldChangeRecord class.
        /// </summary>
        /// <param name="formField">The formfield.</param>
        /// <param name="oldValue">The actual value before change.</param>
        /// <param name="newValue">The value after change.</param>
        internal FormFieldChangeRecord(FormField formField, object oldValue, object newValue)
        {        
            // This form leaves PropertyName null, which FormFieldEditCommand treats as a value
            // change rather than a visibility change.
            this.FormField = formField;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Initializes new instance for FormFieldChangeRecord class.
        /// </summary>
        /// <param name="formField">The formfield.</param>
        /// <param name="oldValue">The actual value before change.</param>
        /// <param name="newValue">The value after change.</param>
        /// <param name="propertyName">The name of the FormField property.</param>
        internal FormFieldChangeRecord(FormField formField, object oldValue, object newValue, string propertyName)
        {           
            this.FormField = formField;
            OldValue = oldValue;
            NewValue = newValue;
            PropertyName = propertyName;
        }

        /// <summary>
        /// No old or new value is stored, so undo and redo apply null values, which no branch of
        /// SetPropertyValues matches.
        /// </summary>
        internal FormFieldChangeRecord(FormField formField)
        {
            this.FormField = formField;
        }

        #endregion
    }
}
