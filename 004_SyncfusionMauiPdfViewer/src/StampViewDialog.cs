/*
 * Sets up the stamp picker dialog and keeps the PDF viewer's two scroll indicators in step with
 * its visibility. The constructor applies theme styles, makes a StampsData model the binding
 * context, and stores the viewer and the automation-id prefix before building the view tree,
 * because the build reads these values. On each IsVisible change, both indicators are hidden when
 * the dialog opens and may be shown again when it closes.
 */
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// This class displays the collection of standard and custom stamps.
    /// </summary>
    internal partial class StampViewDialog : SwipeUpView
    {
        #region constructor

        internal StampViewDialog(SfPdfViewer pdfviewer)
        {
            this.ApplyDynamicStyles();
            // The list views built later bind their items to this model through the inherited
            // binding context.
            StampsData = new StampsData();
            BindingContext = StampsData;
            this.pdfViewer = pdfviewer;
            // Must be set before CreateStampViewDialog, because the automation ids built there are
            // prefixed with this value.
            name = "StampDialog";
            CreateStampViewDialog();
            // Track visibility changes to coordinate modal open/close
            PropertyChanged += StampViewDialog_PropertyChanged;
        }

        private void StampViewDialog_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsVisible":
                    if (IsVisible)
                    {
                        // Hide the scroll indicators while the dialog is shown
                        if (pdfViewer?.ScrollableIndicatorStart != null && pdfViewer.ScrollableIndicatorEnd != null)
                        {
                            pdfViewer.ScrollableIndicatorStart.IsVisible = false;
                            pdfViewer.ScrollableIndicatorEnd.IsVisible = false;
                        }
                    }
                    else
                    {
                        if (pdfViewer?.ScrollableIndicatorStart != null && pdfViewer.ScrollableIndicatorEnd != null)
                        {
                            bool textSelection = pdfViewer.ScrollableIndicatorStart.IsVisible || !pdfViewer.ScrollableIndicatorEnd.IsVisible;
                            if (textSelection)
                            {
                                pdfViewer.ScrollableIndicatorStart.IsVisible = true;
                                pdfViewer.ScrollableIndicatorEnd.IsVisible = true;
                            }
                        }
                    }

                    break;
                // Any other property change is ignored.
                default:
                    return;
            }
        }
        #endregion
    }
}
