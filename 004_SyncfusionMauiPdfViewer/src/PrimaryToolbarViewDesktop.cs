using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Core;
using static Syncfusion.Maui.Core.Internals.SelectionManager;
using System.ComponentModel;
using Syncfusion.PdfToImageConverter;
using Syncfusion.Pdf.Graphics;
using Syncfusion.PdfViewer.Base;
#if ANDROID

using PlatformView = Android.Views.View;

#elif IOS || MACCATALYST

using PlatformView = UIKit.UIView;

#elif WINDOWS

using PlatformView = Microsoft.UI.Xaml.UIElement;

#endif

namespace Syncfusion.Maui.PdfViewer
{
    internal class PrimaryToolbarViewDesktop : Toolbar
    {
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Primary Toolbar feature names
        /// </summary>
        string undoText = "Undo";
        string redoText = "Redo";
        string previousPageText = "PreviousPage";
        string nextPageText = "NextPage";
        string pageNumberEntryText = "PageNumberEntry";
        string pageCountText = "PageCount";
        string zoomModeText = "ZoomMode";
        string annotationsText = "Annotations";
        string redactionText = "Redaction";
        string printText = "Print";
        string outlineText = "Outline";
        string commentsText = "Comments";
        string searchText = "Search";
        string pageLayoutModeText = "PageLayoutMode";
        View iconView;
        internal CustomizedEntry PageEntry { get; set; }

        internal Syncfusion.Maui.Toolbar.SfToolbarItem? UndoView { get; set; }
        internal Syncfusion.Maui.Toolbar.SfToolbarItem? RedoView { get; set; }
        internal View? PreviousPage { get; set; }
        internal View? NextPage { get; set; }
        internal View? Comments { get; set; }
        internal View? Search { get; set; }
        internal View? Bookmark { get; set; }
        internal View? PageViewMode { get; set; }
        internal View? AnnotationIcon { get; set; }
        internal View? RedactionIcon { get; set; }
        internal View? Print { get; set; }
        internal View? ZoomIn { get; set; }
        internal View? ZoomOut { get; set; }
        internal Syncfusion.Maui.Toolbar.SfToolbarItem? SelectView { get; set; }
        internal Syncfusion.Maui.Toolbar.SfToolbarItem? EraserView { get; set; }

        internal PrimaryToolbarViewDesktop(SfPdfViewer pdfviewer)
        {
            this.Name = "PrimaryToolbar";
            pdfViewer = pdfviewer;
            pdfViewer.PropertyChanged += Pdfviewer_PropertyChanged;
            Items = new ToolbarItemCollection(this);

            Dictionary<string, string> topToolbarLeadingItemsCount = new Dictionary<string, string>
                {
                     { "FilePicker", ToolbarMaterialFontName.File},
                     { undoText, ToolbarMaterialFontName.Undo},
                     { redoText, ToolbarMaterialFontName.Redo},

                };
            AddItems(topToolbarLeadingItemsCount, true, false);

            Dictionary<string, string> toolbarIconsct = new Dictionary<string, string>
                {
                     { previousPageText, ToolbarMaterialFontName.PreviousPage},
                     { nextPageText, ToolbarMaterialFontName.NextPage},
                    { pageNumberEntryText, "PageEntry"},
                    {"PageCountSeparator", "PageCountSeparator" },
                    { pageCountText, "PageCount"},
                    {"ZoomIconSeparator", "Separator" },
                     { zoomModeText, "ZoomPercentage"},
                     { "AnnotationSeparator", "Separator"},
                     { annotationsText, ToolbarMaterialFontName.Annotation},
                     { "RedactionSeparator","Separator"},
                     { redactionText, ToolbarMaterialFontName.PageEdit},
                };
            AddItems(toolbarIconsct, false, false);

            Dictionary<string, string> topToolbarTrailingItemsCount = new Dictionary<string, string>
                {
                     { printText, ToolbarMaterialFontName.Print},
                     { "PrintSeparator", "Separator" },
                     { commentsText, ToolbarMaterialFontName.Comment},
                     { outlineText, ToolbarMaterialFontName.Bookmark},
                     { searchText, ToolbarMaterialFontName.Search},
                     { "MoreOptionSeparator", "Separator" },
                     { pageLayoutModeText, ToolbarMaterialFontName.PageSettings},
                };
            AddItems(topToolbarTrailingItemsCount, false, true);

            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.AutomationId = Name;
                this.ScrollableToolbar.Background = pdfViewer.ToolbarDesktopBackgroundColor;
                this.ScrollableToolbar.Tapped += TopToolbar_Tapped;
                this.ScrollableToolbar.ItemTouchInteraction += TopToolbar_Touch;
                this.ScrollableToolbar.ItemLongPressed += TopToolbar_LongPressed;
                this.ScrollableToolbar.SizeChanged += this.OnSizeChanged;
                if (pdfviewer.TooltipSettings == null)
                    pdfviewer.InitializeTooltip();
                else
                    this.ScrollableToolbar.ToolTipSettings = pdfviewer.TooltipSettings;
            }

            // Disable all the primary toolbar icons, enable the icons only after the document is load.
            this.DisablePrimaryToolbarIcons();
        }

        private void OnSizeChanged(object? sender, EventArgs e)
        {
            if (this.ScrollableToolbar != null && this.ScrollableToolbar.ToolbarLayout != null)
            {
                bool isRTL = this.ScrollableToolbar.ToolbarLayout.IsRTL;

                if (isRTL)
                {
                    var pageCountItem = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().FirstOrDefault((SfToolbarItem i) => i.Name == pageCountText);
                    if (pageCountItem?.View != null)
                    {
                        pageCountItem.View.Margin = new Thickness(left: 16, top: 16, right: 0, bottom: 16);
                    }
                    var pageEntryItem = this.ScrollableToolbar.Items.OfType<SfToolbarItem>().FirstOrDefault((SfToolbarItem i) => i.Name == previousPageText);
                    if (pageEntryItem?.View != null)
                    {
                        pageEntryItem.View.Margin = new Thickness(left: 4, top: 8, right: 140, bottom: 8);
                    }
                }
            }
        }

