/*
 * Keeps two stacks of change commands to provide undo and redo, and exposes CanUndo and CanRedo as
 * change-notifying flags for binding. RegisterChange pushes each new edit and clears the redo
 * history. Undo and Redo move one command between the stacks and run it. While a command runs, a
 * flag makes RegisterChange ignore calls, so replaying a change never records itself again.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Provides undo-redo support in Form filling and annotations of the Syncfusion.Maui.PdfViewer.
    /// </summary>
    internal class ChangeTracker : INotifyPropertyChanged
    {        
        #region internal properties

        /// <summary>
        /// True only while a popped command's Undo or Redo is running; RegisterChange checks it and
        /// drops any command offered in that time.
        /// </summary>
        internal bool UndoRedoOperationInProgress { get; set; }
        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Backing field
        bool canUndo;
        #endregion
    
        #region Bindable Property
        /// <summary>
        /// Gets a value indicating whether the content in the PdfViewer can be un-done.
        /// </summary>
        internal bool CanUndo
        {
            get
            {
                return canUndo;
            }
            // PropertyChanged is raised only when the value actually flips, so repeated updates
            // with the same stack state raise no events.
            set
            {
                if (canUndo != value)
                {
                    canUndo = value;
                    OnPropertyChanged(nameof(CanUndo));
                }
            }
        }
        #endregion

        #region Backing field
        bool canRedo;
        #endregion

        #region Bindable Property
        /// <summary>
        /// Gets a value indicating whether the content in the PdfViewer can be re-done.
        /// </summary>
        internal bool CanRedo
        {
            get
            {
                return canRedo;
            }
            set
            {
                if (canRedo != value)
                {
                    canRedo = value;
                    OnPropertyChanged(nameof(CanRedo));
                }
            }
        }
        #endregion
    
        #region Internal Properties

        /// <summary>
        /// Backing field for undo stack.
        /// </summary> 
        internal Stack<IChangeCommand> UndoStack = new Stack<IChangeCommand>();

        /// <summary>
        /// Backing field for redo stack.
        /// </summary>
        internal Stack<IChangeCommand> RedoStack = new Stack<IChangeCommand>();
        /// <summary>
        /// True only while a FormFieldEditCommand built from a list of records is being replayed;
        /// it is false for every other command type and after the replay ends.
        /// </summary>
        internal bool IsBulkFormChangeInProgress { get; private set; }
        #endregion

        #region Event
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Undo the last change made in the PdfViewer.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Undo method is not trim compatible")]
        internal void Undo()
        {
            // CanUndo mirrors whether UndoStack has items, so the Pop below cannot hit an empty
            // stack as long as the flags are changed only through these methods.
            if (CanUndo)
            {
                UndoRedoOperationInProgress = true;
                var command = UndoStack.Pop();
                // The "as ... is" pattern gives false for commands that are not form field edits.
                IsBulkFormChangeInProgress = command as FormFieldEditCommand is FormFieldEditCommand editCommand && editCommand.IsBulkEdit;
                command.Undo();
                // The undone command moves to the redo stack. For example, with A then B on the
                // undo stack, Undo runs B.Undo; the undo stack then holds A, the redo stack holds
                // B, and both flags are true.
                RedoStack.Push(command);
                UndoRedoOperationInProgress = false;
                // The flags are refreshed only after the in-progress flag is cleared, so anything
                // listening for CanUndo or CanRedo can register new changes again.
                UpdateCanUndo();
                UpdateCanRedo();
                IsBulkFormChangeInProgress = false;
            }
        }

        /// <summary>
        /// Redo the last undone change.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Redo method is not trim compatible")]
        internal void Redo()
        {
            if (CanRedo)
            {
                UndoRedoOperationInProgress = true;
                var command =RedoStack.Pop();
                IsBulkFormChangeInProgress = command as FormFieldEditCommand is FormFieldEditCommand editCommand && editCommand.IsBulkEdit;
                command.Redo();
                // The order mirrors Undo: the command is replayed forward and then returns to the
                // undo stack, so alternating Undo and Redo moves the same command back and forth.
                UndoStack.Push(command);
                UndoRedoOperationInProgress = false;
                UpdateCanRedo();
                UpdateCanUndo();
                IsBulkFormChangeInProgress = false;
            }
        }
        void UpdateCanUndo()
        {
            CanUndo = UndoStack.Count > 0;
        }

        void UpdateCanRedo()
        {
            CanRedo = RedoStack.Count > 0;
        }

        /// <summary>
        /// A new edit after one or more undos wipes the redo stack, so undone changes can no longer
        /// be redone after any fresh change.
        /// </summary>
        internal void RegisterChange(IChangeCommand command)
        {
            if (!UndoRedoOperationInProgress)
            {
                UndoStack.Push(command);
                RedoStack.Clear();
                UpdateCanUndo();
                UpdateCanRedo();
            }
        }

        /// <summary>
        /// Drops all history on both sides and raises change events for any flag that was true.
        /// </summary>
        internal void ClearStacks()
        {
            UndoStack.Clear();
            RedoStack.Clear();
            UpdateCanUndo();
            UpdateCanRedo();
        }
        #endregion
    }
}
