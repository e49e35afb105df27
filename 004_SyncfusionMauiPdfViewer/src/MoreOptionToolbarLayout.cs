using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Themes;
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// This class represents the custom layout for the additional tools available in the toolbar.
    /// </summary>
    internal class MoreOptionToolbarLayout : CustomBorder, IThemeElement
    {
        /// <summary>
        /// The bindable property for the background color of the more option toolbar layout.
        /// </summary>
        /// <remarks>
        /// This property is used to change the background color of the more option toolbar layout.
        /// </remarks>
        private static readonly BindableProperty MoreOptionToolbarLayoutBackgroundColorProperty =
        BindableProperty.Create(nameof(MoreOptionToolbarLayoutBackgroundColor), typeof(Color), typeof(StampViewDialog), Color.FromArgb("#F7F2FB"), BindingMode.TwoWay, propertyChanged: OnMoreOptionToolbarLayoutBackgroundColorChanged);

        private static void OnMoreOptionToolbarLayoutBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MoreOptionToolbarLayout layout && newValue is Color color)
                layout.BackgroundColor = color;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoreOptionToolbarLayout"/> class.
        /// </summary>
        public MoreOptionToolbarLayout()
        {
            // Apply dynamic styles
            ApplyDynamicStyles();
            // The theme resources are applied before this read, so the starting background takes
            // the theme's value rather than only the property's default colour.
            BackgroundColor = MoreOptionToolbarLayoutBackgroundColor;
            StrokeShape = new RoundRectangle { CornerRadius = 4 };
            Stroke = Brush.Transparent;
            Shadow = new Shadow
            {
                Brush = Colors.Black,
                Offset = new Microsoft.Maui.Graphics.Point(2, 2), // X and Y offset
                Radius = 12,        // Blur radius
                Opacity = 0.3f       // Shadow transparency
            };
            // Eight units of vertical padding keep the first and last tools clear of the rounded
            // corners.
            Padding = new Thickness(0, 8, 0, 8);
        }

        #region Internal properties

        /// <summary>
        /// Gets or sets the background color of the more option toolbar layout.
        /// </summary>
        internal Color MoreOptionToolbarLayoutBackgroundColor
        {
            // The cast is safe because the property is registered with type Color and a non-null
            // default.
            get { return (Color)GetValue(MoreOptionToolbarLayoutBackgroundColorProperty); }
            set { SetValue(MoreOptionToolbarLayoutBackgroundColorProperty, value); }
        }

        #endregion Internal properties

        #region Private methods

        private void ApplyDynamicStyles()
        {
            // Initialize the theme resources based on the current theme
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <inheritdoc/>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // The dynamic resource keeps the background in step with later theme switches, and
            // each change of this property is copied to BackgroundColor.
            SetDynamicResource(MoreOptionToolbarLayoutBackgroundColorProperty, "SfPdfViewerMoreOptionToolbarLayoutBackgroundColor");
            SetDynamicResource(MoreOptionToolbarLayoutBackgroundColorProperty, "SfPdfViewerMoreOptionToolbarLayoutBackgroundColor");
        }

        /// <summary>
        /// This method has no body, so a call changes nothing.
        /// </summary>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }

        /// <inheritdoc/>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }
        #endregion Private methods
    }
}
