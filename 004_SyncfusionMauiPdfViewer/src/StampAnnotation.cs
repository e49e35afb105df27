using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;
using Colors = Microsoft.Maui.Graphics.Colors;
using Point = Microsoft.Maui.Graphics.Point;
using RoundRectangle = Microsoft.Maui.Controls.Shapes.RoundRectangle;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The StampAnnotation class encapsulates the properties and operations that are applicable for stamp
    /// annotation.
    /// </summary>
    public class StampAnnotation: Annotation
    { 
        private Size stampSize;
                
        private string strokeColorUTF;
        
        private string backGroundColorUTF;

        private View? _customStampView;

        private byte[] _imageBytes;

        private string text = string.Empty;
        
        private Color textColor = Colors.Transparent;

        private string fontFamily = string.Empty;

        private bool isInitialAspectRatioAssigned = false;

        private double fontToWidthFactor = -1;

        private double widthRatio = 1;

        private double heightRatio = 1;

        private bool isFontValueChanging = false;

        /// <summary>
        /// Gets or sets a value indicating whether the stamp annotation is initialized for signature.
        /// </summary>
        /// <value>Enabling this property will return true. Default value is false.</value>
        /// <remarks>This property holds the status of whether the stamp annotation is initialized for signature or not.</remarks>
        public bool IsSignature { get; set; }
   
        /// <summary>
        /// Gets or sets the position of the signature stamp.
        /// </summary>
        internal Point Position { get; set; } = Point.Zero;
   
        internal bool IsCustomStampViewChanged = false;

        internal bool IsFormFieldSignature { get; set; }
           
        internal int LoadedPageRotation { get; set; } = 0;
             
        internal int AnnotationRotation { get; set; } = 0;

    #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StampAnnotation"/> class.
        /// </summary>
        /// <param name="stampType">Specifies the <see cref="StampType"/> as Approved, AsIs, Confidential, Departmental, Draft, Final, Void, Expired, NotApproved, Completed, ForComment, PreliminaryResults,
        /// InformationOnly or ForPublicRelease.</param>
        /// <param name="pageNumber">Specifies the page number of the PDF document where stamp annotation has been added.</param>
        /// <param name="position">Specifies the X and Y position of the stamp.</param>
        /// <remarks>
        /// This constructor is used to render stamp on the specified page based on the <paramref name="stampType"/>, <paramref name="position"/> and <paramref name="pageNumber"/>.
        /// </remarks>
        /// <example>
        /// This example demonstrates how to create a new instance of stamp annotation in <see cref="PdfViewer"/>.
        /// <code lang="C#">
        /// <![CDATA[
        /// PdfViewer pdfViewer = new PdfViewer();
        /// PointF position = new PointF([LOCATION_X], [LOCATION_Y]);
        /// StampAnnotation stamp = new StampAnnotation(StampType.Draft, 1, position);
        /// pdfViewer.Annotations.Add(stamp);
        /// ]]>
        /// </code>
        /// <code lang="VB.NET">
        /// <![CDATA[
        /// Dim pdfViewer As PdfViewer = New PdfViewer()
        /// Dim position As Point = New Point(100, 120)
        /// Dim stamp As StampAnnotation = New StampAnnotation(StampType.Draft, 1, position)
        /// pdfViewer.Annotations.Add(stamp)
        /// ]]>
        /// </code>
        /// </example>
        public StampAnnotation(StampType stampType, int pageNumber, PointF position) 
        {
           this.StampType = stampType;            
           // The stamp size must be set before the bounds are built, because the width and height
           // of the bounds come from it.
           this.StampSizeFromStampType(this.StampType);
           // An unlisted stamp type leaves the size at its default, giving zero-width, zero-height
           // bounds at the given position.
           var bounds = new RectF(position.X, position.Y, (float)stampSize.Width, (float)stampSize.Height);
           this.SetBounds(bounds);
           this.PageNumber = pageNumber;
           // Colors must be set before SetView, which parses them into the label and border
           // colors.
           SetStampColors(stampType);
           SetView(); 
        }      
       
        /// <summary>
        /// Signature stamp drawn from typed text: no border or fill, and the font is scaled to the
        /// label's size.
        /// </summary>
        internal StampAnnotation(int pageNumber, Point position,
            string text, string fontFamily, Color textColor, bool isFormFieldSignature = false)
        {
            IsSignature = true;
            IsCustomStamp = true;
            PageNumber = pageNumber;
            // Only Position is set here; the bounds stay at their default until SignatureBounds or
            // OnSizeAllocated assigns them.
            Position = position;
            this.text = text;
            this.fontFamily = fontFamily;
            this.textColor = textColor;           
            // A form field signature rescales its font even on the first size change and during a
            // rescale already in progress.
            SetView(isFormFieldSignature);
        }

        /// <summary>
        /// Same as the signature constructor above but with no page number, which stays at its
        /// default.
        /// </summary>
        internal StampAnnotation(Point position, string text, string fontFamily, Color textColor)
        {
            IsSignature = true;
            IsCustomStamp = true;            
            Position = position;
            this.text = text;
            this.fontFamily = fontFamily;
            this.textColor = textColor;            
            SetView();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StampAnnotation"/> class.
        /// </summary>
        /// <param name="stamp">Specifies the stamp.</param>
        /// <param name="pageNumber">Specifies the page number of the PDF document where stamp annotation has been added.</param>
        /// <param name="bounds">Specifies the position of the stamp.</param>
        /// <example>
        /// This example demonstrates how to create a new instance of stamp annotation in <see cref="PdfViewer"/>.
        /// <code lang="C#">
        /// <![CDATA[
        /// PdfViewer pdfViewer = new PdfViewer();
        /// RectF position = new RectF(100, 120, 20, 20);
        /// var stream = new FileStream([STAMP_FILE_PATH_TO_APPLY_AS_ANNOTATION], FileMode.Open, FileAccess.Read);
        /// StampAnnotation stamp = new StampAnnotation(stream, 1, position);
        /// pdfViewer.Annotations.Add(stamp);
        /// ]]>
        /// </code>
        /// <code lang="VB.NET">
        /// <![CDATA[
        /// Dim pdfViewer As PdfViewer = New PdfViewer()
        /// Dim position As RectF = New RectF(100, 120, 20, 20)
        /// Dim stream As Stream = New FileStream([STAMP_FILE_PATH_TO_APPLY_AS_ANNOTATION], FileMode.Open, FileAccess.Read)
        /// Dim stamp As StampAnnotation = New StampAnnotation(stream, 1, position)
        /// pdfViewer.Annotations.Add(stamp)
        /// ]]>
        /// </code>
        /// </example>
        public StampAnnotation(Stream stamp, int pageNumber, RectF bounds) 
        {
            this.SetBounds(bounds);
            this.PageNumber = pageNumber;
            // The caller's stream is kept here, then SetView copies it to bytes and replaces
            // Stream with a read-only memory copy.
            this.Stream = stamp;
            this.SetView(stamp);
            IsCustomStamp = true;
            // Setting CustomStampView inside SetView raises this flag; it is cleared so that
            // construction does not count as a change.
            IsCustomStampViewChanged = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StampAnnotation"/> class.
        /// </summary>
        /// <param name="view">Specifies the stamp view.</param>
        /// <param name="pageNumber">Specifies the page number of the PDF document where stamp annotation has been added.</param>
        /// <param name="bounds">Specifies the position of the stamp.</param>
        /// <example>
        /// This example demonstrates how to create a new instance of stamp annotation in <see cref="PdfViewer"/>.
        /// <code lang="C#">
        /// <![CDATA[
        /// PdfViewer pdfViewer = new PdfViewer();
        /// RectF position = new RectF(100, 120, 20, 20);
        /// HorizontalStackLayout stamp = new HorizontalStackLayout();
        /// StampAnnotation stampAnnotation = new StampAnnotation(stamp, 1, position);
        /// pdfViewer.Annotations.Add(stampAnnotation);
        /// ]]>
        /// </code>
        /// <code lang="VB.NET">
        /// <![CDATA[
        /// Dim pdfViewer As PdfViewer = New PdfViewer()
        /// Dim position As RectF = New RectF(100, 120, 20, 20)
        /// Dim stamp As View = New HorizontalStackLayout()
        /// Dim stampAnnotation As StampAnnotation = New StampAnnotation(stamp, 1, position)
        /// pdfViewer.Annotations.Add(stampAnnotation)
        /// ]]>
        /// </code>
        /// </example>
        public StampAnnotation(View view, int pageNumber, RectF bounds)
        {
            CustomStampView = view;
            PageNumber = pageNumber;
            SetBounds(bounds);   
            IsCustomStamp = true;
            // The property setter already assigned View; this repeats it and then clears the
            // change flag that the setter raised.
            View = CustomStampView;
            IsCustomStampViewChanged = false;
        }

        internal StampAnnotation(Stream stamp, RectF bounds)
        {
            this.SetBounds(bounds);
            this.Stream = stamp;
            this.SetView(stamp);
            IsCustomStamp = true;
            IsCustomStampViewChanged = false;
        }

        internal StampAnnotation(RectF bounds, int pageNumber, PdfLoadedRubberStampAnnotation loadedStampAnnotation)
        {
            this.SetBounds(bounds);
            this.PageNumber = pageNumber;
            // Icons with no matching case fall back to Draft.
            this.StampType = GetStampType(loadedStampAnnotation.Icon);            
            SetStampColors(this.StampType);           
            SetView();          
        }

    #endregion

    #region Properties

        /// <summary>
        /// Gets or sets the stamp type.
        /// </summary>
        /// <value>The <see cref="StampType"/> allow the users to set a particular stamp as <see cref="StampType.Approved"/>, <see cref="StampType.AsIs"/>, <see cref="StampType.Confidential"/>,
        /// <see cref="StampType.Departmental"/>, <see cref="StampType.Draft"/>, <see cref="StampType.Final"/>, <see cref="StampType.Void"/>, <see cref="StampType.Expired"/>,
        /// <see cref="StampType.NotApproved"/>, <see cref="StampType.Completed"/>, <see cref="StampType.ForComment"/>, <see cref="StampType.PreliminaryResults"/>, <see cref="StampType.InformationOnly"/> or
        /// <see cref="StampType.ForPublicRelease"/>.</value>
        /// <remarks>This property holds the <see cref="StampType"/> value.</remarks>
        /// <example>
        /// This example demonstrates how to create a new instance of stamp annotation in <see cref="PdfViewer"/>.
        /// <code lang="C#">
        /// <![CDATA[
        /// PdfViewer pdfViewer = new PdfViewer();
        /// PointF position = new PointF(100, 100);
        /// StampAnnotation stamp = new StampAnnotation(StampType.Draft, 1, position);
        /// stamp.StampType = StampType.Draft;
        /// pdfViewer.Annotations.Add(stamp);
        /// ]]>
        /// </code>
        /// <code lang="VB.NET">
        /// <![CDATA[
        /// Dim pdfViewer As PdfViewer = New PdfViewer()
        /// Dim position As PointF = New PointF(100, 100)
        /// Dim stamp As StampAnnotation = New StampAnnotation(StampType.Draft, 1, position)
        /// stamp.StampType = StampType.Draft
        /// pdfViewer.Annotations.Add(stamp)
        /// ]]>
        /// </code>
        /// </example>
        public StampType StampType { get; set; }

        internal bool IsCustomStamp { get; set; }

        internal bool IsOnReadOnlySignatureField { get; set; }

        internal float AspectRatio { get; set; }

        /// <summary>
        /// Gets or sets the bounds of the stamp annotation.
        /// </summary>
        /// <value>A value of type RectF that specifies the bounds of the stamp annotation.</value>
        public RectF Bounds
        {
            get
            {
                return this.BoundingBox;
            }
            set
            {
                // Equal values return early, so no change notification is raised for them.
                if (BoundingBox != value)
                {
                    // A handler can veto the change; when it does, the bounds stay unchanged and
                    // no change notification is raised.
                    bool isCanceled = OnPropertyChanging(nameof(Bounds));
                    if (!isCanceled)
                    {
                        RectF oldValue = BoundingBox;
                        BoundingBox = value;
                        OnPropertyChanged(nameof(Bounds), oldValue, BoundingBox);
                    }
                }
            }
        }

        internal RectF SignatureBounds
        {
            set
            {
                // Skips the veto and equality checks and always raises a notification with null
                // old and new values.
                this.SetBounds(value);
                OnPropertyChanged(nameof(SignatureBounds), null, null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the stamp annotation with a custom view.
        /// </summary>
        /// <value>The <see cref="View"/> value.</value>
        /// <remarks>This property holds the stamp annotation with a custom view.</remarks>
        /// <example>
        /// This example demonstrates how to create a new instance of stamp annotation in <see cref="PdfViewer"/>.
        /// <code lang="C#">
        /// <![CDATA[
        /// PdfViewer pdfViewer = new PdfViewer();        
        /// StampAnnotation stamp = new StampAnnotation(StampType.Draft, 1, new PointF());
        /// stamp.CustomStampView = new HorizontalStackLayout();
        /// pdfViewer.Annotations.Add(stamp);
        /// ]]>
        /// </code>
        /// <code lang="VB.NET">
        /// <![CDATA[
        /// Dim pdfViewer As PdfViewer = New PdfViewer()        
        /// Dim stamp As StampAnnotation = New StampAnnotation(StampType.Draft, 1, New PointF())
        /// stamp.CustomStampView = new HorizontalStackLayout()
        /// pdfViewer.Annotations.Add(stamp)
        /// ]]>
        /// </code>
        /// </example>
        public View? CustomStampView
        {
            get
            {
                return _customStampView;
            }
            set
            {
                if (_customStampView == value)
                    return;

                bool isCanceled = OnPropertyChanging(nameof(CustomStampView));

                if (isCanceled)
                    return;

                View? oldValue = _customStampView;
                _customStampView = value;
                // The displayed View always follows the custom view, including when it is set to
                // null.
                View = value;
                OnPropertyChanged(nameof(CustomStampView), oldValue, _customStampView);
                // The flag is raised only after the change notification, so handlers still see the
                // old flag value.
                IsCustomStampViewChanged = true;
            }
        }

    #endregion

    #region Methods

        /// <summary>
        /// Updates the view opacity.
        /// </summary>
        internal void UpdateStampOpacity()
        { 
            if (View != null)            
                View.Opacity = this.Opacity;                                 
        }
       
        private StampType GetStampType(PdfRubberStampAnnotationIcon icon)
        {
            switch (icon)
            {
                case PdfRubberStampAnnotationIcon.Approved:
                    return StampType.Approved;

                case PdfRubberStampAnnotationIcon.AsIs:
                    return StampType.AsIs;

                case PdfRubberStampAnnotationIcon.Departmental:
                    return StampType.Departmental;

                case PdfRubberStampAnnotationIcon.Expired:
                    return StampType.Expired;

                case PdfRubberStampAnnotationIcon.Draft:
                    return StampType.Draft;

                case PdfRubberStampAnnotationIcon.Confidential:
                    return StampType.Confidential;

                case PdfRubberStampAnnotationIcon.Void:
                    return StampType.Void;

                case PdfRubberStampAnnotationIcon.Final:
                    return StampType.Final;

                case PdfRubberStampAnnotationIcon.NotApproved:
                    return StampType.NotApproved;

                case PdfRubberStampAnnotationIcon.Completed:
                    return StampType.Completed;

                case PdfRubberStampAnnotationIcon.ForPublicRelease:
                    return StampType.ForPublicRelease;

                case PdfRubberStampAnnotationIcon.NotForPublicRelease:
                    return StampType.NotForPublicRelease;

                case PdfRubberStampAnnotationIcon.ForComment:
                    return StampType.ForComment;

                case PdfRubberStampAnnotationIcon.PreliminaryResults:
                    return StampType.PreliminaryResults;

                case PdfRubberStampAnnotationIcon.InformationOnly:
                    return StampType.InformationOnly;

                // Unrecognized icons become Draft, so loading a document never leaves the stamp
                // type unset.
                default:
                    return StampType.Draft;
            }
        }

        void SetStampColors(StampType icon)
        {
            switch (icon)
            {
                case StampType.Approved:
                case StampType.Final:
                case StampType.Completed:
                    this.strokeColorUTF = ("#416a1c");
                    this.backGroundColorUTF = ("#ecf3e5");                  
                    break;
                case StampType.AsIs:
                case StampType.Confidential:
                case StampType.Departmental:
                case StampType.Draft:
                case StampType.Expired:
                case StampType.ForComment:
                case StampType.ForPublicRelease:
                case StampType.NotForPublicRelease:
                case StampType.InformationOnly:
                case StampType.PreliminaryResults:
                    this.strokeColorUTF = ("#182564");
                    this.backGroundColorUTF = ("#dde5f2");                    
                    break;
                case StampType.NotApproved:
                case StampType.Void:
                    this.strokeColorUTF = ("#910f05");
                    this.backGroundColorUTF = ("#fce2e0");  
                    break;
                
                // Only types outside the groups above reach this fallback color pair.
                default:
                    this.strokeColorUTF = ("#116DF9");
                    this.backGroundColorUTF = ("#D9E5F6");                    
                    break;
            }
        }
       
        private void SetView(bool isFormFieldSignature = false)
        {
            var alignment = TextAlignment.Center;
            // Signature text is top-aligned; stamp text stays centered.
            if (IsSignature)
            {
                alignment = TextAlignment.Start;
            }

            var label = new Label()
            {
                Text = IsSignature ? text : StampTextFromStampType(this.StampType),
                TextColor = IsSignature ? textColor : Color.FromArgb(this.strokeColorUTF),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = alignment,
                FontAttributes = FontAttributes.Bold,
            };

            float pagesizeMultiplier = (float)AnnotationConstants.PageSizeMultiplier;
            // The area excludes the selection margin so the text fits inside the border.
            var boundsarea = (float)((BoundingBox.Width - AnnotationConstants.SelectionBorderMargin) *
                                     (BoundingBox.Height - AnnotationConstants.SelectionBorderMargin));
            if (IsSignature)
            {
                label.LineBreakMode = LineBreakMode.NoWrap;
                if (!string.IsNullOrEmpty(fontFamily))
                    label.FontFamily = fontFamily;
                // A signature uses a fixed base size; later, AdjustLabelFontSize rescales it to
                // the label's size.
                label.FontSize = AnnotationConstants.SignatureFontSize * pagesizeMultiplier;
            }
            else
            {
                // Empty text, as in the free text default, skips sizing and avoids a division by
                // zero length.
                if (!string.IsNullOrEmpty(label.Text))
                {
                    // The font size is the side of a square holding one character's share of the
                    // area. With an inner area of 5000 and "DRAFT" (5 characters), sqrt(1000) is
                    // about 31.6 before the page multiplier.
                    float fontValue = (float)Math.Sqrt(boundsarea / label.Text.Length);
                    label.FontSize = fontValue * pagesizeMultiplier;
                }
            }

            // The lambda captures isFormFieldSignature, so each view keeps the mode it was built
            // with.
            label.SizeChanged += (s, e) => AdjustLabelFontSize(label, isFormFieldSignature);
            var frame = new Border()
            {
                Stroke = IsSignature ? Colors.Transparent : Color.FromArgb(this.strokeColorUTF),
                BackgroundColor = IsSignature ? Colors.Transparent : Color.FromArgb(this.backGroundColorUTF),                
                StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(0) },
                Padding = 0,
                Content = label,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            
            frame.SizeChanged += Frame_SizeChanged;
#pragma warning disable CS0612
            View = frame;            
#pragma warning restore CS0612
        }
        
        internal void SetAspectRatio(float aspectRatio) 
        {
            // Only the first value is kept, so later resizes cannot change the aspect ratio the
            // stamp started with.
            if (!isInitialAspectRatioAssigned)
            {
                this.AspectRatio = aspectRatio;
                isInitialAspectRatioAssigned = true;
            }            
        }

        private void SetImageBytes(byte[] imageBytes) 
        {
            _imageBytes = imageBytes;
            // The stream wraps the array without copying it and is read-only, so _imageBytes must
            // not be changed after this call.
            Stream = new MemoryStream(_imageBytes, index: 0, count: _imageBytes.Length, writable: false, publiclyVisible: true);
            Stream.Position = 0;
        }
        
        private void SetView(Stream stream)
        {           
            // Rewinding lets a stream that was already read be copied in full; a stream that
            // cannot seek is copied from its current position.
            if (stream.CanSeek)
                stream.Position = 0;
            using (MemoryStream strm = new MemoryStream())
            {
                stream.CopyTo(strm);
                SetImageBytes(strm.ToArray());
                // The factory returns a new stream on each call, so the image can be loaded more
                // than once without reusing a consumed stream.
                var image = new Microsoft.Maui.Controls.Image { Source = ImageSource.FromStream(() => { return new MemoryStream(_imageBytes); }) };
                if(!IsSignature)
                    image.Aspect = Aspect.AspectFit;
                View = image;
                // Assigning through the property raises IsCustomStampViewChanged, which the
                // constructors then clear.
                CustomStampView = image;
            }              
        }

        private void Frame_SizeChanged(object? sender, EventArgs e) 
        {
            if (sender is Border border && border != null)
            {
                // Width and height of -1 mean the label has not been laid out yet, so its desired
                // size is used as the reference.
                if (border.Content is Label label && label.Height == -1 && label.Width == -1)
                {
                    if (this.IsSignature)
                    {
                        // The reference values are captured only once, which the -1 sentinel
                        // marks.
                        if (fontToWidthFactor == -1)
                        {
                            fontToWidthFactor = (double)label.FontSize;
                            widthRatio = label.DesiredSize.Width;
                            heightRatio = label.DesiredSize.Height;
                        }
                    }
                }
            }
        }

        internal void OnSizeAllocated(RectF allocatedBounds)
        {
            this.SetBounds(allocatedBounds);
        }

        private void AdjustLabelFontSize(Label label, bool isFormFieldSignature)
        {
            // This guard stops the FontSize change below from feeding back into this handler while
            // it runs.
            if (!isFormFieldSignature && this.isFontValueChanging)
                return;
            // Skips layout passes with no size yet, which would otherwise give zero or infinite
            // scale ratios.
            if (!isFormFieldSignature && (label.Width <= 0 || label.Height <= 0))
                return;
            if (IsSignature)
            {
                if (fontToWidthFactor == -1)
                {
                    // The first real size becomes the baseline. Ordinary signatures stop here,
                    // while form field signatures go on to scale at once with a ratio of 1.
                    fontToWidthFactor = label.FontSize;
                    widthRatio = label.Width;
                    heightRatio = label.Height;
                    if (!isFormFieldSignature)
                        return;
                }
                if (widthRatio > 0 && heightRatio > 0) 
                { 
                    // The smaller ratio keeps the text inside both dimensions. A label growing
                    // from 200x50 to 300x60 gives min(1.5, 1.2) = 1.2, so the font grows by 1.2
                    // times.
                    var scaleFactor = Math.Min(label.Width / widthRatio, label.Height / heightRatio);
                    if (scaleFactor > 0) 
                    {
                        if (!isFormFieldSignature)
                            isFontValueChanging = true;
                        label.FontSize = scaleFactor * fontToWidthFactor;
                        if (!isFormFieldSignature)
                            isFontValueChanging = false;
                    }
                }
            }
            else 
            {
                if (fontToWidthFactor == -1)
                    fontToWidthFactor = label.FontSize / label.Width;
                label.FontSize = label.Width * fontToWidthFactor;
            }
        }
       
        private string StampTextFromStampType(StampType stampType)
        {
            switch (stampType)
            {
                case StampType.Approved:
                    return "APPROVED";
                case StampType.AsIs:
                    return "AS IS";
                case StampType.Departmental:
                    return "DEPARTMENTAL";
                case StampType.Expired:
                    return "EXPIRED";
                case StampType.Draft:
                    return "DRAFT";
                case StampType.Confidential:
                    return "CONFIDENTIAL";
                case StampType.Void:
                    return "VOID";
                case StampType.Final:
                    return "FINAL";
                case StampType.NotApproved:
                    return "NOT APPROVED";
                case StampType.Completed:
                    return "COMPLETED";
                case StampType.ForPublicRelease:
                    return "FOR PUBLIC RELEASE";
                case StampType.NotForPublicRelease:
                    return "NOT FOR PUBLIC RELEASE";
                case StampType.ForComment:
                    return "FOR COMMENT";
                case StampType.PreliminaryResults:
                    return "PRELIMINARY RESULTS";
                case StampType.InformationOnly:
                    return "INFORMATION ONLY";
                //free text as default value.
                default:
                    return "";
            }
        }
        
        private void StampSizeFromStampType(StampType stampType)
        {
            switch (stampType)
            {
                case StampType.Approved:
                    this.stampSize = AnnotationConstants.ApprovedStampSize;
                    break;

                case StampType.AsIs:
                    this.stampSize = AnnotationConstants.AsIsStampSize;
                    break;

                case StampType.Departmental:
                    this.stampSize = AnnotationConstants.DepartmentalStampSize;
                    break;

                case StampType.Expired:
                    this.stampSize = AnnotationConstants.ExpiredStampSize;
                    break;

                case StampType.Draft:
                    this.stampSize = AnnotationConstants.DraftStampSize;
                    break;

                case StampType.Confidential:
                    this.stampSize = AnnotationConstants.ConfidentialStampSize;
                    break;

                case StampType.Void:
                    this.stampSize = AnnotationConstants.VoidStampSize;
                    break;
                case StampType.Final:
                    this.stampSize = AnnotationConstants.FinalStampSize;
                    break;
                case StampType.NotApproved:
                    this.stampSize = AnnotationConstants.NotApprovedStampSize;
                    break;
                case StampType.Completed:
                    this.stampSize = AnnotationConstants.CompletedStamSize;
                    break;

                case StampType.ForPublicRelease:
                    this.stampSize = AnnotationConstants.ForPublicReleaseStampSize;
                    break;

                case StampType.NotForPublicRelease:
                    this.stampSize = AnnotationConstants.NotForPublicReleaseStamSize;
                    break;

                case StampType.ForComment:
                    this.stampSize = AnnotationConstants.ForCommentStampSize;
                    break;

                case StampType.PreliminaryResults:
                    this.stampSize = AnnotationConstants.PreliminaryResultsStampSize;
                    break;

                case StampType.InformationOnly:
                    this.stampSize = AnnotationConstants.InformationOnlyStampSize;
                    break;

                default:
                    this.stampSize = default(Size);
                    break;
            }
        }
    #endregion
    }    
}
