using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Toolbar;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
#if __IOS__
using UIKit;
#endif
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents the view for text markup toolbar 
    /// </summary>
    internal class TextMarkupToolbarView : Toolbar
    {
        /// <summary>
        /// Represents the instance for Sfpdfviewer.
        /// </summary>
        private SfPdfViewer pdfViewer;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TextMarkupToolbarView" /> class.
        /// </summary>
        public TextMarkupToolbarView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            Name = "TextMarkupToolbar";
            OverlayToolbar = new Syncfusion.Maui.Toolbar.SfOverlayToolbar();
            OverlayToolbar.AutomationId = Name;
            Items = new ToolbarItemCollection(this);
            var ToolbarIconsItems = new Dictionary<string, (string, Color)>
            {
                { "TextMarkupToolbarBackIcon", (ToolbarMaterialFontName.BackIcon , null) },
                { "Highlight", (ToolbarMaterialFontName.Highlight, null) },
                { "Underline", (ToolbarMaterialFontName.Underline , null) },
                { "Strikeout", (ToolbarMaterialFontName.StrikeThrough , null) },
                { "Squiggly", (ToolbarMaterialFontName.Squiggly, null) }

              };
            AddItems(ToolbarIconsItems);
            OverlayToolbar.Background = (Brush)pdfViewer.MobileToolbarBackgroundColor;
        }
        /// <summary>
        /// Dispose the toolbar item
        /// </summary>
        internal void DisposeItem()
        {
            if (ScrollableToolbar?.Items != null)
            {
                for (var i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View != null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View?.Handler?.DisconnectHandler();
                        toolbarItem.View = null;
                    }
                }
            }
            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Clear();
            ScrollableToolbar = null;
            if (FixedToolbar?.Items != null)
            {
                for (var i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View != null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View?.Handler?.DisconnectHandler();
                        toolbarItem.View = null;
                    }
                }
            }
            FixedToolbar?.Handler?.DisconnectHandler();
            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;
            if (OverlayToolbar != null)
            {
                if (OverlayToolbar.BackIcon?.GestureRecognizers != null)
                {
                    foreach (TapGestureRecognizer gesture in OverlayToolbar.BackIcon.GestureRecognizers)
                    {
                        gesture.Tapped -= TapGestureRecognizer_Tapped;
                    }

                    if (OverlayToolbar.Children.Contains(OverlayToolbar.BackIcon))
                    {
                        OverlayToolbar.Children.Remove(OverlayToolbar.BackIcon);
                    }

                    OverlayToolbar.BackIcon.GestureRecognizers.Clear();
                    OverlayToolbar.BackIcon.DisconnectHandlers();
                    OverlayToolbar.BackIcon = null;
                }
                OverlayToolbar.DisconnectHandlers();
                OverlayToolbar.Tapped -= TextMarkupToolbar_Tapped;
                OverlayToolbar.ItemTouchInteraction -= TextMarkupToolbar_Touch;
            }
            if (OverlayToolbar?.Items != null)
            {
                for (var i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View != null)
                    {
                        toolbarItem.DisposeToolBarItem();
                        toolbarItem.View.DisconnectHandlers();
                        toolbarItem.View = null;
                    }
                }
            }
            OverlayToolbar?.Items?.Clear();
            OverlayToolbar?.Dispose();
            OverlayToolbar?.Children.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar?.Handler?.DisconnectHandler();
            if (OverlayToolbar != null) OverlayToolbar.Handler = null;
            OverlayToolbar = null;
            FixedToolbarView = null;
        }
        /// <summary>
        /// Adds items to the overlay toolbar based on the specified icons and their tooltips.
        /// </summary>
        /// <param name="ToolbarIconsItems">Dictionary containing icon names and their corresponding glyph and color.</param>
        internal void AddItems(Dictionary<string, (string, Color)> ToolbarIconsItems)
        {
            foreach (var item in ToolbarIconsItems)
            {
                ToolbarButtonIcon icon = new ToolbarButtonIcon(item.Value.Item1, item.Value.Item2, null);
                var automationId = $"{Name}{item.Key}";
                icon.AutomationId = automationId;
                SemanticProperties.SetDescription(icon, automationId);
                if (item.Key.Equals("TextMarkupToolbarBackIcon") && OverlayToolbar != null)
                {
                    OverlayToolbar.BackIcon  = icon;
                    if (pdfViewer.FlowDirection == Microsoft.Maui.FlowDirection.RightToLeft)
                    {
                        OverlayToolbar.BackIcon.Rotation = 180;
                    }
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
                    OverlayToolbar.BackIcon.GestureRecognizers.Add(tapGestureRecognizer);
                }
                else
                {
                    icon.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(49, 12, 49, 12) : new Thickness(16, 12, 20, 12);
                    string tooltipText = GetTooltipText(item.Key);
                    OverlayToolbar?.Items?.Add(new SfToolbarItem { View = icon, Name = item.Key, Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.End, ToolTipText = tooltipText });
                    ToolbarItem toolbarItem = new ToolbarItem(icon, item.Key);
                    Items?.AddExistingItem(toolbarItem);
                }

            }
            if (OverlayToolbar != null)
            {
                OverlayToolbar.Tapped += TextMarkupToolbar_Tapped;
                OverlayToolbar.ItemTouchInteraction += TextMarkupToolbar_Touch;
            }
        }
        /// <summary>
        /// Gets the tooltip string for the specified toolbar item key from the localized resources.
        /// </summary>
        /// <param name="name">The key of the toolbar item.</param>
        /// <returns>
        /// The localized tooltip string if available; otherwise, returns the provided key.
        /// </returns>
        private string GetTooltipText(string name)
        {
            string tooltipText = SfPdfViewerResources.GetLocalizedString(name);
            if (string.IsNullOrEmpty(tooltipText))
            {
                tooltipText = name;
            }
            return tooltipText;
        }
        /// <summary>
        /// Handles the TapGestureRecognizer Tapped event.
        /// </summary>
        /// <param name="sender">Gets the sender of the view.</param>
        /// <param name="e">Gets the event args.</param>
        private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            pdfViewer.AnnotationMode = AnnotationMode.None;
            if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
            {
                pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
            }
            if (pdfViewer.TextMarkupToolbarViewMobile?.OverlayToolbar != null)
            {
                pdfViewer.HideTextMarkupOverlayToolbar();
            }
        }
        /// <summary>
        /// Handles the toolbar item touch event.
        /// </summary>
        /// <param name="sender">Gets the sender of the view.</param>
        /// <param name="e">Gets the event args.</param>
        private void TextMarkupToolbar_Touch(object sender, Syncfusion.Maui.Toolbar.ToolbarItemTouchInteractionEventArgs e)
        {
            var view = e?.ToolbarItem?.View;
            if (view != null && e?.PointerActions == Syncfusion.Maui.Toolbar.ToolbarItemPointerActions.Down )
            {
                if (view?.Style is null)
                {
                    view.BackgroundColor = pdfViewer?.MobileToolbarIconIsPressedColor;
                 }
            }
            else if (view != null)
            {
                if (view?.Style is null)
                {
                    view.BackgroundColor = Colors.Transparent;
                 }
            }
        }
        /// <summary>
        /// Handles the toolbar item tapped event.
        /// </summary>
        /// <param name="sender">Gets the sender of the view.</param>
        /// <param name="e">Gets the event args.</param>
        private void TextMarkupToolbar_Tapped(object sender, Syncfusion.Maui.Toolbar.ToolbarTappedEventArgs e)
        {
            var toolbarItemName = e.NewToolbarItem?.Name;
            if (toolbarItemName == null || pdfViewer == null)
                return;
            if (e?.NewToolbarItem?.View != null)
            {
                e.NewToolbarItem.View.SetAccessibility(toolbarItemName, "");
            }
            if (toolbarItemName.Equals("Highlight"))
            {
                if (pdfViewer.HighlightEditToolbarViewMobile == null)
                {
                    pdfViewer.HighlightEditToolbarViewMobile = new HighlightAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.HighlightEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Highlight;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                }
            }
            else if (toolbarItemName.Equals("Underline"))
            {
                if (pdfViewer.UnderlineEditToolbarViewMobile == null)
                {
                    pdfViewer.UnderlineEditToolbarViewMobile = new UnderlineAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.UnderlineEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Underline;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                }
            }
            else if (toolbarItemName.Equals("Strikeout"))
            {
                if (pdfViewer.StrikeOutEditToolbarViewMobile == null)
                {
                    pdfViewer.StrikeOutEditToolbarViewMobile = new StrikeOutAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.StrikeOutEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.StrikeOut;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                }
            }
            else if (toolbarItemName.Equals("Squiggly"))
            {
                if (pdfViewer.SquigglyEditToolbarViewMobile == null)
                {
                    pdfViewer.SquigglyEditToolbarViewMobile = new SquigglyAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.SquigglyEditToolbarViewMobile);
                }
                pdfViewer.AnnotationMode = AnnotationMode.Squiggly;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
                }
            }

        }
         /// <summary>
        /// Method to change the visibility of the text markup toolbar
        /// </summary>
        /// <param name="isVisible">The value of the visibility</param>
        internal override  void ChangeVisibility(bool isVisible)
        {
            pdfViewer.ChangeVisibilityFoTextMarkUpOverlayToolbar(isVisible);
        }
        
        /// <summary>
        /// Method to add item to toolbar 
        /// </summary>
        /// <param name="toolbarItem">Represents the item to add in the toolbar.</param>
        /// <param name="i">Represents the index value to add in toolbar.</param>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // Ensure the toolbar items exist
            if (OverlayToolbar?.Items == null) return;

            // Get the current toolbar items as a list
            List<SfToolbarItem> toolbarItems = OverlayToolbar.Items.OfType<SfToolbarItem>().ToList();

            // Count items for each alignment
            int startCount = toolbarItems.Count(x => x.Alignment == Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Start);
            int centerCount = toolbarItems.Count(x => x.Alignment == Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Center);

            var sfToolbarItem = new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name };

            // Handle different cases based on the index `i`
            if (i >= 0)
            {
                // Insert at the specific index if within the overall range
                if (i < startCount)
                {
                    // Insert in the Start section
                    sfToolbarItem.Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Start;
                    toolbarItems.Insert(i, sfToolbarItem);
                }
                else if (i < startCount + centerCount)
                {
                    // Insert in the Center section
                    sfToolbarItem.Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Center;
                    toolbarItems.Insert(i, sfToolbarItem);
                }
                else
                {
                    // Insert in the End section
                    sfToolbarItem.Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.End;
                    toolbarItems.Insert(i, sfToolbarItem);
                }
            }
            else
            {
                // If no index is provided (i = -1), add the item to the Center section
                sfToolbarItem.Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Center;
                toolbarItems.Add(sfToolbarItem);
            }

            // Refresh the toolbar items collection
            OverlayToolbar.Items = new ObservableCollection<BaseToolbarItem>(toolbarItems);
        }
        /// <summary>
        /// Enables or disables the liquid glass effect for mobile view toolbar items.
        /// </summary>
        /// <param name="enableLiquidGlassEffect">
        /// True to enable the liquid glass effect; false to disable it.
        /// </param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {
            if (OverlayToolbar != null)
            {
             
            }
        }
    }
}
