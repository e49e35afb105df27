/*
 * Wraps either one annotation or a list of annotations with matching undo and redo callbacks, so a
 * change stack can replay an add or a remove without knowing which it was. Undo and Redo hand the
 * stored annotation or list to the stored callback, and the callbacks do the actual adding or
 * removing.
 */
using System;
using System.Collections.Generic;

namespace Syncfusion.Maui.PdfViewer
{
    internal class AnnotationAddRemoveCommand : IChangeCommand
    {
        #region Private Members

        /// <summary>
        /// Set only by the single-annotation constructor; it stays null when the list constructor
        /// is used, which steers Undo and Redo to the list callbacks.
        /// </summary>
        private Annotation annotation;

        private List<Annotation> annotations;

        private Action<Annotation> annotationUndoCallBack;

        private Action<Annotation> annotationRedoCallBack;

        private Action<List<Annotation>> annotationsUndoCallBack;

        private Action<List<Annotation>> annotationsRedoCallBack;

        #endregion

        #region Internal Methods

        internal AnnotationAddRemoveCommand(Annotation annotation, Action<Annotation> undoCallBack, Action<Annotation> redoCallBack)
        {
            this.annotation = annotation;
            this.annotationUndoCallBack = undoCallBack;
            this.annotationRedoCallBack = redoCallBack;
        }

        /// <summary>
        /// The list is kept by reference, so changes the caller makes to it later show up when the
        /// command is replayed.
        /// </summary>
        internal AnnotationAddRemoveCommand(List<Annotation> annotations, Action<List<Annotation>> undoCallBack, Action<List<Annotation>> redoCallBack)
        {
            this.annotations = annotations;
            this.annotationsUndoCallBack = undoCallBack;
            this.annotationsRedoCallBack = redoCallBack;
        }

        #endregion
        #region Public Methods

        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Redo method is not trim compatible")]
        public void Redo()
        {
            // The single annotation wins when both are set; if the needed callback is null, the
            // call does nothing.
            if (annotation != null && annotationRedoCallBack != null)
                annotationRedoCallBack(annotation);
            else if(annotations != null && annotationsRedoCallBack != null)
                annotationsRedoCallBack(annotations);
        }

        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Undo method is not trim compatible")]
        public void Undo()
        {
            if (annotation != null && annotationUndoCallBack != null)
                annotationUndoCallBack(annotation);
            else if(annotations != null && annotationsUndoCallBack != null)
                annotationsUndoCallBack(annotations);
        }
        #endregion
    }
}
