namespace Syncfusion.Maui.PdfViewer
{
    using Microsoft.Maui.Graphics;
    using System.ComponentModel;

    /// <summary>
    /// Provides access to the redaction selected settings.
    /// </summary>
    public class RedactionMark : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// A private field to store the selected fill color of the RedactionMark.
        /// </summary>
        private Color m_fillColor = Colors.Transparent;

        /// <summary>
        /// A private field to store the IsOverlay of the RedactionMark.
        /// </summary>
        private bool m_isOverlay = false;

        /// <summary>
        /// A private field to store the overlay text for the RedactionMark.
        /// </summary>
        private string m_overlayText = string.Empty;

        /// <summary>
        /// A private field to store the selected font family for the RedactionMark.
        /// </summary>
        private string m_fontFamily = "";

        /// <summary>
        /// A private field to store the selected font size for the RedactionMark.
        /// </summary>
        private double m_fontSize = -1;

        /// <summary>
        /// A private field to store the stroke thickness for the RedactionMark.
        /// </summary>
        private float m_strokeThickness = 1.5f;

        /// <summary>
        /// A private field to store whether the overlay text for the RedactionMark is repeated.
        /// </summary>
        private bool m_isRepeat = false;

        /// <summary>
        /// A private field to store the font color of the RedactionMark.
        /// </summary>
        private Color m_fontColor = Colors.Transparent;

        /// <summary>
        /// A private field to store the marker border color of the RedactionMark.
        /// </summary>
        private Color m_markerBorderColor = Colors.Transparent;

        /// <summary>
        /// A private field to store the marker fill color of the RedactionMark.
        /// </summary>
        private Color m_markerFillColor = Colors.Transparent;

        /// <summary>
        /// A private field to store the marker opacity of the RedactionMark.
        /// </summary>
        private float m_markerOpacity = -1f;

        /// <summary>
        /// A private field to store the bounds of the RedactionMark.
        /// </summary>
        private RectF m_bounds = Rect.Zero;

        /// <summary>
        /// A private field to store the collection lines of text for the redaction.
        /// </summary>
        private List<RectF> m_lineBounds = new List<RectF>();

        /// <summary>
        /// A private field to store the PageNumber RedactionMark.
        /// </summary>
        private int m_pageNumber = 0;

        #endregion

