/*
 * Writes one viewer annotation into a loaded PDF page, either by building a new PDF annotation
 * when none is passed in or by updating the one that is. SaveToPage first maps the annotation's
 * bounding box and points from the displayed, rotated view back into the page's unrotated space,
 * and flips Y for point-based shapes. It then branches on the annotation type to set borders,
 * points, author, text, dates, comments and flattening. A shared tail applies name, subject,
 * custom data, colors, opacity and flags, adds newly built annotations to the page, and
 * regenerates their appearance. SetAnnotationFlag turns the lock and hidden state into PDF flags,
 * and ClearAllComments empties a comment collection before the current comments are added back, so
 * a second save does not add them twice.
 */
namespace Syncfusion.Maui.PdfViewer
{
    using Syncfusion.Drawing;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime;
    using Syncfusion.Maui.Core;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Annotations;
    using Syncfusion.Pdf.Graphics;
    using Syncfusion.Pdf.Interactive;
    using Syncfusion.Pdf.Primitives;
    using Syncfusion.Pdf.Parsing;
    using Point = Microsoft.Maui.Graphics.Point;
    using MauiPoint = Microsoft.Maui.Graphics.PointF;
    using MauiRectF = Microsoft.Maui.Graphics.RectF;

    /// <summary>
    /// Static holder for the extension method that copies the viewer's annotation model onto
    /// Syncfusion PDF annotation objects, plus its private helpers.
    /// </summary>
    internal static class AnnotationExtension
    {
        /// <summary>
        /// Builds a bare popup carrying only a comment's author, text and modified date, with no
        /// bounds. Each branch below adds one of these per comment to the target's Comments
        /// collection.
        /// </summary>
        private static PdfPopupAnnotation SaveComments(Comment comment)
        {
            PdfPopupAnnotation annotation = new PdfPopupAnnotation()
            {
                Author = comment.Author,
                Text = comment.Text,
                ModifiedDate = comment.ModifiedDate,
            };
            return annotation;
        }

        /// <summary>
        /// A null pdfAnnotation means a new PDF annotation is built; otherwise the given object,
        /// loaded from the file or built on an earlier save, is updated in place. isPrinting forces
        /// flattening in the same way FlattenOnSave does, and in most branches a hidden annotation
        /// is not flattened. The returned object is the one that ends up on the page. For a changed
        /// custom stamp it is a new stamp that replaces the loaded one.
        /// </summary>
        internal static PdfAnnotation SaveToPage(this Annotation annotation, PdfLoadedPage loadedPage, PdfAnnotation pdfAnnotation, AnnotationSettings settings, bool isPrinting = false)
        {
            // ReverseRotation undoes the page rotation so that a box drawn on the rotated page is
            // stored in the page's own unrotated coordinates. The shared tail also uses this
            // rectangle as the final bounds.
            var rect = ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, annotation.BoundingBox);
            // Syncfusion annotations take a Syncfusion.Drawing RectangleF, so each double is
            // narrowed to float.
            RectangleF r = new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
            // Set only when a loaded custom stamp is replaced by a new stamp inserted at the old
            // index. The tail checks it so that the replacement is not added to the page a second
            // time.
            bool hasChanges = false;

            // Rectangles. The code distinguishes a new PdfSquareAnnotation, a loaded square and a
            // loaded rectangle, because each exposes its border through a different property.
            if (annotation is SquareAnnotation rectangle)
            {
                if (pdfAnnotation == null)
                {
                    var temp = new PdfSquareAnnotation(r);
                    // The width is truncated to an int, so a width of 2.7 is written as 2.
                    temp.Border.BorderWidth = (int)rectangle.BorderWidth;
                    // Flattening happens when saving flattened or when printing, and never for a
                    // hidden annotation, which would otherwise be burned into the page content.
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        temp.Flatten = true;
                    // The border effect is read, its style and intensity are changed, and it is
                    // assigned back through the property. The style enum is cast directly from the
                    // viewer's BorderStyle, and the intensity is always 2.
                    PdfBorderEffect effect = temp.BorderEffect;
                    effect.Style = (PdfBorderEffectStyle)rectangle.BorderStyle;
                    effect.Intensity = 2f;
                    temp.BorderEffect = effect;
                    // Author and Text are only written when non-empty, so an empty value in the
                    // viewer leaves whatever the PDF object already holds.
                    if (!string.IsNullOrEmpty(annotation.Author))
                        temp.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        temp.Text = annotation.Text;

                    temp.ModifiedDate = annotation.ModifiedDate;
                    // With a null Comments list, Count is null and the comparison is false, so the
                    // loop is skipped and nothing throws.
                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            temp.Comments.Add(SaveComments(comment));
                        }
                    }

