/*
 * Builds a mobile color-palette toolbar for the PDF viewer: fourteen color swatches in a
 * scrollable toolbar, and a separator plus an Opacity button in a fixed toolbar, laid side by side
 * in a two-column grid with a divider line along the bottom. Both toolbars send taps to
 * Toolbar_Tapped. A swatch tap passes its color to OnColorClicked, which uses the four mode flags
 * to decide what changes: the viewer's selected annotation if there is one, otherwise the default
 * annotation settings for the current annotation mode. An Opacity tap creates or toggles the
 * viewer's shared slider toolbar and copies the same flags to it. The last tapped swatch is
 * remembered so its selection ring can be removed on the next tap or when visibility changes, and
 * touch events tint the pressed item while clearing the previously touched one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;
using static Microsoft.Maui.Controls.Grid;

namespace Syncfusion.Maui.PdfViewer
{
    internal class ColorToolbarView : Toolbar
    {
        /// <summary>
        /// Supplies the toolbar colors, tooltip settings, selected annotation, annotation settings,
        /// view model and the shared slider and color toolbar instances used throughout this class.
        /// </summary>
        private SfPdfViewer pdfViewer;
        /// <summary>
        /// Item touched by the previous touch event; its background is reset to transparent on the
        /// next event, so at most one item carries the pressed tint.
        /// </summary>
        private View iconView;
        /// <summary>
        /// Grid holding the scrollable toolbar in a star column, the fixed toolbar in a 52-wide
        /// column and the divider; it becomes FixedToolbarView.
        /// </summary>
        private CustomGrid ColorToolbarGridView;
        /// <summary>
        /// Checked first in both branches of OnColorClicked, so when it is true a tapped color goes
        /// to fill, whatever the other flags say.
        /// </summary>
        internal bool IsFillColorToolbarVisible { get; set; }
        internal bool IsStrokeColorToolbarVisible { get; set; }
        /// <summary>
        /// With a selected free text annotation, applying the font color clears this flag, so it
        /// covers one tap only; with no selection it stays set.
        /// </summary>
        internal bool IsFreetextFontColorChanging { get; set; }
        internal bool IsFreetextFillColorChanging { get; set; }
        /// <summary>
        /// Swatch that currently shows its selection ring and the 24-wide inner ellipse; clearing
        /// it means hiding the ring and restoring the 32-wide ellipse.
        /// </summary>
        internal ToolbarColorIcon PreviousSelectedColorIcon { get; set; }

        /// <summary>
        /// Adds the items first and then wires both toolbars to the shared handlers and places them
        /// in the grid, because the grid and handlers operate on toolbars that already hold their
        /// items.
        /// </summary>
        public ColorToolbarView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            this.Name = "ColorPickerToolbar";

            // Leading Items

            var currentLeadingItems = new Dictionary<string, (string, bool, Color)>()
            {
                { "FillColor1", ("", false, Color.FromArgb("#FF0000")) },
                { "FillColor2", ("", false, Color.FromArgb("#FFA200")) },
                { "FillColor3", ("", false, Color.FromArgb("#F3F500")) },
                { "FillColor4", ("", false, Color.FromArgb("#03FF0F"))},
                { "FillColor5", ("", false, Color.FromArgb("#00FFEF")) },
                { "FillColor6", ("", false, Color.FromArgb("#1108FF")) },
                { "FillColor7", ("", false, Color.FromArgb("#B900FF")) },
                { "FillColor8", ("", false, Color.FromArgb("#996100")) },
                { "FillColor9", ("", false, Color.FromArgb("#989900")) },
                { "FillColor10", ("", false, Color.FromArgb("#009907")) },
                { "FillColor11", ("", false, Color.FromArgb("#00998F")) },
                { "FillColor12", ("", false, Color.FromArgb("#060099")) },
                { "FillColor13", ("", false, Color.FromArgb("#6F0099")) },
                { "FillColor14", ("", false, Color.FromArgb("#383737")) },
                { "BackIconSeparator", ("Separator", true, null) } ,
                { "Opacity", (ToolbarMaterialFontName.Opacity, true, null) },
            };

            // Each entry maps an item name to (glyph or the "Separator" marker, whether it goes to
            // the fixed toolbar, swatch color); the swatches carry false and go to the scrollable
            // toolbar, while the separator and Opacity carry true and go to the fixed toolbar.
            AddItems(currentLeadingItems, true);

            // The same Tapped and touch handlers serve both toolbars, so the tapped item's name
            // and view type alone decide what happens.
            if (ScrollableToolbar != null)
            {
                this.ScrollableToolbar.AutomationId = Name;
                this.ScrollableToolbar.Background = pdfViewer!.MobileToolbarBackgroundColor;
                this.ScrollableToolbar.Tapped += Toolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction += Toolbar_Touch;
                // On tablets the swatches align to the end of their column and the fixed part to
                // the start of its column, so the two halves meet; on phones each is centered in
                // its column.
                this.ScrollableToolbar.HorizontalOptions = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? LayoutOptions.End : LayoutOptions.Center;

                // Tooltip settings are only copied when the viewer provides them, and their
                // position is then set to below the items.
                if (pdfViewer.TooltipSettings != null)
                {
                    this.ScrollableToolbar.ToolTipSettings = pdfViewer.TooltipSettings;
                    this.ScrollableToolbar.ToolTipSettings.ToolTipPosition = ToolbarRelativePosition.Bottom;
                }
            }
            if (FixedToolbar != null)
            {
                this.FixedToolbar.Background = pdfViewer!.MobileToolbarBackgroundColor;
                this.FixedToolbar.Tapped += Toolbar_Tapped;
                this.FixedToolbar.ItemTouchInteraction += Toolbar_Touch;
                this.FixedToolbar.HorizontalOptions = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? LayoutOptions.Start : LayoutOptions.Center;
            }
            // Column 0 takes all remaining width for the swatches; column 1 is fixed at 52 for the
            // separator and the Opacity button.
            ColorToolbarGridView = new CustomGrid();

            ColorToolbarGridView.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColorToolbarGridView.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(52) });

            // SetColumn comes from the static Grid import and places each toolbar in its column
            // before both are added to the grid.
            SetColumn(ScrollableToolbar, 0);
            SetColumn(FixedToolbar, 1);

            ColorToolbarGridView.Children.Add(ScrollableToolbar);
            ColorToolbarGridView.Children.Add(FixedToolbar);
            // One-unit-high divider pinned to the bottom edge and spanning both columns, so it
            // runs under the whole palette.
            BoxView lineSeperator = new BoxView() { HeightRequest = 1, Color = Color.FromArgb("#CAC4D0"), VerticalOptions = LayoutOptions.End };
            Grid.SetColumnSpan(lineSeperator, 2);
            ColorToolbarGridView.Children.Add(lineSeperator);
            ColorToolbarGridView.Padding = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(16, 0, 16, 0) : new Thickness(6, 0, 6, 0);
            // The grid replaces the base toolbar's fixed view, so code that shows, hides or
            // restyles FixedToolbarView acts on this whole palette.
            this.FixedToolbarView = ColorToolbarGridView;
            this.FixedToolbarView.Background = pdfViewer!.MobileToolbarBackgroundColor;
            // PropertyChanging runs before the new value is stored, so the handler reads
            // visibility from before the change.
            this.FixedToolbarView.PropertyChanging += FixedToolbarView_PropertyChanging;

        }

        /// <summary>
        /// When IsVisible is about to change and this toolbar's IsVisible is true, the remembered
        /// swatch loses its ring and its ellipse returns to 32, so a reopened palette starts
        /// without a highlighted swatch.
        /// </summary>
        private void FixedToolbarView_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(this.IsVisible))
            {
                if (IsVisible)
                {
                    //Hide the stroke and increase the size of the fill color ellpise.
                    if (PreviousSelectedColorIcon?.Color != null && PreviousSelectedColorIcon?.SelectionStroke != null && PreviousSelectedColorIcon?.FillEllipse != null)
                    {
                        PreviousSelectedColorIcon.SelectionStroke.IsVisible = false;
                        PreviousSelectedColorIcon.FillEllipse.WidthRequest = 32;
                        PreviousSelectedColorIcon.FillEllipse.HeightRequest = 32;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the tint of the previously touched view, then tints the new one only for a
        /// Pressed action; any other action, such as a release, leaves it transparent, so a press
        /// followed by a release ends untinted.
        /// </summary>
        private void Toolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            //TouchEffects
            if (iconView != null)
            {
                iconView.BackgroundColor = Colors.Transparent;
            }
            iconView =  e?.ToolbarItem?.View;
            if (iconView != null && e?.PointerActions == ToolbarItemPointerActions.Pressed)
            {
                iconView.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
            }
            else if (iconView != null)
            {
                iconView.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Ignores taps on unnamed items, updates the swatch ring, applies a swatch color, and then
        /// either creates the slider toolbar or, for Opacity, shows or toggles it.
        /// </summary>
        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            string? name = e.NewToolbarItem?.Name;
            if (name == null)
            {
                return;
            }
            if (e?.NewToolbarItem?.View != null)
            {
                // Uses the item name as the view's accessibility text.
                e.NewToolbarItem.View.SetAccessibility(name, "");
            }
            // The old ring is kept when Opacity is tapped, so the chosen swatch stays marked while
            // its opacity is adjusted; any other tap clears it first.
            if (PreviousSelectedColorIcon?.SelectionStroke != null && PreviousSelectedColorIcon?.FillEllipse != null && (!name.Equals("Opacity")))
            {
                PreviousSelectedColorIcon.SelectionStroke.IsVisible = false;
                PreviousSelectedColorIcon.FillEllipse.WidthRequest = 32;
                PreviousSelectedColorIcon.FillEllipse.HeightRequest = 32;
            }
            // Only swatches are ToolbarColorIcon views; the separator and the Opacity button fail
            // this cast and skip color handling.
            ToolbarColorIcon? toolbarColor = e?.NewToolbarItem?.View as ToolbarColorIcon;
            if (toolbarColor != null && toolbarColor?.Color != null)
            {
                //Save the toolbar color icon for removal of stroke and increment of color ellpise size while color change.
                PreviousSelectedColorIcon = toolbarColor;
                // The color is applied before the ring is drawn; OnColorClicked also hides the
                // palette and resets the fill and stroke flags.
                this.OnColorClicked(toolbarColor.Color);
                // The inner ellipse shrinks from 32 to 24 so the selection stroke drawn around it
                // stays visible.
                if (toolbarColor?.SelectionStroke != null && toolbarColor?.FillEllipse != null)
                {
                    toolbarColor.SelectionStroke.IsVisible = true;
                    toolbarColor.FillEllipse.WidthRequest = 24;
                    toolbarColor.FillEllipse.HeightRequest = 24;
                }
            }
            // The slider toolbar is created lazily on the first tap of any item, and that tap does
            // nothing more here, so opening it takes a later Opacity tap.
            if (pdfViewer != null && pdfViewer.SliderToolbarViewMobile == null)
            {
                pdfViewer.SliderToolbarViewMobile = new SliderToolbarView(pdfViewer);
            }
            else
            {
                if (pdfViewer?.SliderToolbarViewMobile?.FixedToolbarView != null)
                {
                    // The palette's current mode flags are copied on every tap, so the slider
                    // edits the opacity of the same target, and its thickness mode is always
                    // switched off.
                    pdfViewer.SliderToolbarViewMobile.IsFillOpacityToolbarVisible = IsFillColorToolbarVisible;
                    pdfViewer.SliderToolbarViewMobile.IsStrokeOpacityToolbarVisible = IsStrokeColorToolbarVisible;
                    pdfViewer.SliderToolbarViewMobile.IsFreetextFillColorChanging = IsFreetextFillColorChanging;
                    pdfViewer.SliderToolbarViewMobile.IsFreeTextFontColorPalatteVisible = IsFreetextFontColorChanging;
                    pdfViewer.SliderToolbarViewMobile.IsThicknessToolbarVisible = false;
                    
                    if (name.Equals("Opacity"))
                    {
                        // The first Opacity tap inserts the slider into the viewer's toolbar grid,
                        // bottom-aligned, 64 high and spanning three rows; later taps only toggle
                        // its visibility and reload slider values when it becomes visible.
                        if (!pdfViewer.SliderToolbarViewMobile.IsAddedInView)
                        {
                            pdfViewer.SliderToolbarViewMobile.IsAddedInView = true;
                            pdfViewer.SliderToolbarViewMobile.FixedToolbarView.VerticalOptions = LayoutOptions.End;
                            pdfViewer.SliderToolbarViewMobile.FixedToolbarView.HeightRequest = 64;
                            Grid.SetRowSpan(pdfViewer.SliderToolbarViewMobile.FixedToolbarView, 3);
                            pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.SliderToolbarViewMobile.FixedToolbarView);
                            pdfViewer.SliderToolbarViewMobile.SetSliderValues();
                        }
                        else
                        {
                            pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = !pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible;
                            if (pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible)
                                pdfViewer.SliderToolbarViewMobile.SetSliderValues();
                        }
                        // The bottom margin of 128 is applied again on every Opacity tap, whether
                        // the slider was just added or toggled.
                        pdfViewer.SliderToolbarViewMobile.FixedToolbarView.Margin = new Thickness(0,0,0,128);
                    }
                }
            }
        }

        /// <summary>
        /// Non-Color parameters skip the color step but still hide the slider and the palette.
        /// Example: stroke mode, a selected square at opacity 0.5, red tapped: the annotation Color
        /// becomes red at alpha 0.5, while the view model stores plain red.
        /// </summary>
        private void OnColorClicked(object? parameter)
        {
            if (parameter is Color color)
            {
                if (pdfViewer.SelectedAnnotation != null)
                {
                    if (IsFillColorToolbarVisible)
                    {
                        if (pdfViewer.SelectedAnnotation is ShapeAnnotation shapeAnnotation)
                        {

                            // Transparent is kept as is, because WithAlpha with a nonzero opacity
                            // would give it a visible alpha.
                            if (color == Colors.Transparent)
                            {
                                shapeAnnotation.FillColor = color;
                            }
                            else
                                shapeAnnotation.FillColor = color.WithAlpha(pdfViewer.SelectedAnnotation.Opacity);
                        }
                        else if (pdfViewer.SelectedAnnotation is FreeTextAnnotation freeTextAnnotation)
                        {
                            freeTextAnnotation.FillColor = color.WithAlpha(pdfViewer.SelectedAnnotation.Opacity);
                        }
                        else if ((pdfViewer.SelectedAnnotation is HighlightAnnotation ||
                         pdfViewer.SelectedAnnotation is StrikeOutAnnotation ||
                         pdfViewer.SelectedAnnotation is UnderlineAnnotation ||
                         pdfViewer.SelectedAnnotation is SquigglyAnnotation)
                        || pdfViewer.SelectedAnnotation is StickyNoteAnnotation)
                        {
                            pdfViewer.SelectedAnnotation.Color = color.WithAlpha(pdfViewer.SelectedAnnotation.Opacity);
                        }
                        // The view model gets the color without opacity applied, unlike the
                        // annotation.
                        pdfViewer.SecondaryAnnotationToolbarViewModel.FillColor = color;
                    }
                    else if (IsFreetextFontColorChanging || IsFreetextFillColorChanging)
                    {
                        // Font color is checked before fill color, and each flag is cleared after
                        // use, so each flag applies once.
                        if (pdfViewer.SelectedAnnotation is FreeTextAnnotation freeTextAnnotation)
                        {
                            if (IsFreetextFontColorChanging)
                            {
                                freeTextAnnotation.Color = color;
                                IsFreetextFontColorChanging = false;
                            }
                            else if (IsFreetextFillColorChanging)
                            {
                                // Keeps the swatch's own alpha instead of the annotation opacity,
                                // so the fill takes the swatch color unchanged.
                                freeTextAnnotation.FillColor = color.WithAlpha(color.Alpha);
                                IsFreetextFillColorChanging = false;
                            }
                        }
                    }
                    else if (IsStrokeColorToolbarVisible)
                    {
                        // Free text stroke color is stored as its border; every other annotation
                        // type takes it as its main Color.
                        if (pdfViewer.SelectedAnnotation is FreeTextAnnotation freeTextAnnotation)
                        {

                            freeTextAnnotation.BorderColor = color.WithAlpha(pdfViewer.SelectedAnnotation.Opacity);

                        }
                        else
                        {
                            pdfViewer.SelectedAnnotation.Color = color.WithAlpha(pdfViewer.SelectedAnnotation.Opacity);
                        }
                        pdfViewer.SecondaryAnnotationToolbarViewModel.Color = color;
                    }
                }
                else
                {
                    // With nothing selected, the color changes the defaults for new annotations in
                    // the current mode.
                    if (IsFillColorToolbarVisible)
                    {
                        SetFillColor(color, pdfViewer.AnnotationMode);
                    }
                    else if (IsFreetextFillColorChanging)
                    {
                        // Only the RGB part changes; the existing alpha stays. Example: default
                        // fill alpha 0.4, red tapped, result red at alpha 0.4.
                        pdfViewer.AnnotationSettings!.FreeText!.FillColor = color.WithAlpha(pdfViewer.AnnotationSettings!.FreeText!.FillColor.Alpha);

                    }
                    else if (IsFreetextFontColorChanging)
                    {
                        pdfViewer.AnnotationSettings!.FreeText!.Color = color.WithAlpha(pdfViewer.AnnotationSettings!.FreeText!.Color.Alpha);
                    }
                    else if (IsStrokeColorToolbarVisible)
                    {
                        SetStrokeColor(color, pdfViewer.AnnotationMode);
                    }
                }
            }
            // After any color tap the slider is hidden if it is showing.
            if (pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null && pdfViewer.SliderToolbarViewMobile!.FixedToolbarView.IsVisible)
            {
                pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
            }
            // This acts on the viewer's color toolbar instance: it is hidden and its fill and
            // stroke flags are reset, while the free text flags are not reset here.
            if (pdfViewer.ColorToolbarViewMobile?.FixedToolbarView != null && pdfViewer.ColorToolbarViewMobile != null)
            {
                pdfViewer.ColorToolbarViewMobile.FixedToolbarView.IsVisible = false;
                pdfViewer.ColorToolbarViewMobile.IsFillColorToolbarVisible = false;
                pdfViewer.ColorToolbarViewMobile.IsStrokeColorToolbarVisible = false;
            }
        }

        /// <summary>
        /// The view model always gets the raw color; the listed modes also store it in their
        /// settings with that mode's opacity as alpha. FreeText and modes not listed change only
        /// the view model, because free text fill is handled by the IsFreetextFillColorChanging
        /// branch.
        /// </summary>
        private void SetFillColor(Color? color, AnnotationMode annotationMode)
        {
            pdfViewer.SecondaryAnnotationToolbarViewModel.FillColor = color;
            switch (annotationMode)
            {
                case AnnotationMode.Square:
                    pdfViewer.AnnotationSettings!.Square!.FillColor = color.WithAlpha(pdfViewer.AnnotationSettings.Square!.Opacity);
                    break;
                case AnnotationMode.Circle:
                    pdfViewer.AnnotationSettings!.Circle!.FillColor = color.WithAlpha(pdfViewer.AnnotationSettings.Circle!.Opacity);
                    break;
                case AnnotationMode.Line:
                    pdfViewer.AnnotationSettings!.Line!.FillColor = color.WithAlpha(pdfViewer.AnnotationSettings.Line!.Opacity);
                    break;
                case AnnotationMode.Arrow:
                    pdfViewer.AnnotationSettings!.Arrow!.FillColor = color.WithAlpha(pdfViewer.AnnotationSettings.Arrow!.Opacity);
                    break;
                case AnnotationMode.Polygon:
                    pdfViewer.AnnotationSettings!.Polygon!.FillColor = color.WithAlpha(pdfViewer.AnnotationSettings.Polygon!.Opacity);
                    break;
                case AnnotationMode.FreeText:
                    break;
                case AnnotationMode.Highlight:
                    // Highlight annotation used only single fill color
                    pdfViewer.AnnotationSettings!.Highlight!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Highlight!.Opacity);
                    break;
                case AnnotationMode.Underline:
                    // Underline annotation used only single fill color
                    pdfViewer.AnnotationSettings!.Underline!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Underline!.Opacity);
                    break;
                case AnnotationMode.StrikeOut:
                    // StrikeOut annotation used only single fill color
                    pdfViewer.AnnotationSettings!.StrikeOut!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.StrikeOut!.Opacity);
                    break;
                case AnnotationMode.Squiggly:
                    // Squiggly annotation used only single fill color
                    pdfViewer.AnnotationSettings!.Squiggly!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Squiggly!.Opacity);
                    break;
                case AnnotationMode.StickyNote:
                    // StickyNote annotation used only single fill color
                    pdfViewer.AnnotationSettings!.StickyNote!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.StickyNote!.Opacity);
                    break;
            }
        }

        /// <summary>
        /// Same pattern as SetFillColor for the stroke: Polyline and Ink are also covered here,
        /// FreeText writes BorderColor, and text markup and sticky notes write their single Color.
        /// </summary>
        private void SetStrokeColor(Color? color, AnnotationMode annotationMode)
        {
            pdfViewer.SecondaryAnnotationToolbarViewModel.Color = color;
            switch (annotationMode)
            {
                case AnnotationMode.Square:
                    pdfViewer.AnnotationSettings!.Square!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Square!.Opacity);
                    break;
                case AnnotationMode.Circle:
                    pdfViewer.AnnotationSettings!.Circle!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Circle!.Opacity);
                    break;
                case AnnotationMode.Line:
                    pdfViewer.AnnotationSettings!.Line!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Line!.Opacity);
                    break;
                case AnnotationMode.Arrow:
                    pdfViewer.AnnotationSettings!.Arrow!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Arrow!.Opacity);
                    break;
                case AnnotationMode.Polyline:
                    pdfViewer.AnnotationSettings!.Polyline!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Polyline!.Opacity);
                    break;
                case AnnotationMode.Polygon:
                    pdfViewer.AnnotationSettings!.Polygon!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Polygon!.Opacity);
                    break;
                case AnnotationMode.Highlight:
                    // Highlight annotation used only single fill color
                    pdfViewer.AnnotationSettings!.Highlight!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Highlight!.Opacity);
                    break;
                case AnnotationMode.Underline:
                    // Underline annotation used only single fill color
                    pdfViewer.AnnotationSettings!.Underline!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Underline!.Opacity);
                    break;
                case AnnotationMode.StrikeOut:
                    // StrikeOut annotation used only single fill color
                    pdfViewer.AnnotationSettings!.StrikeOut!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.StrikeOut!.Opacity);
                    break;
                case AnnotationMode.Squiggly:
                    // Squiggly annotation used only single fill color
                    pdfViewer.AnnotationSettings!.Squiggly!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Squiggly!.Opacity);
                    break;
                case AnnotationMode.Ink:
                    pdfViewer.AnnotationSettings!.Ink!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.Ink!.Opacity);
                    break;
                case AnnotationMode.FreeText:
                    // FreeText annotation used only single stroke color
                    pdfViewer.AnnotationSettings!.FreeText!.BorderColor = color.WithAlpha(pdfViewer.AnnotationSettings.FreeText!.Opacity);
                    break;
                case AnnotationMode.StickyNote:
                    // StickyNote annotation used only single fill color
                    pdfViewer.AnnotationSettings!.StickyNote!.Color = color.WithAlpha(pdfViewer.AnnotationSettings.StickyNote!.Opacity);
                    break;
            }
        }


        /// <summary>
        /// For each entry, builds a SeparatorView when the glyph is "Separator", a button for the
        /// Opacity key, or a color swatch otherwise. It places the view in the scrollable or fixed
        /// toolbar according to the tuple's bool, then records the view in the base Items list as
        /// well.
        /// </summary>
        internal void AddItems(Dictionary<string, (string, bool, Color)> ToolbarIconsItems, bool isLeadingItems)
        {
            foreach (KeyValuePair<string, (string, bool, Color)> kvp in ToolbarIconsItems)
            {
                View veiwItem;
                if (kvp.Value.Item1.Equals("Separator"))
                {
                    SeparatorView separator = new SeparatorView(true)
                    {
                        Background = pdfViewer!.MobileSeparatorColor,
                        Margin = new Thickness(left: 8, top: 20.5, right: 8, bottom: 20.5)
                    };
                    veiwItem = separator;
                }
                else if (kvp.Key.Equals("Opacity"))
                {
                    veiwItem = new ToolbarButtonIcon(kvp.Value.Item1, kvp.Value.Item3, null)
                    {
                        Margin = new Thickness(left: 0, top: 16, right: 8, bottom: 16)
                    };
                }
                else
                    veiwItem = new ToolbarColorIcon(kvp.Value.Item3);
                // The tooltip is only set for an Opacity item placed in the scrollable toolbar;
                // entries with the fixed flag get no tooltip.
                if (!kvp.Value.Item2)
                {
                    //To set tooltip text for opacity item in leading items
                    if (kvp.Key.Equals("Opacity"))
                    {
                        // GetTooltipText falls back to the key, so ToolTipText is never null or
                        // empty here.
                        this.ScrollableToolbar?.Items?.Add(new SfToolbarItem() { View = veiwItem, Name = kvp.Key!, ToolTipText = GetTooltipText(kvp.Key)! });
                    }
                    else
                    {
                        this.ScrollableToolbar?.Items?.Add(new SfToolbarItem() { View = veiwItem, Name = kvp.Key! });
                    }
                }
                else
                {
                    this.FixedToolbar?.Items?.Add(new SfToolbarItem() { View = veiwItem, Alignment = ToolbarItemAlignment.Default, Name = kvp.Key! });
                }

                // The automation id and semantic description are the toolbar name plus the key,
                // for example "ColorPickerToolbarFillColor3".
                var id = Name + kvp.Key;
                veiwItem.AutomationId = id;
                SemanticProperties.SetDescription(veiwItem, id);
                // Wraps the same view in a ToolbarItem so the base toolbar's Items list also knows
                // about it.
                ToolbarItem toolbarItem = new ToolbarItem(veiwItem, kvp.Key!);
                Items?.AddExistingItem(toolbarItem);
            }

        }

        /// <summary>
        /// Returns the localized string for the key, or the key itself when localization gives null
        /// or empty.
        /// </summary>
        private string GetTooltipText(string name)
        {
            var tooltipText = SfPdfViewerResources.GetLocalizedString(name);
            if (String.IsNullOrEmpty(tooltipText))
            {
                tooltipText = name;
            }
            return tooltipText!;
        }

        /// <summary>
        /// Does nothing, so calls from the base toolbar leave this palette's visibility unchanged;
        /// it is shown and hidden through FixedToolbarView.IsVisible.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
            return;
        }

        /// <summary>
        /// Copies the scrollable items into a list, inserts the new item and assigns a new
        /// collection. Example: with 14 Default items and no Center items, i = 3 inserts a Default
        /// item at position 3 and i = -1 appends a Center item. i must not exceed the item count,
        /// because List.Insert throws above it.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (this.ScrollableToolbar?.Items == null)
                return;

            var items = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            int leftItemCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Default);
            int centerItemCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Center);

            var item = new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name };

            if (i >= 0)
            {
                if (i < leftItemCount)
                {
                    item.Alignment = ToolbarItemAlignment.Default;
                    items.Insert(i, item);
                }
                else if (i < centerItemCount)
                {
                    item.Alignment = ToolbarItemAlignment.Center;
                    items.Insert(i, item);
                }
                else
                {
                    item.Alignment = ToolbarItemAlignment.End;
                    items.Insert(i, item);
                }
            }
            else
            {
                item.Alignment = ToolbarItemAlignment.Center;
                items.Add(item);
            }

            // Replaces the whole Items collection instead of changing it in place, so the toolbar
            // receives a new collection instance.
            this.ScrollableToolbar.Items = new ObservableCollection<BaseToolbarItem>(items);
        }

        /// <summary>
        /// Makes the palette background transparent for the glass effect, or restores the viewer's
        /// toolbar color; nothing happens if FixedToolbarView is null.
        /// </summary>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
            if (FixedToolbarView != null)
            {
                if (enableLiquidGlassEffect)
                {
                    this.FixedToolbarView.Background = Colors.Transparent; 
                    // The grid is set as well, so no opaque background remains in either the fixed
                    // view or the grid.
                    if (ColorToolbarGridView != null) ColorToolbarGridView.Background = Colors.Transparent;
                }
                else
                {
                    this.FixedToolbarView.Background = pdfViewer!.MobileToolbarBackgroundColor;
                    if (ColorToolbarGridView != null) ColorToolbarGridView.Background = pdfViewer!.MobileToolbarBackgroundColor;
                }
            }
        }
    }
}