        private void Pdfviewer_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            //When EnablePageNumberEntry is set to false, the page number value is not updated accordingly.
            if (pdfViewer != null && this.PageEntry != null && this.PageEntry.Text == "")
            {
                DispatcherUtils.Dispatch(pdfViewer, () =>
                {
                    if (pdfViewer != null && this.PageEntry != null)
                        this.PageEntry.Text = pdfViewer.PageNumber.ToString();
                });
            }
        }
        internal void EnablePrintButton()
        {
            if (pdfViewer != null && this.Print != null)
            {
                DispatcherUtils.Dispatch(pdfViewer, () => this.Print.IsEnabled = true);
            }
        }

        internal void UpdatePageEntry()
        {
            if (pdfViewer != null && this.PageEntry != null)
            {
                DispatcherUtils.Dispatch(pdfViewer, () =>
                {
                    if (pdfViewer != null && this.PageEntry != null)
                        this.PageEntry.Text = pdfViewer.PageNumber.ToString();
                });
            }
        }
        internal void DisposeItem()
        {
            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Tapped -= TopToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction -= TopToolbar_Touch;
                ScrollableToolbar.ItemLongPressed -= TopToolbar_LongPressed;
                ScrollableToolbar.SizeChanged -= this.OnSizeChanged;
            }
            if (PageEntry != null)
            {
                PageEntry.TextChanged -= PageEntry_TextChanged;
                PageEntry.Completed -= PageEntry_Completed;
            }
            if (pdfViewer != null)
                pdfViewer.PropertyChanged -= Pdfviewer_PropertyChanged;

            if (this.ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    if (this.ScrollableToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.DisposeToolBarItem();
                            item.View?.Handler?.DisconnectHandler();
                            item.View = null;
                        }
                    }
                }
            }
            this.ScrollableToolbar?.Items?.Clear();
            this.ScrollableToolbar?.Children.Clear();
            this.ScrollableToolbar?.Clear();
            this.ScrollableToolbar?.Handler?.DisconnectHandler();

            this.ScrollableToolbar?.Dispose();
            ScrollableToolbar = null;

            if (this.FixedToolbar?.Items != null)
            {
                for (int i = 0; i < this.FixedToolbar.Items.Count; i++)
                {
                    if (this.FixedToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.DisposeToolBarItem();
                            item.View?.Handler?.DisconnectHandler();
                            item.View = null;
                        }
                    }
                }
            }

            this.FixedToolbar?.Handler?.DisconnectHandler();
            this.FixedToolbar?.Items?.Clear();
            this.FixedToolbar?.Clear();

            FixedToolbar = null;

            if (this.OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < this.OverlayToolbar.Items.Count; i++)
                {
                    if (this.OverlayToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.DisposeToolBarItem();
                            item.View?.Handler?.DisconnectHandler();
                            item.View = null;
                        }
                    }
                }
            }

            this.OverlayToolbar?.Handler?.DisconnectHandler();
            this.OverlayToolbar?.Items?.Clear();
            this.OverlayToolbar?.Clear();

            OverlayToolbar = null;

            this.FixedToolbarView = null;

            this.iconView?.DisconnectHandlers();
            this.iconView = null;

            this.UndoView?.Handler?.DisconnectHandler();
            this.UndoView = null;
            this.RedoView?.Handler?.DisconnectHandler();
            this.RedoView = null;
            this.SelectView?.Handler?.DisconnectHandler();
            this.SelectView = null;
            this.EraserView?.Handler.DisconnectHandler();
            this.EraserView = null;
            this.PageEntry = null;
            this.PreviousPage = null;
            this.NextPage = null;
            this.Search = null;
            this.Comments = null;
            this.Bookmark = null;
            this.PageViewMode = null;
            this.AnnotationIcon?.Handler?.DisconnectHandler();
            this.AnnotationIcon = null;
            this.RedactionIcon?.Handler?.DisconnectHandler();
            this.RedactionIcon = null;
            this.Print?.Handler?.DisconnectHandler();
            this.Print = null;
            this.ZoomIn?.Handler?.DisconnectHandler();
            this.ZoomIn = null;
            this.ZoomOut?.Handler?.DisconnectHandler();
            this.ZoomOut = null;

            for (int i = 0; i < Items?.toolbarItems?.Count; i++)
            {
                var item = Items.toolbarItems[i];
                item.View?.DisconnectHandlers();
                Items?.toolbarItems.Remove(item);
            }

            Items?.toolbarItems.Clear();
            Items = null;
            Name = null;
            pdfViewer = null;
        }

        internal void AddItems(Dictionary<string, string> ToolbarIconsItems, bool isLeadingItems, bool isTrailing)
        {
            foreach (KeyValuePair<string, string> item in ToolbarIconsItems)
            {
                if (this.pdfViewer == null)
                {
                    return;
                }
                View iconView;

                if (item.Value.Equals("Separator"))
                {
                    iconView = new Syncfusion.Maui.Core.Internals.SeparatorView(isVertical: true);
                    if (iconView is Syncfusion.Maui.Core.Internals.SeparatorView separatorView)
                        separatorView.Color = this.pdfViewer.PrimaryToolbarViewDesktopSeparatorColor;
                    iconView.Margin = new Thickness(0, 16, 0, 16);
                }
                else if (item.Key.Equals(zoomModeText))
                {
                    iconView = new ToolbarIconWithDropdownforZoomPercentage(item.Value);
                    if (iconView is ToolbarIconWithDropdownforZoomPercentage toolbarIconWithDropdownforZoomPercentage)
                    {
                        ZoomFactorPercentageConverter paragraphNumberConverterProperty = new ZoomFactorPercentageConverter();
                        toolbarIconWithDropdownforZoomPercentage.TextLabel.SetBinding(Label.TextProperty, BindingHelper.CreateBinding("ZoomFactor", (SfPdfViewer pdfViewer) => pdfViewer.ZoomFactor, converter: paragraphNumberConverterProperty, source: pdfViewer));
                    }
                }
                else if (item.Value.Equals("PageEntry"))
                {
                    iconView = PageEntryLayout();
                }
                else if (item.Value.Equals("PageCountSeparator"))
                {
                    iconView = new Label
                    {
                        Margin = new Thickness(4, 16, 4, 16),
                        TextColor = pdfViewer.ToolbarDesktopTextColor,
                        FontSize = 16,
                        FontAutoScalingEnabled = false,
                        FontFamily = "MauiMaterialAssets",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = "/",

                    };
                    var commonStates = new VisualStateGroup
                    {
                        Name = "CommonStates"
                    };

                    var normalState = new VisualState
                    {
                        Name = "Normal"
                    };
                    normalState.Setters.Add(new Setter
                    {
                        Property = VisualElement.OpacityProperty,
                        Value = 1.0
                    });

                    var disabledState = new VisualState
                    {
                        Name = "Disabled"
                    };
                    disabledState.Setters.Add(new Setter
                    {
                        Property = VisualElement.OpacityProperty,
                        Value = 0.5
                    });

                    commonStates.States.Add(normalState);
                    commonStates.States.Add(disabledState);

                    VisualStateManager.SetVisualStateGroups(iconView, new VisualStateGroupList { commonStates });
                }
                else if (item.Value.Equals("PageCount"))
                {
                    iconView = new Label
                    {
                        Margin = new Thickness(0, 16, 16, 16),
                        TextColor = pdfViewer.ToolbarDesktopTextColor,
                        FontSize = 16,
                        FontAutoScalingEnabled = false,
                        FontFamily = "MauiMaterialAssets",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    iconView.SetBinding(Label.TextProperty, BindingHelper.CreateBinding("PageCount", (SfPdfViewer pdfViewer) => pdfViewer.PageCount, source: pdfViewer));
                    var commonStates = new VisualStateGroup
                    {
                        Name = "CommonStates"
                    };

                    var normalState = new VisualState
                    {
                        Name = "Normal"
                    };
                    normalState.Setters.Add(new Setter
                    {
                        Property = VisualElement.OpacityProperty,
                        Value = 1.0
                    });

                    var disabledState = new VisualState
                    {
                        Name = "Disabled"
                    };
                    disabledState.Setters.Add(new Setter
                    {
                        Property = VisualElement.OpacityProperty,
                        Value = 0.5
                    });

                    commonStates.States.Add(normalState);
                    commonStates.States.Add(disabledState);

                    VisualStateManager.SetVisualStateGroups(iconView, new VisualStateGroupList { commonStates });
                }

                else if (item.Key.Equals(previousPageText))
                {
                    iconView = new ToolbarButtonIcon(item.Value);
                    this.PreviousPage = iconView;
                    iconView.Margin = new Thickness(left: 140, top: 8, right: 4, bottom: 8);
                }
                else if (item.Key.Equals(nextPageText))
                {
                    iconView = new ToolbarButtonIcon(item.Value);
                    this.NextPage = iconView;
                    iconView.Margin = new Thickness(left: 4, top: 8, right: 4, bottom: 8);
                }
                else
                {
                    iconView = new ToolbarButtonIcon(item.Value);
                    iconView.Margin = new Thickness(left: 4, top: 8, right: 4, bottom: 8);
                }

                iconView.PropertyChanged += Icon_PropertyChanged;

                if (this.ScrollableToolbar != null)
                {
                    if (isLeadingItems)
                    {
                        string testId = GetTooltipText(item.Key);
                        this.ScrollableToolbar.Items?.Add(new Syncfusion.Maui.Toolbar.SfToolbarItem { View = iconView, Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Leading, Name = item.Key, ToolTipText = testId });
                        if (item.Key.Equals(undoText))
                        {
                            iconView.IsVisible = false;
                            UndoView = (SfToolbarItem?)ScrollableToolbar?.Items?[ScrollableToolbar.Items.Count - 1];
                        }
                        if (item.Key.Equals(redoText))
                        {
                            iconView.IsVisible = false;
                            RedoView = (SfToolbarItem?)ScrollableToolbar?.Items?[ScrollableToolbar.Items.Count - 1];
                        }

                        if (item.Key.Equals("FileSeparator"))
                        {
                            iconView.IsVisible = false;
                        }
                    }
                    else if (isTrailing)
                    {
                        if (item.Key.Equals(searchText))
                        {
                            this.Search = iconView;
                        }
                        if (item.Key.Equals(pageLayoutModeText))
                        {
                            this.PageViewMode = iconView;
                        }
                        if (item.Key.Equals(outlineText))
                        {
                            this.Bookmark = iconView;
                        }
                        if (item.Key.Equals(printText))
                        {
                            this.Print = iconView;
                        }
                        if (item.Key.Equals(commentsText))
                        {
                            this.Comments = iconView;
                        }
                        string testId = GetTooltipText(item.Key);
                        this.ScrollableToolbar.Items?.Add(new Syncfusion.Maui.Toolbar.SfToolbarItem { View = iconView, Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Trailing, Name = item.Key, ToolTipText = testId });

                    }
                    else
                    {
                        if (item.Key.Equals(annotationsText))
                        {
                            this.AnnotationIcon = iconView;
                        }
                        if (item.Key.Equals(redactionText))
                        {
                            this.RedactionIcon = iconView;
                        }
                        string testId = GetTooltipText(item.Key);
                        this.ScrollableToolbar.Items?.Add(new Syncfusion.Maui.Toolbar.SfToolbarItem { View = iconView, Alignment = Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Center, Name = item.Key, ToolTipText = testId });
                    }
                    var testID = this.Name + item.Key;
                    iconView.AutomationId = testID;
                    SemanticProperties.SetDescription(iconView, testID);
                    ToolbarItem? toolbarItem = new ToolbarItem(iconView, item.Key);
                    Items?.AddExistingItem(toolbarItem);
                }
            }
        }
        private string GetTooltipText(string name)
        {
            string value = SfPdfViewerResources.GetLocalizedString(name);
            if (string.IsNullOrEmpty(value))
            {
                value = name;
            }
            return value;
        }

        private void Icon_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var isRTL = this.ScrollableToolbar != null && this.ScrollableToolbar.ToolbarLayout != null && this.ScrollableToolbar.ToolbarLayout.IsRTL;

            // Update the position of the search dialog when the search toolbar is tapped.
            if (this.pdfViewer != null && this.pdfViewer.SearchDialog != null && this.pdfViewer.SearchDialog.IsVisible)
            {
                var searchIcon = this.ScrollableToolbar?.Items?.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().FirstOrDefault((Syncfusion.Maui.Toolbar.SfToolbarItem i) => i.Name == searchText)?.View;

                if (searchIcon != null)
                {
                    if (searchIcon.X > 0 && searchIcon.Width > 0)
                    {
                        var toolbarX = isRTL && this.ScrollableToolbar != null ? this.ScrollableToolbar.Width - searchIcon.X - searchIcon.Width : searchIcon.X;
                        this.pdfViewer.SearchDialog.Margin = new Thickness(left: toolbarX - ToolbarConstants.SearchDialogWidth, top: ToolbarConstants.TopToolbarDesktopHeight, right: 0, bottom: 0);
                    }
                }
            }

            // Update the position of the PageSizeList when the ZoomMode toolbar is tapped.
            if (this.pdfViewer != null && this.pdfViewer.PageSizeListViewLayout != null && this.pdfViewer.PageSizeListViewLayout.IsVisible)
            {
                var zoomIcon = this.ScrollableToolbar?.Items?.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().FirstOrDefault((Syncfusion.Maui.Toolbar.SfToolbarItem i) => i.Name == zoomModeText)?.View;

                if (zoomIcon != null)
                {
                    if (zoomIcon.X > 0 && zoomIcon.Width > 0)
                    {
                        var toolbarX = isRTL && this.ScrollableToolbar != null ? this.ScrollableToolbar.Width - zoomIcon.X : zoomIcon.X + zoomIcon.Width;
                        this.pdfViewer.PageSizeListViewLayout.Margin = new Thickness(left: toolbarX - 175, top: ToolbarConstants.TopToolbarDesktopHeight - 8, right: 0, bottom: 0);
                    }
                }
            }

            // Update the position of the Viewmode toolbar when the ViewMode toolbar is tapped.
            if (this.pdfViewer != null && this.pdfViewer.ViewModeOptionsLayout != null && this.pdfViewer.ViewModeOptionsLayout.IsVisible)
            {
                var zoomIcon = this.ScrollableToolbar?.Items?.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().FirstOrDefault((Syncfusion.Maui.Toolbar.SfToolbarItem i) => i.Name == pageLayoutModeText)?.View;

                if (zoomIcon != null)
                {
                    if (zoomIcon.X > 0 && zoomIcon.Width > 0)
                    {
                        var toolbarX = isRTL && this.ScrollableToolbar != null ? this.ScrollableToolbar.Width - zoomIcon.X : zoomIcon.X + zoomIcon.Width;
                        this.pdfViewer.ViewModeOptionsLayout.Margin = new Thickness(left: toolbarX - ToolbarConstants.ViewModeOptionsListViewWidth, top: ToolbarConstants.TopToolbarDesktopHeight, right: 0, bottom: 0);
                    }
                }
            }
        }

        internal void UnfocusPageEntry()
        {
            if (this.PageEntry != null)
            {
                this.PageEntry.Unfocus();
            }
        }

        SfTextInputLayout PageEntryLayout()
        {
            SfTextInputLayout pageEntry = new SfTextInputLayout()
            {
                WidthRequest = 58,
                MaximumHeightRequest = 40,
                MinimumHeightRequest = 40,
                ContainerBackground = Colors.Transparent,
                OutlineCornerRadius = 4,
                HeightRequest = 34,
                FocusedStrokeThickness = 1,
                ReserveSpaceForAssistiveLabels = false,
                Padding = new Thickness(left: 0, top: -4, right: 0, bottom: 0),
                InputViewPadding = new Thickness(left: 0, top: 0, right: 5, bottom: 0),
                ContainerType = ContainerType.Filled
            };

            var entryGroup = new VisualStateGroup { Name = "CommonStates" };

            var normalState = new VisualState
            {
                Name = "Normal",
                Setters =
                {
                     new Setter()
                    {
                        Property = Syncfusion.Maui.Core.SfTextInputLayout.StrokeProperty,
                        Value = pdfViewer?.PrimaryToolbarViewDesktopEntryViewTextColor
                    },
                    new Setter
                    {
                        Property = VisualElement.OpacityProperty,
                        Value = 1.0
                    },
                }
            };

            var focusedState = new VisualState
            {
                Name = "Focused",
                Setters =
                {
                     new Setter()
                    {
                        Property = Syncfusion.Maui.Core.SfTextInputLayout.StrokeProperty,
                        Value = pdfViewer?.PrimaryToolbarViewDesktopEntryViewFocusedColor
                    }
                }
            };

            var disabledState = new VisualState
            {
                Name = "Disabled",
                Setters =
                {
                    new Setter
                    {
                        Property = VisualElement.OpacityProperty,
                        Value = 0.5
                    }
                }
            };
            entryGroup.States.Add(normalState);
            entryGroup.States.Add(focusedState);
            entryGroup.States.Add(disabledState);

            VisualStateManager.SetVisualStateGroups(pageEntry, new VisualStateGroupList { entryGroup });

            this.PageEntry = new CustomizedEntry
            {
                WidthRequest = 58,
                FontSize = 16,
                FontAutoScalingEnabled = false,
                MaxLength = 4,
                Keyboard = Keyboard.Numeric,
                TextColor = pdfViewer?.PrimaryToolbarViewDesktopEntryViewTextColor,
                BackgroundColor = pdfViewer?.PrimaryToolbarViewDesktopEntryViewBackgroundColor,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            this.PageEntry.TextChanged += PageEntry_TextChanged;
            this.PageEntry.Completed += PageEntry_Completed;
            pageEntry.Content = this.PageEntry;
            return pageEntry;
        }

        internal void DisablePrimaryToolbarIcons()
        {
            if (this.ScrollableToolbar != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    if (this.ScrollableToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.View.IsEnabled = false;
                        }
                    }
                }
            }
        }

        internal void EnablePrimaryToolbarIcons()
        {
            if (this.ScrollableToolbar != null)
            {
                for (int i = 0; i < this.ScrollableToolbar.Items.Count; i++)
                {
                    if (this.ScrollableToolbar.Items[i] is SfToolbarItem item)
                    {
                        if (item.View != null)
                        {
                            item.View.IsEnabled = true;
                        }
                    }
                }
            }
        }

        void PageEntry_Completed(object? sender, EventArgs e)
        {
            int pageNumber = 0;
            if (int.TryParse(this.PageEntry?.Text, out var pageNumberEntry))
            {
                pageNumber = pageNumberEntry;
            }
            //page entry value is changed by resetting the zoom view. so changed to else if condition.
            if (pdfViewer != null)
            {
                if (pageNumber > 0 && pageNumber <= pdfViewer.PageCount)
                    pdfViewer?.GoToPage(pageNumber);
                else
                {
                    if (this.PageEntry != null)
                        this.PageEntry.Text = pdfViewer.PageNumber.ToString();
                    pdfViewer?.ShowPageNagivationErrorDialog(SfPdfViewerResources.GetLocalizedString("Error"), SfPdfViewerResources.GetLocalizedString("InvalidPageNumber"));
                }
            }

        }

        void PageEntry_TextChanged(object? sender, TextChangedEventArgs e)
        {
            if (this.PageEntry != null)
            {
                // Restricted the alphabets range in the page number entry.
                if (!int.TryParse(this.PageEntry.Text, out _))
                {
                    this.PageEntry.Text = new string(e.NewTextValue.Where(Char.IsDigit).ToArray());
                }
            }
        }
        private void TopToolbar_LongPressed(object? sender, ToolbarItemLongPressedEventArgs e)
        {

        }
        private void TopToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            var name = e?.ToolbarItem?.Name;

            // UWP 98304 - When toolbar all of annotation icons are in pressed state.
            if (name == annotationsText)
            {
                if (this.pdfViewer != null && this.pdfViewer.AnnotationsToolbarViewDesktop != null && this.pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null && this.pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible && pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible)
                {
                    this.iconView = AnnotationIcon;
                    return;
                }
            }
            else if (name == redactionText)
            {
                if (this.pdfViewer != null && this.pdfViewer.RedactionToolbarViewDesktop != null && this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null && this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible && pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible)
                {
                    this.iconView = RedactionIcon;
                    return;
                }
            }
            if (this.iconView != null)
            {
                if (this.iconView?.Style == null)
                {
                    if (this.iconView == RedactionIcon)
                    {
                        if (this.pdfViewer != null && this.pdfViewer.RedactionToolbarViewDesktop != null && this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null && this.pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible && pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible)
                            this.iconView.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            this.iconView.Background = Colors.Transparent;
                    }
                    else if (this.iconView == AnnotationIcon)
                    {
                        if (this.pdfViewer != null && this.pdfViewer.AnnotationsToolbarViewDesktop != null && this.pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null && this.pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible && pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible)
                            this.iconView.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                        else
                            this.iconView.Background = Colors.Transparent;
                    }
                    else
                        this.iconView.Background = Colors.Transparent;
                }
            }
            if (this.pdfViewer == null || (e?.ToolbarItem != null && (e.ToolbarItem.Name.Equals(pageCountText) || e.ToolbarItem.Name.Equals("PageCountSeparator"))))
            {
                return;
            }
            else
            {
                this.iconView = e?.ToolbarItem?.View ?? null;

                if (this.iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && this.iconView.IsEnabled)
                {
                    if (this.iconView?.Style == null)
                    {
                        this.iconView.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                    }
                }
                else if (this.iconView != null && this.iconView.IsEnabled && (e == null || e.PointerActions == ToolbarItemPointerActions.Hovered || (e != null && e.PointerActions == ToolbarItemPointerActions.None)))
                {
                    if (this.iconView?.Style == null)
                    {
                        this.iconView.Background = pdfViewer.DesktopToolbarIconIsHoveredColor;
                    }
                }
                else if (this.iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Exited)
                {
                    if (this.iconView?.Style == null)
                    {
                        this.iconView.Background = Colors.Transparent;
                    }
                }
                pdfViewer?.FocusPDFViewer();
            }
        }

        private void TopToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            var name = e.NewToolbarItem?.Name;
            double toolbarX = 0;
            bool isRTL = this.ScrollableToolbar != null && ScrollableToolbar.ToolbarLayout != null && ScrollableToolbar.ToolbarLayout.IsRTL;

            if (this.ScrollableToolbar != null && e?.NewToolbarItem != null && e?.NewToolbarItem?.View != null)
            {
                toolbarX = isRTL ? this.ScrollableToolbar.Width - e.NewToolbarItem.View.X : e.NewToolbarItem.View.X + e.NewToolbarItem.View.Width;
            }
            if (name == null || pdfViewer == null)
            {
                return;
            }
            else
            {
                if (e?.NewToolbarItem?.View != null)
                {
                    SfPdfViewerExtensions.SetAccessibility(e.NewToolbarItem.View, name, "", SemanticHeadingLevel.None);
                }
                if (name.Equals(zoomModeText))
                {
                    if (pdfViewer.PageSizeListView == null)
                    {
                        pdfViewer.PageSizeListView = new PageSizeListView(pdfViewer);
                    }
                    if (pdfViewer.PageSizeListViewLayout == null)
                    {
                        pdfViewer.CloseOverlayToolbar(false);

                        pdfViewer.PageSizeListViewLayout = new MoreOptionToolbarLayout();
                        pdfViewer.PageSizeListViewLayout.Background = pdfViewer.PageSizeListViewBackgroundColor;

                        if (e?.NewToolbarItem?.View != null)
                        {
                            pdfViewer.PageSizeListViewLayout.Margin = new Thickness(left: toolbarX - ToolbarConstants.ListViewWidthDesktop, top: ToolbarConstants.TopToolbarDesktopHeight - 8, right: 0, bottom: 0);
                        }

                        pdfViewer.PageSizeListViewLayout.WidthRequest = ToolbarConstants.ListViewWidthDesktop;
                        pdfViewer.PageSizeListViewLayout.HeightRequest = 315;
                        pdfViewer.PageSizeListViewLayout.VerticalOptions = LayoutOptions.Start;
                        pdfViewer.PageSizeListViewLayout.HorizontalOptions = LayoutOptions.Start;
                        pdfViewer.PageSizeListViewLayout.Content = pdfViewer.PageSizeListView.ScrollableToolbar;
                        pdfViewer?.Children.Add(pdfViewer.PageSizeListViewLayout);
                        pdfViewer.PageSizeListView.UpdateSelection();
                    }
                    else
                    {
                        if (e?.NewToolbarItem?.View != null)
                        {
                            pdfViewer.PageSizeListViewLayout.Margin = new Thickness(left: toolbarX - 175, top: ToolbarConstants.TopToolbarDesktopHeight - 8, right: 0, bottom: 0);
                        }
                        if (pdfViewer.PageSizeListViewLayout.IsVisible)
                        {
                            pdfViewer.PageSizeListViewLayout.IsVisible = false;
                        }
                        else
                        {
                            pdfViewer.CloseOverlayToolbar(false);
                            pdfViewer.PageSizeListViewLayout.IsVisible = true;

                            pdfViewer.PageSizeListView.UpdateSelection();
                        }
                    }
                }
                if (name.Equals(pageLayoutModeText))
                {
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                    pdfViewer.CloseCommentsPanel();// The comments panel is closed when ViewMode option is selected.

                    double toolbarXValue = 0;
                    var toolbarYValue = ToolbarConstants.TopToolbarDesktopHeight;

                    if (e?.NewToolbarItem?.View != null)
                    {
                        toolbarXValue = toolbarX - ToolbarConstants.ViewModeOptionsListViewWidth;
                    }
                    if (pdfViewer.ViewModeOptionsDesktop == null)
                    {
                        pdfViewer.ViewModeOptionsDesktop = new ViewModeOptions(pdfViewer);

                    }
                    if (pdfViewer.ViewModeOptionsLayout == null)
                    {
                        pdfViewer.CloseOverlayToolbar(false);
                        pdfViewer.ViewModeOptionsLayout = new MoreOptionToolbarLayout
                        {
                            Background = pdfViewer.ViewModeOptionBackgroundColor,
                            WidthRequest = ToolbarConstants.ViewModeOptionsListViewWidth,
                            HeightRequest = 100,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.Start,
                            IsVisible = false,
                            Margin = new Thickness(left: toolbarXValue, top: toolbarYValue, right: 0, bottom: 0)
                        };
                        pdfViewer.ViewModeOptionsLayout.Content = pdfViewer.ViewModeOptionsDesktop.ScrollableToolbar;
                        pdfViewer.Children.Add(pdfViewer.ViewModeOptionsLayout);
                        pdfViewer.ViewModeOptionsLayout.IsVisible = true;
                        pdfViewer.ViewModeOptionsDesktop.UpdateSelection();
                    }
                    else
                    {
                        pdfViewer.ViewModeOptionsLayout.Margin = new Thickness(left: toolbarXValue, top: toolbarYValue, right: 0, bottom: 0);
                        if (pdfViewer.ViewModeOptionsLayout.IsVisible)
                        {
                            pdfViewer.ViewModeOptionsLayout.IsVisible = false;
                        }
                        else
                        {
                            pdfViewer.CloseOverlayToolbar(false);
                            pdfViewer.ViewModeOptionsLayout.IsVisible = true;
                            pdfViewer.ViewModeOptionsDesktop.UpdateSelection();
                        }
                    }
                }

                if (name.Equals(printText))
                {
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                    if (pdfViewer.ViewModeOptionsLayout != null)
                        pdfViewer.ViewModeOptionsLayout.IsVisible = false;
                    if (pdfViewer.SearchDialog != null)
                        pdfViewer.SearchDialog.IsVisible = false;
                    pdfViewer.IsOutlineViewVisible = false;
                    if (this.Print != null)
                    {
                        this.Print.IsEnabled = false;
                    }
                    pdfViewer.PrintDocument();
                }

                if (name.Equals("FilePicker"))
                {
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                    if (pdfViewer?.FileOperationListView != null && pdfViewer.FileOperationListView.IsVisible)
                    {
                        pdfViewer.FileOperationListView.IsVisible = false;
                    }
                    else
                    {
                        pdfViewer?.CloseOverlayToolbar(false);
                        if (pdfViewer?.FileOperationListView != null)
                            pdfViewer.FileOperationListView.IsVisible = true;
                    }
                    if (pdfViewer?.FileOperationListView != null)
                        pdfViewer.FileOperationListView.Margin = new Thickness(left: 0, top: ToolbarConstants.TopToolbarDesktopHeight, right: 0, bottom: 0);

                }
                //Undo and redo processing
                else if (name.Equals(undoText))
                {
                    pdfViewer?.UndoCommand?.Execute(true);
                }
                //Undo and redo processing
                else if (name.Equals(redoText))
                {
                    pdfViewer?.RedoCommand?.Execute(true);
                }
                else if (pdfViewer != null && name.Equals(searchText))
                {
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                    if (pdfViewer.SearchDialog == null)
                    {
                        pdfViewer.CreateSearchDialog();
                    }
                    if (pdfViewer.SearchDialog != null && !pdfViewer.SearchDialog.IsVisible)
                    {
                        pdfViewer.CloseOverlayToolbar(false);
                        if (pdfViewer.SearchDialog != null)
                            pdfViewer.SearchDialog.IsVisible = true;
                    }
                    else
                    {
                        if (pdfViewer.SearchDialog != null)
                            pdfViewer.SearchDialog.IsVisible = false;
                    }
                    if (pdfViewer.SearchDialog != null && e?.NewToolbarItem?.View != null)
                        pdfViewer.SearchDialog.Margin = new Thickness(left: toolbarX - e.NewToolbarItem.View.Width - ToolbarConstants.SearchDialogWidth, top: ToolbarConstants.TopToolbarDesktopHeight, right: 0, bottom: 0);
                }
                else if (name.Equals(nextPageText))
                {
                    pdfViewer?.CloseOverlayToolbar(false);
                    pdfViewer?.GoToNextPageCommand?.Execute(true);
                }
                else if (name.Equals(previousPageText))
                {
                    pdfViewer?.CloseOverlayToolbar(false);
                    pdfViewer?.GoToPreviousPageCommand?.Execute(true);
                }
                else if (pdfViewer != null && name.Equals(outlineText))
                {
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                    pdfViewer.CloseOverlayToolbar(false);
                    if (pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.AnnotationsToolbarViewDesktop != null)
                    {
                        pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                        if (pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null)
                            pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                    }
                    if (pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.RedactionToolbarViewDesktop != null)
                    {
                        pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                        if (pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null)
                        {
                            pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                        }
                    }

                    if (pdfViewer.ToolbarGridView?.RowDefinitions[1] != null)
                    {
                        pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);
                    }
                    pdfViewer.IsOutlineViewVisible = !pdfViewer.IsOutlineViewVisible;
                    return;
                }
                else if (pdfViewer != null && name.Equals(redactionText))
                {
                    if (pdfViewer.SecondaryToolbarGridViewDesktop == null)
                    {
                        pdfViewer.SecondaryToolbarGridViewDesktop = new Grid { ZIndex = 1, IsVisible = false };
                        Grid.SetRow(pdfViewer.SecondaryToolbarGridViewDesktop, 1);
                        pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.SecondaryToolbarGridViewDesktop);
                    }

                    if (pdfViewer.RedactionToolbarViewDesktop == null)
                    {
                        pdfViewer.RedactionToolbarViewDesktop = new RedactionToolbarViewDesktop(pdfViewer);
                        pdfViewer.Toolbars?.Add(pdfViewer.RedactionToolbarViewDesktop);
                        pdfViewer.RedactionToolbarViewDesktop.IsAddedInView = true;
                        BoxView boxView = new BoxView
                        {
                            HeightRequest = 1,
                            Color = pdfViewer.ToolbarBorderColor,
                            VerticalOptions = LayoutOptions.End,
                            ZIndex = 1
                        };
                        if (pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null)
                        {
                            pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.VerticalOptions = LayoutOptions.End;
                            pdfViewer.SecondaryToolbarGridViewDesktop.Children.Add(pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar);
                        }
                        pdfViewer.SecondaryToolbarGridViewDesktop.Children.Add(boxView);
                    }
                    if (pdfViewer.RedactionToolbarViewDesktop?.ScrollableToolbar != null)
                    {
                        bool isToggled = pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible && pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible;
                        if (isToggled)
                        {
                            pdfViewer.AnnotationMode = AnnotationMode.None;
                            if (pdfViewer.previousToolbar != null)
                                pdfViewer.previousToolbar.IsVisible = false;
                            pdfViewer.ResetRedactionManager();
                            if (pdfViewer.RedactionMode == RedactionMode.None)
                            {
                                if (pdfViewer.RedactionToolbarViewDesktop.AreaMarkButton != null)
                                    pdfViewer.RedactionToolbarViewDesktop.AreaMarkButton.Background = Colors.Transparent;
                                if (pdfViewer.RedactionToolbarViewDesktop.TextMarkButton != null)
                                    pdfViewer.RedactionToolbarViewDesktop.TextMarkButton.Background = Colors.Transparent;
                            }
                            pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                            pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                        }
                        else
                        {
                            if (pdfViewer.RedactionToolbarViewDesktop.IsVisible)
                            {
                                pdfViewer.AnnotationMode = AnnotationMode.None;
                                pdfViewer.CloseOverlayToolbar(false);
                                if (pdfViewer.AnnotationsToolbarViewDesktop != null && pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null && pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible)
                                {
                                    pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                                    if (pdfViewer.previousToolbar != null)
                                        pdfViewer.previousToolbar.IsVisible = false;
                                    if (pdfViewer.ToolbarGridView != null)
                                        pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);
                                }
                                if (pdfViewer.AnnotationsToolbarViewDesktop?.ScrollableToolbar != null)
                                    pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                                pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = true;
                                pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
                                if (RedactionIcon != null)
                                {
                                    this.RedactionIcon.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                                }
                            }

                        }
                        if (pdfViewer.ToolbarGridView?.RowDefinitions[1] != null && pdfViewer.RedactionToolbarViewDesktop != null && pdfViewer.RedactionToolbarViewDesktop.IsVisible)
                        {
                            if (pdfViewer.ToolbarGridView.RowDefinitions[1].Height.Value == 0)
                                pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
                            else
                                pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);
                        }
                    }
                    if (pdfViewer.RedactionToolbarViewDesktop != null)
                    {
                        if (pdfViewer.RedactionToolbarViewDesktop.DeleteButton != null)
                        {
                            if (pdfViewer.SelectedRedactionMark != null)
                                pdfViewer.RedactionToolbarViewDesktop.DeleteButton.IsEnabled = true;
                            else
                                pdfViewer.RedactionToolbarViewDesktop.DeleteButton.IsEnabled = false;
                        }
                        if (pdfViewer.RedactionToolbarViewDesktop.ApplyButton != null)
                        {
                            if (pdfViewer.RedactionMarks != null && pdfViewer.RedactionMarks.Count > 0)
                                pdfViewer.RedactionToolbarViewDesktop.ApplyButton.IsEnabled = true;
                            else
                                pdfViewer.RedactionToolbarViewDesktop.ApplyButton.IsEnabled = false;
                        }
                    }
                    pdfViewer.CloseOverlayToolbar(false);
                }
                else if (pdfViewer != null && name.Equals(commentsText))
                {
                    pdfViewer.IsCommentsPanelVisible = !pdfViewer.IsCommentsPanelVisible;
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                    pdfViewer.CloseOverlayToolbar(false);
                    return;
                }
                else if (pdfViewer != null && name.Equals(annotationsText))
                {
                    // The viewer makes the annotations toolbar at its start; it is put into the
                    // second row's grid on the first tap.
                    if (pdfViewer.AnnotationsToolbarViewDesktop == null || !pdfViewer.AnnotationsToolbarViewDesktop.IsAddedInView)
                    {
                        bool isNewGrid = pdfViewer.SecondaryToolbarGridViewDesktop == null;
                        pdfViewer.SecondaryToolbarGridViewDesktop ??= new Grid { ZIndex = 1 };
                        if (pdfViewer.AnnotationsToolbarViewDesktop == null)
                        {
                            pdfViewer.AnnotationsToolbarViewDesktop = new AnnotationsToolbarViewDesktop(pdfViewer, "AnnotationsToolbar");
                            pdfViewer.Toolbars?.Add(pdfViewer.AnnotationsToolbarViewDesktop);
                        }
                        pdfViewer.AnnotationsToolbarViewDesktop.IsAddedInView = true;
                        if (pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null)
                            pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.VerticalOptions = LayoutOptions.End;
                        BoxView boxView = new BoxView
                        {
                            HeightRequest = 1,
                            Color = pdfViewer.ToolbarBorderColor,
                            VerticalOptions = LayoutOptions.End,
                            ZIndex = 1
                        };
                        pdfViewer.SecondaryToolbarGridViewDesktop.Children.Add(pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar);
                        pdfViewer.SecondaryToolbarGridViewDesktop.Children.Add(boxView);
                        Grid.SetRow(pdfViewer.SecondaryToolbarGridViewDesktop, 1);
                        if (isNewGrid)
                            pdfViewer.ToolbarGridView?.Children.Add(pdfViewer.SecondaryToolbarGridViewDesktop);
                        pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                        if (pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null)
                            pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                    }
                    if (pdfViewer.SecondaryToolbarGridViewDesktop != null && pdfViewer.AnnotationsToolbarViewDesktop != null)
                    {
                        if (pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible && pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null && pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible)
                        {
                            pdfViewer.AnnotationMode = AnnotationMode.None;
                            pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = false;
                            pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                            if (pdfViewer.previousToolbar != null)
                                pdfViewer.previousToolbar.IsVisible = false;
                        }
                        else
                        {
                            // The toolbar's IsVisible is its bar's own visibility, which the taps
                            // themselves turn off, so it does not decide whether the bar is shown.
                            if (pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null)
                            {
                                if (pdfViewer.RedactionToolbarViewDesktop != null && pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar != null && pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible)
                                {
                                    pdfViewer.ResetRedactionManager();
                                    if (pdfViewer.RedactionMode == RedactionMode.None)
                                    {
                                        if (pdfViewer.RedactionToolbarViewDesktop.AreaMarkButton != null)
                                            pdfViewer.RedactionToolbarViewDesktop.AreaMarkButton.Background = Colors.Transparent;
                                        if (pdfViewer.RedactionToolbarViewDesktop.TextMarkButton != null)
                                            pdfViewer.RedactionToolbarViewDesktop.TextMarkButton.Background = Colors.Transparent;
                                    }
                                    pdfViewer.RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = false;
                                    if (pdfViewer.ToolbarGridView != null)
                                        pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);
                                }
                                if (pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar != null)
                                    pdfViewer.AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
                                pdfViewer.SecondaryToolbarGridViewDesktop.IsVisible = true;
                                pdfViewer.AnnotationMode = AnnotationMode.None;
                                if (AnnotationIcon != null)
                                {
                                    this.AnnotationIcon.Background = pdfViewer.DesktopToolbarIconIsPressedColor;
                                }
                            }
                        }
                    }
                    if (pdfViewer.ToolbarGridView?.RowDefinitions[1] != null && pdfViewer.AnnotationsToolbarViewDesktop != null)
                    {
                        if (pdfViewer.ToolbarGridView.RowDefinitions[1].Height.Value == 0)
                        {
                            pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
                        }
                        else
                        {
                            pdfViewer.ToolbarGridView.RowDefinitions[1].Height = new GridLength(0);
                        }
                    }
                    pdfViewer.CloseOverlayToolbar(false);
                }
                if (pdfViewer != null)
                {
                    pdfViewer.IsOutlineViewVisible = false;
                }
                pdfViewer?.Focus();
            }
        }

        private void OnViewModeOptionsLiquidGlassEffectChanged(object? sender, bool enabled)
        {
            if (enabled)
            {
                if (pdfViewer != null && pdfViewer.ViewModeOptionsLayout != null)
                {
                    pdfViewer.ViewModeOptionsLayout.Background = Colors.Transparent;
                    pdfViewer.ViewModeOptionsLayout.Padding = LiquidGlassConstants.DropDownLiquidGlassPadding;
                }
            }
            else
            {
                if (pdfViewer != null && pdfViewer.ViewModeOptionsLayout != null)
                {
                    pdfViewer.ViewModeOptionsLayout.Background = pdfViewer.StampContextMenuBackgroundColor;
                    pdfViewer.ViewModeOptionsLayout.Padding = LiquidGlassConstants.DropDownNormalPadding;
                }
            }
        }

        private void OnPageSizeListViewLiquidGlassEffectChanged(object? sender, bool enabled)
        {
            if (enabled)
            {
                if (pdfViewer != null && pdfViewer.PageSizeListViewLayout != null)
                {
                    pdfViewer.PageSizeListViewLayout.Background = Colors.Transparent;
                    pdfViewer.PageSizeListViewLayout.Padding = LiquidGlassConstants.DropDownLiquidGlassPadding;
                    pdfViewer.PageSizeListViewLayout.WidthRequest = LiquidGlassConstants.DesktopDropDownWidth;
                }
            }
            else
            {
                if (pdfViewer != null && pdfViewer.PageSizeListViewLayout != null)
                {
                    pdfViewer.PageSizeListViewLayout.Background = pdfViewer.PageSizeListViewBackgroundColor;
                    pdfViewer.PageSizeListViewLayout.Padding = LiquidGlassConstants.DropDownNormalPadding;
                    pdfViewer.PageSizeListViewLayout.WidthRequest = ToolbarConstants.ListViewWidthDesktop;
                }
            }
        }

        private void SearchDialog_NoMatchesFound(object? sender, EventArgs e)
        {
            if (pdfViewer != null)
            {
                pdfViewer.SearchDialog?.NotifyNoMatchesFound();
            }
        }

        internal override void ChangeVisibility(bool isVisible)
        {
            // Resolved the page navigation issue 
            if (this.pdfViewer != null && !this.pdfViewer.ShowToolbars)
            {
                return;
            }
            if (this.ScrollableToolbar != null)
                this.ScrollableToolbar.IsVisible = isVisible;
            if (this.pdfViewer?.ToolbarGridView != null)
            {
                if (isVisible)
                {
                    this.pdfViewer.ToolbarGridView.RowDefinitions[0].Height = new GridLength(56);
                }
                else
                {
                    this.pdfViewer.ToolbarGridView.RowDefinitions[0].Height = new GridLength(0);
                }
            }

        }
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar?.Items == null) return;

            var listView = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

            int count = listView.Count(x => x.Alignment is Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Leading);
            int centerCount = listView.Count(x => x.Alignment is Syncfusion.Maui.Toolbar.ToolbarItemAlignment.Center);

            // To add item to specified position
            var customToolbarItem = new Syncfusion.Maui.Toolbar.SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name };
            if (i >= 0)
            {
                if (i < count)
                {
                    customToolbarItem.Alignment = ToolbarItemAlignment.Leading;
                    listView.Insert(i, customToolbarItem);
                }
                else if (i < count + centerCount)
                {
                    customToolbarItem.Alignment = ToolbarItemAlignment.Center;
                    listView.Insert(i, customToolbarItem);
                }
                else
                {
                    customToolbarItem.Alignment = ToolbarItemAlignment.Trailing;
                    listView.Insert(i, customToolbarItem);
                }
            }
            // Default to add in center
            else
            {
                customToolbarItem.Alignment = ToolbarItemAlignment.Center;
                listView.Add(customToolbarItem);
            }
            ScrollableToolbar.Items = new ObservableCollection<Syncfusion.Maui.Toolbar.BaseToolbarItem>(listView);
        }

        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {

        }
    }
}
