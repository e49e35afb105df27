/*
 * Shows a rounded, shadowed panel with 8-unit top and bottom padding that hosts the page layout
 * mode toolbar. Whenever its visibility changes, it finds the owning SfPdfViewer and highlights
 * the toolbar entry for the current layout mode while clearing the other. Theme changes bind its
 * background color property to a theme resource.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Themes;
using Syncfusion.Maui.Toolbar;
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the layout view for page settings.
    /// </summary>
    internal class PageSettingsLayoutView : CustomBorder, IThemeElement
    {
        /// <summary>
        /// The bindable property for the background color of the page settings layout view.
        /// </summary>
        /// <remarks>
        /// This property is used to change the background color of the page settings layout view.
        /// </remarks>
        private static readonly BindableProperty PageSettingsLayoutViewBackgroundColorProperty =
        BindableProperty.Create(nameof(PageSettingsLayoutViewBackgroundColor), typeof(Color), typeof(StampViewDialog), Color.FromArgb("#F7F2FB"), BindingMode.TwoWay);
        #region Constructor

        /// <summary>
        /// Background is read from the property once here, after theme resources are initialized;
        /// later it changes only where it is assigned directly, as in the liquid glass handler.
        /// </summary>
        internal PageSettingsLayoutView()
        {
            // Apply dynamic styles
            ApplyDynamicStyles();
            Background = PageSettingsLayoutViewBackgroundColor;
            StrokeShape = new RoundRectangle { CornerRadius = 4 };
            Stroke = Brush.Transparent;
            Shadow = new Shadow
            {
                Brush = Colors.Black,
                Offset = new Microsoft.Maui.Graphics.Point(2, 2), // X and Y offset
                Radius = 12,        // Blur radius
                Opacity = 0.3f       // Shadow transparency
            };
            Padding = new Thickness(0, 8, 0, 8);
            // The handler keeps the highlighted entry in step with PageLayoutMode each time the
            // panel is shown or hidden.
            PropertyChanged += PageSettingsLayoutView_PropertyChanged;
        }

        private void PageSettingsLayoutView_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This runs on both show and hide, and only when the content is an SfToolbar.
            if (e.PropertyName == nameof(IsVisible) && Content is SfToolbar toolbar)
            {
                // The viewer is expected exactly three parents above the toolbar; if that chain
                // ends early or leads elsewhere, nothing is updated.
                var pdfViewer = toolbar.Parent?.Parent?.Parent as SfPdfViewer;
                if (pdfViewer == null) return;

                // Any mode other than Continuous counts as page by page, so Single gives
                // "PageByPage" as active and "ContinuousPage" as inactive.
                string activeItemName = pdfViewer.PageLayoutMode == PageLayoutMode.Continuous
                    ? "ContinuousPage"
                    : "PageByPage";

                string inactiveItemName = pdfViewer.PageLayoutMode == PageLayoutMode.Continuous
                    ? "PageByPage"
                    : "ContinuousPage";

                // Only the first item with a matching name is used; a missing item or view is
                // skipped without error.
                var activeItem = toolbar.Items?.OfType<SfToolbarItem>()
                    .FirstOrDefault(i => i.Name == activeItemName)?.View;

                if (activeItem != null)
                {
                    // The active entry takes the viewer's pressed color, not the selection color
                    // the toolbar itself uses.
                    activeItem.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
                }

                var inactiveItem = toolbar.Items?.OfType<SfToolbarItem>()
                    .FirstOrDefault(i => i.Name == inactiveItemName)?.View;

                if (inactiveItem != null)
                {
                    inactiveItem.BackgroundColor = Colors.Transparent;
                }
            }
        }

        #endregion Constructor

        #region Internal Properties

        /// <summary>
        /// Gets or sets the background color of the page settings layout view.
        /// </summary>
        internal Color PageSettingsLayoutViewBackgroundColor
        {
            get { return (Color)GetValue(PageSettingsLayoutViewBackgroundColorProperty); }
            set { SetValue(PageSettingsLayoutViewBackgroundColorProperty, value); }
        }
        #endregion Internal Properties

        #region Private methods

        private void ApplyDynamicStyles()
        {
            // Initialize the theme resources based on the current theme
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <inheritdoc/>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // This ties the background property to the theme resource so that later theme switches
            // update its value.
            SetDynamicResource(PageSettingsLayoutViewBackgroundColorProperty, "SfPdfViewerPageLayoutViewBackgroundColor");
        }

        /// <inheritdoc/>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }

        private void OnLiquidGlassEffectChanged(object? sender, bool enabled)
        {
            // Liquid glass gives a transparent 208-wide panel with the glass padding, and turning
            // it off restores the stored background at 184 wide with normal padding.
            if (enabled)
            {
                Background = Colors.Transparent;
                Padding = LiquidGlassConstants.DropDownLiquidGlassPadding;
                WidthRequest = 208;
            }
            else
            {
                Background = PageSettingsLayoutViewBackgroundColor;
                Padding = LiquidGlassConstants.DropDownNormalPadding;
                WidthRequest = 184;
            }
        }

        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
        }

        #endregion Private methods
    }
}
