using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.PdfToImageConverter;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a class to manage the pdf page content manager.
    /// </summary>
    internal class PdfPageContentManager
    {
        #region fields

        /// <summary>
        /// Null before a document is loaded and after DestroyCurrentPageContentProvider. Every
        /// conversion method returns null in that state.
        /// </summary>
        private PdfToImageConverter.PdfToImageConverter? m_pageContentProvider;

        private Stream? m_stream;

        #endregion

        #region Internal_Properties

        /// <summary>
        /// Gets or sets value for the device density.
        /// </summary>
        internal double DeviceDensity = 1;

        #endregion

        #region Internal_Methods

        /// <summary>
        /// Creates pdf document with specified document.
        /// </summary>
        /// <param name="pdfDocumentManager">Represents the pdf document manager.</param>
        /// <param name="stream">The PDF document stream to be loaded.</param>
        /// <param name="password">The password.</param>
        internal void CreateNewPageContentProvider(PdfDocumentManager pdfDocumentManager, Stream stream, string? password = null)
        {
            // This stream is kept so that DestroyCurrentPageContentProvider can dispose it along
            // with the converter.
            m_stream = stream;
            // Both null and empty passwords use the constructor without a password.
            if (string.IsNullOrEmpty(password))
                m_pageContentProvider = new PdfToImageConverter.PdfToImageConverter(stream);
            else
                m_pageContentProvider = new PdfToImageConverter.PdfToImageConverter(stream, password);
        }

        /// <summary>
        /// Loads the specified PDF stream for android devices.
        /// </summary>
        /// <param name="stream">The PDF document stream to be loaded.</param>
        /// <param name="pdfDocumentManager"> indicates a pdf document manager.</param>
        internal void LoadPdfStreamForAndroid(Stream stream, PdfDocumentManager? pdfDocumentManager)
        {
            // This path does not store the stream, so DestroyCurrentPageContentProvider will not
            // dispose it.
            m_pageContentProvider = new PdfToImageConverter.PdfToImageConverter(stream);
            try
            {
                // Reading PageCount makes the converter parse the document. Any failure is
                // reported as a load failure, and the document is unloaded.
                var pages = m_pageContentProvider.PageCount;
            }
            catch (Exception ex)
            {
                pdfDocumentManager?.UnloadCurrentDocument();
                pdfDocumentManager?.InvokeDocumentLoadFailed(ex, ex.Message);
            }
        }

        /// <summary>
        /// Reloads the current PDF stream with the specified stream.
        /// </summary>
        /// <param name="steam">The PDF document stream to be loaded.</param>
        /// <param name="password">the password of the load document</param>
        internal void Reload(Stream steam, string? password = null)
        {
            // Does nothing when no converter exists. The password is not passed on.
            m_pageContentProvider?.Load(steam);
        }

        /// <summary>
        /// Destroys pdf current document reader
        /// </summary>
        internal void DestroyCurrentPageContentProvider()
        {
            // The converter is disposed before its source stream.
            if (m_pageContentProvider != null)
                m_pageContentProvider.Dispose();
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
            m_pageContentProvider = null;
        }

        /// <summary>
        /// Gets the image of the page.
        /// </summary>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="size">Represents the size of the pdf page.</param>
        /// <param name="zoomFactor">Represents the zoom factor of the pdf document.</param>
        /// <returns>Returns the converted image stream.</returns>
        internal Stream? GetPage(int pageIndex, Size size, double zoomFactor)
        {
            if (m_pageContentProvider == null)
                return null;

            // Output scale is zoom times device density. For example, zoom 1.5 on a density-2
            // screen gives 3.
            var imageStream = m_pageContentProvider.Convert(pageIndex, size, (float)(zoomFactor * DeviceDensity));
            ValidateResult(imageStream);

            return imageStream;
        }

        /// <summary>
        /// Retrieves specified page as an image stream.
        /// </summary>
        /// <param name="pageIndex">Get the initial page index.</param>
        /// <param name="size"> Represent the size of the pdf pages.</param>
        /// <param name="zoomFactor">Represent the current zoom Factor.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel asynchronous loading.</param>
        /// <returns>The page image stream.</returns>
        internal async Task<Stream?> GetPageAsync(int pageIndex, Size size, double zoomFactor, CancellationToken cancellationToken = default)
        {
            if (m_pageContentProvider == null)
                return null;

            // Retrieves page image based on its index and zooming factor
            var imageStream = await m_pageContentProvider.ConvertAsync(pageIndex, size, (float)(zoomFactor * DeviceDensity), cancellationToken);
            ValidateResult(imageStream, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                imageStream?.Dispose();
                return null;
            }

            return imageStream;
        }

        /// <summary>
        /// Retrieves specified page region as an image stream.
        /// </summary>
        /// <param name="pageIndex">Get the initial page index.</param>
        /// <param name="region"> Represent the region of the pdf pages to load.</param>
        /// <param name="zoomFactor">Represent the current zoom Factor.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel asynchronous loading.</param>
        /// <returns>The page image stream.</returns>
        internal async Task<Stream?> GetPageRegionAsync(int pageIndex, Rect region, double zoomFactor, CancellationToken cancellationToken = default)
        {
            if (m_pageContentProvider == null)
                return null;

            // Retrieves page image based on its index and zooming factor
            var imageStream = await m_pageContentProvider.ConvertAsync(pageIndex, region, (float)zoomFactor, cancellationToken);
            ValidateResult(imageStream, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                imageStream?.Dispose();
                return null;
            }

            return imageStream;
        }

        /// <summary>
        /// Retrieves specified page region as an image stream.
        /// </summary>
        /// <param name="pageIndex">Get the initial page index.</param>
        /// <param name="region"> Represent the region of the pdf pages to load.</param>
        /// <param name="zoomFactor">Represent the current zoom Factor.</param>
        /// <returns>The page image stream.</returns>        
        internal Stream? GetPageRegion(int pageIndex, Rect region, double zoomFactor)
        {
            if (m_pageContentProvider == null)
                return null;

            // The region zoom is passed as given, as in GetPageRegionAsync.
            var imageStream = m_pageContentProvider.Convert(pageIndex, region, (float)zoomFactor);
            ValidateResult(imageStream);

            return imageStream;
        }

        #endregion

        #region privatemethods

        /// <summary>
        /// Method to reset the stream position
        /// </summary>
        /// <param name="result">Represent the stream result <see cref="Stream"/>.</param>
        /// <param name="cancellationToken"> Represent the cancellation token.</param>
        private void ValidateResult(Stream? result, CancellationToken cancellationToken = default)
        {
            if (result != null)
            {
                // Setting position as 0 to read the converted stream.
                result.Position = 0;

                // Checking the validity of the cancellation to checking the converted
                // stream is valid or not for rendering.
                if (cancellationToken.IsCancellationRequested)
                {
                    result.Dispose();
                    result = null;
                }
            }
        }

        #endregion
    }
}
