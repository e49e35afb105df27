namespace Syncfusion.Maui.PdfViewer
{
    using Microsoft.Maui.Graphics;

    /// <summary>
    /// A class is used to store Redaction settings.
    /// </summary>
    public class RedactionSettings
    {

        #region Fields

        /// <summary>
        /// A private field to store the selected fill color of the Redaction.
        /// </summary>
        private Color m_fillColor = Colors.Black;

        /// <summary>
        /// A private field to store the IsOverlay of the Redaction.
        /// </summary>
        private bool m_isOverlay = false;

        /// <summary>
        /// A private field to store the Overlay text for the RedactionMark.
        /// </summary>
        private string m_overlayText = string.Empty;

        /// <summary>
        /// A private field to store the selected font family for the Redaction.
        /// </summary>
        private string m_fontFamily = "Helvetica";

        /// <summary>
        /// A private field to store the selected font size for the Redaction.
        /// </summary>
        private double m_fontSize = 12;

        /// <summary>
        /// A private field to store the IsRepeat for the RedactionMark.
        /// </summary>
        private bool m_isRepeat = false;

        /// <summary>
        /// A private field to store the FontColor of the Redaction.
        /// </summary>
        private Color m_fontColor = Colors.Red;

        /// <summary>
        /// A private field to store the markerBorderColor of the Redaction.
        /// </summary>
        private Color m_markerBorderColor = Colors.Red;

        /// <summary>
        /// A private field to store the markerFillColor of the Redaction.
        /// </summary>
        private Color m_markerFillColor = Colors.Transparent;

        /// <summary>
        /// A private field to store the markerOpacity RedactionMark.
        /// </summary>
        private float m_markerOpacity = 1f;

        /// <summary>
        /// Fixed at 1.5 with no setter, the same starting value RedactionMark uses.
        /// </summary>
        private float m_strokeThickness = 1.5f;
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionSettings"/> class.
        /// </summary>
        public RedactionSettings()
        { }
        #endregion

        #region Public Members

        /// <summary>
        /// Get or set the displayed fill color of the Redaction.
        /// </summary>
        /// <remarks><default>It Takes Color value and the default value is <see cref="Colors.Black"/>.</default>
        /// <example>
        /// The following code illustrate the FillColor in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.FillColor = Colors.Blue;
        ///  ]]>
        /// </code>
        /// </example></remarks>
        public Color FillColor
        {
            // These defaults differ from RedactionMark's: black fill, red font and border,
            // Helvetica, size 12 and opacity 1.
            get{ return m_fillColor; }
            set
            {
                // This class raises no change notifications; the check only skips assigning an
                // equal value.
                if (value != m_fillColor)
                    m_fillColor = value;
            }
        }

        /// <summary>
        /// Get or set the overlay text for the Redaction.
        /// </summary>
        /// <remarks><default>It takes <see cref="string"/> values.</default>
        /// <example>
        /// The following code illustrate the OverlayText in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.OverlayText = "Confidential";
        ///  ]]>
        /// </code>
        /// </example></remarks>
        public string OverlayText
        {
            get
            { return m_overlayText; }
            set
            {
                if (value != m_overlayText)
                {
                    m_overlayText = value;
                    // Same rule as RedactionMark.OverlayText: null or empty text turns the overlay
                    // off, and anything else turns it on. A later IsOverlay assignment holds until
                    // the text changes again.
                    if (string.IsNullOrEmpty(m_overlayText))
                        m_isOverlay = false;
                    else
                        m_isOverlay = true;

                }
            }
        }

        /// <summary>
        /// Gets or sets the font family used to display the overlay text of the redaction.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="string"/> values and the default value is <b>Helvetica</b>.
        /// <example>
        /// The following code illustrate the FontFamily in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.FontFamily= "Courier";
        ///  ]]>
        /// </code>
        /// </example>
        /// </remarks>
        public string FontFamily
        {
            get
            { return m_fontFamily; }
            set
            {
                // The input is compared before normalising; "Arial" and null both end up stored as
                // "Helvetica".
                if (value != m_fontFamily)
                {
                    m_fontFamily = value;
                    m_fontFamily = GetValidFontFamilyText(m_fontFamily);
                }
            }
        }

        /// <summary>
        /// Gets or sets the font size of the text for redaction.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="double"/> value and the default value is <b>12</b>.
        /// <example>
        /// The following code illustrate the FontSize in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.FontSize = 20;
        ///  ]]>
        /// </code>
        /// </example></remarks>
        public double FontSize
        {
            get
            { return m_fontSize; }
            set
            {
                // No range check; zero or negative sizes are stored as given.
                if (value != m_fontSize)
                    m_fontSize = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the overlay text is repeated to fill the redaction area.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="bool"/> value and the default value is <b>False</b>.
        /// <example>
        /// The following code illustrate the IsRepeat in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.IsRepeat = true;
        ///  ]]>
        /// </code>
        /// </example>
        /// </remarks>
        public bool IsRepeat
        {
            get
            {
                return m_isRepeat;
            }

            set
            {
                if (value != m_isRepeat)
                    m_isRepeat = value;
            }
        }

        /// <summary>
        /// Gets or sets the font color of the overlay text of the Redaction.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="Color"/> value and the default value is <b>Red</b>.
        /// <example>
        /// The following code illustrate the FontColor in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.FontColor = Colors.Blue;
        ///  ]]>
        /// </code>
        /// </example>
        /// </remarks>
        public Color FontColor
        {
            get
            {
                return m_fontColor;
            }

            set
            {
                if (value != m_fontColor)
                    m_fontColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the border color of the Redaction for marker.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="Color"/> value and the default value is <b>Red</b>.
        /// <example>
        /// The following code illustrate the MarkerBorderColor in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.MarkerBorderColor = Colors.Blue;
        ///  ]]>
        /// </code>
        /// </example>
        /// </remarks>
        public Color MarkerBorderColor
        {
            get
            { return m_markerBorderColor; }

            set
            {
                if (value != m_markerBorderColor)
                    m_markerBorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the fill color of the Redaction for marker.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="Color"/> value and the default value is <b>Transparent</b>.
        /// <example>
        /// The following code illustrate the MarkerFillColor in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.MarkerFillColor = Colors.Blue;
        ///  ]]>
        /// </code>
        /// </example>
        /// </remarks>
        public Color MarkerFillColor
        {
            get
            { return m_markerFillColor; }

            set
            {
                if (value != m_markerFillColor)
                    m_markerFillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the opacity for the Redaction for marker.
        /// </summary>
        /// <remarks>
        /// It takes <see cref="float"/> values and the default value is <b>1</b>.
        /// <example>
        /// The following code illustrate the markerOpacity in Redaction settings.
        /// <code>
        /// <![CDATA[
        ///  this.pdfViewerControl.RedactionSettings.MarkerOpacity= 0.8f;
        ///  ]]>
        /// </code>
        /// </example>
        /// </remarks>
        public float MarkerOpacity
        {
            get
            { return m_markerOpacity; }
            set
            {
                if (value != m_markerOpacity)
                {
                    // Out-of-range input is stored as 1, so 1.2 gives 1 while 0.5 is kept. Unlike
                    // RedactionMark, the field starts at 1.
                    if (value < 0 || value > 1)
                        m_markerOpacity = 1;
                    else
                        m_markerOpacity = value;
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
            // Copy of RedactionMark.GetValidFontFamilyText. Both lists, and
            // RedactionMark.PdfFontFamily, must name the same four families.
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

        #region Internal_Properties

        /// <summary>
        /// Represents whether the Redactionmark is overlay.
        /// </summary>
        internal bool IsOverlay
        {
            get
            { return m_isOverlay; }
            set
            {
                // Can be set apart from OverlayText, for example false while text is present,
                // until OverlayText changes again.
                if (value != m_isOverlay)
                    m_isOverlay = value;
            }
        }

        /// <summary>
        /// Gets the Stroke thickness value for the RedactionMark.
        /// </summary>
        internal float StrokeThickness
        {
            get
            {
                return m_strokeThickness;
            }
        }
        #endregion
    }
}
