// The desktop annotation toolbars in the second toolbar row: the annotations toolbar (text markup
// and shape drop-downs, free text, ink, eraser, sticky note, stamp, signature, colour, delete,
// close) and the editing toolbar of each annotation kind (colour, thickness, opacity, font size,
// delete, back), which opens the viewer's palettes under the tapped button.
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>The desktop toolbar from which an annotation kind is picked.</summary>
    internal class AnnotationsToolbarViewDesktop : Toolbar
    {
        private readonly SfPdfViewer pdfViewer;
        private View? pressedView;

        internal readonly string TextMarkupText = SfPdfViewerResources.GetLocalizedString("TextMarkup");
        internal readonly string ShapeText = SfPdfViewerResources.GetLocalizedString("Shapes");
        internal readonly string FreeTextText = SfPdfViewerResources.GetLocalizedString("FreeText");
        internal readonly string InkText = SfPdfViewerResources.GetLocalizedString("Ink");
        internal readonly string EraserText = SfPdfViewerResources.GetLocalizedString("Eraser");
        internal readonly string StickyNoteText = SfPdfViewerResources.GetLocalizedString("StickyNote");
        internal readonly string StampText = SfPdfViewerResources.GetLocalizedString("Stamp");
        internal readonly string SignatureText = SfPdfViewerResources.GetLocalizedString("Signature");
        internal readonly string ColorPickerText = SfPdfViewerResources.GetLocalizedString("Color");
        internal readonly string DeleteText = SfPdfViewerResources.GetLocalizedString("Delete");
        internal readonly string CloseText = "Close";

        internal AnnotationsToolbarViewDesktop(SfPdfViewer pdfViewer, string name)
        {
            this.pdfViewer = pdfViewer;
            Name = name;
            Items = new ToolbarItemCollection(this);
            AddItem(TextMarkupText, ToolbarMaterialFontName.TextMarkup, ToolbarItemAlignment.Center, v => TextMarkupButton = v);
            AddItem(ShapeText, ToolbarMaterialFontName.Shape, ToolbarItemAlignment.Center, v => ShapeButton = v);
            AddItem(FreeTextText, ToolbarMaterialFontName.FreeText, ToolbarItemAlignment.Center, v => FreeTextButton = v);
            AddItem(InkText, ToolbarMaterialFontName.Ink, ToolbarItemAlignment.Center, v => InkButton = v);
            AddItem(EraserText, ToolbarMaterialFontName.Eraser, ToolbarItemAlignment.Center, v => EraserButton = v);
            AddItem(StickyNoteText, ToolbarMaterialFontName.StickyNoteIcons, ToolbarItemAlignment.Center, v => StickyNoteButton = v);
            AddItem(StampText, ToolbarMaterialFontName.Stamp, ToolbarItemAlignment.Center, v => StampButton = v);
            AddItem(SignatureText, ToolbarMaterialFontName.Signature, ToolbarItemAlignment.Center, v => SignatureButton = v);
            AddItem("ColorPickerSeparator", "Separator", ToolbarItemAlignment.Center, v => v.IsVisible = false);
            AddItem(ColorPickerText, ToolbarMaterialFontName.StokeColor, ToolbarItemAlignment.Center, v => { ColorPickerButton = v; v.IsVisible = false; });
            AddItem(DeleteText, ToolbarMaterialFontName.Delete, ToolbarItemAlignment.Center, v => { DeleteButton = v; v.IsVisible = false; });
            AddItem(CloseText, ToolbarMaterialFontName.Close, ToolbarItemAlignment.End, _ => { });
            if (ScrollableToolbar is not null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = pdfViewer.ToolbarDesktopBackgroundColor;
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += Toolbar_Touch;
                if (pdfViewer.TooltipSettings is not null)
                    ScrollableToolbar.ToolTipSettings = pdfViewer.TooltipSettings;
            }
        }

        internal View? TextMarkupButton { get; private set; }
        internal View? ShapeButton { get; private set; }
        internal View? FreeTextButton { get; private set; }
        internal View? InkButton { get; private set; }
        internal View? EraserButton { get; private set; }
        internal View? StickyNoteButton { get; private set; }
        internal View? StampButton { get; private set; }
        internal View? SignatureButton { get; private set; }
        internal View? ColorPickerButton { get; private set; }
        internal View? DeleteButton { get; private set; }

        /// <summary>Clears the pressed look of the kind buttons.</summary>
        internal void ClearButtonHighlights()
        {
            foreach (View? button in new[] { TextMarkupButton, ShapeButton, FreeTextButton, InkButton, EraserButton, StickyNoteButton, StampButton, SignatureButton, ColorPickerButton })
                if (button is not null)
                    button.Background = Colors.Transparent;
        }

        internal void DisposeItem()
        {
            if (ScrollableToolbar is not null)
            {
                ScrollableToolbar.Tapped -= Toolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= Toolbar_Touch;
            }
        }

        private void AddItem(string name, string icon, ToolbarItemAlignment alignment, Action<View> keep)
        {
            View view = icon == "Separator"
                ? new Syncfusion.Maui.Core.Internals.SeparatorView(isVertical: true) { Margin = new Thickness(0, 12) }
                : new ToolbarButtonIcon(icon) { Margin = new Thickness(4, 8) };
            keep(view);
            view.AutomationId = Name + name;
            ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = view, Name = name, Alignment = alignment, ToolTipText = name });
            Items?.AddExistingItem(new ToolbarItem(view, name));
        }

        private void Toolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (e.ToolbarItem?.View is not { } view || view is Syncfusion.Maui.Core.Internals.SeparatorView)
                return;
            Color? current = (view.Background as SolidColorBrush)?.Color;
            if (e.PointerActions == ToolbarItemPointerActions.Entered && view.IsEnabled && current != pdfViewer.DesktopToolbarIconIsPressedColor)
                view.Background = pdfViewer.DesktopToolbarIconIsHoveredColor;
            else if (e.PointerActions == ToolbarItemPointerActions.Exited && current == pdfViewer.DesktopToolbarIconIsHoveredColor)
                view.Background = Colors.Transparent;
        }

        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            string? name = e.NewToolbarItem?.Name;
            View? view = e.NewToolbarItem?.View;
            if (name is null || view is null)
                return;
            double x = view.X;
            pdfViewer.CloseOverlayToolbar(false);
            if (name == CloseText)
            {
                pdfViewer.AnnotationMode = AnnotationMode.None;
                ClearButtonHighlights();
                IsVisible = false;
                if (pdfViewer.SecondaryToolbarGridViewDesktop is not null)
                    pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                return;
            }
            if (name == DeleteText)
            {
                if (pdfViewer.SelectedAnnotation is { } selected)
                    pdfViewer.RemoveAnnotation(selected);
                return;
            }
            if (name == ColorPickerText)
            {
                DesktopPalettes.Toggle(pdfViewer, DesktopPalettes.Kind.Color, x);
                return;
            }
            ClearButtonHighlights();
            pressedView = view;
            view.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
            if (name == TextMarkupText)
                ShowDropDown(ref x, () => pdfViewer.TextMarkupAnnotationListView ??= new TextMarkupAnnotationListView(pdfViewer),
                    l => l.ScrollableToolbar, () => pdfViewer.TextMarkupListViewLayout, l => pdfViewer.TextMarkupListViewLayout = l);
            else if (name == ShapeText)
                ShowDropDown(ref x, () => pdfViewer.ShapeAnnotationListView ??= new ShapeAnnotationListView(pdfViewer),
                    l => l.ScrollableToolbar, () => pdfViewer.ShapeAnnotationListViewLayout, l => pdfViewer.ShapeAnnotationListViewLayout = l);
            else if (name == StickyNoteText)
            {
                pdfViewer.AnnotationMode = AnnotationMode.StickyNote;
                ShowDropDown(ref x, () => pdfViewer.StickyNoteIconListView ??= new StickyNoteIconListView(pdfViewer),
                    l => l.ScrollableToolbar, () => pdfViewer.StickyNoteIconListViewLayout, l => pdfViewer.StickyNoteIconListViewLayout = l);
            }
            else if (name == FreeTextText)
                Switch(AnnotationMode.FreeText, pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop);
            else if (name == InkText)
                Switch(AnnotationMode.Ink, pdfViewer.InkSecondaryAnnotationToolbarViewDesktop);
            else if (name == EraserText)
                Switch(AnnotationMode.InkEraser, pdfViewer.EraserSecondaryAnnotationToolbarViewDesktop);
            else if (name == StampText)
            {
                pdfViewer.StandardStampListView ??= new StampListView(pdfViewer, customStamps: false);
                pdfViewer.CustomStampListView ??= new StampListView(pdfViewer, customStamps: true);
                pdfViewer.CreateCustomStampDialog();
                ShowDropDown(ref x, () => pdfViewer.StampContextMenu ??= new StampContextMenu(pdfViewer),
                    l => l.ScrollableToolbar, () => pdfViewer.StampMoreOptionLayoutViewDesktop, l => pdfViewer.StampMoreOptionLayoutViewDesktop = l);
            }
            else if (name == SignatureText)
                pdfViewer.ToggleSignatureViewVisibility();
        }

        /// <summary>Puts the viewer in the mode and shows the mode's editing toolbar in this row.</summary>
        private void Switch(AnnotationMode mode, Toolbar? toolbar)
        {
            pdfViewer.AnnotationMode = pdfViewer.AnnotationMode == mode ? AnnotationMode.None : mode;
            if (toolbar is not null && pdfViewer.AnnotationMode == mode)
                pdfViewer.RenderToolbarView(toolbar, true);
            if (pdfViewer.AnnotationMode != mode && pressedView is not null)
                pressedView.Background = Colors.Transparent;
        }

        /// <summary>Shows a drop-down list under the button (made on first use), or hides it when it is open.</summary>
        private void ShowDropDown<T>(ref double x, Func<T> list, Func<T, View?> content, Func<MoreOptionToolbarLayout?> layout, Action<MoreOptionToolbarLayout> keep)
        {
            MoreOptionToolbarLayout? existing = layout();
            if (existing is not null)
            {
                existing.IsVisible = !existing.IsVisible;
                existing.Margin = new Thickness(x, 2 * ToolbarConstants.TopToolbarDesktopHeight, 0, 0);
                return;
            }
            T created = list();
            MoreOptionToolbarLayout dropDown = new()
            {
                Content = content(created),
                Background = pdfViewer.PageSizeListViewBackgroundColor,
                WidthRequest = ToolbarConstants.ListViewWidthDesktop,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(x, 2 * ToolbarConstants.TopToolbarDesktopHeight, 0, 0),
            };
            keep(dropDown);
            pdfViewer.Children.Add(dropDown);
        }
    }

    /// <summary>
    /// The desktop editing toolbar of an annotation kind, named after it ("InkAnnotationToolbar",
    /// "RectangleAnnotationToolbar" …): the properties the kind has, Delete for a selected
    /// annotation, and Back to the annotations toolbar.
    /// </summary>
    internal class DesktopAnnotationToolbarView : Toolbar
    {
        private readonly SfPdfViewer pdfViewer;
        private readonly string backText = "Back";
        private readonly string strokeText = SfPdfViewerResources.GetLocalizedString("Color");
        private readonly string thicknessText = SfPdfViewerResources.GetLocalizedString("Thickness");
        private readonly string opacityText = SfPdfViewerResources.GetLocalizedString("Opacity");
        private readonly string fontSizeText = SfPdfViewerResources.GetLocalizedString("FontSize");

        internal DesktopAnnotationToolbarView(SfPdfViewer pdfViewer, string name)
        {
            this.pdfViewer = pdfViewer;
            Name = name;
            Items = new ToolbarItemCollection(this);
            AddItem(backText, ToolbarMaterialFontName.BackIcon, ToolbarItemAlignment.Start);
            string kind = name.Replace("SecondaryAnnotationToolbar", string.Empty).Replace("AnnotationToolbar", string.Empty).Replace("AnnotationsToolbar", string.Empty);
            bool isEraser = kind == "Eraser";
            bool isFreeText = kind == "FreeText";
            bool hasThickness = isEraser || kind is "Ink" or "Shape" or "Rectangle" or "Circle" or "Line" or "Arrow" or "Polygon" or "Polyline";
            if (!isEraser)
            {
                AddItem("ColorPickerSeparator", "Separator", ToolbarItemAlignment.Center);
                ColorPickerButton = AddItem(pdfViewer.AnnotationsToolbarViewDesktop?.ColorPickerText ?? strokeText, ToolbarMaterialFontName.StokeColor, ToolbarItemAlignment.Center);
            }
            if (isFreeText)
                FreeTextFontSizeButton = AddItem(fontSizeText, "FontSize", ToolbarItemAlignment.Center);
            if (hasThickness)
                AddItem(thicknessText, ToolbarMaterialFontName.Thickness, ToolbarItemAlignment.Center);
            if (!isEraser)
                AddItem(opacityText, ToolbarMaterialFontName.Opacity, ToolbarItemAlignment.Center);
            DeleteButton = AddItem(pdfViewer.AnnotationsToolbarViewDesktop?.DeleteText ?? SfPdfViewerResources.GetLocalizedString("Delete"), ToolbarMaterialFontName.Delete, ToolbarItemAlignment.End);
            DeleteButton.IsVisible = false;
            IsShape = kind is "Shape" or "Rectangle" or "Circle" or "Polygon";
            if (ScrollableToolbar is not null)
            {
                ScrollableToolbar.AutomationId = Name;
                ScrollableToolbar.Background = pdfViewer.ToolbarDesktopBackgroundColor;
                ScrollableToolbar.Tapped += Toolbar_Tapped;
                if (pdfViewer.TooltipSettings is not null)
                    ScrollableToolbar.ToolTipSettings = pdfViewer.TooltipSettings;
                ScrollableToolbar.IsVisible = false;
            }
        }

        internal View? ColorPickerButton { get; }

        /// <summary>The free text's font size field (free text toolbar only).</summary>
        internal View? FreeTextFontSizeButton { get; }

        internal View DeleteButton { get; }

        /// <summary>The kind has a fill as well as a stroke (the colour button opens the stroke and fill palette).</summary>
        private bool IsShape { get; }

        internal void DisposeItem()
        {
            if (ScrollableToolbar is not null)
                ScrollableToolbar.Tapped -= Toolbar_Tapped;
        }

        private View AddItem(string name, string icon, ToolbarItemAlignment alignment)
        {
            View view = icon switch
            {
                "Separator" => new Syncfusion.Maui.Core.Internals.SeparatorView(isVertical: true) { Margin = new Thickness(0, 12) },
                "FontSize" => new ToolbarIconWithDropdownforZoomPercentage($"{pdfViewer.AnnotationSettings.FreeText.FontSize}", true) { Margin = new Thickness(4, 8) },
                _ => new ToolbarButtonIcon(icon) { Margin = new Thickness(4, 8) },
            };
            view.AutomationId = Name + name;
            ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = view, Name = name, Alignment = alignment, ToolTipText = name });
            Items?.AddExistingItem(new ToolbarItem(view, name));
            return view;
        }

        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            string? name = e.NewToolbarItem?.Name;
            View? view = e.NewToolbarItem?.View;
            if (name is null || view is null)
                return;
            if (name == backText)
            {
                pdfViewer.AnnotationMode = AnnotationMode.None;
                pdfViewer.DeselectAnnotation(pdfViewer.SelectedAnnotation);
                pdfViewer.CloseOverlayToolbar(false);
                IsVisible = false;
                if (pdfViewer.AnnotationsToolbarViewDesktop is { } annotations)
                {
                    annotations.ClearButtonHighlights();
                    pdfViewer.RenderToolbarView(annotations, true);
                }
            }
            else if (view == DeleteButton)
            {
                if (pdfViewer.SelectedAnnotation is { } selected)
                    pdfViewer.RemoveAnnotation(selected);
            }
            else if (view == ColorPickerButton)
                DesktopPalettes.Toggle(pdfViewer, IsShape ? DesktopPalettes.Kind.StrokeAndFill : Name.StartsWith("FreeText") ? DesktopPalettes.Kind.FreeText : DesktopPalettes.Kind.Color, view.X);
            else if (name == thicknessText)
                DesktopPalettes.Toggle(pdfViewer, DesktopPalettes.Kind.Thickness, view.X);
            else if (name == opacityText)
                DesktopPalettes.Toggle(pdfViewer, DesktopPalettes.Kind.Opacity, view.X);
            else if (view == FreeTextFontSizeButton)
                ToggleFontSizeList(view.X);
        }

        /// <summary>Opens the font size list under the button; a size picked goes to the selected free text or the free text settings.</summary>
        private void ToggleFontSizeList(double x)
        {
            if (pdfViewer.FontSizeListViewLayout is { } existing)
            {
                existing.IsVisible = !existing.IsVisible;
                return;
            }
            var list = pdfViewer.FontSizeListView ??= new FontSizeListView(pdfViewer);
            list.FontSizeSelected += (_, size) =>
            {
                if (pdfViewer.SelectedAnnotation is FreeTextAnnotation freeText)
                    freeText.FontSize = (float)size;
                else
                    pdfViewer.AnnotationSettings.FreeText.FontSize = (float)size;
                if (FreeTextFontSizeButton is ToolbarIconWithDropdownforZoomPercentage field)
                    field.TextLabel.Text = $"{size}";
                if (pdfViewer.FontSizeListViewLayout is not null)
                    pdfViewer.FontSizeListViewLayout.IsVisible = false;
            };
            pdfViewer.FontSizeListViewLayout = new MoreOptionToolbarLayout
            {
                Content = list.ScrollableToolbar,
                Background = pdfViewer.PageSizeListViewBackgroundColor,
                WidthRequest = 80,
                HeightRequest = 300,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(x, 2 * ToolbarConstants.TopToolbarDesktopHeight, 0, 0),
            };
            pdfViewer.Children.Add(pdfViewer.FontSizeListViewLayout);
        }
    }

    internal class ArrowSecondaryAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal ArrowSecondaryAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "ArrowAnnotationToolbar") { }
    }

    internal class CircleSecondaryAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal CircleSecondaryAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "CircleAnnotationToolbar") { }
    }

    internal class LineSecondaryAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal LineSecondaryAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "LineAnnotationToolbar") { }
    }

    internal class PolygonSecondaryAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal PolygonSecondaryAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "PolygonAnnotationToolbar") { }
    }

    internal class PolylineSecondaryAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal PolylineSecondaryAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "PolylineAnnotationToolbar") { }
    }

    internal class RectangleSecondaryAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal RectangleSecondaryAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "RectangleAnnotationToolbar") { }
    }

    internal class HighlightAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal HighlightAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "HighlightAnnotationToolbar") { }
    }

    internal class UnderlineAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal UnderlineAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "UnderlineAnnotationToolbar") { }
    }

    internal class StrikeOutAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal StrikeOutAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "StrikeOutAnnotationToolbar") { }
    }

    internal class SquigglyAnnotationToolbarViewDesktop : DesktopAnnotationToolbarView
    {
        internal SquigglyAnnotationToolbarViewDesktop(SfPdfViewer pdfViewer) : base(pdfViewer, "SquigglyAnnotationToolbar") { }
    }
}
