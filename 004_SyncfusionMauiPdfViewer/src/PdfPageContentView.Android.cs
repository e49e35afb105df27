using Syncfusion.Pdf.Parsing;
using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.Maui.Controls.Platform;
using System;
#if ANDROID
using Android.Content;
using Android.App;
using Android.Graphics;
using ARectF= Android.Graphics.RectF;
using Android.Views;
using Android.Views.InputMethods;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using Android.Media;
#elif MACCATALYST || IOS
using UIKit;
using CoreGraphics;
using CoreImage;
#endif
namespace Syncfusion.Maui.PdfViewer
{
#if ANDROID || PLATFORM || IOS
    /// <summary>
    /// Represents a content view for a PDF page.
    /// </summary>
    internal class PdfPageContentView : Microsoft.Maui.Controls.Image
    {
        #region Fields

        private System.IO.Stream m_currentContentStream;

        #endregion
            
        #region Methods

        /// <summary>
        /// Sets the source stream for the PDF page content.
        /// </summary>
        /// <param name="source">The source stream containing the PDF page content.</param>
        internal void SetSource(System.IO.Stream source)
        {
            if (source != null && !IsStreamClosed(source))
            {
                // Create a copy of the original stream to avoid "Cannot access a closed Stream" errors
                // This ensures image source isn't affected by stream closure elsewhere
                var copiedStream = new System.IO.MemoryStream();
                source.CopyTo(copiedStream);
                
                // Set the content from the copied stream
                this.Source = Microsoft.Maui.Controls.ImageSource.FromStream(() => {
                    copiedStream.Position = 0;
                    return new System.IO.MemoryStream(copiedStream.ToArray());
                });
                
                // Safely dispose the previous stream if it wasn't already disposed
                DisposeCurrentStream();
                
                // Store the reference to the new original stream
                m_currentContentStream = source;
            }
        }

        private bool IsStreamClosed(System.IO.Stream stream)
        {
            return !stream.CanRead;
        }

        /// <summary>
        /// Disposes the image source.
        /// </summary>
        internal void DisposeSource()
        {
#if !(ANDROID || IOS)
            if (this.Source is Microsoft.Maui.Controls.StreamImageSource streamSource)
            {
                streamSource.Stream = null;
            }
#endif
            this.Source = null;
            
            // Explicitly dispose our tracked stream
            DisposeCurrentStream();
        }

        private void DisposeCurrentStream()
        {
            if (m_currentContentStream != null)
            {
                m_currentContentStream.Dispose();
                m_currentContentStream = null;
            }
        }

        #endregion
    }

#endif
}
