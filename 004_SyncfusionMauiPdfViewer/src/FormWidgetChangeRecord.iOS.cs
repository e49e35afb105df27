namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the change record of a form widget when changes are made.
    /// </summary>
    internal class FormWidgetChangeRecord
    {
        #region Internal properties

        /// <summary>
        /// Gets the widget of the change record.
        /// </summary>
        internal Widget FieldWidget { get; }

        /// <summary>
        /// Gets or sets the OldValue of the Widget property.
        /// </summary>
        internal object OldValue { get; set; }

        /// <summary>
        /// Gets or sets the NewValue of the Widget property.
        /// </summary>
        internal object NewValue { get; set; }

        /// <summary>
        /// Gets or sets the name of the Widget property.
        /// </summary>
        internal string PropertyName { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormWidgetChangeRecord"/> class.
        /// </summary>
        /// <param name="fieldWidget">The widget.</param>
        /// <param name="oldValue">The previous value of the widget.</param>
        /// <param name="newValue">The current value of the widget.</param>
        /// <param name="propertyName">The property name of the widget.</param>
        internal FormWidgetChangeRecord(Widget fieldWidget, object oldValue, object newValue, string propertyName)
        {
            // Holds one widget property change as its old and new values together with the
            // property name.
            this.FieldWidget = fieldWidget;
            OldValue = oldValue;
            NewValue = newValue;
            PropertyName = propertyName;
        }
        #endregion
    }
}
