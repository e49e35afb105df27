namespace Syncfusion.Maui.PdfViewer
{
    using System.ComponentModel;

    /// <summary>
    /// Provides the event arguments for the PropertyChanged event of a redaction mark.
    /// </summary>
    internal class RedactionPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the old value of the property that has been changed.
        /// </summary>
        internal object OldValue { get; }

        /// <summary>
        /// Gets the new value of the property that has been changed.
        /// </summary>
        internal object NewValue { get; }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionPropertyChangedEventArgs"/> class.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        public RedactionPropertyChangedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            // Values are stored as passed, boxed for value types. Old and new can be equal when a
            // setter normalised its input, as FontFamily and MarkerOpacity do.
            OldValue = oldValue;
            NewValue = newValue;
        }
        #endregion
    }
}
