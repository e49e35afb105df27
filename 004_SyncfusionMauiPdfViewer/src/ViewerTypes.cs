using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>The kind of annotation the pointer adds, or None.</summary>
    public enum AnnotationMode { None, Highlight, Underline, StrikeOut, Squiggly, Ink, InkEraser, Square, Circle, Line, Arrow, Polygon, Polyline, FreeText, Stamp, StickyNote, Signature }

    // The stamp, sticky-note and border values run in the order of the PDF library's icons and
    // border effects, so that one converts to the other.
    public enum StampType { Approved, AsIs, Completed, Confidential, Departmental, Draft, Expired, Final, ForComment, ForPublicRelease, InformationOnly, NotApproved, NotForPublicRelease, PreliminaryResults, Void }

    public enum StickyNoteIcon { Comment, Help, Insert, Key, NewParagraph, Note, Paragraph }

    public enum BorderStyle { Solid, Cloudy }

    public enum TextMarkupAnnotationType { Highlight, Underline, StrikeOut, Squiggly }

    public enum PageLayoutMode { Continuous, Single }

    public enum ZoomMode { Default, FitToPage, FitToWidth }

    public enum RedactionMode { None, Rect, Text }

    public enum RedactionOption { CurrentPage, SpecificPages, OddPages, EvenPages }

    public enum PrintQuality { Default, Low, Medium, High, Ultra }

    public enum FlattenOptions { None, Unsupported }

    public enum LineEndingStyle { None, Open }

    public enum TouchScreenInputMode { FingerAndStylus, Stylus }

    internal enum InkState { Wet, Dry }

    internal enum ColorTarget { GeneralFill, AppearanceFill, AppearanceLine, FontColor }

    internal enum DisplayPosition { Auto, Start, Center }

    internal enum SelectionEnd { Start, End, Both }

    /// <summary>What started a pan-mode request: the pointer device, or two fingers.</summary>
    internal enum PressType { Touch, Mouse, Stylus, Pen, TwoFingers }

    internal enum PanMode { None, Both, Always, Disabled }

    internal enum TextSelectionOptions { Copy, Highlight, Underline, Strikeout, Squiggly, Redact }

    public class AnnotationEventArgs : EventArgs
    {
        public AnnotationEventArgs(Annotation annotation) => Annotation = annotation;
        public Annotation Annotation { get; }
    }

    public class AnnotationPropertyChangingEventArgs : EventArgs
    {
        internal AnnotationPropertyChangingEventArgs(string propertyName) => PropertyName = propertyName;
        public string PropertyName { get; }
        /// <summary>Set by a handler to keep the property as it is.</summary>
        public bool CancelChange { get; set; }
    }

    public class AnnotationPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        internal AnnotationPropertyChangedEventArgs(string propertyName, object? oldValue, object? newValue) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object? OldValue { get; }
        public object? NewValue { get; }
    }

    public class AnnotationModalViewAppearingEventArgs : CancelEventArgs
    {
        internal AnnotationModalViewAppearingEventArgs(Annotation? annotation) => Annotation = annotation;
        public Annotation? Annotation { get; }
    }

    public class FormFieldModalViewAppearingEventArgs : CancelEventArgs
    {
        internal FormFieldModalViewAppearingEventArgs(FormField? formField) => FormField = formField;
        public FormField? FormField { get; }
    }

    public class DocumentLoadFailedEventArgs : EventArgs
    {
        internal DocumentLoadFailedEventArgs(string message) => Message = message;
        public string Message { get; }
        public bool Handled { get; set; }
    }

    internal class DocumentLoadedEventArgs : EventArgs
    {
        internal DocumentLoadedEventArgs(int totalPagesParsed, double documentWidth, double documentHeight)
        {
            TotalPagesParsed = totalPagesParsed;
            DocumentWidth = documentWidth;
            DocumentHeight = documentHeight;
        }

        internal int TotalPagesParsed { get; }
        /// <summary>The document view's size at zoom 1.</summary>
        internal double DocumentWidth { get; }
        internal double DocumentHeight { get; }
    }

    public class PasswordRequestedEventArgs : EventArgs
    {
        internal PasswordRequestedEventArgs(object? documentSource) => DocumentSource = documentSource;
        internal object? DocumentSource { get; }
        public string? Password { get; set; }
        public bool Handled { get; set; }
    }

    public class HyperlinkClickedEventArgs : EventArgs
    {
        internal HyperlinkClickedEventArgs(string uri) => Uri = uri;
        public string Uri { get; set; }
        public bool Handled { get; set; }
    }

    public class TextSearchProgressEventArgs : EventArgs
    {
        internal TextSearchProgressEventArgs(int currentPageNumber, int totalMatchesFound, bool isCompleted)
        {
            CurrentPageNumber = currentPageNumber;
            TotalMatchesFound = totalMatchesFound;
            IsCompleted = isCompleted;
        }

        public int CurrentPageNumber { get; }
        public int TotalMatchesFound { get; }
        public bool IsCompleted { get; }
    }

    public class TextSelectionChangedEventArgs : EventArgs
    {
        internal TextSelectionChangedEventArgs(int pageNumber, string? selectedText)
        {
            PageNumber = pageNumber;
            SelectedText = selectedText;
        }

        public int PageNumber { get; }
        public string? SelectedText { get; }
        /// <summary>Set by a handler to keep the built-in context menu from showing.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>A tap on the viewer: where it was on the control and on which page.</summary>
    public class GestureEventArgs : EventArgs
    {
        public Point Position { get; internal set; }
        public int PageNumber { get; internal set; }
        /// <summary>The point on the page, in page points from its top left.</summary>
        public Syncfusion.Drawing.PointF PagePosition { get; internal set; }
    }

    public class FormFieldValueChangedEventArgs : EventArgs
    {
        internal FormFieldValueChangedEventArgs(FormField formField, object? oldValue, object? newValue)
        {
            FormField = formField;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public FormField FormField { get; }
        public object? OldValue { get; }
        public object? NewValue { get; }
    }

    public class FormFieldFocusChangedEvenArgs : EventArgs
    {
        internal FormFieldFocusChangedEvenArgs(FormField formField, bool hasFocus)
        {
            FormField = formField;
            HasFocus = hasFocus;
        }

        public FormField FormField { get; }
        public bool HasFocus { get; }
    }

    internal class FormFieldEventArgs : EventArgs
    {
        internal FormFieldEventArgs(FormField formField) => FormField = formField;
        internal FormFieldEventArgs(Widget widget) : this(widget.Field) => Widget = widget;
        internal FormField FormField { get; }
        /// <summary>The widget that was tapped, when the event comes from a tap.</summary>
        internal Widget? Widget { get; }
    }

    internal class FormFieldPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        internal FormFieldPropertyChangedEventArgs(string propertyName, object? oldValue, object? newValue) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        internal object? OldValue { get; }
        internal object? NewValue { get; }
    }

    /// <summary>A signature made in the signature view: its annotation, which a handler may replace or cancel.</summary>
    public class SignatureCreatedEventArgs : CancelEventArgs
    {
        internal SignatureCreatedEventArgs(Annotation signature) => Signature = signature;
        public Annotation Signature { get; set; }
    }

    /// <summary>The save button of the toolbar was pressed.</summary>
    public class SaveClickedEventArgs : EventArgs
    {
    }

    internal class TextMarkupRequestedEventArgs : EventArgs
    {
        internal TextMarkupRequestedEventArgs(string textMarkupAnnotationType) => TextMarkupAnnotationType = textMarkupAnnotationType;
        internal string TextMarkupAnnotationType { get; }
    }

    internal class InkSessionEndedEventArgs : EventArgs
    {
        internal InkSessionEndedEventArgs(List<InkAnnotation> unconfirmedInks, int pageNumberToSkip)
        {
            UnconfirmedInks = unconfirmedInks;
            PageNumberToSkip = pageNumberToSkip;
        }

        internal List<InkAnnotation> UnconfirmedInks { get; }
        internal int PageNumberToSkip { get; }
    }

    internal class PanModeChangeRequestedEventArgs : EventArgs
    {
        internal PanModeChangeRequestedEventArgs(bool enablePan, PointerDeviceType pointerType)
        {
            EnablePan = enablePan;
            PointerType = (PressType)pointerType;
        }

        internal bool EnablePan { get; }
        internal PressType PointerType { get; }
    }

    internal class LinkTappedEventArgs : EventArgs
    {
        internal LinkTappedEventArgs(LinkView linkView) => LinkView = linkView;
        internal LinkView LinkView { get; }
    }

    /// <summary>The pages the viewport shows (0-based indexes) after a scroll, zoom or resize.</summary>
    internal class PagesChangedEventArgs : EventArgs
    {
        internal PagesChangedEventArgs(List<int> currentPages) => CurrentPages = currentPages;
        internal List<int> CurrentPages { get; }
        internal bool Handled { get; set; }
    }

    /// <summary>A reply to an annotation.</summary>
    public class Comment
    {
        public string Author { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public DateTime ModifiedDate { get; set; } = DateTime.Now;
    }

    /// <summary>An entry of the document's outline (bookmarks), with its page and its child entries.</summary>
    public class OutlineElement
    {
        internal OutlineElement(PdfBookmark bookmark)
        {
            Title = bookmark.Title;
            if (bookmark.Destination is { PageIndex: >= 0 } destination)
            {
                PageNumber = destination.PageIndex + 1;
                Location = new Point(destination.Location.X, destination.Location.Y);
            }
            for (int i = 0; i < bookmark.Count; i++)
                children.Add(new OutlineElement((PdfBookmark)bookmark[i]));
        }

        private readonly List<OutlineElement> children = [];
        public string Title { get; }
        /// <summary>The page the entry goes to (1-based), or 0 when it names none.</summary>
        public int PageNumber { get; }
        internal Point Location { get; }
        public IReadOnlyList<OutlineElement> Children => children;
    }
}
