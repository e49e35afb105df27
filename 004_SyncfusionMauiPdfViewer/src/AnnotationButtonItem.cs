/*
 * Plain data holder with two settable strings, Icon and IconName.
 */
namespace Syncfusion.Maui.PdfViewer
{
    internal class AnnotationButtonItem
    {
        public string Icon { get; set; }

        public string IconName { get; set; }
    }
}
