/*
 * Records one property change on an annotation as a property name plus old and new values, and
 * replays it by writing the old value on Undo or the new one on Redo. Known property names are set
 * through typed branches for each annotation kind. Any other name falls back to reflection on the
 * annotation's runtime type.
 */
using System.Reflection;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;

namespace Syncfusion.Maui.PdfViewer
{
    internal class AnnotationEditCommand : IChangeCommand
    {
        #region Private Members
        string propertyName;

        Annotation annotation;

        /// <summary>
        /// Boxed values; each typed branch unboxes with a direct cast, so the boxed type must match
        /// exactly, for example a RectF for Bounds or a float for BorderWidth.
        /// </summary>
        object oldValue;

        object newValue;

        #endregion
        #region Constructor
        public AnnotationEditCommand(Annotation annotation, string propertyName, object oldValue, object newValue)
        {
            this.annotation = annotation;
            this.propertyName = propertyName;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }
        #endregion
        #region Public methods

        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Undo method is not trim compatible")]
        public void Redo()
        {
            // A null value is skipped, so a change whose new value was null replays as nothing.
            if (newValue != null)
                SetPropertyValue(newValue);
        }

        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The Undo method is not trim compatible")]
        public void Undo()
        {
            // In the same way, a null old value makes Undo do nothing.
            if (oldValue != null)
                SetPropertyValue(oldValue);
        }

        /// <summary>
        /// Picks a branch by comparing propertyName with plain member names such as "Bounds". When
        /// no branch matches, the fallback looks up a public property by that name on the runtime
        /// type and sets it; a name that is not found gives null, and nothing is set.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("The SetPropertyValue method is not trim compatible")]
        internal void SetPropertyValue(object propertyValue)
        {
            if (annotation != null)
            {
                // nameof yields just "Bounds", so this branch serves every annotation type listed
                // below, not only ink annotations.
                if (propertyName == nameof(InkAnnotation.Bounds))
                {
                    // The cast runs before the type checks, so a value that is not a boxed RectF
                    // throws even for an annotation type that no branch handles.
                    RectF bounds = (RectF)propertyValue;
                    if (annotation is InkAnnotation inkAnnotation)
                        inkAnnotation.Bounds = bounds;
                    else if (annotation is ShapeAnnotation shapeAnnotation)
                        shapeAnnotation.Bounds = bounds;
                    else if (annotation is StampAnnotation stampAnnotation)
                        stampAnnotation.Bounds = bounds;
                    else if (annotation is StickyNoteAnnotation stickyNoteAnnotation)
                        stickyNoteAnnotation.Bounds = bounds;
                    else if (annotation is FreeTextAnnotation freeTextAnnotation)
                        freeTextAnnotation.Bounds = bounds;
                }
                else if (propertyName == nameof(ShapeAnnotation.FillColor))
                {
                    Color fillColor = (Color)propertyValue;
                    if (annotation is ShapeAnnotation shapeAnnotation)
                        shapeAnnotation.FillColor = fillColor;
                    else if(annotation is FreeTextAnnotation freeTextAnnotation)
                        freeTextAnnotation.FillColor = fillColor;
                }
                else if (propertyName == nameof(ShapeAnnotation.BorderWidth))
                {
                    // A boxed double or int here throws InvalidCastException; only a boxed float
                    // unboxes.
                    float borderWidth = (float)propertyValue;
                    if (annotation is ShapeAnnotation shapeAnnotation)
                        shapeAnnotation.BorderWidth = borderWidth;
                    else if (annotation is InkAnnotation inkAnnotation)
                        inkAnnotation.BorderWidth = borderWidth;
                    else if (annotation is FreeTextAnnotation freeTextAnnotation)
                        freeTextAnnotation.BorderWidth = borderWidth;
                }
                else if (propertyName == nameof(FreeTextAnnotation.Text))
                {
                    string text = (string)propertyValue;
                    if (annotation is FreeTextAnnotation freeTextAnnotation)
                        freeTextAnnotation.Text = text;
                    // This is a separate if, not an else-if; an annotation that is one type is
                    // never also the other, so the result is the same.
                    if (annotation is StickyNoteAnnotation stickyNoteAnnotation)
                        stickyNoteAnnotation.Text = text;
                }
                else if (propertyName == nameof(FreeTextAnnotation.FontSize))
                {
                    // Only a boxed double is applied, narrowed to float; any other boxed type is
                    // ignored without an error.
                    if (annotation is FreeTextAnnotation freeTextAnnotation)
                        if (propertyValue is double value)
                            freeTextAnnotation.FontSize = (float)value;
                }
                else if (propertyName == nameof(FreeTextAnnotation.BorderColor))
                {
                    // Only free-text annotations handle BorderColor here; for any other type the
                    // value is unboxed and then dropped.
                    Color borderColor = (Color)propertyValue;
                    if (annotation is FreeTextAnnotation freeTextAnnotation)
                        freeTextAnnotation.BorderColor = borderColor;
                }
                else if (string.IsNullOrEmpty(propertyName) == false)
                    annotation?.GetType()?.GetProperty(propertyName)?.SetValue(annotation, propertyValue);
            }
        }
        #endregion
    }
}
