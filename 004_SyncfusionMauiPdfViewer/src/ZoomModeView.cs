using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the zoom mode view for the SfPdfViewer.
    /// </summary>
    internal class ZoomModeView : CustomBorder, IThemeElement
    {
        internal ZoomModeView()
        {
            // Theme resources must load before the background is read, otherwise the default
            // colour from the bindable property would be used.
            ApplyDynamicStyles();
            Background = ZoomModeViewBackgroundColor;

            var roundedRectangle = new RoundRectangle();
            // A 4-unit corner radius with a transparent stroke gives a rounded popup with no
            // visible outline.
            roundedRectangle.CornerRadius = 4;
            Stroke = Brush.Transparent;
            StrokeShape = roundedRectangle;

            var shadow = new Shadow();
            // Black at 30% opacity, offset 2,2 with radius 12, draws a soft shadow toward the
            // lower right.
            shadow.Brush = Colors.Black;
            shadow.Offset = new Point(2, 2);
            shadow.Radius = 12;
            shadow.Opacity = 0.3f;
            Shadow = shadow;

            // Eight units above and below keep the first and last items clear of the rounded
            // corners.
            Padding = new Microsoft.Maui.Thickness(0, 8, 0, 8);
        }

        #region Backing Fields

        /// <summary>
        /// Identifies the <see cref="ZoomModeViewBackgroundColor"/> bindable property. 
        /// </summary>
        static readonly BindableProperty ZoomModeViewBackgroundColorProperty =
            BindableProperty.Create(nameof(ZoomModeViewBackgroundColor), typeof(Color), typeof(StampViewDialog), Color.FromArgb("#F7F2FB"), BindingMode.TwoWay);

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the background color of the ZoomModeView.
        /// </summary>
        internal Color ZoomModeViewBackgroundColor
        {
            get => (Color)GetValue(ZoomModeViewBackgroundColorProperty);
            set => SetValue(ZoomModeViewBackgroundColorProperty, value);
        }

        #endregion

        #region Theme Changed

        /// <summary>
        /// Applies the dynamic styles from the theme resource dictionary.
        /// </summary>
        private void ApplyDynamicStyles()
        {
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <summary>
        /// Control theme changed.
        /// </summary>
        /// <param name="oldTheme">Old theme of the control</param>
        /// <param name="newTheme">Newly applied theme of the control</param>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // A dynamic resource makes the background colour follow later theme switches, not just
            // the one active at construction.
            SetDynamicResource(ZoomModeViewBackgroundColorProperty, "SfPdfViewerPageLayoutViewBackgroundColor");
        }

        /// <summary>
        /// Common theme changed.
        /// </summary>
        /// <param name="oldTheme">Old theme</param>
        /// <param name="newTheme">Newly applied theme</param>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }

        #endregion Theme Changed

        #region Liquid Glass

        /// <summary>
        /// Applies or removes the Liquid Glass visual effect for this zoom mode view.
        /// </summary>
        /// <param name="sender">PdfViewer</param>
        /// <param name="enabled">Enabled</param>
        private void OnLiquidGlassEffectChanged(object? sender, bool enabled)
        {
            if (enabled)
            {
                // With the effect on, the background is cleared so the glass effect shows through,
                // and the padding changes to the drop-down glass value.
                Background = Colors.Transparent;
                Padding = LiquidGlassConstants.DropDownLiquidGlassPadding;
            }
            else
            {
                // Restore theme-based background
                Background = ZoomModeViewBackgroundColor;
                Padding = LiquidGlassConstants.DropDownNormalPadding;
            }
        }

        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }

        #endregion Liquid Glass
    }
}
