using Microsoft.Maui.Graphics;
using Point = Microsoft.Maui.Graphics.Point;

namespace Syncfusion.Maui.PdfViewer;

/// <summary>
/// The StickyNoteAnnotation class encapsulates the properties and operations that are applicable for sticky note annotation.
/// </summary>
public class StickyNoteAnnotation : Annotation
{
    private string text = string.Empty;
    private StickyNoteIcon icon;
    private PointF position;
    internal ViewportManager? viewportManager;

    #region event
    internal event EventHandler? Focused;
    internal event EventHandler? Unfocused;
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the text added for annotation.
    /// </summary>
    /// <value>The Comments are stored as a string.</value>
    /// <remarks>This property allows users to set the text that appears when opening the sticky note annotation.</remarks>
    /// <example>
    /// <code lang="C#">
    /// <![CDATA[
    /// PdfViewer pdfViewer = new PdfViewer();
    /// PointF position = new PointF(100, 100);
    /// StickyNoteAnnotation annotation = new StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position);
    /// annotation.Text = "This text explains sticky note annotation in detail.";
    /// pdfViewer.Annotations.Add(annotation);
    /// ]]>
    /// </code>
    /// <code lang="VB.NET">
    /// <![CDATA[
    /// Dim pdfViewer As PdfViewer = New PdfViewer()
    /// Dim position As PointF = New PointF(100, 100)
    /// Dim annotation As StickyNoteAnnotation = New StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position)
    /// annotation.Text = "This text explains sticky note annotation in detail."
    /// pdfViewer.Annotations.Add(annotation)
    /// ]]>
    /// </code>
    /// </example>
    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            if (text != value)
            {
                bool isCanceled = OnPropertyChanging(nameof(Text));
                if (!isCanceled)
                {
                    string oldValue = text;
                    text = value;
                    
                    // Set the text to the Pdffile.
                    SetPdfText(text);
                    OnPropertyChanged(nameof(Text), oldValue, text);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a value that specifies the type of sticky note annotation.
    /// </summary>
    /// <remarks>This property allows users to set the type of sticky note such as comment, note, insert, etc.</remarks>
    /// <value>A value of enum Icon that specifies the type of sticky note annotation.</value>
    /// <example>
    /// <code lang="C#">
    /// <![CDATA[
    /// PdfViewer pdfViewer = new PdfViewer();
    /// PointF position = new PointF(100, 100);
    /// StickyNoteAnnotation annotation = new StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position);
    /// annotation.Icon = StickyNoteIcon.Note;
    /// pdfViewer.Annotations.Add(annotation);
    /// ]]>
    /// </code>
    /// <code lang="VB.NET">
    /// <![CDATA[
    /// Dim pdfViewer As PdfViewer = New PdfViewer()
    /// Dim position As Point = New Point(100, 100)
    /// Dim annotation As StickyNoteAnnotation = New StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position)
    /// annotation.Icon = StickyNoteIcon.Note
    /// pdfViewer.Annotations.Add(annotation)
    /// ]]>
    /// </code>
    /// </example>
    public StickyNoteIcon Icon
    {
        get
        {
            return icon;
        }
        set
        {
            if (icon != value)
            {
                bool isCanceled = OnPropertyChanging(nameof(Icon));
                if (!isCanceled)
                {
                    StickyNoteIcon oldValue = icon;
                    icon = value;
                    OnPropertyChanged(nameof(Icon), oldValue, icon);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the position of sticky note annotation.
    /// </summary>
    /// <remarks>This property allows users to set the position of sticky note.</remarks>
    /// <value>A value of type point that specifies the position of sticky note annotation.</value>
    /// <example>
    /// <code lang="C#">
    /// <![CDATA[
    /// PdfViewer pdfViewer = new PdfViewer();
    /// PointF position = new PointF(100, 100);    
    /// StickyNoteAnnotation annotation = new StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position);
    /// annotation.Position = new PointF(100, 200);
    /// pdfViewer.Annotations.Add(annotation);
    /// ]]>
    /// </code>
    /// <code lang="VB.NET">
    /// <![CDATA[
    /// Dim pdfViewer As PdfViewer = New PdfViewer()
    /// Dim position As Point = New Point(100, 100)
    /// Dim annotation As StickyNoteAnnotation = New StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position)
    /// annotation.Position = new Point(100, 200)
    /// pdfViewer.Annotations.Add(annotation)
    /// ]]>
    /// </code>
    /// </example>
    public PointF Position
    {
        get
        {
            return position;
        }
        set
        {
            if (position != value)
            {
                bool isCanceled = OnPropertyChanging(nameof(Position));
                if (!isCanceled)
                {
                    PointF oldValue = position;
                    position = value;
                    // Moving the note keeps its current width and height; only the origin changes.
                    this.SetBounds(new RectF(position.X, position.Y, BoundingBox.Width, BoundingBox.Height));
                    OnPropertyChanged(nameof(Position), oldValue, position);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the bounds of sticky note annotation.
    /// </summary>
    /// <remarks>This property allows users to set the bounds of sticky note.</remarks>
    /// <value>A value of type RectF that specifies the bounds of sticky note annotation.</value>
    internal RectF Bounds
    {
        get
        {
            return this.BoundingBox;
        }
        set
        {
            if (BoundingBox != value)
            {
                bool isCanceled = OnPropertyChanging(nameof(Bounds));
                if (!isCanceled)
                {
                    RectF oldValue = BoundingBox;
                    BoundingBox = value;
                    // Position is updated directly, without going through its setter, so no
                    // Position change event is raised for a bounds change.
                    position = new PointF(BoundingBox.X, BoundingBox.Y);
                    OnPropertyChanged(nameof(Bounds), oldValue, BoundingBox);
                }
            }
        }
    }

    internal Point PathMargin { get; set; }

    internal bool IsNewlyAdded = true;

    internal bool IsConfirmed { get; set; } = true;
    #endregion

    #region Constructor

    /// <summary>
    /// Builds a note from stored values; IsNewlyAdded is cleared because the note already exists.
    /// </summary>
    internal StickyNoteAnnotation(int pageNumber, RectF bounds, string text, StickyNoteIcon icon)
    {
        SetBounds(bounds);
        PageNumber = pageNumber;
        Text = text;
        Icon = icon;
        // The bounds are reset again through the Position setter, keeping the size that SetBounds
        // gave them above.
        Position = new PointF(bounds.X, bounds.Y);
        IsNewlyAdded = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StickyNoteAnnotation"/> class. 
    /// </summary>
    /// <param name="icon">Specifies the type of sticky note like comment, insert, etc.</param>
    /// <param name="text">Specifies the text to be added.</param>
    /// <param name="pageNumber">Specifies the page number in which sticky note annotation to be added.</param>
    /// <param name="position">Specifies the x-axis and y-axis location of the sticky notes.</param>
    /// <remarks>
    /// This constructor is used to add sticky notes into the PDF document.
    /// </remarks>
    /// <example>
    /// This example demonstrates how to create a new instance of sticky note annotation in <see cref="PdfViewer"/>.
    /// <code lang="C#">
    /// <![CDATA[
    /// PdfViewer pdfViewer = new PdfViewer();
    /// PointF position = new PointF(100, 100);
    /// StickyNoteAnnotation annotation = new StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position);
    /// pdfViewer.Annotations.Add(annotation);
    /// ]]>
    /// </code>
    /// <code lang="VB.NET">
    /// <![CDATA[
    /// Dim pdfViewer As PdfViewer = New PdfViewer()
    /// Dim position As Point = New Point(100, 100)   
    /// Dim annotation As StickyNoteAnnotation = New StickyNoteAnnotation(StickyNoteIcon.Comment, "Comment", 1, position)
    /// pdfViewer.Annotations.Add(annotation)
    /// ]]>
    /// </code>
    /// </example>
    public StickyNoteAnnotation(StickyNoteIcon icon, string text, int pageNumber, PointF position)
    {
        PageNumber = pageNumber;
        // These setters run before the note is attached to a viewer, so their change notifications
        // happen during construction.
        Text = text;
        Icon = icon;
        // Position must be set before the default size is read, because GetDefualtStickyNoteSize
        // uses Position for the rectangle's origin.
        Position = position;
        SetBounds(GetDefualtStickyNoteSize());
        // Converts the given point to the top-left corner so the icon is centered on it, using the
        // size set just above.
        Position = GetUnscaledPosition(position);
    }

    #endregion

    internal void AssignViewportManager(ViewportManager manager)
    {
        viewportManager = manager;
    }

    internal RectF GetDefualtStickyNoteSize()
    {
        switch (this.Icon)
        {
            case StickyNoteIcon.Comment:
                // Each icon has its own fixed width and height; only the origin comes from
                // Position.
                return new RectF(Position.X, Position.Y, 24.000397f, 24f);
            case StickyNoteIcon.Note:
                return new RectF(Position.X, Position.Y, 18, 20.00003f);
            case StickyNoteIcon.Help:
                return new RectF(Position.X, Position.Y, 20, 20);
            case StickyNoteIcon.Insert:
                return new RectF(Position.X, Position.Y, 17, 20);
            case StickyNoteIcon.Key:
                return new RectF(Position.X, Position.Y, 13, 18);
            case StickyNoteIcon.NewParagraph:
                return new RectF(Position.X, Position.Y, 12.9999923706f, 20);
            case StickyNoteIcon.Paragraph:
                return new RectF(Position.X, Position.Y, 20, 20);
            default:
                return new RectF(Position.X, Position.Y, 24.000397f, 24f);
        }
    }

    internal PointF GetUnscaledPosition(PointF position)
    {
        // Before a viewport manager is assigned, as in the public constructor, the default zoom
        // constant is used.
        var zoom = this.viewportManager != null ? this.viewportManager.ZoomFactor : AnnotationConstants.ZoomFactor;
        var scaledown = 1 / zoom;
        var tempPosition = new PointF((float)(position.X * scaledown), (float)(position.Y * scaledown));
        var scaledWidth = (float)(Bounds.Width * scaledown * 0.5);
        var scaledHeight = (float)(Bounds.Height * scaledown * 0.5);
        // Subtracts half the size and scales back up, so the result is position minus half the
        // size. A 24x24 note at (100,100) goes to (88,88) at any zoom.
        position = new PointF((float)((tempPosition.X - scaledWidth) * zoom), (float)((tempPosition.Y - scaledHeight) * zoom));

        return position;
    }

    internal void SetText(string text)
    {
        // Unconfirmed text is stored directly, skipping the veto and change notification;
        // confirmed text goes through the Text setter.
        if (!this.IsConfirmed)
            this.text = text;
        else
            Text = text;

        // Set the text to the Pdffile.
        SetPdfText(this.text);
        // Any later edit goes through the notifying Text setter.
        IsConfirmed = true;
    }

    internal void Focus()
    {
        Focused?.Invoke(this, EventArgs.Empty);
    }

    internal void Unfocus()
    {
        Unfocused?.Invoke(this, EventArgs.Empty);
    }
}
