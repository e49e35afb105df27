/*
 * Holds one or more form field change records and applies them as a group: Undo writes each
 * record's old value and Redo writes its new value. Each value is routed by the field's runtime
 * type and the value's runtime type, so a record's value must have the type its field expects or
 * it is skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.VisualBasic;

namespace Syncfusion.Maui.PdfViewer
{
    internal class FormFieldEditCommand : IChangeCommand
    {
        #region Private Members
        private List<FormFieldChangeRecord> formFieldChanges;
        /// <summary>
        /// True only for the list constructor, even when the list holds one record; ChangeTracker
        /// reads this to raise its bulk-change flag during replay.
        /// </summary>
        internal bool IsBulkEdit { get; }
        #endregion
        #region Constructor

        /// <summary>
        /// The list is stored by reference, not copied.
        /// </summary>
        internal FormFieldEditCommand(List<FormFieldChangeRecord> formFieldChanges)
        {
            this.formFieldChanges = formFieldChanges;
            this.IsBulkEdit = true;
        }

        internal FormFieldEditCommand(FormFieldChangeRecord formFieldChange)
        {
            this.formFieldChanges = new List<FormFieldChangeRecord>() { formFieldChange };
        }
        #endregion
        #region Public Methods

        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Redo method is not trim compatible")]
        public void Redo()
        {
            SetPropertyValues(false);
        }

        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Undo method is not trim compatible")]
        public void Undo()
        {
            SetPropertyValues(true);
        }

        internal void SetPropertyValues(bool sholdUseOldValue)
        {
            // Records are applied in list order for both Undo and Redo.
            foreach (FormFieldChangeRecord formFieldChange in formFieldChanges)
            {
                var value = sholdUseOldValue ? formFieldChange.OldValue : formFieldChange.NewValue;
                // This check is independent of the field-type chain below, so a hidden-state
                // change can still fall into it; the checkbox branch excludes IsHidden records so
                // their bool does not also set IsChecked.
                if (value is bool setHidden && formFieldChange.PropertyName == nameof(FormField.IsHidden))
                    formFieldChange.FormField.IsHidden = setHidden;
                // None of the type patterns match null, so a null value changes nothing.
                if (formFieldChange.FormField is TextFormField textFormField && value is string text)
                    textFormField.Text = text;
                else if (formFieldChange.FormField is CheckboxFormField checkboxFormField)
                {
                    // Bools set IsChecked; other numeric values set CheckedIndex. For example, a
                    // boxed int 2 gives CheckedIndex 2.
                    if (value is bool isChecked && formFieldChange.PropertyName != nameof(FormField.IsHidden))
                        checkboxFormField.IsChecked = isChecked;
                    else if (value is not bool && Information.IsNumeric(value))
                        checkboxFormField.CheckedIndex = Convert.ToInt32(value);
                }
                else if (formFieldChange.FormField is RadioButtonFormField radioButtonFormField && value is string radioButtonText)
                    radioButtonFormField.SelectedItem = radioButtonText;
                else if (formFieldChange.FormField is ComboBoxFormField comboBoxFormField && value is string comboBoxText)
                    comboBoxFormField.SelectedItem = comboBoxText;
                else if (formFieldChange.FormField is ListBoxFormField listBoxFormField && value is ObservableCollection<string> listBoxSelectedItems)
                    listBoxFormField.SelectedItems = listBoxSelectedItems;
            }
        }
        #endregion
    }
}