                    pdfAnnotation = temp;
                }
                else
                {
                    // A loaded square stores its width in Border.BorderLineWidth, whereas a newly
                    // built one uses Border.BorderWidth.
                    if (pdfAnnotation is PdfLoadedSquareAnnotation temp)
                    {
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                            temp.Flatten = true;

                        temp.Border.BorderLineWidth = (int)rectangle.BorderWidth;

                        PdfBorderEffect effect = temp.BorderEffect;
                        effect.Style = (PdfBorderEffectStyle)rectangle.BorderStyle;
                        effect.Intensity = 2f;
                        temp.BorderEffect = effect;

                        // Existing popup replies are removed first and then every comment from the
                        // viewer is added back. Without the clear, each save would append a
                        // duplicate set.
                        ClearAllComments(temp.Comments);

                        if (!string.IsNullOrEmpty(annotation.Author))
                            temp.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            temp.Text = annotation.Text;

                        temp.ModifiedDate = annotation.ModifiedDate;

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp.Comments.Add(SaveComments(comment));
                            }
                        }
                    }
                    else
                    {
                        // This is the fallback when the loaded object is a rectangle annotation
                        // rather than a square. It receives the same width on LineBorder (both
                        // width properties) and on Border.Width.
                        if (pdfAnnotation is PdfLoadedRectangleAnnotation loadedRectangleAnnotation)
                        {
                            if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                                loadedRectangleAnnotation.Flatten = true;

                            loadedRectangleAnnotation.LineBorder.BorderWidth = (int)rectangle.BorderWidth;                            
                            loadedRectangleAnnotation.Border.Width = (int)rectangle.BorderWidth;
                            loadedRectangleAnnotation.LineBorder.BorderLineWidth = (int)rectangle.BorderWidth;
                            PdfBorderEffect effect = loadedRectangleAnnotation.BorderEffect;
                            effect.Style = (PdfBorderEffectStyle)rectangle.BorderStyle;
                            effect.Intensity = 2f;
                            loadedRectangleAnnotation.BorderEffect = effect;

                            ClearAllComments(loadedRectangleAnnotation.Comments);

                            if (!string.IsNullOrEmpty(annotation.Author))
                                loadedRectangleAnnotation.Author = annotation.Author;

                            if (!string.IsNullOrEmpty(annotation.Text))
                                loadedRectangleAnnotation.Text = annotation.Text;

                            loadedRectangleAnnotation.ModifiedDate = annotation.ModifiedDate;

                            if (annotation.Comments?.Count > 0)
                            {
                                foreach (var comment in annotation.Comments)
                                {
                                    loadedRectangleAnnotation.Comments.Add(SaveComments(comment));
                                }
                            }
                        }
                    }   
                }

            }
            else if (annotation is CircleAnnotation circle)
            {
                // Circles follow the same new-versus-loaded pattern as rectangles, with a loaded
                // ellipse as the second loaded form, but they set no border effect.
                if (pdfAnnotation == null)
                {

                    var temp = new PdfCircleAnnotation(r);
                    temp.Border.BorderWidth = (int)circle.BorderWidth;

                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        temp.Flatten = true;

                    if (!string.IsNullOrEmpty(annotation.Author))
                        temp.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        temp.Text = annotation.Text;

                    temp.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            temp.Comments.Add(SaveComments(comment));
                        }
                    }

                    pdfAnnotation = temp;
                }
                else
                {
                    // The `as` cast yields null for any other loaded type, and that null sends
                    // control to the ellipse check below.
                    PdfLoadedCircleAnnotation temp = pdfAnnotation as PdfLoadedCircleAnnotation;
                    if (temp != null)
                    {
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                            temp.Flatten = true;

                        temp.Border.BorderWidth = (int)circle.BorderWidth;

                        ClearAllComments(temp.Comments);

                        if (!string.IsNullOrEmpty(annotation.Author))
                            temp.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            temp.Text = annotation.Text;

                        temp.ModifiedDate = annotation.ModifiedDate;

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp.Comments.Add(SaveComments(comment));
                            }
                        }
                    }
                    else
                    {
                        var loadedEllipseAnnotation = pdfAnnotation as PdfLoadedEllipseAnnotation;
                        if (loadedEllipseAnnotation != null)
                        {
                            if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                                loadedEllipseAnnotation.Flatten = true;

                            loadedEllipseAnnotation.Border.BorderLineWidth = (int)circle.BorderWidth;
                            loadedEllipseAnnotation.Border.BorderWidth = (int)circle.BorderWidth;
                            // The pattern test guards the extra Border.Width write, which is only
                            // reachable through the styled-annotation type.
                            if (loadedEllipseAnnotation is PdfLoadedStyledAnnotation styledAnnotation)
                                styledAnnotation.Border.Width = (int)circle.BorderWidth;

                            ClearAllComments(loadedEllipseAnnotation.Comments);

                            if (!string.IsNullOrEmpty(annotation.Author))
                                loadedEllipseAnnotation.Author = annotation.Author;

                            if (!string.IsNullOrEmpty(annotation.Text))
                                loadedEllipseAnnotation.Text = annotation.Text;

                            loadedEllipseAnnotation.ModifiedDate = annotation.ModifiedDate;

                            if (annotation.Comments?.Count > 0)
                            {
                                foreach (var comment in annotation.Comments)
                                {
                                    loadedEllipseAnnotation.Comments.Add(SaveComments(comment));
                                }
                            }

                        }

                    }
                }
            }
            else if (annotation is LineAnnotation line)
            {
                // Holds x1, y1, x2, y2 as integers in PDF page space, ready for LinePoints.
                int[] lines = new int[4];
                // Only the first four values of line.Points are read: start x, start y, end x, end
                // y.
                var points = new float[] { line.Points[0], line.Points[1], line.Points[2], line.Points[3] };
                var startPoint = new Point(points[0], points[1]);
                var endPoint = new Point(points[2], points[3]);

                // Each endpoint is un-rotated on its own rather than as a box, so the line's
                // direction survives page rotation.
                startPoint = ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, startPoint.X, startPoint.Y);
                endPoint = ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, endPoint.X, endPoint.Y);
                // The coordinates are truncated to whole units before the Y flip, and LinePoints
                // takes an int array.
                points[0] = (int)startPoint.X;
                points[1] = (int)startPoint.Y;
                points[2] = (int)endPoint.X;
                points[3] = (int)endPoint.Y;
                lines[0] = (int)points[0];
                // Y is flipped against the page height. For example, with a height of 792 and a
                // view y of 100, the stored value is 692.
                lines[1] = (int)(loadedPage.Size.Height - points[1]);
                lines[2] = (int)points[2];
                lines[3] = (int)(loadedPage.Size.Height - points[3]);

                // A loaded line receives the new points and width. Its end style is left as stored
                // in the file.
                if (pdfAnnotation is PdfLoadedLineAnnotation loadedLine)
                {
                    loadedLine.LinePoints = lines;
                    loadedLine.LineBorder.BorderLineWidth = (int)line.BorderWidth;
                    loadedLine.Border.Width = (int)line.BorderWidth;
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        loadedLine.Flatten = true;

                    ClearAllComments(loadedLine.Comments);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        loadedLine.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        loadedLine.Text = annotation.Text;

                    loadedLine.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            loadedLine.Comments.Add(SaveComments(comment));
                        }
                    }
                }
                else if (pdfAnnotation == null || pdfAnnotation is PdfLineAnnotation)
                {
                    // Covers a first save, when a line is built, and a later save, when the object
                    // built earlier is still a PdfLineAnnotation rather than a loaded one.
                    PdfLineAnnotation temp = null;
                    if (pdfAnnotation == null)
                    {
                        temp = new PdfLineAnnotation(r);

                        if (!string.IsNullOrEmpty(annotation.Author))
                            temp.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            temp.Text = annotation.Text;

                        temp.ModifiedDate = annotation.ModifiedDate;

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp.Comments.Add(SaveComments(comment));
                            }
                        }

                        pdfAnnotation = temp;
                    }
                    else
                        temp = pdfAnnotation as PdfLineAnnotation;

                    // Shared by both the newly built line and the reused one. Only
                    // LineEndingStyle.Open maps to an open arrow; every other viewer style writes
                    // no ending.
                    if (temp != null)
                    {
                        temp.lineBorder.BorderWidth = (int)line.BorderWidth;
                        temp.LinePoints = lines;
                        temp.EndLineStyle = line.LineEndingStyle == LineEndingStyle.Open ? PdfLineEndingStyle.OpenArrow : PdfLineEndingStyle.None;
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                            temp.Flatten = true;
                    }
                }
            }
            else if (annotation is PolylineAnnotation polylineAnnotation)
            {
                // Polylines are stored as a flat x,y integer array, so n points need 2n entries.
                List<MauiPoint> points = polylineAnnotation.Points;
                int[] annotationPoints = new int[points.Count * 2];
                for (int i = 0; i < points.Count; i++)
                {
                    // The point is built as a double-based Point for ReverseRotation, then cast
                    // back to PointF.
                    var startPoint = (MauiPoint)new Point(points[i].X, points[i].Y);
                    startPoint = (MauiPoint)ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, startPoint.X, startPoint.Y);
                    var index = i * 2;
                    annotationPoints[index] = (int)startPoint.X;
                    // Both the height and the y value are truncated before subtracting. For
                    // example, a height of 792.0 and a y of 100.6 give 792 - 100 = 692.
                    annotationPoints[index + 1] = (int)loadedPage.Size.Height - (int)startPoint.Y;
                }

                // For a loaded polyline, BorderWidth is assigned without an int cast, unlike the
                // other shapes.
                if (pdfAnnotation is PdfLoadedPolyLineAnnotation loadedPolyline)
                {
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        loadedPolyline.Flatten = true;

                    loadedPolyline.PolylinePoints = annotationPoints;
                    loadedPolyline.Border.Width = polylineAnnotation.BorderWidth;
                    loadedPolyline.LineBorder.BorderLineWidth = polylineAnnotation.BorderWidth;

                    ClearAllComments(loadedPolyline.Comments);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        loadedPolyline.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        loadedPolyline.Text = annotation.Text;

                    loadedPolyline.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            loadedPolyline.Comments.Add(SaveComments(comment));
                        }
                    }
                }
                else if (pdfAnnotation == null || pdfAnnotation is PdfPolyLineAnnotation)
                {
                    // The empty string is the annotation text passed to the constructor. Author
                    // and Text are applied afterwards when present.
                    PdfPolyLineAnnotation temp = null;
                    if (pdfAnnotation == null)
                    {
                        temp = new PdfPolyLineAnnotation(annotationPoints, "");

                        if (!string.IsNullOrEmpty(annotation.Author))
                            temp.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            temp.Text = annotation.Text;

                        temp.ModifiedDate = annotation.ModifiedDate;

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp.Comments.Add(SaveComments(comment));
                            }
                        }

                        pdfAnnotation = temp;
                    }
                    else
                        temp = pdfAnnotation as PdfPolyLineAnnotation;

                    // Flattening, width and points are applied to both a just-built polyline and
                    // one reused from an earlier save.
                    if (temp != null)
                    {
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                            temp.Flatten = true;
                        temp.Border.BorderLineWidth = polylineAnnotation.BorderWidth;
                        temp.Border.BorderWidth = (int)polylineAnnotation.BorderWidth;
                        temp.PolylinePoints = annotationPoints;
                    }
                }
            }
            else if (annotation is PolygonAnnotation polygonAnnotation)
            {
                // Polygon vertices are converted exactly like polyline points: un-rotated,
                // truncated, then flipped against the page height.
                List<MauiPoint> points = polygonAnnotation.Points;
                int[] annotationPoints = new int[points.Count * 2];
                for (int i = 0; i < points.Count; i++)
                {
                    var startPoint = (MauiPoint)new Point(points[i].X, points[i].Y);
                    startPoint = (MauiPoint)ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, startPoint.X, startPoint.Y);
                    var index = i * 2;
                    annotationPoints[index] = (int)startPoint.X;
                    annotationPoints[index + 1] = (int)loadedPage.Size.Height - (int)startPoint.Y;
                }

                if (pdfAnnotation is PdfLoadedPolygonAnnotation loadedPolygon)
                {
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        loadedPolygon.Flatten = true;

                    loadedPolygon.PolygonPoints = annotationPoints;
                    // The loaded polygon's LineBorder is copied out, both widths are set, and it
                    // is assigned back through the property.
                    LineBorder border = loadedPolygon.Border;
                    border.BorderWidth = (int)polygonAnnotation.BorderWidth;
                    border.BorderLineWidth = (int)polygonAnnotation.BorderWidth;
                    loadedPolygon.Border = border;
                    ClearAllComments(loadedPolygon.Comments);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        loadedPolygon.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        loadedPolygon.Text = annotation.Text;

                    loadedPolygon.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            loadedPolygon.Comments.Add(SaveComments(comment));
                        }
                    }
                }
                else if (pdfAnnotation == null || pdfAnnotation is PdfPolygonAnnotation)
                {
                    PdfPolygonAnnotation temp = null;
                    if (pdfAnnotation == null)
                    {
                        temp = new PdfPolygonAnnotation(annotationPoints, "");

                        if (!string.IsNullOrEmpty(annotation.Author))
                            temp.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            temp.Text = annotation.Text;

                        temp.ModifiedDate = annotation.ModifiedDate;

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp.Comments.Add(SaveComments(comment));
                            }
                        }

                        // For a polygon, the flatten choice is made inside the creation block.
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                            temp.Flatten = true;

                        pdfAnnotation = temp;
                    }
                    else
                        temp = pdfAnnotation as PdfPolygonAnnotation;

                    // Width, vertices and a border effect are applied to both a new polygon and
                    // one reused from an earlier save. The effect gets the same style cast and the
                    // fixed intensity of 2 used for rectangles.
                    if (temp != null)
                    {
                        temp.Border.BorderLineWidth = polygonAnnotation.BorderWidth;
                        temp.Border.BorderWidth = (int)polygonAnnotation.BorderWidth;
                        temp.PolygonPoints = annotationPoints;
                        PdfBorderEffect effect = temp.BorderEffect;
                        effect.Style = (PdfBorderEffectStyle)polygonAnnotation.BorderStyle;
                        effect.Intensity = 2f;
                        temp.BorderEffect = effect;
                    }
                }
            }
            else if (annotation is InkAnnotation inkAnnotation)
            {
                // Ink is converted in two passes. The first un-rotates every x,y pair of each
                // stroke, and the second flips Y. Each stroke list must hold an even count,
                // because path[i + 1] is read for every i.
                List<List<float>> inkPathPoints = new List<List<float>>();
                List<List<float>> points = new List<List<float>>();
                foreach (var path in inkAnnotation.PointsCollection)
                {
                    List<float> newPointCoordinates = new List<float>();
                    for (int i = 0; i < path.Count; i += 2)
                    {
                        var startPoint = new Point(path[i], path[i + 1]);
                        startPoint = ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, startPoint.X, startPoint.Y);
                        newPointCoordinates.Add((float)startPoint.X);
                        newPointCoordinates.Add((float)startPoint.Y);
                    }

                    points.Add(newPointCoordinates);
                }

                foreach (var singlePath in points)
                {
                    List<float> updatedPath = new List<float>();
                    for (int j = 0; j < singlePath.Count; j += 2)
                    {
                        updatedPath.Add(singlePath[j]);
                        // The Y flip here stays in float, so ink keeps fractional positions that
                        // lines and polygons lose.
                        updatedPath.Add(loadedPage.Size.Height - singlePath[j + 1]);
                    }

                    inkPathPoints.Add(updatedPath);
                }

                // A loaded ink annotation gets its whole stroke collection replaced, and the same
                // width is written to all three border properties.
                if (pdfAnnotation is PdfLoadedInkAnnotation inkAnnot)
                {
                    inkAnnot.InkPointsCollection = inkPathPoints;
                    inkAnnot.Border.Width = (int)inkAnnotation.BorderWidth;
                    inkAnnot.BorderLineWidth = (int)inkAnnotation.BorderWidth;
                    inkAnnot.BorderWidth = (int)inkAnnotation.BorderWidth;
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden && inkAnnot != null)
                        inkAnnot.Flatten = true;
               
                    if (inkAnnot != null)
                        ClearAllComments(inkAnnot.Comments);

                    if (inkAnnot != null)
                    {
                        if (!string.IsNullOrEmpty(annotation.Author))
                            inkAnnot.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            inkAnnot.Text = annotation.Text;

                        inkAnnot.ModifiedDate = annotation.ModifiedDate;
                    }

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            inkAnnot?.Comments.Add(SaveComments(comment));
                        }
                    }
                }
                else if (pdfAnnotation == null || pdfAnnotation is PdfInkAnnotation)
                {
                    // A new ink annotation is built without bounds, which are set from the
                    // un-rotated rectangle at the end of this block.
                    PdfInkAnnotation temp = null;
                    if (pdfAnnotation == null)
                    {
                        temp = new PdfInkAnnotation();

                        if (!string.IsNullOrEmpty(annotation.Author))
                            temp.Author = annotation.Author;

                        if (!string.IsNullOrEmpty(annotation.Text))
                            temp.Text = annotation.Text;

                        temp.ModifiedDate = annotation.ModifiedDate;

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp.Comments.Add(SaveComments(comment));
                            }
                        }

                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                            temp.Flatten = true;

                        temp.Bounds = r;

                        pdfAnnotation = temp;
                    }
                    else
                        temp = pdfAnnotation as PdfInkAnnotation;

                    // Applied to both a freshly built ink annotation and one reused from an
                    // earlier save.
                    if (temp != null)
                    {
                        temp.InkPointsCollection = inkPathPoints;
                        temp.Border.Width = (int)inkAnnotation.BorderWidth;
                        temp.BorderLineWidth = (int)inkAnnotation.BorderWidth;
                        temp.BorderWidth = (int)inkAnnotation.BorderWidth;
                        // A signature drawn as ink is marked with an IsSignature entry in its
                        // dictionary. Unless it belongs to a form field, it is flattened even when
                        // neither FlattenOnSave nor printing asks for it. The Hidden check after
                        // that clears flattening again.
                        if (inkAnnotation.IsSignature)
                        {
                            temp.Dictionary.SetBoolean("IsSignature", true);
                            if (!inkAnnotation.IsFormFieldSignature)
                            pdfAnnotation.Flatten = true;
                            if (inkAnnotation.Hidden)
                                pdfAnnotation.Flatten = false;

                        }
                    }
                }
            }

            else if (annotation is StampAnnotation rubberStampAnnotation)
            {
                // A stamp's bounds take the un-rotated origin, but keep the viewer's width and
                // height instead of the rotated rectangle's size.
                if (pdfAnnotation == null)
                {
                    RectangleF bounds = new RectangleF(r.X, r.Y, annotation.BoundingBox.Width, annotation.BoundingBox.Height);
                    // Page rotation is mapped to the matching stamp rotation. Any other value
                    // leaves 0.
                    PdfAnnotationRotateAngle angle = PdfAnnotationRotateAngle.RotateAngle0;
                    if (loadedPage.Rotation == PdfPageRotateAngle.RotateAngle90)
                        angle = PdfAnnotationRotateAngle.RotateAngle90;
                    else if (loadedPage.Rotation == PdfPageRotateAngle.RotateAngle180)
                        angle = PdfAnnotationRotateAngle.RotateAngle180;
                    else if (loadedPage.Rotation == PdfPageRotateAngle.RotateAngle270)
                        angle = PdfAnnotationRotateAngle.RotateAngle270;

                    // For a custom stamp, the image from Stream is drawn into the normal
                    // appearance, filling the box from its own origin. Without a stream, the stamp
                    // gets no image.
                    if (rubberStampAnnotation.IsCustomStamp)
                    {
                        PdfRubberStampAnnotation temp = new PdfRubberStampAnnotation(bounds);                        
                        if (rubberStampAnnotation.Stream != null)
                        {
                            Stream stream = rubberStampAnnotation.Stream;
                            PdfBitmap img = new PdfBitmap(stream);
                            temp.Rotate = angle;
                            temp.Appearance.Normal.Graphics.DrawImage(img, new RectangleF(0, 0, annotation.BoundingBox.Width, annotation.BoundingBox.Height));
                        }
                        pdfAnnotation = temp;
                        // Because && binds tighter than ||, this reads as FlattenOnSave ||
                        // (isPrinting && temp != null). Inside the block, a hidden stamp is set
                        // not to flatten.
                        if (annotation.FlattenOnSave || isPrinting && temp != null)
                        {
                            if (annotation.Hidden)
                                temp.Flatten = false;
                            else
                                temp.Flatten = true;
                        }
                        if (temp != null)
                        {
                            if (!string.IsNullOrEmpty(annotation.Author))
                                temp.Author = annotation.Author;

                            if (!string.IsNullOrEmpty(annotation.Text))
                                temp.Text = annotation.Text;

                            temp.ModifiedDate = annotation.ModifiedDate;
                        }
                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp?.Comments.Add(SaveComments(comment));
                            }
                        }
                        pdfAnnotation = temp;
                        // Signature stamps follow the same rule as ink signatures: they are
                        // marked, flattened unless they belong to a form field, and not flattened
                        // when hidden.
                        if (rubberStampAnnotation.IsSignature)
                        {
                            temp?.Dictionary?.SetBoolean("IsSignature", true);
                            if (pdfAnnotation != null)
                            {
                                if (!rubberStampAnnotation.IsFormFieldSignature)
                                {
                                    pdfAnnotation.Flatten = true;
                                }
                                if (rubberStampAnnotation.Hidden)
                                    pdfAnnotation.Flatten = false;
                            }
                        }
                    }
                    else
                    {
                        // A standard stamp takes its icon by casting StampType directly to the PDF
                        // icon enum. Name, Author and Subject still come from the shared tail.
                        var temp = new PdfRubberStampAnnotation(bounds);
                        temp.Icon = (PdfRubberStampAnnotationIcon)rubberStampAnnotation.StampType;
                        temp.Rotate = angle;
                        if (annotation.FlattenOnSave || isPrinting && temp != null)
                        {
                            if (annotation.Hidden)
                                temp.Flatten = false;
                            else
                                temp.Flatten = true;
                        }

                        pdfAnnotation = temp;

                    }

                }
                else
                {
                    // This object was built by an earlier save during this session, so it can be
                    // redrawn in place with the current image.
                    if (pdfAnnotation is PdfRubberStampAnnotation temp)
                    {
                        if (rubberStampAnnotation.IsCustomStamp)
                        {
                            if (rubberStampAnnotation.Stream != null)
                            {
                                Stream stream = rubberStampAnnotation.Stream;
                                PdfBitmap img = new PdfBitmap(stream);
                                // Here the rotation is cast straight from the page rotation enum
                                // rather than mapped case by case as in the creation path.
                                temp.Rotate = (PdfAnnotationRotateAngle)loadedPage.Rotation;
                                temp.Appearance.Normal.Graphics.DrawImage(img, new RectangleF(0, 0, annotation.BoundingBox.Width, annotation.BoundingBox.Height));
                            }
                        }
                        // A hidden stamp is not flattened, whether it is being saved or printed.
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden && temp != null)
                            temp.Flatten = true;
                        if (temp!= null)
                            ClearAllComments(temp?.Comments);

                        if (temp != null)
                        {
                            if (!string.IsNullOrEmpty(annotation.Author))
                                temp.Author = annotation.Author;

                            if (!string.IsNullOrEmpty(annotation.Text))
                                temp.Text = annotation.Text;

                            temp.ModifiedDate = annotation.ModifiedDate;
                        }
                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp?.Comments.Add(SaveComments(comment));
                            }
                        }
                    }
                    else
                    {
                        // A loaded stamp is rebuilt only when its custom view changed and an image
                        // stream is available. Otherwise it passes to the shared tail unchanged.
                        if (pdfAnnotation is PdfLoadedRubberStampAnnotation loadedRubberStampAnnotation)
                        {
                            if(rubberStampAnnotation.IsCustomStampViewChanged)
                            {
                                if (rubberStampAnnotation.IsCustomStamp)
                                {
                                    if (rubberStampAnnotation.Stream != null)
                                    {
                                        Stream stream = rubberStampAnnotation.Stream;
                                        // The stream is rewound before building the bitmap, so one
                                        // already read by an earlier save is read again from its
                                        // start.
                                        if (stream.CanSeek)
                                            stream.Position = 0;

                                        PdfBitmap img = new PdfBitmap(stream);

                                        // The difference between the page rotation and the
                                        // annotation rotation is brought into 0..359. C# % keeps
                                        // the sign of its left operand, hence the + 360 and second
                                        // %. For example, 90 - 180 = -90 gives (-90 + 360) % 360 =
                                        // 270.
                                        int normalized = ((rubberStampAnnotation.LoadedPageRotation - rubberStampAnnotation.AnnotationRotation) % 360 + 360) % 360;
                                        var rect1 = new RectangleF(r.X, r.Y, (float)annotation.BoundingBox.Width, (float)annotation.BoundingBox.Height);
                                        // On a quarter turn, width and height are swapped so that
                                        // the image fills the stamp as it is laid out on the page.
                                        if (normalized == 90 || normalized == 270)
                                        {
                                            rect1 = new RectangleF(r.X, r.Y, (float)annotation.BoundingBox.Height, (float)annotation.BoundingBox.Width);
                                        }
                                        // A new stamp is built, rather than the loaded one being
                                        // edited, so that its appearance contains only the new
                                        // image.
                                        PdfRubberStampAnnotation newStamp = new PdfRubberStampAnnotation(rect1);
                                        newStamp.Appearance.Normal.Graphics.DrawImage(img, new RectangleF(0, 0, (float)rect1.Width, (float)rect1.Height));
                                        if (!string.IsNullOrEmpty(annotation.Author))
                                            newStamp.Author = annotation.Author;

                                        if (!string.IsNullOrEmpty(annotation.Text))
                                            newStamp.Text = annotation.Text;

                                        newStamp.ModifiedDate = annotation.ModifiedDate;

                                        if (annotation.Comments?.Count > 0)
                                        {
                                            foreach (var comment in annotation.Comments)
                                                newStamp.Comments.Add(SaveComments(comment));
                                        }

                                        // This reads as FlattenOnSave || (isPrinting && !Hidden).
                                        // The next check turns flattening off for any hidden
                                        // stamp.
                                        if ((annotation.FlattenOnSave || isPrinting && !annotation.Hidden))
                                            newStamp.Flatten = true;
                                        if (annotation.Hidden)
                                            newStamp.Flatten = false;
                                        // The index is taken before removal, and the new stamp
                                        // goes into the same slot, so the annotation order on the
                                        // page is kept.
                                        int index = loadedPage.Annotations.IndexOf(pdfAnnotation);
                                        loadedPage.Annotations.Remove(pdfAnnotation);
                                        loadedPage.Annotations.Insert(index, newStamp);
                                        hasChanges = true;
                                        pdfAnnotation = newStamp;
                                    }
                                    
                                }
                            }
                            
                        }
                    }
                        
                }
            }

            else if (annotation is HighlightAnnotation
                  || annotation is StrikeOutAnnotation
                  || annotation is UnderlineAnnotation
                  || annotation is SquigglyAnnotation)
            {
                // Highlight, strike-out, underline and squiggly share one PDF type and differ only
                // by TextMarkupAnnotationType. Highlight is the default.
                List<MauiRectF> markupBounds = new List<MauiRectF>();
                PdfTextMarkupAnnotationType type = PdfTextMarkupAnnotationType.Highlight;

                if (annotation is HighlightAnnotation highlightAnnotation)
                {
                    markupBounds = highlightAnnotation.TextBoundsCollection;
                    type = PdfTextMarkupAnnotationType.Highlight;
                }
                else if (annotation is StrikeOutAnnotation strikeOutAnnotation)
                {
                    markupBounds = strikeOutAnnotation.TextBoundsCollection;
                    type = PdfTextMarkupAnnotationType.StrikeOut;
                }
                else if (annotation is UnderlineAnnotation underlineAnnotation)
                {
                    markupBounds = underlineAnnotation.TextBoundsCollection;
                    type = PdfTextMarkupAnnotationType.Underline;
                }
                else if (annotation is SquigglyAnnotation squigglyAnnotation)
                {
                    markupBounds = squigglyAnnotation.TextBoundsCollection;
                    type = PdfTextMarkupAnnotationType.Squiggly;
                }

                if (pdfAnnotation == null)
                {
                    // A new markup has no bounds of its own. Its area comes from BoundsCollection,
                    // one rectangle per run of text.
                    var temp = new PdfTextMarkupAnnotation();

                    if (!string.IsNullOrEmpty(annotation.Author))
                        temp.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        temp.Text = annotation.Text;

                    temp.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            temp.Comments.Add(SaveComments(comment));
                        }
                    }
                    // Each text rectangle is un-rotated in the same way as the bounding box. No Y
                    // flip is applied to these rectangles.
                    List<RectangleF> bounds = new List<RectangleF>();
                    foreach (var bound in markupBounds)
                    {
                        var startPoint = new Point(bound.X, bound.Y);
                        var markupRect = new MauiRectF((float)startPoint.X, (float)startPoint.Y, bound.Width, bound.Height);
                        var rect1 = ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, markupRect);
                        bounds.Add(new RectangleF((float)rect1.X, (float)rect1.Y, (float)rect1.Width, (float)rect1.Height));
                    }
                    temp.BoundsCollection = bounds;
                    temp.TextMarkupAnnotationType = type;
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden && temp != null)
                        temp.Flatten = true;
                    pdfAnnotation = temp;
                }
                else
                {
                    // A loaded markup gets new rectangles, flattening and comments. Its markup
                    // type is left as stored.
                    if (pdfAnnotation is PdfLoadedTextMarkupAnnotation temp)
                    {
                        List<RectangleF> bounds = new List<RectangleF>();
                        foreach (var bound in markupBounds)
                        {
                            var startPoint = new Point(bound.X, bound.Y);
                            var markupRect = new MauiRectF((float)startPoint.X, (float)startPoint.Y, bound.Width, bound.Height);
                            var rect1 = ConversionUtil.ReverseRotation(loadedPage.Size.Width, loadedPage.Size.Height, loadedPage.Rotation, markupRect);
                            bounds.Add(new RectangleF((float)rect1.X, (float)rect1.Y, (float)rect1.Width, (float)rect1.Height));
                        }

                        temp.BoundsCollection = bounds;
                        if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden && temp != null)
                            temp.Flatten = true;                     
                        if (temp != null)
                            ClearAllComments(temp.Comments);

                        if (temp != null)
                        {
                            if (!string.IsNullOrEmpty(annotation.Author))
                                temp.Author = annotation.Author;

                            if (!string.IsNullOrEmpty(annotation.Text))
                                temp.Text = annotation.Text;

                            temp.ModifiedDate = annotation.ModifiedDate;
                        }

                        if (annotation.Comments?.Count > 0)
                        {
                            foreach (var comment in annotation.Comments)
                            {
                                temp?.Comments.Add(SaveComments(comment));
                            }
                        }
                    }
                }
            }
            else if (annotation is StickyNoteAnnotation stickyNoteAnnotation)
            {
                // Only a new sticky note is built here. A loaded one arrives as a
                // PdfLoadedPopupAnnotation and is updated in the shared tail.
                if (pdfAnnotation == null)
                {
                    var popup = new PdfPopupAnnotation(r)
                    {
                        Icon = (PdfPopupIcon)stickyNoteAnnotation.Icon,
                    };

                    if (!string.IsNullOrEmpty(annotation.Author))
                        popup.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        popup.Text = annotation.Text;

                    popup.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            popup.Comments.Add(SaveComments(comment));
                        }
                    }

                    // The stored date string is parsed with the current culture's short date and
                    // short time patterns joined by a space. ParseExact throws a FormatException
                    // if the string does not match that format. The parsed value replaces the
                    // ModifiedDate set above.
                    var culture = CultureInfo.CurrentCulture;
                    string format = culture.DateTimeFormat.ShortDatePattern + ' ' + culture.DateTimeFormat.ShortTimePattern;
                    popup.ModifiedDate = DateTime.ParseExact(stickyNoteAnnotation.DateTime, format, culture);
                    // A flattened sticky note is drawn with the Comment icon, whichever icon the
                    // viewer chose.
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                    {
                        popup.Icon = PdfPopupIcon.Comment;
                        popup.Flatten = true;
                    }

                    pdfAnnotation = popup;
                }
            }
            else if (annotation is FreeTextAnnotation freeTextAnnotation)
            {
                // Only a new free-text annotation is built here. A loaded one is updated in the
                // shared tail, depending on whether it was edited in the viewer.
                if (pdfAnnotation == null)
                {
                    var freeText = new PdfFreeTextAnnotation(r);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        freeText.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        freeText.Text = annotation.Text;

                    freeText.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            freeText.Comments.Add(SaveComments(comment));
                        }
                    }

                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        freeText.Flatten = true;
                    freeText.Border.Width = freeTextAnnotation.BorderWidth;
                    // MarkupText receives the typed text, separately from the Text property set
                    // above.
                    freeText.MarkupText = freeTextAnnotation.Text;
                    pdfAnnotation = freeText;
                }
            }

            // Shared tail for every branch that produced an object. A stamp or sticky note that
            // had nothing to update arrives here unchanged.
            if (pdfAnnotation != null)
            {
                // Objects of type PdfRubberStampAnnotation keep the bounds worked out for them
                // above. All others are moved to the un-rotated rectangle, unless their current
                // bounds are empty.
                if (!(pdfAnnotation is PdfRubberStampAnnotation) && pdfAnnotation.Bounds != RectangleF.Empty)
                    pdfAnnotation.Bounds = r;
                if (!string.IsNullOrEmpty(annotation.Name))
                    pdfAnnotation.Name = annotation.Name;
                if (!string.IsNullOrEmpty(annotation.Author))
                    pdfAnnotation.Author = annotation.Author;
                if (!string.IsNullOrEmpty(annotation.Subject))
                    pdfAnnotation.Subject = annotation.Subject;
                // Stored under the CustomData key by SetValues, so that the value travels with the
                // annotation in the file.
                pdfAnnotation.SetValues("CustomData", annotation.CustomData);
                // Color channels in the 0..1 range are scaled to bytes and truncated. For example,
                // 0.5 * 255 = 127.5 becomes 127.
                byte colorA = (byte)(annotation.Color.Alpha * 255);
                byte colorR = (byte)(annotation.Color.Red * 255);
                byte colorG = (byte)(annotation.Color.Green * 255);
                byte colorB = (byte)(annotation.Color.Blue * 255);
                // Only free text has a border color. Other types keep 0 in all four channels,
                // which are read only in the free-text branches.
                byte borderColorA = 0;
                byte borderColorR = 0;
                byte borderColorG = 0;
                byte borderColorB = 0;
                if (annotation is FreeTextAnnotation fileText)
                {
                    // The text is overwritten only when the user edited it in the viewer.
                    if (fileText.IsEditedFromAppearance)
                        pdfAnnotation.Text = fileText.Text;
                    borderColorA = (byte)(fileText.BorderColor.Alpha * 255);
                    borderColorR = (byte)(fileText.BorderColor.Red * 255);
                    borderColorG = (byte)(fileText.BorderColor.Green * 255);
                    borderColorB = (byte)(fileText.BorderColor.Blue * 255);
                }
                // The stroke color is skipped only for a loaded free-text annotation that was not
                // edited in the viewer, so that its stored look is kept.
                if (!(pdfAnnotation is PdfLoadedFreeTextAnnotation) || !(annotation is FreeTextAnnotation loadedFreeText) || loadedFreeText.IsEditedFromAppearance)
                    pdfAnnotation.Color = new PdfColor(colorA, colorR, colorG, colorB);

                // For a newly built markup annotation, the markup color follows the stroke color
                // just set.
                if (pdfAnnotation is PdfTextMarkupAnnotation tempTextMarkupAnnotation)
                {
                    tempTextMarkupAnnotation.TextMarkupColor = pdfAnnotation.Color;
                }
                // A loaded popup is treated as a sticky note. The direct cast throws if any other
                // annotation type arrives with a loaded popup.
                if (pdfAnnotation is PdfLoadedPopupAnnotation measure)
                {
                    var stickyNote = (StickyNoteAnnotation)annotation;
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        measure.Flatten = true;
                    measure.Text = stickyNote.Text;
                    measure.Icon = (PdfPopupIcon)stickyNote.Icon;
                    ClearAllComments(measure.Comments);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        measure.Author = annotation.Author;

                    // The Text property is assigned again only when non-empty, which here repeats
                    // the value just copied from the sticky note.
                    if (!string.IsNullOrEmpty(annotation.Text))
                        measure.Text = annotation.Text;

                    measure.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            measure.Comments.Add(SaveComments(comment));
                        }
                    }

                    pdfAnnotation = measure;
                }

                // The same four variables are reused for the fill color. From here on, colorA
                // holds the fill alpha, which the transparency test below reads.
                colorA = (byte)(annotation.FillColor.Alpha * 255);
                colorR = (byte)(annotation.FillColor.Red * 255);
                colorG = (byte)(annotation.FillColor.Green * 255);
                colorB = (byte)(annotation.FillColor.Blue * 255);
                // The same rule as for the stroke color: an unedited loaded free-text annotation
                // keeps its stored fill.
                if (!(pdfAnnotation is PdfLoadedFreeTextAnnotation) || !(annotation is FreeTextAnnotation editedFreeText) || editedFreeText.IsEditedFromAppearance)
                    pdfAnnotation.InnerColor = new PdfColor(colorA, colorR, colorG, colorB);

                // A new free-text annotation is set in Helvetica at the viewer font size and
                // rotated with the page. A fill alpha of 0 gives a transparent background; any
                // other alpha uses the inner color as the box color.
                if (pdfAnnotation is PdfFreeTextAnnotation free)
                {
                    free.BorderColor = new PdfColor(borderColorA, borderColorR, borderColorG, borderColorB);

                    FreeTextAnnotation freeTextAnnotation = (FreeTextAnnotation)annotation;
                    free.Font = new PdfStandardFont(PdfFontFamily.Helvetica, (float)freeTextAnnotation.FontSize);
                    free.Rotate = (PdfAnnotationRotateAngle)loadedPage.Rotation;
                    free.TextMarkupColor = pdfAnnotation.Color;
                    if (colorA == 0)
                        free.Color = new PdfColor(Syncfusion.Drawing.Color.Transparent);
                    else
                        free.Color = pdfAnnotation.InnerColor;
                }

                else if (pdfAnnotation is PdfLoadedFreeTextAnnotation freeTexts && annotation is FreeTextAnnotation freeTextAnnotations && freeTextAnnotations.IsEditedFromAppearance)
                {
                    // A loaded free-text annotation edited in the viewer is fully restyled: font,
                    // border, colors and comments are rewritten from the viewer state.
                    var freeText = (FreeTextAnnotation)annotation;

                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        freeTexts.Flatten = true;

                    freeTexts.Font = new PdfStandardFont(PdfFontFamily.Helvetica, (float)freeText.FontSize);
                    freeTexts.Border.Width = freeText.BorderWidth;

                    freeTexts.TextMarkupColor = pdfAnnotation.Color;
                    freeTexts.Color = pdfAnnotation.InnerColor;
                    freeTexts.BorderColor = new PdfColor(borderColorA, borderColorR, borderColorG, borderColorB);


                    ClearAllComments(freeTexts.Comments);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        freeTexts.Author = annotation.Author;

                    if (!string.IsNullOrEmpty(annotation.Text))
                        freeTexts.Text = annotation.Text;

                    freeTexts.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            freeTexts.Comments.Add(SaveComments(comment));
                        }
                    }
                }

                // Opacity is written only when it lies in 0..1. Any other value leaves the PDF
                // object's current opacity.
                if (annotation.Opacity >= 0f && annotation.Opacity <= 1f)
                {
                    pdfAnnotation.Opacity = annotation.Opacity;
                }

                // Flags are set after all properties so that the lock, hidden or print state
                // reflects the final settings.
                SetAnnotationFlag(pdfAnnotation, annotation, settings);

                // Only newly built objects are added. Loaded ones are already on the page, and a
                // replaced stamp was inserted at its old index above.
                if (!(pdfAnnotation is PdfLoadedAnnotation) && !(pdfAnnotation is PdfRubberStampAnnotation && hasChanges))
                    loadedPage.Annotations.Add(pdfAnnotation);
                    
                // A loaded stamp that was not rebuilt is still flattened on save or print unless
                // it is hidden.
                if (pdfAnnotation is PdfLoadedRubberStampAnnotation loadedRubberStamp && (annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                    loadedRubberStamp.Flatten = true;
                // By default, no new appearance is generated for loaded stamps, popups or text
                // markups, so their stored or library-made look stays as it is.
                bool needsAppearance = !(pdfAnnotation is PdfLoadedRubberStampAnnotation)
                  && !(pdfAnnotation is PdfPopupAnnotation)
                    && !(pdfAnnotation is PdfTextMarkupAnnotation)
                    && !(pdfAnnotation is PdfLoadedTextMarkupAnnotation);

                // A popup that is being flattened does need a drawn appearance, so it gets the
                // Comment icon and is included.
                if (pdfAnnotation is PdfPopupAnnotation popup1 && (annotation.FlattenOnSave || isPrinting))
                {
                    popup1.Icon = PdfPopupIcon.Comment;
                    needsAppearance = true;
                }

               // A loaded markup is redrawn only when it will be flattened into the page.
               if (pdfAnnotation is PdfLoadedTextMarkupAnnotation)
                {
                    if (annotation.FlattenOnSave || isPrinting)
                    {
                        needsAppearance = true;
                    }
                }

                // A loaded free-text annotation not edited through its appearance keeps the
                // appearance dictionary held by the viewer under AP. Its comments, author and date
                // are refreshed, and it is not given a newly generated appearance.
                if (annotation is FreeTextAnnotation t && pdfAnnotation is PdfLoadedFreeTextAnnotation text && !t.IsEditedFromAppearance && t.loadedAnnotation != null)
                {
                    ClearAllComments(text.Comments);

                    if (!string.IsNullOrEmpty(annotation.Author))
                        text.Author = annotation.Author;

                    text.ModifiedDate = annotation.ModifiedDate;

                    if (annotation.Comments?.Count > 0)
                    {
                        foreach (var comment in annotation.Comments)
                        {
                            text.Comments.Add(SaveComments(comment));
                        }
                    }
                    // The stored appearance is written back only when one was kept. Otherwise the
                    // existing AP entry stays.
                    if (t.pdfDictionary != null)
                        text.Dictionary["AP"] = t.pdfDictionary as IPdfPrimitive;
                    // Flags are applied again after the appearance dictionary has been replaced.
                    SetAnnotationFlag(pdfAnnotation, annotation, settings);
                    // Flattening is set explicitly in both directions, so an earlier flattened
                    // save does not carry over once the annotation is hidden.
                    if ((annotation.FlattenOnSave || isPrinting) && !annotation.Hidden)
                        text.Flatten = true;
                    else
                        text.Flatten = false;
                }
                else if (needsAppearance)
                    pdfAnnotation.SetAppearance(true);
            }

            return pdfAnnotation;
        }

        /// <summary>
        /// Checks are made in a fixed order. A non-editable annotation is locked and printable even
        /// when hidden; otherwise a hidden one gets only Hidden, and a visible one gets Print. A
        /// null settings object skips the lock check. Sticky notes also get NoRotate and NoZoom, so
        /// their icon keeps its size and direction when the page is zoomed or rotated.
        /// </summary>
        private static void SetAnnotationFlag(PdfAnnotation pdfAnnotation, Annotation annotation, AnnotationSettings settings)
        {
            if (annotation is StickyNoteAnnotation)
            {
                if (settings != null && !settings.CanEdit(annotation))
                    pdfAnnotation.AnnotationFlags = PdfAnnotationFlags.Locked | PdfAnnotationFlags.NoRotate | PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.Print;
                else if (annotation.Hidden)
                    pdfAnnotation.AnnotationFlags = PdfAnnotationFlags.NoRotate | PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.Hidden;
                else
                    pdfAnnotation.AnnotationFlags = PdfAnnotationFlags.NoRotate | PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.Print;
            }
            else
            {
                if (settings != null && !settings.CanEdit(annotation))
                    pdfAnnotation.AnnotationFlags = PdfAnnotationFlags.Locked | PdfAnnotationFlags.Print;
                else if (annotation.Hidden)
                    pdfAnnotation.AnnotationFlags = PdfAnnotationFlags.Hidden;
                else
                    pdfAnnotation.AnnotationFlags = PdfAnnotationFlags.Print;
            }
        }

        /// <summary>
        /// Removes the first entry until the collection is empty. The loop ends only if each Remove
        /// lowers Count.
        /// </summary>
        private static void ClearAllComments(PdfLoadedPopupAnnotationCollection comments)
        {
            while (comments.Count > 0)
            {
                comments.Remove(comments[0]);
            }
        }

        /// <summary>
        /// Same as the overload above, for the comment collection of annotations built in memory
        /// rather than loaded.
        /// </summary>
        private static void ClearAllComments(PdfPopupAnnotationCollection comments)
        {
            while (comments.Count > 0)
            {
                comments.Remove(comments[0]);
            }
        }
    }
}
