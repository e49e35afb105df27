using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Shapes;
using System.ComponentModel;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.PdfViewer;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
#if WINDOWS
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using UIElement = Microsoft.UI.Xaml.UIElement;
#endif

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a stamp annotation view in the PDF viewer.
    /// </summary>
    internal class StampAnnotationView : StampView, IAnnotationView
    {
        private AnnotationSettings? annotationSettings;
        private Grid? contentGrid;
        private int rotationAngle = 0;
        private ViewportManager? viewportManager;

        /// <summary>
        /// Gets or sets the Annotation associated with this view.
        /// </summary>
        public Annotation Annotation { get; set; }

        /// <summary>
        /// Gets the multiplier that controls how the hit-testing
        /// region scales relative to the displayed page size.
        /// </summary>
        internal override float PageMultiplier
        {
            get
            {
                // When there are no settings, the default multiplier from AnnotationConstants is
                // used.
                return (float)(annotationSettings != null ? annotationSettings.PageSizeMultiplier : AnnotationConstants.PageSizeMultiplier);
            }
        }

        /// <summary>
        /// Gets the color used for the annotation selector.
        /// </summary>
        internal override Color SelectorColor
        {
            get
            {
                if (annotationSettings != null)
                {
                    return annotationSettings.CanEdit(Annotation) ? annotationSettings.Selector.Color : annotationSettings.Selector.LockedColor;
                }
                // With no settings, the selector is transparent, so no selection colour is shown.
                return Colors.Transparent;
            }
        }

        /// <summary>
        /// Design-time zoom used to scale selection UI consistently at zoom = 1.
        /// </summary>
        internal override float OriginalScale => viewportManager != null ? (float)viewportManager.ZoomFactor : (float)AnnotationConstants.ZoomFactor;

        /// <summary>
        /// Gets the opacity value of the annotation.
        /// </summary>
        internal override float Opacity
        {
            get { return Annotation.Opacity; }
        }

        /// <summary>
        /// Gets the original z-index value of the annotation.
        /// </summary>
        internal override int OriginalZIndex
        {
            get { return Annotation.ZOrder; }
        }

        /// <summary>
        /// Assigns the specified <see cref="ViewportManager"/> to handle viewport synchronization for annotations.
        /// </summary>
        /// <param name="manager">The <see cref="ViewportManager"/> to assign.</param>
        internal void AssignViewportManager(ViewportManager manager)
        {
            viewportManager = manager;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StampAnnotationView"/> class.
        /// </summary>
        /// <param name="stampAnnotation">The stamp annotation.</param>
        /// <param name="annotationSettings">The annotation settings.</param>
        internal StampAnnotationView(StampAnnotation stampAnnotation, AnnotationSettings annotationSettings)
        : base(stampAnnotation.Opacity)
        {
            if (stampAnnotation.View != null)
                stampAnnotation.View.Opacity = stampAnnotation.Opacity;
            this.Annotation = stampAnnotation;
            this.annotationSettings = annotationSettings;
            SetAutomationId();
            var annotationGrid = new Grid();
            contentGrid = new Grid();
            // The padding keeps room for the selection border and margin around the content, so
            // the border does not overlap the stamp.
            contentGrid.Padding = new Thickness((AnnotationConstants.SelectionBorderMargin + AnnotationConstants.SelectionBorderThickness));
            if (stampAnnotation.View != null)
            {
                // A MAUI view can have only one parent. It has to be removed from any earlier grid
                // before it can be added here.
                this.RemoveParent(stampAnnotation);
                contentGrid.Children.Add(stampAnnotation.View);
            }
            annotationGrid.Background = Colors.Transparent;
            contentGrid.Background = Colors.Transparent;
            rotationAngle = ComputeViewRotation(stampAnnotation.LoadedPageRotation, stampAnnotation.AnnotationRotation);
            contentGrid.Rotation = rotationAngle;
            annotationGrid.Children.Add(contentGrid);
            this.Children.Add(annotationGrid);
            if (stampAnnotation.CustomStampView != null)
            {
                stampAnnotation.CustomStampView.PropertyChanged += CustomStampView_PropertyChanged;
            }
        }
        private static int ComputeViewRotation(int pageRotation, int annotationRotation)
        {
            // This is the page rotation minus the annotation rotation, folded into 0 to 359. For
            // example, page 90 with annotation 270 gives -180, which becomes 180.
            int diff = NormalizeTo360(pageRotation - annotationRotation);
            return diff;

            // C# % keeps the sign of the dividend, so -90 % 360 is -90. Adding 360 and taking %
            // again maps it to 270.
            static int NormalizeTo360(int deg) => (deg % 360 + 360) % 360;
        }

        private async void CustomStampView_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Size, position, loading and parent changes come from layout or reparenting, not from
            // a change in the custom content. Skipping them avoids a recapture on every layout
            // pass.
            if (e.PropertyName != "IsLoading" && e.PropertyName != "Width" && e.PropertyName != "Height" && e.PropertyName != "X" && e.PropertyName != "Y" && e.PropertyName != "Parent")
            {
                // Only a view that is already loaded has a platform element that
                // RenderTargetBitmap can draw.
                if (sender is View view && view.IsLoaded)
                {
                    this.Dispatcher.Dispatch(() =>
                    {
                        CaptureImages();
                    });
                    // The flag is set at once, while the capture runs later on the dispatcher.
                    if (this.Annotation is StampAnnotation stamp)
                        stamp.IsCustomStampViewChanged = true;
                }
            }
        }

        /// <summary>
        /// Updates the stamp's custom view and reattaches it to the visual layout.
        /// </summary>
        /// <param name="newView">The new custom view.</param>
        internal void UpdateCustomView(View newView)
        {
            if (this.Annotation is StampAnnotation stamp)
            {
                this.RemoveParent(stamp);
                if (contentGrid != null)
                {
                    // This removes the previous content so that only one view is inside the
                    // rotated grid.
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(newView);
                }
                newView.Opacity = stamp.Opacity;
                stamp.CustomStampView = newView;
                // The new view may differ in size, so layout is asked to run again before the
                // capture is dispatched.
                this.InvalidateMeasure();
                this.Dispatcher.Dispatch(CaptureImages);
            }
        }

        /// <inheritdoc/>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // In these two cases the rotated grid's own axes run across the host's axes. Its
            // requests take the host's height as width and the host's width as height, so that
            // after rotation it fills the host. Zero or negative sizes from early layout passes
            // are skipped.
            if ((rotationAngle == 90 || rotationAngle == 270) && contentGrid != null && width > 0 && height > 0)
            {
                // Swap dimensions for 90° and 270° rotated views.
                contentGrid.HeightRequest = width;
                contentGrid.WidthRequest = height;
            }
            // This only does work when the stamp view is a Border holding a Label, which is a text
            // stamp. Custom views are captured through CaptureImages.
            CaptureImage();
            if (this.Annotation is StampAnnotation stamp)
            {
                if (stamp.CustomStampView != null)
                {
                    // Dispatching queues the capture after the current layout pass, so it runs on
                    // sizes that have already been applied.
                    this.Dispatcher.Dispatch(() =>
                    {
                        CaptureImages();
                    });
                }
            }
        }

        /// <summary>
        /// Sets the automation ID for the stamp annotation view.
        /// </summary>
        public void SetAutomationId()
        {
            // An AutomationId that is already set is never overwritten. The default is the
            // annotation's type name with the namespace prefix removed.
            if (string.IsNullOrEmpty(this.AutomationId))
                this.AutomationId = this.Annotation.GetType().ToString().Replace("Syncfusion.Maui.PdfViewer.", string.Empty);
        }

        /// <summary>
        /// Removes the parent from the specified <paramref name="stampAnnotation"/>, if applicable.
        /// </summary>
        /// <param name="stampAnnotation">The <see cref="StampAnnotation"/> whose parent should be removed.</param>
        private void RemoveParent(StampAnnotation stampAnnotation)
        {
            if (stampAnnotation.View != null && stampAnnotation.View.Parent != null)
            {
                var parent = stampAnnotation.View.Parent;
                (parent as Grid)?.Children.Remove(stampAnnotation.View);
            }
        }

        internal void RemoveChildren()
        {
            // The loops run backwards, so removing items does not shift the indices still to be
            // visited. Only Grid children at both levels are taken apart.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is Grid grid)
                {
                    for (int j = grid.Children.Count - 1; j >= 0; j--)
                    {
                        if (grid.Children[j] is Grid grid1)
                        {
                            grid1.Children.Clear();
                            grid.Children.Remove(grid1);
                        }
                    }
                    Children.Remove(grid);
                }
            }
        }

        /// <summary>
        /// Captures images for the stamp annotation, handling custom stamp views if present. Applies a delay to ensure proper UI rendering before capturing images.
        /// </summary>
        internal async void CaptureImages()
        {
            await Task.CompletedTask;
            // This waits before rendering so that the view's latest state has been drawn.
            // Otherwise RenderAsync could capture a blank or outdated frame.
            await Task.Delay(200); // Small delay to ensure proper rendering.
            var annotation = this.Annotation;
            if (annotation is StampAnnotation stamp && stamp.View != null && stamp.View.IsLoaded)
            {
                // A view with zero size, or one without a native UIElement, cannot be rendered, so
                // nothing is captured and the old Stream is kept.
#if WINDOWS
                if (stamp.View.Width > 0 && stamp.View.Height > 0 && stamp.View.Handler?.PlatformView is UIElement customView)
                {
                    {
                        int width = (int)stamp.View.Width;
                        int height = (int)stamp.View.Height;

                        var renderTarget = new RenderTargetBitmap();
                        await renderTarget.RenderAsync(customView, width, height);
                        // RenderAsync can give an empty bitmap, for instance for a view that is
                        // collapsed or not in the visual tree. Encoding that would fail.
                        if (renderTarget.PixelWidth > 0 && renderTarget.PixelHeight > 0)
                        {
                            IBuffer buffer = await renderTarget.GetPixelsAsync();
                            var reader = DataReader.FromBuffer(buffer);
                            var bytes = new byte[buffer.Length];
                            reader.ReadBytes(bytes);
                            var stream = new InMemoryRandomAccessStream();
                            try
                            {
                                BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
                                // GetPixelsAsync returns premultiplied BGRA8, but it is labelled
                                // Straight here. The size passed is the render's pixel size, not
                                // the requested size in device-independent units.
                                encoder.SetPixelData(
                                                                BitmapPixelFormat.Bgra8,
                                                                BitmapAlphaMode.Straight,
                                                                (uint)renderTarget.PixelWidth,
                                                                (uint)renderTarget.PixelHeight,
                                                                96, // DPI X
                                                                96, // DPI Y
                                                                bytes);

                                await encoder.FlushAsync();
                                // This scales the pixel-sized PNG back to the view's size in
                                // device-independent units, with quality unused.
                                var finalStream = await Resize(stream, width, height, 0);
                                stamp.Stream = finalStream.AsStream();
                            }

                            finally
                            {
                                stream.Dispose();
                            }
                        }
                    }
                }
#endif
            }
        }

        /// <summary>
        /// Captures the image of the stamp annotation and updates the stream.
        /// </summary>
        internal async void CaptureImage()
        {
            var annotation = this.Annotation;
            if (annotation is StampAnnotation stamp)
            {
                Border? border = stamp.View as Border;
#if WINDOWS
                if (border?.Content is Label { Handler: { PlatformView: UIElement customView } } label)
                {
                    // Render the UI element into the bitmap
                    var renderBitmap = new RenderTargetBitmap();
                    // A Label whose Width or Height is still -1 before layout gives an empty
                    // render. The pixel-size check below then skips it.
                    await renderBitmap.RenderAsync(customView, (int)label.Width, (int)label.Height);
                    // Get pixels
                    if (renderBitmap.PixelWidth > 0 && renderBitmap.PixelHeight > 0)
                    {
                        IBuffer buffer = await renderBitmap.GetPixelsAsync();
                        var reader = DataReader.FromBuffer(buffer);
                        var bytes = new byte[buffer.Length];
                        reader.ReadBytes(bytes);
                        var stream = new InMemoryRandomAccessStream();
                        try
                        {
                            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
                            encoder.SetPixelData(
                                                BitmapPixelFormat.Bgra8,
                                                BitmapAlphaMode.Straight,
                                                (uint)renderBitmap.PixelWidth,
                                                (uint)renderBitmap.PixelHeight,
                                                96, // DPI X
                                                96, // DPI Y
                                                bytes);

                            await encoder.FlushAsync();
                            var finalStream = await Resize(stream, (int)label.Width, (int)label.Height, 0);
                            stamp.Stream = finalStream.AsStream();
                        }
                        finally
                        {
                            stream.Dispose();
                        }
                    }
                }
#endif
            }
        }

