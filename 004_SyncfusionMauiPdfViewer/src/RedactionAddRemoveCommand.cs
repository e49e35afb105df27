/*
 * Undo and redo entry for adding or removing redaction marks, holding either one mark or a list,
 * together with the callbacks that reverse or reapply the change. The constructor used decides
 * which pair of fields is set. Undo and Redo pass the stored mark or list to the matching
 * callback, checking the single mark first.
 */
using System.Diagnostics.CodeAnalysis;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Redaction Add Remove command.
    /// </summary>
    internal class RedactionAddRemoveCommand : IChangeCommand
    {
        /// <summary>
        /// Set only by the single-mark constructor; when non-null it takes precedence in Undo and
        /// Redo.
        /// </summary>
        private RedactionMark? redactionMark;
        /// <summary>
        /// Set only by the list constructor.
        /// </summary>
        private List<RedactionMark>? redactionMarks;
        private Action<RedactionMark>? redactionUndoCallBack;
        private Action<RedactionMark>? redactionRedoCallBack;
        private Action<List<RedactionMark>>? redactionListUndoCallBack;
        private Action<List<RedactionMark>>? redactionListRedoCallBack;

        /// <summary>
        /// Called when a single redaction mark is added or removed.
        /// </summary>
        internal RedactionAddRemoveCommand(RedactionMark mark, Action<RedactionMark> undoCallBack, Action<RedactionMark> redoCallBack)
        {
            redactionMark = mark;
            redactionUndoCallBack = undoCallBack;
            redactionRedoCallBack = redoCallBack;
        }

        /// <summary>
        /// Called when multiple redaction marks are added or removed.
        /// </summary>
        internal RedactionAddRemoveCommand(List<RedactionMark> marks, Action<List<RedactionMark>> undoCallBack, Action<List<RedactionMark>> redoCallBack)
        {
            redactionMarks = marks;
            redactionListUndoCallBack = undoCallBack;
            redactionListRedoCallBack = redoCallBack;
        }

        /// <summary>
        /// Undo the action.
        /// </summary>
        [RequiresUnreferencedCode("The Undo method is not trim compatible")]
        public void Undo()
        {
            // A null callback makes the call do nothing.
            if (redactionMark != null)
                redactionUndoCallBack?.Invoke(redactionMark);
            else if (redactionMarks != null)
                redactionListUndoCallBack?.Invoke(redactionMarks);
        }

        /// <summary>
        /// Redo the action.
        /// </summary>
        [RequiresUnreferencedCode("The Redo method is not trim compatible")]
        public void Redo()
        {
            if (redactionMark != null)
                redactionRedoCallBack?.Invoke(redactionMark);
            else if (redactionMarks != null)
                redactionListRedoCallBack?.Invoke(redactionMarks);
        }
    }
}