        #region Properties
        /// <summary>
        /// Stays -1 until assigned elsewhere; RedactionMarkView reports it as its original z-index.
        /// </summary>
        internal int ZOrder { get; set; } = -1;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionMark"/> class.
        /// </summary>
        public RedactionMark(RectF bounds, int pageNumber)
        {
            // Area mark: the line list stays empty, so RedactionMarkView.IsTextRedaction is false
            // and the mark draws as a single rectangle.
            m_bounds = bounds;
            m_pageNumber = pageNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionMark"/> class.
        /// </summary>
        internal RedactionMark(List<RectF> lineBounds, int pageNumber)
        {
            // The caller's list is kept, not copied, so later edits to it show up in
            // TextBoundsCollection and in how the lines are drawn.
            m_lineBounds = lineBounds;
            // Bounds is taken from the lines only here and has no setter, so it does not follow
            // later changes to the list.
            m_bounds = ConversionUtil.GetBoundingBox(lineBounds);
            m_pageNumber = pageNumber;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Get or set the displayed fill color of the RedactionMark.
        /// </summary>
        /// <value>It takes <see cref="Color"/> value and the default value is <see cref="Colors.Transparent"/>.</value>
        public Color FillColor
        {
            get
            { return m_fillColor; }
            set
            {
                // Raises PropertyChanged only when the colour differs, with the old and new values
                // carried in RedactionPropertyChangedEventArgs.
                if (m_fillColor != value)
                {
                    Color oldFillColor = m_fillColor;
                    m_fillColor = value;
                    OnPropertyChanged(nameof(FillColor), oldFillColor, m_fillColor);
                }
            }
        }

        /// <summary>
        /// Represents whether the Redactionmark is overlay.
        /// </summary>
        internal bool IsOverlay
        {
            get
            { return m_isOverlay; }
            set
            {
                // The OverlayText setter writes m_isOverlay directly. Turning the overlay on or
                // off through the text raises an OverlayText event, never an IsOverlay one.
                if (m_isOverlay != value)
                {
                    bool oldValue = m_isOverlay;
                    m_isOverlay = value;
                    OnPropertyChanged(nameof(IsOverlay), oldValue, m_isOverlay);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Stroke thickness value for the RedactionMark.
        /// </summary>
        internal float StrokeThickness
        {
            get
            { return m_strokeThickness; }
            set
            {
                // No change check and no PropertyChanged, so a view drawing this mark is not
                // redrawn when the thickness changes.
                m_strokeThickness = value;
            }
        }

        /// <summary>
        /// Get or set the overlay text for the RedactionMark.
        /// </summary>
        /// <value>It takes <see cref="string"/> values.</value>
        public string OverlayText
        {
            get
            { return m_overlayText; }
            set
            {
                if (m_overlayText != value)
                {
                    string oldValue = m_overlayText;
                    m_overlayText = value;
                    // Null or empty text turns the overlay off and any other text turns it on,
                    // overriding an earlier IsOverlay assignment. For example, "Confidential" sets
                    // it true and "" sets it back to false.
                    if (string.IsNullOrEmpty(m_overlayText))
                        m_isOverlay = false;
                    else
                        m_isOverlay = true;

                    OnPropertyChanged(nameof(OverlayText), oldValue, m_overlayText);

                }
            }
        }

        /// <summary>
        /// Gets or sets the font family used to display the overlay text of the redaction.
        /// </summary>
        /// <value>It takes <see cref="string"/> values.</value>
        public string FontFamily
        {
            get
            { return m_fontFamily; }
            set
            {
                // The check compares the raw input before it is normalised. Assigning "Arial"
                // while "Helvetica" is stored still raises the event, with old and new values both
                // "Helvetica".
                if (m_fontFamily != value)
                {
                    string valueBeforeChanged = m_fontFamily;
                    m_fontFamily = value;
                    // Names outside the supported set, including null, become "Helvetica". Until
                    // the first assignment the field holds "", which PdfFontFamily also maps to
                    // Helvetica.
                    m_fontFamily = GetValidFontFamilyText(m_fontFamily);
                    OnPropertyChanged(nameof(FontFamily), valueBeforeChanged, m_fontFamily);
                }
            }
        }

        /// <summary>
        /// Gets or sets the font size of the text for redaction.
        /// </summary>
        /// <value>
        /// It takes <see cref="double"/> value.
        /// </value>
        public double FontSize
        {
            get
            { return m_fontSize; }
            set
            {
                // No range check: zero or negative sizes are stored as given. The field starts at
                // -1 until a size is assigned.
                if (m_fontSize != value)
                {
                    double oldValue = m_fontSize;
                    m_fontSize = value;
                    OnPropertyChanged(nameof(FontSize), oldValue, m_fontSize);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the overlay text is repeated to fill the redaction area.
        /// </summary>
        /// <value>
        /// It takes <see cref="bool"/> value and the default value is <b>False</b>.
        /// </value>
        public bool IsRepeat
        {
            get
            {
                return m_isRepeat;
            }

            set
            {
                if (m_isRepeat != value)
                {
                    bool oldValue = m_isRepeat;
                    m_isRepeat = value;
                    OnPropertyChanged(nameof(IsRepeat), oldValue, m_isRepeat);
                }
            }
        }

        /// <summary>
        /// Gets or sets the font color of the overlay text of the RedactionMark.
        /// </summary>
        /// <value>
        /// It takes <see cref="Color"/> value and the default value is <b>Transparent</b>.
        /// </value>
        public Color FontColor
        {
            get
            {
                return m_fontColor;
            }

            set
            {
                if (m_fontColor != value)
                {
                    Color oldFontColor = m_fontColor;
                    m_fontColor = value;
                    OnPropertyChanged(nameof(FontColor), oldFontColor, m_fontColor);
                }
            }
        }

        /// <summary>
        /// Gets or sets the border color of the RedactionMark for marker.
        /// </summary>
        /// <value>
        /// It takes <see cref="Color"/> value and the default value is <b>Transparent</b>.
        /// </value>
        public Color MarkerBorderColor
        {
            get
            { return m_markerBorderColor; }

            set
            {
                if (m_markerBorderColor != value)
                {
                    Color oldFillColor = m_markerBorderColor;
                    m_markerBorderColor = value;
                    OnPropertyChanged(nameof(MarkerBorderColor), oldFillColor, m_markerBorderColor);
                }
            }
        }

        /// <summary>
        /// Gets or sets the fill color of the RedactionMark for marker.
        /// </summary>
        /// <value>
        /// It takes <see cref="Color"/> value and the default value is <b>Transparent</b>.
        /// </value>
        public Color MarkerFillColor
        {
            get
            { return m_markerFillColor; }

            set
            {
                if (m_markerFillColor != value)
                {
                    Color oldFillColor = m_markerFillColor;
                    m_markerFillColor = value;
                    OnPropertyChanged(nameof(MarkerFillColor), oldFillColor, m_markerFillColor);
                }
            }
        }

        /// <summary>
        /// Gets the bounding rectangle of the RedactionMark.
        /// The bounds represent the position and dimensions of the RedactionMark within the document.
        /// </summary>
        public RectF Bounds
        {
            get
            {
                return m_bounds;
            }
        }

        /// <summary>
        /// Gets or sets the opacity for the RedactionMark for marker.
        /// </summary>
        /// <value>
        /// It takes <see cref="float"/> values; values outside 0 to 1 are set to <b>1</b>.
        /// </value>
        public float MarkerOpacity
        {
            get
            { return m_markerOpacity; }
            set
            {
                // As with FontFamily, the check uses the raw input. Values below 0 or above 1 are
                // stored as 1, so -0.2 and 1.5 both give 1. Setting 1.5 over a stored 1 raises an
                // event with old and new both 1. The field starts at -1, a value this setter can
                // never store.
                if (m_markerOpacity != value)
                {
                    float oldValue = m_markerOpacity;
                    if (value < 0 || value > 1)
                        m_markerOpacity = 1;
                    else
                        m_markerOpacity = value;
                    OnPropertyChanged(nameof(MarkerOpacity), oldValue, m_markerOpacity);
                }
            }
        }

        /// <summary>
        /// Gets the page number of the redaction mark.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return m_pageNumber;
            }
        }

        /// <summary>
        /// Gets the text-aligned rectangles
        /// that were stored for the current redaction.
        /// </summary>
        internal List<RectF> TextBoundsCollection
        {
            get
            {
                return m_lineBounds;
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Represents the method that handles PropertyChanged event of <see cref="RedactionMark"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Function to handle the OnPropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="oldValue">The value of the property before the change happened</param>
        /// <param name="newValue">The value of the property after the change happened</param>
        internal void OnPropertyChanged(string propertyName, object oldValue = null, object newValue = null)
        {
            // Always uses the derived args type so handlers can cast it to read OldValue and
            // NewValue. With no subscribers nothing is invoked.
            var arg = new RedactionPropertyChangedEventArgs(propertyName, oldValue, newValue);
            PropertyChanged?.Invoke(this, arg);
        }

        #endregion

        #region Internal_Properties

        /// <summary>
        /// Gets the pdf font family for redaction.
        /// </summary>
        internal Pdf.Graphics.PdfFontFamily PdfFontFamily
        {
            get
            {
                // The match is exact and case-sensitive, so "courier" or "Times" fall through to
                // Helvetica. These cases must match GetValidFontFamilyText here and in
                // RedactionSettings, or a stored name would map to the wrong PDF font.
                switch (m_fontFamily)
                {
                    case "Courier":
                        return Syncfusion.Pdf.Graphics.PdfFontFamily.Courier;
                    case "Times New Roman":
                        return Syncfusion.Pdf.Graphics.PdfFontFamily.TimesRoman;
                    case "Symbol":
                        return Syncfusion.Pdf.Graphics.PdfFontFamily.Symbol;
                    default:
                        return Syncfusion.Pdf.Graphics.PdfFontFamily.Helvetica;
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets the valid font family text corresponding to the specified font.
        /// </summary>
        /// <param name="font">The font to get the valid text for.</param>
        /// <returns>The valid font family text.</returns>
        internal string GetValidFontFamilyText(string font)
        {
            // Maps any name to one of four supported names, so FontFamily only ever holds a value
            // PdfFontFamily recognises.
            switch (font)
            {
                case "Courier":
                    return "Courier";
                case "Times New Roman":
                    return "Times New Roman";
                case "Symbol":
                    return "Symbol";
                default:
                    return "Helvetica";
            }
        }

        #endregion
    }
}