#if WINDOWS
        /// <summary>
        /// Resizes an image to the specified dimensions (width, height) and returns the resized image as a stream.
        /// </summary>
        /// <param name="imageData">The original image data to be resized.</param>
        /// <param name="reqWidth">The required width of the resized image.</param>
        /// <param name="reqHeight">The required height of the resized image.</param>
        /// <param name="quality">The quality of the resized image (not used in this implementation).</param>
        /// <returns>A task that represents the resizing operation, returning a stream containing the resized image.</returns>
        internal static async Task<IRandomAccessStream> Resize(IRandomAccessStream imageData, int reqWidth, int reqHeight, int quality)
        {
            IRandomAccessStream inputStream = imageData;
            var decoder = await BitmapDecoder.CreateAsync(inputStream);
            // Disposing here closes the caller's stream as soon as the transcode finishes. The
            // caller disposes it again in its own finally block.
            using (var resizedStream = inputStream)
            {
                var finalStream = new InMemoryRandomAccessStream();
                var encoder = await BitmapEncoder.CreateForTranscodingAsync(finalStream, decoder);

                // The names are crossed: this is the width ratio and the next line is the height
                // ratio. Taking the smaller one fits the image inside the box and keeps its aspect
                // ratio. For example, a 400x100 render with a 200x100 request gives 0.5 and 1.0,
                // so the scale is 0.5 and the result is 200x50.
                var heightRatio = (double)reqWidth / decoder.PixelWidth;
                var widthRatio = (double)reqHeight / decoder.PixelHeight;
                var scaleRatio = Math.Min(heightRatio, widthRatio);

                // A zero width means the scale comes from the height alone. A zero height is
                // checked afterwards, so it wins when both are zero. In that case the scale is 0
                // and the scaled size is 0x0.
                if (reqWidth == 0)
                    scaleRatio = widthRatio;

                if (reqHeight == 0)
                    scaleRatio = heightRatio;

                var height = (uint)Math.Floor(decoder.PixelHeight * scaleRatio);
                var width = (uint)Math.Floor(decoder.PixelWidth * scaleRatio);

                // The decoded bitmap is transcoded through BitmapTransform rather than
                // re-rendered. Scaling down undoes the extra pixels that RenderTargetBitmap adds
                // at display scales above 100%.
                encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Linear;
                encoder.BitmapTransform.ScaledHeight = height;
                encoder.BitmapTransform.ScaledWidth = width;

                await encoder.FlushAsync();
                // Rewinds to the start so that AsStream readers see the PNG from its first byte
                // instead of from the end of the encoder's output.
                finalStream.Seek(0);
                return finalStream;
            }
        }
#endif
    }
}
